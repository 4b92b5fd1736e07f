/*
 * Automates Steam trade offers for the account in three flows: accepting incoming offers that only
 * bring items in, sending outgoing offers for items listed by a separate service endpoint, and
 * cancelling the account's own stale sent offers. Each of the five methods first requires a
 * steamid and a sessionid cookie, and calls Unlogin(false) otherwise, because every state-changing
 * POST carries that cookie value. The three token methods share access_token. Any of them clears
 * it after a 403, CheckAccessToken and DeclineTradesAccessToken also clear it when its exp claim
 * is near, and an empty token is regenerated through GenerateAccessTokenForApp before the next
 * query.
 */
using Flurl.Http;
using Newtonsoft.Json;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using ZenveNo.Util;

namespace ZenveNo
{
    public partial class Account : ReactiveObject
    {
        #region json

        /// <summary>
        /// Accepts pending received offers, calling the Web API with the key in steam_api. An offer
        /// is accepted only if it passes two filters. The bulk list must show state 2 and no
        /// items_to_give, and a per-offer detail fetch must again show nothing to give and
        /// something to receive. Each offer gets up to three accept attempts, but only an exception
        /// triggers another attempt. A completed check or POST, successful or not, ends the
        /// attempts for that offer.
        /// </summary>
        public async Task AcceptBuyedItems()
        {
            // Nothing is fetched or accepted while accept_gifts is off.
            if (!accept_gifts) return;
            // The accept POST below reads cookies["sessionid"], which would throw on a missing
            // key. So without that cookie, or without a steamid, the account is set to relogin and
            // no request is made.
            if (string.IsNullOrEmpty(steamid) || !cookies.ContainsKey("sessionid"))
            {
                AcceptsLogAdd(new Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"),
                    AccountLogger));
                Unlogin(false);
                return;
            }

