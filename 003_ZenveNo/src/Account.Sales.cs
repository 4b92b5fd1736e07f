/*
 * Handles the selling side of an account on the drasavo service, from one partial class. Price
 * lookups go out in batches, and their best listing and order prices are cached in the shared
 * sSetting price table. RefreshSales rebuilds the Sales_All/Sales collections on the UI thread,
 * and later steps read them: LowerPrices, CheckBagInventory and the websocket sale handler. Other
 * methods ask the service to refresh the inventory and store Steam tokens. They also open and
 * authenticate the websocket, confirm trades through the mobile authenticator and accept incoming
 * item-only trade offers. Most network methods return early when drasavo_api is empty, and they
 * log failures instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Threading;
using Flurl;
using Flurl.Http;
using Newtonsoft.Json;
using ReactiveUI;
using SteamAuth;
using ZenveNo.Util;

namespace ZenveNo
{
    public partial class Account : ReactiveObject
    {
        /// <summary>
        /// Returns null when the feature is off, when no API key is set or when the name list is
        /// empty. Otherwise it posts the names in batches of limit_one_req and merges every
        /// successful answer into one dictionary. A batch that fails or answers success == false is
        /// only logged, so the result can cover fewer names than were asked for.
        /// </summary>
        public async Task<Dictionary<string, Util.mass_info.ItemInfo>> MassInfo(List<string> items_name, int orders, int sell, int steam, bool remove_my = false)
        {
            if (!sSetting.setting.use_mass_info) return null;
            if (string.IsNullOrEmpty(drasavo_api)) return null;
            if (items_name.Count == 0) return null;
            var items = new Dictionary<string, Util.mass_info.ItemInfo>();
            // The loop runs ceiling(Count / limit) times. For example, 25 names with a limit of 10
            // give (24 / 10) + 1 = 3 batches, covering indices 0-9, 10-19 and 20-24. A limit of
            // zero would throw a divide-by-zero exception before any request is sent.
            for (var i = 0; i < (items_name.Count - 1) / sSetting.setting.limit_one_req + 1; i++)
            {
                try
                {
                    var post = new mass_info_post
                    {
                        orders = orders,
                        sell = sell,
                        steam = steam
                    };
                    // The upper bound is clamped to Count, so the last batch only takes the names
                    // that remain.
                    for (var n = i * sSetting.setting.limit_one_req; n < Math.Min(items_name.Count, i * sSetting.setting.limit_one_req + sSetting.setting.limit_one_req); n++)
                        post.name.Add(items_name[n]);
                    // The third argument is false here and in the other drasavo calls. Each answer
                    // is deserialized straight into mass_info.
                    var result = await DrasavoApiRequest(LinkGenerator.mass_info_v1(drasavo_api), post, false).ReceiveJson<mass_info>();
                    if (result.success)
                    {
                        foreach (var item in result.data)
                        {
                            // Dictionary.Add throws when a name is already present from an earlier
                            // batch. The catch below logs it, and the entries of this answer after
                            // that point are not merged.
                            items.Add(item.Key, item.Value);
                            // The API sends prices in thousandths, so a first listing of 12345 is
                            // cached as 12.345. Only the first entry of each list is cached, and a
                            // missing or empty list leaves the cached value untouched.
                            if (item.Value.listings?.Count > 0)
                                sSetting.GetPriceInfo(item.Key).drasavo_price = item.Value.listings[0].price / 1000.0;
                            if (item.Value.orders?.Count > 0)
                                sSetting.GetPriceInfo(item.Key).order_price = item.Value.orders[0].price / 1000.0;
                        }
                    }
                    else
                        AccountLogger.Error("MassInfo response.success == false | msg: " + JsonConvert.SerializeObject(result));
                }
                catch (Exception e)
                {
                    AccountLogger.Error(e, "MassInfo");
                }
            }
            // Listings and orders placed by any configured account are dropped, so callers compare
            // only against other sellers. A list the answer left out stays null.
            if (remove_my)
            {
                foreach (var item in items)
                {
                    // The count is read again on every pass, and i-- after RemoveAt keeps the
                    // index on the element that moved down. Without that step, the entry right
                    // after each removed one would be skipped.
                    for (var i = 0; i < (item.Value.listings?.Count ?? 0); i++)
                    {
                        if (sSetting.Accounts.FirstOrDefault(x => x.id == item.Value.listings[i].by) != null)
                        {
                            item.Value.listings.RemoveAt(i);
                            i--;
                        }
                    }
                    for (var i = 0; i < (item.Value.orders?.Count ?? 0); i++)
                    {
                        if (sSetting.Accounts.FirstOrDefault(x => x.id == item.Value.orders[i].by) != null)
                        {
                            item.Value.orders.RemoveAt(i);
                            i--;
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Builds one edit request in which each row of Sales_All is repriced to 99% of its current
        /// price. The price is sent in thousandths and truncated by the cast: 10.00 becomes 9.9,
        /// then 9900. The request is sent through the currently selected account's EditItems, not
        /// through this instance. Any error is logged and shown in the tray instead of being
        /// thrown.
        /// </summary>
        public async Task LowerPrices()
        {
            try
            {
                edit_items_req edit_request = new edit_items_req();
                foreach (var item in Sales_All)
                {
                    var price = item.price;
                    // Placeholder rows have price 0.0, so they stay at 0 here.
                    price = price * 0.99;
                    edit_request.items.Add(new edit_items_req.Item
                    {
                        item_id = item.item_id,
                        price = (long)(price * 1000.0)
                    });
                }
                await sSetting.SelectedAccount.Account.EditItems(edit_request);
            }
            catch (Exception e)
            {
                AccountLogger.Error(e, "LowerPrices Sales_All");
                SystemTray.Notifi(string.Format(Translator.GetText("Error lower prices: {0}"), e.Message), false, 15000);
            }
        }

        /// <summary>
        /// Clears both collections first, so the view is empty while the request runs, then fetches
        /// the items this account has listed. A new collection is built off the UI thread and only
        /// swapped in at the end. When the answer reports failure, the collections stay empty.
        /// </summary>
        public async Task RefreshSales()
        {
            if (string.IsNullOrEmpty(drasavo_api)) return;
            try
            {
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // Sales and Sales_All are set to the same fresh instance, and this runs on the
                    // UI thread because bound views observe these properties.
                    Sales = Sales_All = new DynamicData.Binding.ObservableCollectionExtended<Contexts.Sale>();
                }, DispatcherPriority.Normal);
                var steam_to_list_get = await DrasavoApiRequest(LinkGenerator.list_items_steam_v1(drasavo_api), false, false).ReceiveJson<list_items_steam_get>();
                if (!steam_to_list_get.success)
                {
                    SystemTray.Notifi(Translator.GetText("Sales refresh error"), false, 15000);
                    return;
                }
                var new_Sales = new DynamicData.Binding.ObservableCollectionExtended<Contexts.Sale>();
                IEnumerable<KeyValuePair<string, Contexts.SalePorogInfo>> thisacc_sales = null;
                // The entries for this steamid are copied under the lock, so the loops below do
                // not hold it. The copied pairs still point at the shared objects, so changing
                // their use flags changes the shared entries.
                lock (sSetting.Sales)
                {
                    thisacc_sales = sSetting.Sales.Where(x => x.Value.steamid == steamid).ToList();
                }
                // Every use flag for this account is reset before the listing loop. In the loop,
                // GetPorogInfo is passed isUse.
                if (isUse) foreach (var item in thisacc_sales) item.Value.use = false;
                foreach (var item in steam_to_list_get.items)
                {
                    var new_sale = new Contexts.Sale
                    {
                        name = item.name,
                        price = item.price / 1000.0,
                        item_id = item.item_id,
                        porog_info = GetPorogInfo(item.name, isUse),
                        price_info = sSetting.GetPriceInfo(item.name)
                    };
                    new_Sales.Add(new_sale);
                }
                // Limit entries whose use flag is still false after the listing loop get a
                // placeholder row: item_id 0 and price 0.0. This way a configured limit for an
                // item that is not listed stays visible.
                if (isUse)
                {
                    foreach (var item in thisacc_sales)
                    {
                        if (!item.Value.use)
                        {
                            var new_sale = new Contexts.Sale
                            {
                                name = item.Value.name,
                                price = 0.0,
                                item_id = 0,
                                porog_info = item.Value,
                                price_info = sSetting.GetPriceInfo(item.Value.name)
                            };
                            new_Sales.Add(new_sale);
                        }
                    }
                }
                // The new collection is swapped in on the UI thread. Both properties end up
                // pointing at the same instance again.
                await Dispatcher.UIThread.InvokeAsync(() =>
                {
                    Sales_All = new_Sales;
                    Sales = Sales_All;
                }, DispatcherPriority.Normal);
            }
            catch (Exception e)
            {
                AccountLogger.Error(e, "RefreshSales");
                SystemTray.Notifi(string.Format(Translator.GetText("Sales refresh error: {0}"), e.Message), false, 15000);
            }
        }

        /// <summary>
        /// Asks the service to refresh this account's inventory. It makes up to 3 attempts, with no
        /// delay, while the answer reports success == false. An exception stops all remaining
        /// attempts, because the catch sits outside the loop.
        /// </summary>
        public async Task FetchInventory()
        {
            if (string.IsNullOrEmpty(drasavo_api)) return;
            try
            {
                for (var i = 0; i < 3; i++)
                {
                    var fetch_my_inventory = await DrasavoApiRequest(LinkGenerator.fetch_my_inventory_v1(drasavo_api), false, false).ReceiveJson<fetch_my_inventory>();
                    if (fetch_my_inventory.success)
                    {
                        AccountLogger.Info("FetchInventory success!");
                        return;
                    }
                    AccountLogger.Error("FetchInventory error msg: " + fetch_my_inventory.msg);
                }
            }
            catch (Exception e)
            {
                AccountLogger.Error(e, "FetchInventory");
            }
        }

        /// <summary>
        /// Sends the Steam access and refresh tokens to the service, each as the Base64 of its
        /// UTF-8 bytes, or an empty string when unset. It makes up to 3 attempts. When a failure
        /// message contains "refresh", a new access token is generated before the next attempt.
        /// Later attempts encode the access_token field again when they build the request.
        /// </summary>
        public async Task SteamToken()
        {
            if (string.IsNullOrEmpty(drasavo_api)) return;
            try
            {
                for (var i = 0; i < 3; i++)
                {
                    var steam_token_result = await DrasavoApiRequest(LinkGenerator.steam_token_v1(drasavo_api), new
                    {
                        access_token = string.IsNullOrEmpty(access_token) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(access_token)),
                        refresh_token = string.IsNullOrEmpty(refresh_token) ? "" : Convert.ToBase64String(Encoding.UTF8.GetBytes(refresh_token))
                    }, false).ReceiveJson<steam_token>();
                    if (steam_token_result.success)
                    {
                        AccountLogger.Info("SteamToken success!");
                        return;
                    }
                    else
                    {
                        AccountLogger.Error("SteamToken error msg: " + steam_token_result.msg);
                        if (steam_token_result.msg != null
                        &&
                        steam_token_result.msg.Contains("refresh"))
                        {
                            if (GenerateAccessTokenForApp())
                                AccountLogger.Info("SteamToken refresh! Wait send..");
                            else AccountLogger.Error("SteamToken error refresh!");
                        }
                        // The continue is reached on every failure, whether or not the refresh
                        // ran. The loop itself caps the attempts at 3.
                        continue;
                    }
                }
            }
            catch (Exception e)
            {
                AccountLogger.Error(e, "SteamToken");
            }
        }

        /// <summary>
        /// Runs only when the account is online and has a steamid. The Steam inventory fetch is
        /// retried up to 15 times, with no delay, but only while the fetch throws. Once an
        /// inventory arrives, both the success path and the inner catch break out, so the removal
        /// is tried once.
        /// </summary>
        public async Task CheckBagInventory()
        {
            if (status != Status.online || string.IsNullOrEmpty(steamid)) return;
            for (int i = 0; i < 15; i++)
            {
                try
                {
                    var inventory = await SteamRequest(LinkGenerator.steam_inventory(steamid), false, true, false, "", false).ReceiveJson<SteamInventory>();
                    AccountLogger.Info("CheckBagInventory return success!");
                    try
                    {
                        var edit_request = new edit_items_req();
                        foreach (var sale in Sales_All)
                        {
                            var found = false;
                            // Each sale is checked against the whole asset list, and matching is
                            // by text: item_id.ToString() against Assetid.
                            inventory.Assets.ForEach(x =>
                            {
                                if (sale.item_id.ToString() == x.Assetid)
                                {
                                    found = true;
                                }
                            });
                            // A listing whose asset id is missing from the inventory is treated as
                            // sold. It is sent with price 0 to take it off sale. Placeholder rows
                            // (item_id 0, a limit without a listing) are no listings.
                            if (!found && sale.item_id != 0)
                            {
                                edit_request.items.Add(new edit_items_req.Item
                                {
                                    item_id = sale.item_id,
                                    price = 0
                                });
                            }
                        }
                        // EditItems is called even when nothing is missing, in which case the
                        // request has an empty items list.
                        await EditItems(edit_request);
                        AccountLogger.Info("Removing saled items success!");
                        break;
                    }
                    catch (Exception e)
                    {
                        AccountLogger.Error(e, "Removing saled items! (CheckBagInventory)");
                        break;
                    }
                }
                catch (Exception e)
                {
                    AccountLogger.Error(e, "CheckBagInventory return exeption!");
                }
            }
        }

        /// <summary>
        /// Runs on the socket's callback thread and blocks there on locker until the previous
        /// message's task releases it. This handles messages one at a time, in arrival order. The
        /// release sits in finally, so a failing message does not leave the semaphore held.
        /// </summary>
        private void wsOpen_MessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            if (status != Status.online) return;
            locker.Wait();
            Task.Run(async () =>
            {
                AccountLogger.Info("Websocket_MessageReceived e:" + e.Message);
                try
                {
                    // A message is handled only when it mentions "item:sold" or contains this
                    // account's steamid. Everything else just logs Exit2.
                    if (websocket != null && !string.IsNullOrEmpty(e.Message) && (e.Message.Contains("item:sold") ||
                                                          e.Message.ToUpper().Contains(steamid)))
                    {
                        var new_sale = JsonConvert.DeserializeObject<input_sale>(e.Message);
                        // The sold item is one of this account's listings, whichever account is
                        // selected. When none has its id, selectedSale is null. The member access
                        // below then throws, and the catch logs it.
                        var selectedSale = Sales_All.FirstOrDefault(x =>
                            x.item_id.ToString() == new_sale.item.id);
                        AccountLogger.Info("Item sales success!");
                        SystemTray.Notifi(string.Format(Translator.GetText("{0} at a price of {1}"),
                                               Translator.GetText("Item sales success!"), new_sale.item.price / 1000.0), true, 15000);
                        // The sold sale is added to filter_send_l30m before the limit check,
                        // whatever its outcome.
                        SendCountControl.filter_send_l30m.Add(selectedSale);
                        // The send count goes up only while it is below 2 and the cached listing
                        // price minus 0.01 is at or under the limit. Example: drasavo_price 5.00
                        // and porog 4.995 give 4.99 <= 4.995, so the count goes from 0 to 1. With
                        // porog 4.98 it logs Exit1 instead.
                        if (selectedSale.porog_info.my_send_count < 2 && (selectedSale.price_info.drasavo_price - 0.01) <= selectedSale.porog_info.porog)
                        {
                            selectedSale.porog_info.my_send_count++;
                            AccountLogger.Info($"selectedSale.porog_info.my_send_count {selectedSale.porog_info.my_send_count}\n" +
                                $"selectedSale.price_info.steam_price {selectedSale.price_info.steam_price}\n" +
                                $"selectedSale.price_info.drasavo_price {selectedSale.price_info.drasavo_price}\n" +
                                $"selectedSale.porog_info.porog {selectedSale.porog_info.porog}\n");
                        }
                        else AccountLogger.Info("Exit1");
                    }
                    else AccountLogger.Info("Exit2");
                }
                catch (Exception ex)
                {
                    AccountLogger.Error(ex, "SendsFrontOnlySo MessageReceived");
                }
                finally
                {
                    locker.Release();
                }
            });
        }
        /// <summary>
        /// The close is reported in both the sends log and the accepts log, but only when a logger
        /// exists.
        /// </summary>
        private void wsOpen_Closed(object sender, EventArgs e)
        {
            if (AccountLogger != null)
            {
                SendsLogAdd(new Util.Log(Translator.GetText("WebSocket closed!"), AccountLogger));
                AcceptsLogAdd(new Util.Log(Translator.GetText("WebSocket closed!"), AccountLogger));
            }
        }
        /// <summary>
        /// Puts the error message in both UI logs and writes the full exception text to the account
        /// log.
        /// </summary>
        private void wsOpen_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            SendsLogAdd(new Util.Log(string.Format(Translator.GetText("WebSocket error! {0}"), e.Exception.Message), AccountLogger));
            AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("WebSocket error! {0}"), e.Exception.Message), AccountLogger));
            AccountLogger.Error("WebSocket error! " + e.Exception.ToString());
        }
        /// <summary>
        /// Waits one second on a pool thread, then sends the auth message if the socket still
        /// exists. The message carries the key, token, trade URL, proxy settings, client version
        /// and client type. autoCheck is true only when a guard account is loaded and auto_accept
        /// is set. The client type is drasavobot or zenveno, depending on sSetting.isBot.
        /// </summary>
        private void wsOpen_Opened(object sender, EventArgs e)
        {
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                if (websocket != null)
                {
                    websocket.Send(JsonConvert.SerializeObject(
                        new
                        {
                            name = "auth",
                            steamid = steamid,
                            key = drasavo_api,
                            token = string.IsNullOrEmpty(access_token) ? "" : access_token,
                            trade_url,
                            autoCheck = (steamGuardAccount != null && auto_accept),
                            proxy,
                            proxy_type = proxy_type.type_name,
                            version = new
                            {
                                Updater.version
                            },
                            type = sSetting.isBot ? "drasavobot" : "zenveno"
                        }
                    ));
                    SendsLogAdd(new Util.Log(Translator.GetText("WebSocket connected!"), AccountLogger));
                    AcceptsLogAdd(new Util.Log(Translator.GetText("WebSocket connected!"), AccountLogger));
                }
            });
        }
        /// <summary>
        /// Accepts only the pending confirmations whose Creator matches one of the given trade
        /// offer ids. It makes up to 3 attempts and returns after the first attempt that does not
        /// throw. The notification and the log report the count of matching confirmations, which
        /// can be zero.
        /// </summary>
        public void checkmobile(Action<Util.Log> LogAdd, List<string> tradeofferids)
        {
            if (steamGuardAccount == null) return;
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    var confirmations = steamGuardAccount.FetchConfirmations().Where(x => tradeofferids.Contains(x.Creator.ToString())).ToArray();
                    steamGuardAccount.AcceptMultipleConfirmations(confirmations);
                    SystemTray.Notifi(string.Format(Translator.GetText("Accept {0} trade(s) in mobile authenticator!"), confirmations.Length.ToString()), false, 15000);
                    LogAdd(new Util.Log(string.Format(Translator.GetText("Accept {0} trade(s) in mobile authenticator!"), confirmations.Length.ToString()), AccountLogger));
                }
                catch (Exception e)
                {
                    AccountLogger.Error(e);
                    LogAdd(new Util.Log(string.Format(Translator.GetText("Error: {0}"), e.Message), AccountLogger));
                    LogAdd(new Util.Log(Translator.GetText("Unable to verify a trade with the mobile authenticator.. Update session, try again!"), AccountLogger));
                    try
                    {
                        // A session refresh is tried when the error mentions WGToken, or always
                        // after the second failure (i == 1). That leaves the third attempt to run
                        // on the refreshed session. A failing refresh is logged and does not stop
                        // the retries.
                        if (e.Message.Contains("WGToken") || i == 1)
                        {
                            LogAdd(new Util.Log(Translator.GetText("Lets try to make ReLogin in mobile authenticator!"), AccountLogger));
                            Unlogin(false);
                            LogAdd(new Util.Log(string.Format(Translator.GetText("Tried refreshing the session! Status: {0}"), status), AccountLogger));
                        }
                    }
                    catch (Exception reloginex)
                    {
                        AccountLogger.Error(reloginex);
                        LogAdd(new Util.Log(string.Format(Translator.GetText("An error occurred while ReLogin! {0}"), reloginex.Message), AccountLogger));
                    }
                    continue;
                }
                return;
            }
            // Reached only when all 3 attempts threw.
            LogAdd(new Util.Log(Translator.GetText("Failed to confirm a trade with the mobile authenticator in 3 attempts! You may have problems with the mobile authenticator, try to fix them manually or contact support."), AccountLogger));
        }
        /// <summary>
        /// Has the same retry and relogin flow as the overload above, but it works on all pending
        /// confirmations. With confirm_all false they are only fetched. Either way the message
        /// reports the full count fetched as accepted.
        /// </summary>
        public void checkmobile(Action<Util.Log> LogAdd, bool confirm_all)
        {
            if (steamGuardAccount == null) return;
            for (var i = 0; i < 3; i++)
            {
                try
                {
                    var confirmations = steamGuardAccount.FetchConfirmations();
                    if (confirm_all)
                        steamGuardAccount.AcceptMultipleConfirmations(confirmations);
                    SystemTray.Notifi(string.Format(Translator.GetText("Accept {0} trade(s) in mobile authenticator!"), confirmations.Length.ToString()), false, 15000);
                    LogAdd(new Util.Log(string.Format(Translator.GetText("Accept {0} trade(s) in mobile authenticator!"), confirmations.Length.ToString()), AccountLogger));
                }
                catch (Exception e)
                {
                    AccountLogger.Error(e);
                    LogAdd(new Util.Log(string.Format(Translator.GetText("Error: {0}"), e.Message), AccountLogger));
                    LogAdd(new Util.Log(Translator.GetText("Unable to verify a trade with the mobile authenticator.. Update session, try again!"), AccountLogger));
                    try
                    {
                        if (e.Message.Contains("WGToken") || i == 1)
                        {
                            LogAdd(new Util.Log(Translator.GetText("Lets try to make ReLogin in mobile authenticator!"), AccountLogger));
                            Unlogin(false);
                            LogAdd(new Util.Log(string.Format(Translator.GetText("Tried refreshing the session! Status: {0}"), status), AccountLogger));
                        }
                    }
                    catch (Exception reloginex)
                    {
                        AccountLogger.Error(reloginex);
                        LogAdd(new Util.Log(string.Format(Translator.GetText("An error occurred while ReLogin! {0}"), reloginex.Message), AccountLogger));
                    }
                    continue;
                }
                return;
            }
            LogAdd(new Util.Log(Translator.GetText("Failed to confirm a trade with the mobile authenticator in 3 attempts! You may have problems with the mobile authenticator, try to fix them manually or contact support."), AccountLogger));
        }

        /// <summary>
        /// Needs both a trade URL and an access token, or it logs and returns. It makes up to 10
        /// attempts, each building a new socket and attaching the four handlers that do work. An
        /// attempt counts as done once Open returns without throwing. After a failure it waits 3
        /// seconds before the next one.
        /// </summary>
        public async Task wsOpen()
        {
            if (string.IsNullOrEmpty(trade_url) || string.IsNullOrEmpty(access_token))
            {
                AccountLogger.Error("wsOpen string.IsNullOrEmpty(trade_url) || string.IsNullOrEmpty(access_token)");
                return;
            }
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    websocket = new WebSocket4Net.WebSocket(LinkGenerator.drasavo_wss);
                    websocket.Opened += wsOpen_Opened;
                    websocket.Error += wsOpen_Error;
                    websocket.Closed += wsOpen_Closed;
                    websocket.MessageReceived += wsOpen_MessageReceived;
                    websocket.DataReceived += Websocket_DataReceived;
                    // Auto ping is set to every 10 seconds before Open.
                    websocket.AutoSendPingInterval = 10;
                    websocket.EnableAutoSendPing = true;
                    websocket.Open();
                    // pong_success is set to true right after Open returns.
                    pong_success = true;
                    break;
                }
                catch (Exception ex)
                {
                    await Task.Delay(3000);
                    AccountLogger.Error(ex);
                }
            }
        }

        private void Websocket_DataReceived(object sender, WebSocket4Net.DataReceivedEventArgs e)
        {
        }

        /// <summary>
        /// Runs only with accept_gifts set. It needs a steamid and a sessionid cookie, because the
        /// accept form below posts that cookie. Without them the account is set to the relogin
        /// state. The trade offers page is fetched, with up to 3 tries and 5 seconds between them.
        /// Then each listed offer is checked through the Steam Web API, and the ones that give
        /// nothing away are accepted.
        /// </summary>
        public async Task AcceptBuyedItemsFront()
        {
            if (!accept_gifts) return;
            if (string.IsNullOrEmpty(steamid) || !cookies.ContainsKey("sessionid"))
            {
                AcceptsLogAdd(new Util.Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"), AccountLogger));
                Unlogin(false);
                return;
            }
            try
            {
                string html_tradeoffers = null;
                for (int i = 0; i < 3; i++)
                {
                    try
                    {
                        html_tradeoffers = await SteamRequest("https://steamcommunity.com/profiles/" + steamid + "/tradeoffers/", false, true, false, "", false).ReceiveString();
                        AccountLogger.Info(Translator.GetText("Html /tradeoffers/ not null"));
                        break;
                    }
                    catch (Exception e)
                    {
                        SendsLogAdd(new Util.Log(Translator.GetText("Failed to connect to /tradeoffers/"), AccountLogger));
                        AccountLogger.Error(e);
                        await Task.Delay(5000);
                        continue;
                    }
                }
                // This is reached with null when all three page fetches failed.
                if (string.IsNullOrEmpty(html_tradeoffers))
                {
                    SendsLogAdd(new Util.Log(Translator.GetText("html_sent /tradeoffers/ is null"), AccountLogger));
                    return;
                }
                List<string> new_offers_id = new List<string>();
                // Collects each offer id found between the tradeofferid_ marker and the closing
                // quote, in page order.
                new_offers_id.AddRange(xNet.Html.Substrings(html_tradeoffers, "class=\"tradeoffer\" id=\"tradeofferid_", "\">", StringComparison.Ordinal));
                foreach (var offerid in new_offers_id)
                {
                    GetTradeOffer_v1_json off = null;
                    try
                    {
                        // A failed lookup skips only that offer, and the loop moves on to the next
                        // id.
                        off = await SteamApiRequest("https://api.steampowered.com/IEconService/GetTradeOffer/v1/?key=" + steam_api + "&tradeofferid=" + offerid, false, null, false).ReceiveJson<Util.GetTradeOffer_v1_json>();
                    }
                    catch (Exception e)
                    {
                        SendsLogAdd(new Util.Log(Translator.GetText("Failed to connect to SteamApi"), AccountLogger));
                        AccountLogger.Error(e);
                        continue;
                    }
                    // Trade offer state 2 is an active offer. Only offers where this account gives
                    // no items are considered.
                    if (off != null && off.response != null && off.response.offer != null && off.response.offer.trade_offer_state == 2 && off.response.offer.items_to_give == null)
                    {
                        // Since items_to_give was already checked above, the else branch runs only
                        // when the offer also has nothing to receive.
                        if (off.response.offer.items_to_give == null && off.response.offer.items_to_receive != null)
                        {
                            // The accept form carries the session id from the cookie, the offer id
                            // and the partner's account id. The call passes the offer page URL as
                            // its fifth argument.
                            var body = "sessionid=" + cookies["sessionid"].Value + "&serverid=1&tradeofferid=" + off.response.offer.tradeofferid + "&partner=" + off.response.offer.accountid_other + "&captcha=";
                            var body_html = await SteamRequest("https://steamcommunity.com/tradeoffer/" + off.response.offer.tradeofferid + "/accept", body, true, false,
                                "https://steamcommunity.com/tradeoffer/" + off.response.offer.tradeofferid + "/", false).ReceiveString();
                            // An accept counts as successful only when the response text contains
                            // "tradeid". Anything else is logged as a failed accept.
                            if (body_html.Contains("tradeid"))
                            {
                                SystemTray.Notifi(Translator.GetText("The purchased item was accepted!"), true, 15000);
                                AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} was accepted!"), off.response.offer.tradeofferid), AccountLogger));
                            }
                            else AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error when accepting an trade #{0}. No tradeid found!"), off.response.offer.tradeofferid), AccountLogger));
                        }
                        else AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("The secondary check showed that the trade #{0} doesnt fit!"), off.response.offer.tradeofferid), AccountLogger));
                    }
                }
            }
            catch (Exception e)
            {
                // Any other error, including one while posting an accept, ends the run of the
                // remaining offers. It is reported once in the accepts log.
                AcceptsLogAdd(new Util.Log(Translator.GetText("Mistake in accepting items. In case of frequent repetitions, please inform support"), AccountLogger));
                AccountLogger.Error(e);
            }
        }
    }
}
