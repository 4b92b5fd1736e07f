/*
 * Reprices an account's market listings in batches and loads its trade history through the
 * marketplace API. CheckAllItems walks Sales_All in windows of sSetting.setting.limit_one_req
 * items. For each window it fetches competing listings by item name, picks a price just under a
 * competitor within each item's porog_info limits, and hands the changes to EditItems. EditItems
 * sends them in pages of the same size and writes confirmed prices back into Sales_All. A price of
 * 0 written there keeps the item out of later repricing passes. GetHistory fetches a date window
 * of trades and transactions, builds display strings for them, sorts both lists newest first and
 * passes them to the UI thread.
 */
using Avalonia.Collections;
using Avalonia.Threading;
using DynamicData;
using Flurl.Http;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;
using SteamAuth;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;
using System.Security.Principal;
using System.Text;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Web;
using ZenveNo.Contexts;
using ZenveNo.SocketResponses;
using ZenveNo.Util;
using WebSocket4Net;

namespace ZenveNo
{
    public partial class Account : ReactiveObject
    {
        /// <summary>
        /// One repricing pass over every listing in Sales_All. Each window is looked up, priced and
        /// submitted before the next one starts, and per-window errors are logged without stopping
        /// the pass.
        /// </summary>
        private async Task CheckAllItems()
        {
            try
            {
                // Start of the current window; it moves forward by limit_one_req each loop, so
                // limit_one_req must be positive for the loop to end.
                var check_index = 0;

                // Sales_All.Count is read again on every pass, so the loop follows a list that
                // changes while the awaits run.
                while (check_index < Sales_All.Count)
                {
                    try
                    {


                        // Clearing check_sales stops the pass at the next window boundary; windows
                        // already submitted stay submitted.
                        if (check_sales)
                        {
                            // Distinct item names in this window that need market data; duplicates
                            // are dropped because one lookup per name serves every copy.
                            var names = new List<string>();
                            for (var i = check_index;
                                i < Math.Min(Sales_All.Count, check_index + sSetting.setting.limit_one_req);
                                i++)
                            {
                                // When edit_only_min_price_set is on, only items with a positive
                                // min_price are looked up.
                                if (sSetting.edit_only_min_price_set == false ||
                                    (Sales_All[i].porog_info != null && Sales_All[i].porog_info.min_price > 0))
                                {
                                    // Items priced 0 are skipped, as are items with neither a min
                                    // nor a max limit, since neither can be repriced.
                                    if (Sales_All[i].price != 0)
                                        if (Sales_All[i].porog_info?.min_price > 0 ||
                                            Sales_All[i].porog_info?.max_price > 0)
                                            if (names.Contains(Sales_All[i].name) == false)
                                                names.Add(Sales_All[i].name);
                                }
                            }


                            // The result is read below as a dictionary keyed by item name, each
                            // entry holding a listings collection.
                            var market_info = await MassInfo(names, 2, 1, 1, true);

                            // Failed or empty lookup: back off with a doubling delay plus 500 to
                            // 5000 random ms. From 500 the base goes 1000, 2000, 4000, 8000,
                            // 16000, 32000, and after the 32000 wait it resets to 500. The window
                            // is not priced, and check_index still advances past it.
                            if (market_info == null || market_info?.Count == 0) //not retry
                            {
                                check_timeout_retry = check_timeout_retry * 2;
                                await Task.Delay(check_timeout_retry +
                                                 random_check_timeout_retry.Next(500, 5000));
                                // Reset after the wait, so the largest base delay is actually
                                // waited once before the cycle restarts.
                                if (check_timeout_retry >= 30000)
                                    check_timeout_retry = 500;
                            }
                            else
                            {
                                // A good lookup restarts the backoff at its minimum.
                                check_timeout_retry = 500;


                                // Collects every price change for this window so that it goes out
                                // in one EditItems call.
                                var edit_request = new edit_items_req();
                                for (var i = check_index;
                                    i < Math.Min(Sales_All.Count, check_index + sSetting.setting.limit_one_req);
                                    i++)
                                {
                                    // The same filters as the lookup, so every item reaching the
                                    // pricing below had its name requested and has its limits.
                                    if (Sales_All[i].price == 0 || Sales_All[i].porog_info == null)
                                        continue;

                                    //skip items that we don't need to change
                                    if (sSetting.edit_only_min_price_set &&
                                        Sales_All[i].porog_info.min_price <= 0)
                                        continue;


                                    // Limits are stored in display units, so a positive value
                                    // means that the limit is active; 0 or less means that it is
                                    // unset.
                                    var min_limit_is_set = Sales_All[i].porog_info.min_price > 0;
                                    var max_limit_is_set = Sales_All[i].porog_info.max_price > 0;
                                    var price_chosen = false;

                                    // No competing listings (or the name is absent from the
                                    // result). With a max set the item goes to max; with only a
                                    // min it is raised to min when below it; with neither nothing
                                    // changes.
                                    if (!market_info.ContainsKey(Sales_All[i].name) ||
                                        (market_info[Sales_All[i].name].listings?.Count ?? 0) == 0)
                                    {
                                        //тут обрабатываем те предметы, по которым нет предложений другими продавцами

                                        if (max_limit_is_set)
                                        {
                                            //ставим все на макс цену
                                            if (Sales_All[i].price != Sales_All[i].porog_info.max_price)
                                                edit_request.items.Add(new edit_items_req.Item
                                                {
                                                    item_id = Sales_All[i].item_id,
                                                    price = Convert.ToInt64(Sales_All[i].porog_info.max_price * 1000)
                                                });
                                            // Marked as chosen even when the price already equals
                                            // max, so that no change is sent.
                                            price_chosen = true;
                                        }
                                        else if (min_limit_is_set)
                                        {
                                            // With only a min, a price already at or above min is
                                            // left alone instead of being lowered.
                                            if (Sales_All[i].price < Sales_All[i].porog_info.min_price)
                                            {
                                                edit_request.items.Add(new edit_items_req.Item
                                                {
                                                    item_id = Sales_All[i].item_id,
                                                    price = Convert.ToInt64(Sales_All[i].porog_info.min_price * 1000)
                                                });
                                            }

                                            price_chosen = true;
                                        }
                                    }
                                    else
                                    {
                                        // Listings are tried in the order returned, and the first
                                        // one whose undercut price fits the limits wins.
                                        var listings = market_info[Sales_All[i].name]
                                            .listings; //здесь мы работаем с предменами, по которым есть чужие предложения
                                        for (var l = 0; l < listings.Count; l++)
                                        {
                                            //пробегаемся по всем ответам
                                            var listing = listings[l];


                                            // Undercut step is proportional to the competitor's
                                            // price, e.g. their_price 20000 with sales_step 5
                                            // gives 20 * 5 = 100, then it is clamped to at least 1
                                            // and at most sales_step_max, so the target is 19900.
                                            var their_price = listing.price;

                                            //берем цену и вычитаем из нее шаг
                                            var new_price = their_price / 1000 * sSetting.setting.sales_step;
                                            // The floor of 1 guarantees an undercut even for cheap
                                            // items where the proportional step would be 0.
                                            if (new_price < 1)
                                                new_price = 1;
                                            if (new_price > sSetting.setting.sales_step_max)
                                                new_price = sSetting.setting.sales_step_max;


                                            // Min only: a listing whose undercut would fall below
                                            // min is skipped and the next one is tried.
                                            if (min_limit_is_set && !max_limit_is_set)
                                            {
                                                if (Convert.ToInt64(Sales_All[i].porog_info.min_price * 1000) >
                                                    their_price - new_price)
                                                    continue;

                                                // Sales_All stores display units while the API uses
                                                // thousandths, so the target is divided by 1000
                                                // before comparing and unchanged prices are not
                                                // resent.
                                                if (Sales_All[i].price != (their_price - new_price) / 1000d)
                                                    edit_request.items.Add(new edit_items_req.Item
                                                    {
                                                        item_id = Sales_All[i].item_id,
                                                        price = their_price - new_price
                                                    });
                                                price_chosen = true;
                                                // Stops at the first usable listing so that later
                                                // ones cannot override it.
                                                break;
                                            }

                                            // Both limits: the undercut price has to lie inside
                                            // [min, max] in thousandths.
                                            if (min_limit_is_set && max_limit_is_set)
                                            {
                                                if (Convert.ToInt64(Sales_All[i].porog_info.min_price * 1000) >
                                                    their_price - new_price ||
                                                    Convert.ToInt64(Sales_All[i].porog_info.max_price * 1000) <
                                                    their_price - new_price)
                                                    continue;

                                                if (Sales_All[i].price != (their_price - new_price) / 1000d)
                                                    edit_request.items.Add(new edit_items_req.Item
                                                    {
                                                        item_id = Sales_All[i].item_id,
                                                        price = their_price - new_price
                                                    });
                                                price_chosen = true;
                                                break;
                                            }

                                            // Max only: any undercut at or below max is accepted,
                                            // with no lower bound.
                                            if (!min_limit_is_set && max_limit_is_set)
                                            {
                                                if (Convert.ToInt64(Sales_All[i].porog_info.max_price * 1000) <
                                                    their_price - new_price)
                                                    continue;


                                                if (Sales_All[i].price != (their_price - new_price) / 1000d)
                                                    edit_request.items.Add(new edit_items_req.Item
                                                    {
                                                        item_id = Sales_All[i].item_id,
                                                        price = their_price - new_price
                                                    });
                                                price_chosen = true;
                                                break;
                                            }
                                        }

                                        // No listing gave a usable undercut, so the item falls
                                        // back to max when that is set and differs, or otherwise
                                        // to min when the price is below min.
                                        if (!price_chosen)
                                        {
                                            // When max is set and already matches, control drops
                                            // to the min check, which changes nothing unless the
                                            // price is below min.
                                            if (max_limit_is_set &&
                                                Sales_All[i].price != Sales_All[i].porog_info.max_price)
                                            {
                                                edit_request.items.Add(new edit_items_req.Item
                                                {
                                                    item_id = Sales_All[i].item_id,
                                                    price = Convert.ToInt64(Sales_All[i].porog_info.max_price *
                                                                            1000)
                                                });
                                                price_chosen = true;
                                            }
                                            else if (min_limit_is_set &&
                                                     Sales_All[i].price < Sales_All[i].porog_info.min_price)
                                            {
                                                edit_request.items.Add(new edit_items_req.Item
                                                {
                                                    item_id = Sales_All[i].item_id,
                                                    price = Convert.ToInt64(Sales_All[i].porog_info.min_price *
                                                                            1000)
                                                });
                                                price_chosen = true;
                                            }
                                        }
                                    }
                                }

                                // Called even when nothing changed; EditItems sends no request for
                                // an empty list.
                                await EditItems(edit_request);
                            }
                        }
                        else
                            return;
                    } catch (Exception e)
                    {
                        // The error is logged and check_index still advances, so one bad window
                        // does not stop the rest.
                        AccountLogger.Error(e, "CheckAllItems main for ");
                    }

                    // Windows do not overlap: each item is looked up and priced at most once per
                    // pass.
                    check_index += sSetting.setting.limit_one_req;
                }
            }
            catch (Exception e)
            {
                // Catches anything thrown outside the per-window handler, ending the pass.
                AccountLogger.Error(e, "CheckAllItems");
            }
        }
        /// <summary>
        /// Loads history only when an API key is set; the loading flag is set on the UI thread
        /// before the request.
        /// </summary>
        public async Task GetHistory()
        {
            if (string.IsNullOrEmpty(drasavo_api) == false)
            {
                try
                {
                    await Dispatcher.UIThread.InvokeAsync(() => { IsLoadingHistory = true; });
                    // Requests from 30 days before today to 2 days after, with both dates
                    // formatted yyyy-MM-dd.
                    var history = await DrasavoApiRequest(LinkGenerator.my_history_v1(drasavo_api), new
                    {
                        endDate = DateTime.Now.Date.AddDays(2).ToString("yyyy-MM-dd"),
                        startDate = DateTime.Now.Date.AddDays(-30).ToString("yyyy-MM-dd")
                    }).ReceiveJson<my_history>();

                    // API-level failure: the server message is shown in a tray notification and
                    // neither list is refreshed.
                    if (history.success == false)
                    {
                        SystemTray.Notifi(string.Format(Translator.GetText("History load error: {0}"), history.msg),
                            false, 15000);
                        return;
                    }

                    // Builds display fields on each trade before the list is handed to the UI.
                    if (history.data?.trades?.Count > 0)
                    {
                        history.data.trades.ForEach(x =>
                        {
                            // yourItemIds and itemIds take opposite sides of the trade, chosen by
                            // offeredYou: the deliver side when offered to you, the receive side
                            // otherwise.
                            x.yourItemIds = x.offeredYou ? x.deliverItems : x.receiveItems;
                            x.receiveItemsName = string.Join("<br/>",
                                new List<string>() {$"Hash name: {x.name}", $"Item id: {x.itemId}"});

                            x.itemIds = x.offeredYou ? x.receiveItems : x.deliverItems;

                            // Only the first id of a comma-separated list is kept, e.g. "11,12"
                            // becomes "11".
                            if (x.itemIds.Contains(','))
                                x.itemIds = x.itemIds.Substring(0, x.itemIds.IndexOf(','));

                            // One display line per delivered item id, joined with HTML line
                            // breaks. Every line shows the trade's single price, so multi-item
                            // trades repeat the same price.
                            x.deliverItemsI = string.Join("<br/>",
                                new List<string>(x.deliverItems.Split(',')).Select(y =>
                                {
                                    string name = null;
                                    double price = 0;
                                    // Price arrives in thousandths and is divided by 1000, then
                                    // multiplied by the selected site's exchange rate only when
                                    // translation is on and a rate exists for that site.
                                    if (sSetting.setting.enable_site_translation &&
                                        sSetting.exchange_rates.ContainsKey(sSetting.setting.SelectedSite.ToString()))
                                    {
                                        price = Convert.ToDouble(help.ToPlainString(x.price))/1000d*
                                                (double) sSetting.exchange_rates[
                                                    sSetting.setting.SelectedSite.ToString()];
                                    }
                                    else
                                    {
                                        price = Convert.ToDouble(help.ToPlainString(x.price)) / 1000d;
                                    }
                                    
                                    // Item id is HTML-encoded because the lines are joined with
                                    // HTML tags.
                                    var link = string.Format("Link: https://drasavo.com/item/{0}",
                                        HttpUtility.HtmlEncode(x.itemId));
                                    // When CheckBotListing resolves a name, the line shows the
                                    // name, price and link. Format slots 0 and 1 are passed but
                                    // not used by the format string.
                                    if (help.CheckBotListing(y,x.itemId, Warehouse_All, out name))
                                        return string.Format("Item: {2};{4};{3}", y,
                                            HttpUtility.HtmlEncode(x.itemId), HttpUtility.HtmlEncode(name),
                                            string.Format("Price: {0:0.00}{1}", price, 
                                                sSetting.setting.enable_site_translation ?
                                                    help.currencySites[sSetting.setting.SelectedSite]
                                                    : help.currencySites[Site.Russian]), link);
                                    
                                    // Without a resolved name the trade's own itemName is shown,
                                    // unencoded.
                                    return x.itemName;
                                }));
                        });
                        // Newest offers first, by descending offerId.
                        history.data.trades.Sort((a, b) => b.offerId - a.offerId);
                        await Dispatcher.UIThread.InvokeAsync(() => { RefreshHistoryList(history); });
                    }

                    if (history.data?.transactions?.Count > 0)
                    {
                        // Transactions newest first by updatedAt, independent of the trades list.
                        history.data.transactions.Sort((a, b) => b.updatedAt.CompareTo(a.updatedAt));
                        await Dispatcher.UIThread.InvokeAsync(() => { RefreshTransactionsList(history); });
                    }
                }
                catch (Exception e)
                {
                    // Request, parse or formatting errors are logged and also shown to the user.
                    AccountLogger.Error(e, "GetHistory");
                    SystemTray.Notifi(string.Format(Translator.GetText("History load error: {0}"), e.Message),
                        false, 15000);
                }
            }
        }