            try
            {
                // Every path out of the catch below returns, so later code runs only after a
                // successful list fetch.
                resp off = null;
                try
                {
                    // Lists received offers that are still active, deserialized by ReceiveJson
                    // into resp. Any exception from the request or the deserialization lands in
                    // the catch.
                    off = await (await SteamApiRequest(
                        "https://api.steampowered.com/IEconService/GetTradeOffers/v1/?key=" + steam_api +
                        "&get_received_offers=1&active_only=1")).ReceiveJson<resp>();
                }
                catch (Exception ex)
                {
                    // When the API list cannot be fetched, the offers page is requested through
                    // the cookie session as a follow-up.
                    AcceptsLogAdd(new Log(Translator.GetText("Failed to connect to SteamApi"), AccountLogger));
                    AccountLogger.Error(ex);

                    try
                    {
                        string html =
                            await (await SteamRequest(
                                "https://steamcommunity.com/" + account_url + "/tradeoffers/")).ReceiveString();
                        // This message depends only on the page request not throwing; the page
                        // body is not inspected.
                        AcceptsLogAdd(new Log(Translator.GetText("Fixed SteamApi"), AccountLogger));
                    }
                    catch (Exception ex2)
                    {
                        AcceptsLogAdd(new Log(
                            string.Format(Translator.GetText("Failed to fix SteamApi: {0}"), ex2.Message),
                            AccountLogger));
                        AccountLogger.Error(ex2);
                    }

                    // Returns whether or not the page fetch worked, so no offer is accepted in
                    // this run and accepting waits for the next call.
                    return;
                }

                // No received offers means nothing to do. Returning here also keeps the loops
                // below from reading a null list.
                if (off.response.trade_offers_received == null) return;
                // Removes in place every offer whose state is not 2. Decrementing i after RemoveAt
                // re-examines the element that shifted into slot i. For [A(2), B(3), C(3)], B is
                // removed at i=1, i drops to 0 and then rises to 1, where C now sits and is
                // removed too.
                for (int i = 0; i < off.response.trade_offers_received.Count; i++)
                {
                    if (off.response.trade_offers_received[i].trade_offer_state != 2)
                    {
                        off.response.trade_offers_received.RemoveAt(i);
                        i--;
                    }
                }

                if (off.response.trade_offers_received != null)
                {
                    // Drops any offer that asks for items from this account. Only a null
                    // items_to_give survives. With Newtonsoft an absent field stays null, but an
                    // empty JSON array becomes an empty list and is still dropped.
                    for (int i = 0; i < off.response.trade_offers_received.Count; i++)
                    {
                        if (off.response.trade_offers_received[i].items_to_give != null)
                        {
                            off.response.trade_offers_received.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // The count logged is the number of offers left after both filters.
                if (off.response.trade_offers_received != null && off.response.trade_offers_received.Count > 0)
                {
                    AcceptsLogAdd(new Log(
                        string.Format(Translator.GetText("To reception suited {0} trades!"),
                            off.response.trade_offers_received.Count.ToString()),
                        AccountLogger));
                }

                // i is the offer's position in the filtered list. The "trade #" shown in the logs
                // is i + 1, not the Steam offer id.
                for (int i = 0; i < off.response.trade_offers_received.Count; i++)
                {
                    // Up to three attempts per offer. The break at the end of the try leaves after
                    // the first attempt that does not throw, so only exceptions lead to another
                    // pass.
                    for (int q = 0; q < 3; q++)
                    {
                        try
                        {
                            bool accept = false;

                            // Holds the last detail response; it stays null if every fetch throws.
                            respoffer offer = null;

                            // Fetches the single offer's details up to three times and stops once
                            // a response carries a non-empty tradeofferid. A thrown request waits
                            // 500 ms before the next try, while a response without an id is
                            // retried at once.
                            for (int w = 0; w < 3; w++)
                            {
                                try
                                {
                                    offer = await (await SteamApiRequest("https://api.steampowered.com/IEconService/GetTradeOffer/v1/?key=" +
                                                                         steam_api + "&tradeofferid=" +
                                                                         off.response.trade_offers_received[i]
                                                                             .tradeofferid + "&language=en")).ReceiveJson<respoffer>();
                                    if (!string.IsNullOrEmpty(offer?.response?.offer?.tradeofferid)) { break; }
                                }
                                catch (Exception ex)
                                {
                                    await Task.Delay(500);
                                    AccountLogger.Error(ex);
                                }
                            }

                            // Rechecks with the detail data. The offer is accepted only when
                            // nothing leaves the account and items_to_receive is present. A null
                            // offer from failed fetches fails this test, because items_to_receive
                            // then reads as null as well.
                            if (offer?.response?.offer?.items_to_give == null)
                            {
                                if (offer?.response?.offer?.items_to_receive != null) { accept = true; }
                            }

                            if (accept)
                            {
                                // The form carries the session cookie value, serverid=1, the offer
                                // id, the partner's accountid_other and an empty captcha field.
                                string form = "sessionid=" + cookies["sessionid"].Value + "&serverid=1&tradeofferid=" +
                                            off.response.trade_offers_received[i].tradeofferid + "&partner=" +
                                            off.response.trade_offers_received[i].accountid_other + "&captcha=";
                                // POSTs the accept with the offer page URL as the last argument.
                                // Success is judged only by the response body containing
                                // "tradeid". Any other body takes the else branch, which logs the
                                // failure without another attempt.
                                if ((await (await SteamRequest(
                                                "https://steamcommunity.com/tradeoffer/" +
                                                off.response.trade_offers_received[i].tradeofferid + "/accept", form,
                                                true, false,
                                                "https://steamcommunity.com/tradeoffer/" +
                                                off.response.trade_offers_received[i].tradeofferid + "/")).ReceiveString())
                                    .Contains("tradeid"))
                                {
                                    SystemTray.Notifi(Translator.GetText("The purchased item was accepted!"), true,
                                        15000);
                                    AcceptsLogAdd(new Log(
                                        string.Format(Translator.GetText("Trade #{0} was accepted!"),
                                            (i + 1).ToString()), AccountLogger));
                                }
                                else
                                {
                                    AcceptsLogAdd(new Log(
                                        string.Format(
                                            Translator.GetText("Error when accepting an trade #{0}. No tradeid found!"),
                                            (i + 1).ToString()), AccountLogger));
                                }
                            }
                            else
                            {
                                // Reached when the detail check fails, including when the detail
                                // fetch never produced a response.
                                AcceptsLogAdd(new Log(
                                    string.Format(
                                        Translator.GetText("The secondary check showed that the trade #{0} doesnt fit!"),
                                        (i + 1).ToString()), AccountLogger));
                            }


                            break;
                        }
                        catch (Exception ex)
                        {
                            // Only thrown errors land here. The detail-fetch loop catches its own
                            // errors, so this mainly sees failures in building the form or sending
                            // the accept POST.
                            AccountLogger.Error(ex);
                            AcceptsLogAdd(new Log(
                                string.Format(Translator.GetText("Failed to accept the trade #{0}. (Attempt: {1} / 3 )"),
                                    (i + 1).ToString(), (q + 1).ToString()), AccountLogger));
                            // After the third failure (q == 2) the exception message is logged and
                            // FindApi is called. A false result is reported as the account being
                            // unlogined, and the loop then moves on to the next offer.
                            if (q == 2)
                            {
                                AcceptsLogAdd(new Log(
                                    string.Format(
                                        Translator.GetText("Could not accept the offer for 3 attempts. Mistake: {0}"),
                                        ex.Message), AccountLogger));
                                string buyerr;
                                if (!FindApi(out buyerr))
                                {
                                    AcceptsLogAdd(new Log(Translator.GetText("The account was unlogined!"), AccountLogger));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything outside the per-offer handling, such as a reply without a
                // response object. The run is logged instead of the exception reaching the caller.
                AcceptsLogAdd(new Log(
                    Translator.GetText("Mistake in accepting items. In case of frequent repetitions, please inform support"),
                    AccountLogger));
                AccountLogger.Error(ex);
            }
        }

        #endregion

        #region token

        /// <summary>
        /// Same acceptance flow as AcceptBuyedItems, but every Web API call authenticates with
        /// access_token instead of the key. A missing token is generated first, and a 403 on the
        /// list query clears it so a later call generates a fresh one. A failed list fetch simply
        /// ends the run, with no page request as a follow-up.
        /// </summary>
        public async Task AcceptBuyedItemsAccessToken()
        {
            if (!accept_gifts) return;
            if (string.IsNullOrEmpty(steamid) || !cookies.ContainsKey("sessionid"))
            {
                AcceptsLogAdd(new Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"),
                    AccountLogger));
                Unlogin(false);
                return;
            }

            try
            {
                // When GenerateAccessTokenForApp returns false the run stops, so no query goes out
                // with an empty token.
                if (string.IsNullOrEmpty(access_token))
                {
                    if (!GenerateAccessTokenForApp()) return;
                }

                resp off;
                try
                {
                    off = await (await SteamApiRequest(
                        "https://api.steampowered.com/IEconService/GetTradeOffers/v1/?access_token=" + access_token +
                        "&get_received_offers=1&active_only=1")).ReceiveJson<resp>();
                }
                catch (Exception ex)
                {
                    // The status is detected by searching the whole exception text for "403", so
                    // any exception whose text contains that string clears the token. Other
                    // failures keep the token and just end this run.
                    if (ex.ToString().Contains("403"))
                    {
                        access_token = null;
                        AcceptsLogAdd(new Log(Translator.GetText("AcceptBuyedItems: token cleared. need refresh"),
                            AccountLogger));
                    }

                    return;
                }

                // From here on, the filtering, retries and accept POST match AcceptBuyedItems;
                // only the detail query's authentication differs.
                if (off.response.trade_offers_received == null) return;
                for (int i = 0; i < off.response.trade_offers_received.Count; i++)
                {
                    // Keeps state 2 only; the i-- keeps the index on the element that shifted into
                    // the removed slot.
                    if (off.response.trade_offers_received[i].trade_offer_state != 2)
                    {
                        off.response.trade_offers_received.RemoveAt(i);
                        i--;
                    }
                }

                if (off.response.trade_offers_received != null)
                {
                    for (int i = 0; i < off.response.trade_offers_received.Count; i++)
                    {
                        // Drops offers with a non-null items_to_give, so an empty list is dropped
                        // too, as in the key-based flow.
                        if (off.response.trade_offers_received[i].items_to_give != null)
                        {
                            off.response.trade_offers_received.RemoveAt(i);
                            i--;
                        }
                    }
                }

                if (off.response.trade_offers_received != null && off.response.trade_offers_received.Count > 0)
                {
                    AcceptsLogAdd(new Log(
                        string.Format(Translator.GetText("To reception suited {0} trades!"),
                            off.response.trade_offers_received.Count.ToString()),
                        AccountLogger));
                }

                // Log numbers are i + 1 within the filtered list, not Steam offer ids.
                for (int i = 0; i < off.response.trade_offers_received.Count; i++)
                {
                    for (int q = 0; q < 3; q++)
                    {
                        try
                        {
                            bool accept = false;

                            respoffer offer = null;

                            // Three detail fetches, with a 500 ms pause after each one that
                            // throws; the loop stops early once a tradeofferid is present.
                            for (int w = 0; w < 3; w++)
                            {
                                try
                                {
                                    offer = await (await SteamApiRequest("https://api.steampowered.com/IEconService/GetTradeOffer/v1/?access_token=" +
                                                                         access_token + "&tradeofferid=" +
                                                                         off.response.trade_offers_received[i]
                                                                             .tradeofferid + "&language=en")).ReceiveJson<respoffer>();
                                    if (!string.IsNullOrEmpty(offer?.response?.offer?.tradeofferid)) { break; }
                                }
                                catch (Exception ex)
                                {
                                    await Task.Delay(500);
                                    AccountLogger.Error(ex);
                                }
                            }


                            // Accepts only if the detail says nothing leaves the account and
                            // items_to_receive is present; a null offer fails.
                            if (offer?.response?.offer?.items_to_give == null)
                            {
                                if (offer?.response?.offer?.items_to_receive != null) { accept = true; }
                            }


                            if (accept)
                            {
                                string form = "sessionid=" + cookies["sessionid"].Value + "&serverid=1&tradeofferid=" +
                                            off.response.trade_offers_received[i].tradeofferid + "&partner=" +
                                            off.response.trade_offers_received[i].accountid_other + "&captcha=";
                                // Success is inferred from "tradeid" in the response body; a
                                // missing marker is logged without retry.
                                if ((await (await SteamRequest(
                                                "https://steamcommunity.com/tradeoffer/" +
                                                off.response.trade_offers_received[i].tradeofferid + "/accept", form,
                                                true, false,
                                                "https://steamcommunity.com/tradeoffer/" +
                                                off.response.trade_offers_received[i].tradeofferid + "/")).ReceiveString())
                                    .Contains("tradeid"))
                                {
                                    SystemTray.Notifi(Translator.GetText("The purchased item was accepted!"), true,
                                        15000);
                                    AcceptsLogAdd(new Log(
                                        string.Format(Translator.GetText("Trade #{0} was accepted!"),
                                            (i + 1).ToString()), AccountLogger));
                                }
                                else
                                {
                                    AcceptsLogAdd(new Log(
                                        string.Format(
                                            Translator.GetText("Error when accepting an trade #{0}. No tradeid found!"),
                                            (i + 1).ToString()), AccountLogger));
                                }
                            }
                            else
                            {
                                AcceptsLogAdd(new Log(
                                    string.Format(
                                        Translator.GetText("The secondary check showed that the trade #{0} doesnt fit!"),
                                        (i + 1).ToString()), AccountLogger));
                            }


                            break;
                        }
                        catch (Exception ex)
                        {
                            // Only thrown errors retry. After the third (q == 2), FindApi is
                            // called and a false result is logged as unlogined.
                            AccountLogger.Error(ex);
                            AcceptsLogAdd(new Log(
                                string.Format(Translator.GetText("Failed to accept the trade #{0}. (Attempt: {1} / 3 )"),
                                    (i + 1).ToString(), (q + 1).ToString()), AccountLogger));
                            if (q == 2)
                            {
                                AcceptsLogAdd(new Log(
                                    string.Format(
                                        Translator.GetText("Could not accept the offer for 3 attempts. Mistake: {0}"),
                                        ex.Message), AccountLogger));
                                string buyerr;
                                if (!FindApi(out buyerr))
                                {
                                    AcceptsLogAdd(new Log(Translator.GetText("The account was unlogined!"), AccountLogger));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-offer handling, such as a reply lacking its
                // response object.
                AcceptsLogAdd(new Log(
                    Translator.GetText("Mistake in accepting items. In case of frequent repetitions, please inform support"),
                    AccountLogger));
                AccountLogger.Error(ex);
            }
        }

        /// <summary>
        /// Creates outgoing trade offers for entries returned by the ready_to_transfer_p2p
        /// endpoint, skipping any costum_id already in MasOffers. Each new entry becomes one offer
        /// that gives all its listed items and asks for nothing, posted to the community send
        /// endpoint with the session cookie. A parsed tradeofferid marks the entry in MasOffers,
        /// and with auto_accept on, checkmobile is then called with that id.
        /// </summary>
        public async Task SendSellItems()
        {
            try
            {
                // This check sits inside the try, unlike in the other methods, but has the same
                // effect: without a steamid or sessionid cookie the account is set to relogin and
                // the method returns.
                if (string.IsNullOrEmpty(steamid) || !cookies.ContainsKey("sessionid"))
                {
                    SendsLogAdd(new Log(Translator.GetText("Error when checking the readiness of the account. Relogin status set"),
                        AccountLogger));
                    Unlogin(false);
                    return;
                }

                // The request is built from steam_api through LinkGenerator and sent by
                // DrasavoApiRequest. Its success flag must be true before offers are read.
                ready_to_transfer_p2p ready_To_Transfer_P2P =
                    await (await (DrasavoApiRequest(LinkGenerator.ready_to_transfer_p2p_v1(steam_api)))).ReceiveJson<ready_to_transfer_p2p>();
                if (!ready_To_Transfer_P2P.success)
                {
                    SendsLogAdd(new Log(Translator.GetText("Error when requesting items to be sent"), AccountLogger));
                    return;
                }

                // An empty offers list ends the call early.
                if (ready_To_Transfer_P2P?.offers?.Count == 0) { return; }
                // offer_index counts only entries not yet in MasOffers, so offers created earlier
                // don't use up the per-call limit.
                int offer_index = 0;
                for (var i = 0; i < ready_To_Transfer_P2P.offers.Count; i++)
                {
                    // MasOffers holds costum_ids whose offers were created earlier. A repeat call
                    // skips them, so an entry is not sent twice while MasOffers keeps its id.
                    if (!MasOffers.Contains(ready_To_Transfer_P2P.offers[i].costum_id))
                    {
                        bool send = false;
                        // The post-increment compares the old value. New entries 1 to 26 see 0 to
                        // 25 and pass, while the 27th sees 26 and breaks, so at most 26 offers are
                        // attempted per call.
                        if (offer_index++ > 25)
                        {
                            break;
                        }

                        string json_tradeoffer = "";
                        string tradeOfferId =
                            "";
                        // version is 1 plus the item count. With 3 items the JSON starts
                        // {"newversion":true,"version":4, and so on.
                        json_tradeoffer = "{\"newversion\":true,\"version\":" + (1 + ready_To_Transfer_P2P.offers[i].items.Count) +
                            ",\"me\":{\"assets\":[";
                        // Each item becomes one asset under "me" with amount 1, appid 730,
                        // contextid "2" and its item_id as assetid, followed by a comma.
                        for (int t = 0; t < ready_To_Transfer_P2P.offers[i].items.Count; t++)
                        {
                            json_tradeoffer = json_tradeoffer + "{\"appid\":730,\"contextid\":\"2\",\"amount\":1,\"assetid\":\"" +
                                ready_To_Transfer_P2P.offers[i].items[t].item_id + "\"},";
                        }

                        // Cuts the comma left after the last asset so the array closes as valid
                        // JSON.
                        json_tradeoffer = json_tradeoffer.Substring(0, json_tradeoffer.Length - 1);
                        // Closes "me" and adds an empty "them" side, so the offer only gives items
                        // and requests none. Both sides are sent with ready false.
                        json_tradeoffer = json_tradeoffer + "],\"currency\":[],\"ready\":false},\"them\":{\"assets\":[";
                        json_tradeoffer = json_tradeoffer + "],\"currency\":[],\"ready\":false}}";
                        try
                        {
                            // The access token is cut out of the trade link, from "token=" up to
                            // the next ';'. Appending ';' first gives an end marker when the token
                            // is the last parameter, so "...&token=abc" yields "abc". Each value
                            // is URL-encoded as a form field.
                            string form = "sessionid=" + FormValue(cookies["sessionid"].Value) +
                                              "&serverid=1" +
                                              "&partner=" + FormValue(ready_To_Transfer_P2P.offers[i].for_steamid64) +
                                              "&tradeoffermessage=" + FormValue(ready_To_Transfer_P2P.offers[i].trade_message) +
                                              "&json_tradeoffer=" + FormValue(json_tradeoffer) + "&captcha=" +
                                              "&trade_offer_create_params=" + FormValue("{\"trade_offer_access_token\":\"" +
                                              xNet.Html.Substring(ready_To_Transfer_P2P.offers[i].tradelink + ";",
                                                  "token=", ";") + "\"}");
                            // Posts the form with the recipient's trade link as the last argument.
                            // A response that comes back with an error status is handled by the
                            // status branches below.
                            HttpResponseMessage resp = await SteamRequest(
                                "https://steamcommunity.com/tradeoffer/new/send", form, true, true,
                                ready_To_Transfer_P2P.offers[i].tradelink);
                            if (resp.IsSuccessStatusCode)
                            {
                                // The new offer id is cut from the body between tradeofferid":"
                                // and the next quote. A success status with an empty id still
                                // counts as not created.
                                tradeOfferId = xNet.Html.Substring(
                                    resp.Content.ReadAsStringAsync().Result, "tradeofferid\":\"", "\"");
                                if (!string.IsNullOrEmpty(tradeOfferId))
                                {
                                    SendsLogAdd(new Log(
                                        string.Format(
                                            Translator.GetText("Trade #{0} successfully created!"),
                                            ready_To_Transfer_P2P.offers[i].costum_id), AccountLogger));
                                    send = true;
                                    // costum_id is recorded only after an id was found, so an
                                    // entry that failed is tried again on the next call.
                                    MasOffers.Add(ready_To_Transfer_P2P.offers[i].costum_id);
                                    // Without auto_accept the user is asked to confirm in the
                                    // mobile authenticator, and the id is not passed on.
                                    if (!auto_accept)
                                    {
                                        SystemTray.Notifi(
                                            string.Format(
                                                Translator.GetText(
                                                    "[{0}] Required to confirm the sending in the mobile authenticator!"),
                                                DateTime.Now), true,
                                            15000);
                                    }
                                }
                                else
                                {
                                    SendsLogAdd(new Log(
                                        string.Format(Translator.GetText("Trade #{0} WAS not created! TradeOfferId not found"),
                                            ready_To_Transfer_P2P.offers[i].costum_id), AccountLogger));
                                }
                            }
                            else
                            {
                                SendsLogAdd(
                                    new Log(
                                        string.Format(
                                            Translator.GetText("Trade #{0} WAS not created! Mistake: {1}"),
                                            ready_To_Transfer_P2P.offers[i].costum_id, resp.StatusCode.ToString()), AccountLogger));
                                // For a 500 the body is inspected. If it parses as JSON with a
                                // strError field, that text is logged; otherwise the raw body is.
                                // A parse failure is swallowed, which leads to the raw-body
                                // branch.
                                if (resp.StatusCode == HttpStatusCode.InternalServerError)
                                {
                                    try
                                    {   if (!string.IsNullOrEmpty(resp.Content.ReadAsStringAsync().Result))
                                        {
                                            string error = "";
                                            try
                                            {
                                                error = JsonConvert
                                                    .DeserializeObject<dynamic>(resp.Content.ReadAsStringAsync().Result)[
                                                        "strError"];
                                            }
                                            catch
                                            {
                                                // ignored
                                            }

                                            if (!string.IsNullOrEmpty(error))
                                            {
                                                SendsLogAdd(new Log(string.Format(Translator.GetText("Error text: {0}"), error), AccountLogger));
                                            }
                                            else
                                            {
                                                SendsLogAdd(new Log(
                                                    string.Format(Translator.GetText("Response text: {0}"),
                                                        resp.Content.ReadAsStringAsync().Result), AccountLogger));
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        SendsLogAdd(new Log(
                                            string.Format(
                                                Translator.GetText("Error displaying the text of the error: {0}"),
                                                ex.Message), AccountLogger));
                                    }
                                }

                                // A 401 or 403 leads to FindApi, and when it returns false two
                                // relogin warnings are logged. The entry is not retried within
                                // this call.
                                if (resp.StatusCode == HttpStatusCode.Unauthorized ||
                                    resp.StatusCode == HttpStatusCode.Forbidden)
                                {
                                    string res;
                                    if (!FindApi(out res))
                                    {
                                        SendsLogAdd(new Log(
                                            Translator.GetText(
                                                "Requires ReLogin on steamcommunity.com!\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                            AccountLogger));
                                        SendsLogAdd(new Log(
                                            Translator.GetText(
                                                "ATTENTION! If you often see ReLogin in the logs, make sure that you have turned off all such programs. SDA and other utilities / extensions that can create their own authorization sessions for this account"),
                                            AccountLogger));
                                    }
                                }
                            }

                            // A 3000 ms pause follows every attempt, successful or not, spacing
                            // out consecutive sends.
                            await Task.Delay(3000);

                            // Only a created offer with auto_accept on is passed to checkmobile,
                            // together with SendsLogAdd and a one-element list holding the new id.
                            if (auto_accept & send) { checkmobile(SendsLogAdd, new List<string>() {tradeOfferId}); }
                        }
                        catch (Exception ex)
                        {
                            // Failures while building or sending the form are logged, and the loop
                            // continues with the next entry.
                            AccountLogger.Error(ex);
                            SendsLogAdd(
                                new Log(
                                    string.Format(Translator.GetText("Error while sending. Mistake: {0}"),
                                        ex.Message), AccountLogger));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the per-entry try, such as the endpoint request or building
                // json_tradeoffer, end the whole call and are logged here.
                AccountLogger.Error(ex);
                SendsLogAdd(
                    new Log(string.Format(Translator.GetText("Global error while sending. Mistake: {0}"), ex.Message),
                        AccountLogger));
            }
        }

        /// <summary>
        /// Validates access_token and refreshes it when needed. The token is decoded as a JWT
        /// without checking its signature. A missing exp claim, an unreadable token or fewer than
        /// two hours left each clear it. An empty token is then regenerated and tested with a
        /// GetTradeOffers query.
        /// </summary>
        public async Task CheckAccessToken()
        {
            // Unlike the accept methods, this one logs through SendsLogAdd.
            if (string.IsNullOrEmpty(steamid) || !cookies.ContainsKey("sessionid"))
            {
                SendsLogAdd(new Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"),
                    AccountLogger));
                Unlogin(false);
                return;
            }

            try
            {
                if (!string.IsNullOrEmpty(access_token))
                {
                    try
                    {
                        JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
                        JwtSecurityToken jsonToken = handler.ReadJwtToken(access_token);
                        if (jsonToken.Claims.FirstOrDefault(x => x.Type == "exp") != null)
                        {
                            // exp is converted by UnixTimeStampToDateTime and moved two hours
                            // earlier before the comparison with DateTime.UtcNow. With three hours
                            // left, exp minus two hours is still one hour ahead and the token
                            // stays. With ninety minutes left, it is thirty minutes in the past
                            // and the token is cleared.
                            if (UnixTimeStampToDateTime(Convert.ToDouble(
                                    jsonToken.Claims.FirstOrDefault(x => x.Type == "exp").Value))
                                    .AddHours(-2) < DateTime.UtcNow)
                            {
                                access_token = null;
                            }
                        }
                        else { access_token = null; }
                    }
                    catch (Exception)
                    {
                        access_token = null;
                    }
                }

                if (string.IsNullOrEmpty(access_token))
                {
                    // Stops if generation fails; access_token stays empty and the next call tries
                    // again.
                    if (!GenerateAccessTokenForApp()) return;
                }

                try
                {
                    // A sent-offers query serves as the token test. A thrown error containing
                    // "403" clears the token, and other errors leave it in place.
                    GetTradeOffers_v1_json off =
                        await (await SteamApiRequest(
                            "https://api.steampowered.com/IEconService/GetTradeOffers/v1/?access_token=" + access_token +
                            "&get_sent_offers=1&active_only=1")).ReceiveJson<GetTradeOffers_v1_json>();
                }
                catch (Exception ex)
                {
                    if (ex.ToString().Contains("403"))
                    {
                        access_token = null;
                        SendsLogAdd(new Log(
                            Translator.GetText("CheckAccessToken: access token cleared. need refresh"),
                            AccountLogger));
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from the expiry check or from token generation are logged here and not
                // rethrown.
                SendsLogAdd(new Log(
                    Translator.GetText("Mistake in CheckAccessToken. In case of frequent repetitions, please inform support"),
                    AccountLogger));
                AccountLogger.Error(ex);
            }
        }

        #endregion

        /// <summary>
        /// Cancels the account's own sent offers in state 2 or 9 that are older than ten minutes,
        /// after refreshing access_token the same way as CheckAccessToken. An offer is exempt when
        /// it matches any of the message rules below. The rest are cancelled one by one with a
        /// sessionid POST, and each failure is logged without stopping the loop.
        /// </summary>
        public async Task DeclineTradesAccessToken()
        {
            if (string.IsNullOrEmpty(steamid) || !cookies.ContainsKey("sessionid"))
            {
                SendsLogAdd(new Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"),
                    AccountLogger));
                Unlogin(false);
                return;
            }

            try
            {
                // Same expiry check as CheckAccessToken. A token with under two hours left, no exp
                // claim or an unreadable body is cleared and regenerated below.
                if (!string.IsNullOrEmpty(access_token))
                {
                    try
                    {
                        JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
                        JwtSecurityToken jsonToken = handler.ReadJwtToken(access_token);
                        if (jsonToken.Claims.FirstOrDefault(x => x.Type == "exp") != null)
                        {
                            if (UnixTimeStampToDateTime(Convert.ToDouble(
                                    jsonToken.Claims.FirstOrDefault(x => x.Type == "exp").Value))
                                    .AddHours(-2) < DateTime.UtcNow)
                            {
                                access_token = null;
                            }
                        }
                        else { access_token = null; }
                    }
                    catch (Exception)
                    {
                        access_token = null;
                    }
                }

                if (string.IsNullOrEmpty(access_token))
                {
                    if (!GenerateAccessTokenForApp()) return;
                }

                GetTradeOffers_v1_json off;
                try
                {
                    // Any failure ends the run, and a "403" in the exception text also clears the
                    // token.
                    off = await (await SteamApiRequest(
                        "https://api.steampowered.com/IEconService/GetTradeOffers/v1/?access_token=" + access_token +
                        "&get_sent_offers=1&active_only=1")).ReceiveJson<GetTradeOffers_v1_json>();
                }
                catch (Exception ex)
                {
                    if (ex.ToString().Contains("403"))
                    {
                        access_token = null;
                        SendsLogAdd(new Log(
                            Translator.GetText("CheckCancelTrades: access token cleared. need refresh"),
                            AccountLogger));
                    }

                    return;
                }

                // Checks each level of the reply, so an empty or unexpected response cancels
                // nothing.
                if (off != null && off.response != null && off.response.trade_offers_sent != null)
                {
                    for (int i = 0; i < off.response.trade_offers_sent.Count; i++)
                    {
                        // Only states 2 and 9 are considered; offers in any other state are left
                        // alone.
                        if (off.response.trade_offers_sent[i].trade_offer_state == 2 ||
                            off.response.trade_offers_sent[i].trade_offer_state == 9)
                        {
                            // Exempt: a state 2 offer that only receives items and carries a
                            // message. It must have at least one item to receive, and a null or
                            // empty list of items to give.
                            if (off.response.trade_offers_sent[i].trade_offer_state == 2 &&
                                off.response.trade_offers_sent[i].items_to_receive != null &&
                                off.response.trade_offers_sent[i].items_to_receive.Count > 0 &&
                                (off.response.trade_offers_sent[i].items_to_give == null ||
                                 off.response.trade_offers_sent[i].items_to_give.Count == 0) &&
                                !string.IsNullOrEmpty(off.response.trade_offers_sent[i].message))
                            {
                                continue;
                            }

                            // Each of these keyword checks lower-cases the message first, so
                            // "Enjoy Your Item" matches as well. A null or empty message never
                            // matches.
                            if (!string.IsNullOrEmpty(off.response.trade_offers_sent[i].message) &&
                                off.response.trade_offers_sent[i].message.ToLower().Contains("buff"))
                            {
                                continue;
                            }
                            if (!string.IsNullOrEmpty(off.response.trade_offers_sent[i].message) &&
                                off.response.trade_offers_sent[i].message.ToLower().Contains("csfloat"))
                            {
                                continue;
                            }    
                            if (!string.IsNullOrEmpty(off.response.trade_offers_sent[i].message) &&
                                off.response.trade_offers_sent[i].message.ToLower().Contains("cs.money"))
                            {
                                continue;
                            }    

                            if (!string.IsNullOrEmpty(off.response.trade_offers_sent[i].message) &&
                                off.response.trade_offers_sent[i].message.ToLower().Contains("enjoy your item"))
                            {
                                continue;
                            }

                            // The "###" marker is matched as written, with no case change.
                            if (!string.IsNullOrEmpty(off.response.trade_offers_sent[i].message) &&
                                off.response.trade_offers_sent[i].message.Contains("###"))
                            {
                                continue;
                            }
                            

                            // The age is the current UTC time minus time_created converted by
                            // UnixTimeStampToDateTime. An offer created 15 minutes ago (15 > 10)
                            // is cancelled. One exactly 10 minutes old is not, and is checked
                            // again on a later call.
                            if ((DateTime.UtcNow -
                                 UnixTimeStampToDateTime(off.response.trade_offers_sent[i].time_created)
                                ).TotalMinutes > 10)
                            {
                                try
                                {
                                    // The cancel POST needs only the session cookie value in its
                                    // form.
                                    string form = "sessionid=" + cookies["sessionid"].Value;
                                    HttpResponseMessage resp = await SteamRequest(
                                        "https://steamcommunity.com/tradeoffer/" +
                                        off.response.trade_offers_sent[i].tradeofferid + "/cancel",
                                        form, true, true);
                                    if (resp.IsSuccessStatusCode)
                                    {
                                        string html = await resp.Content.ReadAsStringAsync();
                                        // A success status alone is not enough: the body must
                                        // contain "tradeofferid", and otherwise the whole html is
                                        // logged as an error.
                                        if (html.Contains("tradeofferid"))
                                        {
                                            SendsLogAdd(
                                                new Log(
                                                    string.Format(
                                                        Translator.GetText("Trade #{0} successfully canceled!"),
                                                        off.response.trade_offers_sent[i].tradeofferid),
                                                    AccountLogger));
                                        }
                                        else
                                        {
                                            SendsLogAdd(
                                                new Log(
                                                    string.Format(
                                                        Translator.GetText("Trade #{0} error canceled! html: {1}"),
                                                        off.response.trade_offers_sent[i].tradeofferid, html),
                                                    AccountLogger));
                                        }
                                    }
                                    else
                                    {
                                        SendsLogAdd(
                                            new Log(
                                                string.Format(
                                                    Translator.GetText("Trade #{0} error canceled! StatusCode: {1}"),
                                                    off.response.trade_offers_sent[i].tradeofferid,
                                                    resp.StatusCode.ToString()),
                                                AccountLogger));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Failures are logged per offer, and the loop continues with
                                    // the next sent offer.
                                    SendsLogAdd(new Log(
                                        string.Format(
                                            Translator.GetText("Trade #{0} error canceled! Exception"),
                                            off.response.trade_offers_sent[i].tradeofferid),
                                        AccountLogger));
                                    AccountLogger.Error(ex);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything thrown outside the per-offer try is logged here rather than passed to
                // the caller.
                SendsLogAdd(new Log(
                    Translator.GetText("Mistake in cancel trades. In case of frequent repetitions, please inform support"),
                    AccountLogger));
                AccountLogger.Error(ex);
            }
        }
    }
}