        /// <summary>
        /// Sends price changes in pages of limit_one_req items and mirrors the server's answer into
        /// Sales_All. Nothing happens without an API key or with an empty list.
        /// </summary>
        public async Task EditItems(edit_items_req _data)
        {

            if (!string.IsNullOrEmpty(drasavo_api) && _data.items.Count > 0)
            {
                // Page count is a ceiling division, e.g. 25 items with limit 10 gives 24 / 10 + 1
                // = 3 pages covering 0-9, 10-19 and 20-24.
                for (var i = 0;
                    i < (_data.items.Count - 1) / sSetting.setting.limit_one_req + 1;
                    i++)
                {
                    try
                    {
                        var req = new edit_items_req();
                        for (var j = i * sSetting.setting.limit_one_req;
                            j < Math.Min(_data.items.Count, i * sSetting.setting.limit_one_req + sSetting.setting.limit_one_req);
                            j++)
                        {
                            req.items.Add(_data.items[j]);
                        }

                        // Each page is its own request, so one failed page does not undo the pages
                        // already applied.
                        var answer = await DrasavoApiRequest(LinkGenerator.edit_items_v1(drasavo_api), req)
                            .ReceiveJson<edit_items>();

                        // A rejected page is logged and skipped; its items keep their local
                        // prices.
                        if (answer.success != true)
                        {
                            AccountLogger.Error(
                                $"SetPrices edit_list.success == false | msg: {answer.msg}");
                            continue;
                        }

                        // Confirmed prices come back in thousandths and are stored in display
                        // units, which the next repricing pass compares against.
                        answer.updated?.ForEach(upd_item =>
                        {
                            var found_item =
                                Sales_All.FirstOrDefault(x => x.item_id == upd_item.item_id);
                            if (found_item != null)
                            {
                                found_item.price = upd_item.price / 1000.0;
                            }
                        });

                        // Failures are logged per item. Only "no item found" changes local state;
                        // any other message leaves the price as it was.
                        answer.failed?.ForEach(upd_item =>
                        {
                            AccountLogger.Info(
                                $"SetPrices edit_list.failed -> {upd_item.item_id} msg: {upd_item.msg}");
                            
                            var found_item =
                                Sales_All.FirstOrDefault(x => x.item_id == upd_item.item_id);
                            
                            if (found_item != null)
                            {
                                // Setting the price to 0 drops the item from later repricing,
                                // since CheckAllItems skips items priced 0.
                                if (upd_item.msg == "no item found")
                                    found_item.price = 0;
                                else
                                    found_item.price = found_item.price;
                            }
                        });


                        // Removed entries are bare item ids; these items are likewise zeroed so
                        // that they are no longer repriced.
                        answer.removed?.ForEach(upd_item =>
                        {
                            var found_item =
                                Sales_All.FirstOrDefault(x => x.item_id == upd_item);
                            if (found_item != null)
                            {
                                found_item.price = 0;
                            }
                        });
                        
                    }
                    catch (Exception e)
                    {
                        // A page's error is logged and the loop moves on to the next page.
                        AccountLogger.Error(e, "SetPrices");
                    }
                }
            }
        }
    }
}
