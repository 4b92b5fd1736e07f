/*
 * Runs one account's marketplace websocket and carries out the trade commands it sends over Steam.
 * WebsocketInit opens a socket keyed by steamid and starts a timer that calls WebsocketKeepAlive
 * every minute. Each incoming message goes through Websocket_MessageReceived, which handles one
 * message at a time under locker and branches on the message name. "send-trade" creates a Steam
 * offer and reports its ID through DrasavoApiRequest; "accept-trade" and "accept-withdraw" accept
 * an offer; "cancelTrade" cancels or declines one; "delete" forgets an ID; "pong" sets
 * pong_success. MasOffers and MasDeclinedOffers record handled IDs so repeated commands are
 * skipped, and failures go to SendsLogAdd or AcceptsLogAdd.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Controls;
using DynamicData;
using Flurl.Http;
using Flurl.Http.Configuration;
using MihaZupan;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using SteamAuth;
using ZenveNo.Util;
using WebSocket4Net;
using xNet;
using Cookie = System.Net.Cookie;
using HttpStatusCode = System.Net.HttpStatusCode;

namespace ZenveNo
{
    [DataContract]
    public partial class Account : ReactiveObject
    {
        
        #region WebSocket

        /// <summary>
        /// Attaches all four handlers before Open is called, so the events the socket raises once
        /// it opens already have a subscriber. A new timer is made on every call; the one from any
        /// earlier call has already been disposed by WebsocketClose.
        /// </summary>
        public void WebsocketInit()
        {
            // Only null is checked; with no steamid, no socket and no timer are created, and any
            // existing connection is left as it was.
            if (this.steamid == null) return;
            // Closes the previous socket and disposes its timer first, so calling this again does
            // not leave two connections or two keep-alive timers running for one account.
            WebsocketClose();
            // The steamid goes into the uid query value, which is how the server knows which
            // account the messages are for; only TLS 1.2 is offered.
            Websocket = new WebSocket("wss://wssx.drasavo.com/new?uid=" + this.steamid, sslProtocols: SslProtocols.Tls12);
            Websocket.Error += Websocket_Error;
            Websocket.MessageReceived += Websocket_MessageReceived;
            Websocket.Opened += Websocket_Opened;
            Websocket.Closed += Websocket_Closed;
            Websocket.Open();
            // Interval is in milliseconds, so 60000 fires every 60 seconds; AutoReset repeats it,
            // and Enabled starts it, with the first tick a full minute after the socket is opened.
            _websocket_check = new System.Timers.Timer();
            _websocket_check.Elapsed += (sender, e) => WebsocketKeepAlive(sender, e);
            _websocket_check.Interval = 60000;
            _websocket_check.AutoReset = true;
            _websocket_check.Enabled = true;
        }

        /// <summary>
        /// Only logs; no state changes here.
        /// </summary>
        private void Websocket_Opened(object sender, EventArgs e)
        {
            AccountLogger.Info($"Websocket_Opened");
        }

        /// <summary>
        /// Only logs; no reconnect is started from this handler.
        /// </summary>
        private void Websocket_Closed(object sender, EventArgs e)
        {
            AccountLogger.Info($"Websocket_Closed");
        }

        /// <summary>
        /// As an async void event handler, exceptions thrown here cannot reach the caller, so the
        /// whole body sits in try/catch. Every branch runs while holding locker, so a send-trade
        /// that waits through several delays holds back all later messages until it finishes.
        /// </summary>
        private async void Websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Awaited before the try so that the Release in finally runs only after the wait has
            // actually succeeded; the early returns inside the try still release it.
            await locker.WaitAsync();
            try
            {
                AccountLogger.Info($"Websocket_MessageReceived -> {e.Message}");
                // This first pass only reads the name; each branch deserializes the same text
                // again into its own message type to get its data.
                var json = JsonConvert.DeserializeObject<WssMsg>(e.Message); 
                // Holds the offer ID from the attempt that got one, so checkmobile can be given
                // exactly that offer after the loop.
                string sentTradeOfferId = null;
                if (json.name == "pong")
                {
                    pong_success = true;
                } else if (json.name == "send-trade")
                {
                    // The form needs the sessionid cookie and the account needs a steamid; without
                    // either, the account is logged out and the message dropped, while finally
                    // still frees the lock.
                    if (string.IsNullOrEmpty(this.steamid) || (!this.cookies.ContainsKey("sessionid")))
                    {
                        SendsLogAdd(new Util.Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"), AccountLogger));
                        Unlogin();
                        return;   
                    }
                    // A message with no data or no waxid is dropped here without a log entry.
                    var json_send_trade = JsonConvert.DeserializeObject<Send_trade>(e.Message);
                    if (string.IsNullOrEmpty(json_send_trade?.data?.waxid)) return;
                    
                    // Because messages are serialized by locker, a duplicate that arrives during
                    // the retries of the first one runs only after its waxid has been added, and
                    // so stops here.
                    if (MasOffers.Contains(json_send_trade.data.waxid)) return; //Если список уже содержит эту продажу, то выходим из обработчика
                    
                    // Ends true only when the marketplace took the report and the offer gives
                    // items away, and it controls the notification and checkmobile below.
                    bool success = false;
                    // Set once the marketplace has accepted an offer ID for this waxid.
                    bool reported = false;
                    // A reported attempt breaks out before the 5 s pause. Each retry posts a new
                    // offer to Steam, even when an earlier attempt already got an offer ID but
                    // could not report it.
                    for (int i = 0; i < 3; i++) //Три попытки создать обмен. 
                    {
                        // Reset at the top of each attempt so a value from an earlier attempt
                        // cannot carry over.
                        success = false;
                        string TradeOfferId = "";
                        // Each part is URL-encoded by FormValue; json_tradeoffer is reserialized
                        // from the parsed object. The access token is the trade-link text between
                        // "token=" and ";", and appending ";" gives a token at the very end an end
                        // marker, so "...&token=AbC" becomes "...&token=AbC;" and yields AbC.
                        string form = "sessionid=" + FormValue(cookies["sessionid"].Value) + "&serverid=1&partner=" + FormValue(json_send_trade.data.partner) + "&tradeoffermessage=" + FormValue(json_send_trade.data.tradeoffermessage) + "&json_tradeoffer=" + FormValue(JsonConvert.SerializeObject(json_send_trade.data.json_tradeoffer)) +
                                    "&captcha=&trade_offer_create_params=" + FormValue(JsonConvert.SerializeObject(new { trade_offer_access_token = (json_send_trade.data.tradelink + ";").Substring("token=", ";") }));
                        // Posts the offer to Steam with the session cookies; the trade link is
                        // passed as the last argument.
                        var response = await SteamRequest("https://steamcommunity.com/tradeoffer/new/send", form,true,true,json_send_trade.data.tradelink);

                        // Any non-2xx status goes to the error branch below, which logs it and
                        // lets the loop try again after 5 s.
                        if (response.IsSuccessStatusCode)
                        {
                            // Takes the text between tradeofferid":" and the next quote in the
                            // body; when that is empty, the attempt counts as failed even with a
                            // success status.
                            TradeOfferId = response.Content.ReadAsStringAsync().Result.Substring("tradeofferid\":\"", "\"");
                            if (!string.IsNullOrEmpty(TradeOfferId))
                            {
                                // Kept even if reporting later fails, so it always names the
                                // newest offer Steam created in this message.
                                sentTradeOfferId = TradeOfferId;
                                SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} successfully created!"), json_send_trade.data.wax_id),AccountLogger));
                                // Added as soon as Steam returns an ID, before reporting, so later
                                // duplicates of this waxid are skipped even if no report gets
                                // through.
                                MasOffers.Add(json_send_trade.data.waxid);
                                // Up to five reports of the same offer ID, 3 s apart after each
                                // failure, so at most about 15 s plus request time before giving
                                // up. An exception from the report call is not caught here; it
                                // ends the whole message in the outer catch.
                                for (var j = 0; j < 5; j++) //5 попыток отправить данные в Drasavo
                                {
                                    // Sends the waxid together with the new Steam offer ID so the
                                    // marketplace can link its sale to that offer; the JSON reply
                                    // gives success and msg.
                                    steam_trade tradeResponse = await DrasavoApiRequest(LinkGenerator.steam_trade_v1(drasavo_api),
                                        new steam_trade_req()
                                        {
                                            waxid = json_send_trade.data.waxid,
                                            tradeid = TradeOfferId
                                        }).ReceiveJson<steam_trade>();
                                    // A refusal is logged with the marketplace's msg, and the loop
                                    // tries again after the delay.
                                    if (!tradeResponse.success) 
                                        SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} error: {1}"), json_send_trade.data.wax_id + " -> " + TradeOfferId, tradeResponse.msg), AccountLogger));
                                    // When me.assets is empty, success stays false even after the
                                    // marketplace accepts the report, so no confirmation is
                                    // requested; the accepted report still ends the outer loop.
                                    if (tradeResponse.success)
                                    {
                                        //Предметы отправлены, выходим из цикла (j)
                                        if (json_send_trade.data.json_tradeoffer.me.assets.Count > 0) //Проверка на комиссию.
                                            success = true;
                                        else success = false;
                                        // Ends the report loop and, through the check after it,
                                        // the three-attempt loop as well.
                                        reported = true;
                                        break;
                                    }
                                    await Task.Delay(3000); //Если цикл дошел до этого места, то скорее всего не было get_ids_from_link (один из раз бывает), повторим еще попытку отправки.
                                }
                                // When all five reports fail, control falls through to the 5 s
                                // pause and the next attempt creates another Steam offer.
                                if (reported) break; //Выходим из цикла отправки (i)
                            }
                            else SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} WAS not created! TradeOfferId not found"), json_send_trade.data.waxid), AccountLogger));
                        }
                        else
                        {
                            // The status name is logged for every failure before the specific
                            // cases below add detail.
                            SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} WAS not created! Mistake: {1}"), json_send_trade.data.waxid, response.StatusCode.ToString()), AccountLogger));
                            // On a 500, Steam's body may carry an strError text, so the body is
                            // read to show why the offer failed.
                            if (response.StatusCode==HttpStatusCode.InternalServerError)
                            {
                                try
                                {
                                    // Read as raw bytes and passed to
                                    // UnzipGzipResponseToUTF8String rather than read as a string;
                                    // an exception while reading or converting is caught below and
                                    // logged.
                                    var ResponseError = await response.Content.ReadAsByteArrayAsync();
                                    string ResponseErrorString = UnzipGzipResponseToUTF8String(ResponseError);
                                    if (!string.IsNullOrEmpty(ResponseErrorString))
                                    {
                                        string errText = "";
                                        try
                                        {
                                            // If the body is not JSON the exception is swallowed;
                                            // if strError is absent the value is null; in both
                                            // cases the raw body is logged instead.
                                            errText = JsonConvert.DeserializeObject<dynamic>(ResponseErrorString)["strError"];
                                        }
                                        catch
                                        {
                                        }
                                        if (!string.IsNullOrEmpty(errText))
                                        {
                                            SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Error text: {0}"),errText),
                                                AccountLogger));
                                        } else SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Response text: {0}"),ResponseErrorString),
                                            AccountLogger));
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // Logs only the failure to show the error; the attempt still
                                    // goes on to the 5 s pause.
                                    SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Error displaying the text of the error: {0}"), exception.Message), AccountLogger));
                                }
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized ||
                                response.StatusCode == HttpStatusCode.Forbidden)
                            {
                                // FindApi decides the reaction. If it fails, two advice lines are
                                // logged but the account stays logged in. If it succeeds, a 401
                                // logs out, and a 403 adds nothing beyond the status line.
                                string api_key;
                                if (!FindApi(out api_key))
                                {
                                    SendsLogAdd(new Util.Log(
                                        Translator.GetText("Requires ReLogin on steamcommunity.com!\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                        AccountLogger));
                                    SendsLogAdd(new Util.Log(
                                        Translator.GetText("ATTENTION! If you often see ReLogin in the logs, make sure that you have turned off all such programs. SDA and other utilities / extensions that can create their own authorization sessions for this account"),
                                        AccountLogger));
                                }
                                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    SendsLogAdd(new Util.Log(
                                        Translator.GetText("Requires ReLogin on steamcommunity.com! (Unauthorized)\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                        AccountLogger));
                                    // Logs the account out; the loop still runs its remaining
                                    // attempts, which then post with the same form values.
                                    Unlogin();
                                }
                            }
                        }
                        // Every attempt not ended by a break waits here, so three failures take at
                        // least 15 s while holding the lock.
                        await Task.Delay(5000); //Если цикл дошел до этого места, то не сработал break или continue => попытка отправки не была успешной, получилось отловить SDA. 
                    }

                    // Without auto_accept the user is told to confirm in the mobile authenticator;
                    // a commission offer with no own assets never gets here, because success stays
                    // false.
                    if (!auto_accept && success)
                        SystemTray.Notifi(string.Format(Translator.GetText("[{0}] Required to confirm the sending in the mobile authenticator!"), DateTime.Now), true, 15000); //max delay 15 sec
                    // Runs in every case, even after all attempts fail, and it delays the next
                    // queued message by 3 s.
                    await Task.Delay(3000);
                    if (auto_accept && success)
                    {
                        // Passes only this message's offer ID, with SendsLogAdd as the log target
                        // for the confirmation step.
                        checkmobile(SendsLogAdd,new List<string>(){sentTradeOfferId});
                    }
                }
                else if (json.name == "delete")
                {
                    // Removing the value lets the same waxid or trade ID be handled again if it is
                    // sent later.
                    var json_delete = JsonConvert.DeserializeObject<Delete_trade>(e.Message);
                    if (string.IsNullOrEmpty(json_delete?.data?.value)) return;
                    MasOffers.Remove(json_delete.data.value);
                }
                else if (json.name == "accept-trade")
                {
                    // Same readiness rule as for sending, but the message goes to the accepts log.
                    if (string.IsNullOrEmpty(this.steamid) || (!this.cookies.ContainsKey("sessionid")))
                    {
                        AcceptsLogAdd(new Util.Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"), AccountLogger));
                        Unlogin();
                        return;   
                    }
                    var a_json = JsonConvert.DeserializeObject<Accept_trade>(e.Message);
                    // MasOffers holds waxids and accepted trade IDs together; the trade ID is
                    // turned into its string form before the lookup.
                    if (MasOffers.Contains(a_json.data.tradeid.ToString())) return; //Если список уже содержит эту покупку, то выходим из обработчика
                    // Only controls the tray notification in this branch; unlike send-trade, no
                    // confirmation step follows.
                    bool success = false;
                    // Only sessionid, tradeofferid and partner are sent; each is URL-encoded.
                    string form = "sessionid=" + FormValue(cookies["sessionid"].Value) + "&serverid=1&tradeofferid=" +
                         FormValue(a_json.data.tradeid) + "&partner=" + FormValue(a_json.data.partner) + "&captcha=";
                    // The trade ID is escaped for the URL path; the offer page URL is passed as
                    // the last argument.
                    var acc = await SteamRequest(
                        "https://steamcommunity.com/tradeoffer/" + Uri.EscapeDataString(a_json.data.tradeid.ToString()) + "/accept", form,true,true,
                        "https://steamcommunity.com/tradeoffer/" + Uri.EscapeDataString(a_json.data.tradeid.ToString()) + "/"); 
                    if (acc.IsSuccessStatusCode)
                    {
                        // The body is checked only for the text "tradeid"; any success body
                        // without it counts as a failed accept.
                        if (acc.Content.ReadAsStringAsync().Result.Contains("tradeid"))
                        {
                            // Recorded only after Steam confirms, so a failed accept can be tried
                            // again by a later message with the same ID.
                            MasOffers.Add(a_json.data.tradeid.ToString());
                            AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} was accepted!"),a_json.data.tradeid.ToString()),AccountLogger));
                            success = true;
                            // With auto_accept on, nothing is shown and no confirmation is
                            // requested from here.
                            if (!auto_accept)
                            {
                                if (success)
                                    SystemTray.Notifi(string.Format(Translator.GetText("[{0}] Required to confirm the sending in the mobile authenticator!"), DateTime.Now)); //max delay 15 sec
                            }
                        }
                        else
                        {
                            AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error when accepting an trade #{0}. No tradeid found!"),a_json.data.tradeid.ToString()),AccountLogger));
                        }
                    }
                    else
                    {
                        // Logged with the status name; MasOffers is left as it was, so a repeat of
                        // the command is tried again.
                        AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} WAS not accepted! Mistake: {1}"), a_json.data.tradeid, acc.StatusCode.ToString()), AccountLogger));
                        // Unlike the send branch, the body is read as a plain string here, with no
                        // gzip step.
                        if (acc.StatusCode==HttpStatusCode.InternalServerError)
                        {
                            try
                            {
                                // The body is read again for each use through .Result.
                                if (!string.IsNullOrEmpty(acc.Content.ReadAsStringAsync().Result))
                                {
                                    string errText = "";
                                    try
                                    {
                                        // A body that is not JSON is ignored here and then logged
                                        // as raw text.
                                        errText = JsonConvert.DeserializeObject<dynamic>(acc.Content.ReadAsStringAsync().Result)["strError"];
                                    }
                                    catch
                                    {
                                    }
                                    if (!string.IsNullOrEmpty(errText))
                                    {
                                        AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error text: {0}"),errText),
                                            AccountLogger));
                                    } else AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Response text: {0}"),acc.Content.ReadAsStringAsync().Result),
                                        AccountLogger));
                                }
                            }
                            catch (Exception exception)
                            {
                                // Only the failure to show the error text is logged; the accept
                                // has already failed.
                                AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error displaying the text of the error: {0}"), exception.Message), AccountLogger));
                            }
                        }
                        else if (acc.StatusCode == HttpStatusCode.Unauthorized ||
                                 acc.StatusCode == HttpStatusCode.Forbidden)
                        {
                            string api_key;
                            // Same rule as for sending: a failed FindApi gives advice only, and
                            // only a 401 with a working FindApi logs the account out.
                            if (!FindApi(out api_key))
                            {
                                AcceptsLogAdd(new Util.Log(
                                    Translator.GetText("Requires ReLogin on steamcommunity.com!\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                    AccountLogger));
                                AcceptsLogAdd(new Util.Log(
                                    Translator.GetText("ATTENTION! If you often see ReLogin in the logs, make sure that you have turned off all such programs. SDA and other utilities / extensions that can create their own authorization sessions for this account"),
                                    AccountLogger));
                            }
                            else if (acc.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                AcceptsLogAdd(new Util.Log(
                                    Translator.GetText("Requires ReLogin on steamcommunity.com! (Unauthorized)\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                    AccountLogger));
                                // Logs the account out after a 401 while FindApi still succeeds.
                                Unlogin();
                            }
                        }
                    }
                    // Keeps the lock for 3 s after every accept, successful or not, before the
                    // next message is handled.
                    await Task.Delay(3000);
                }
                else if (json.name == "accept-withdraw")
                {
                    // Same flow as accept-trade, except that success always shows a notice,
                    // whatever auto_accept is, and no pause follows.
                    if (string.IsNullOrEmpty(this.steamid) || (!this.cookies.ContainsKey("sessionid")))
                    {
                        AcceptsLogAdd(new Util.Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"), AccountLogger));
                        Unlogin();
                        return;   
                    }
                    var a_json = JsonConvert.DeserializeObject<Accept_trade>(e.Message);
                    // Uses the same MasOffers set, so an ID already accepted by either branch is
                    // skipped.
                    if (MasOffers.Contains(a_json.data.tradeid.ToString())) return; //Если список уже содержит эту покупку, то выходим из обработчика
                    string form = "sessionid=" + FormValue(cookies["sessionid"].Value) + "&serverid=1&tradeofferid=" +
                         FormValue(a_json.data.tradeid) + "&partner=" + FormValue(a_json.data.partner) + "&captcha=";
                    // Same URL, form and escaping as accept-trade.
                    var acc = await SteamRequest(
                        "https://steamcommunity.com/tradeoffer/" + Uri.EscapeDataString(a_json.data.tradeid.ToString()) + "/accept", form,true,true,
                        "https://steamcommunity.com/tradeoffer/" + Uri.EscapeDataString(a_json.data.tradeid.ToString()) + "/"); 
                    if (acc.IsSuccessStatusCode)
                    {
                        // As in accept-trade, success means the body contains "tradeid".
                        if (acc.Content.ReadAsStringAsync().Result.Contains("tradeid"))
                        {
                            MasOffers.Add(a_json.data.tradeid.ToString());
                            AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} was accepted!"),a_json.data.tradeid.ToString()),AccountLogger));
                            // Shown whether or not auto_accept is set.
                            SystemTray.Notifi(Translator.GetText("The purchased item was accepted!"));
                        }
                        else
                        {
                            AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error when accepting an trade #{0}. No tradeid found!"),a_json.data.tradeid.ToString()),AccountLogger));
                        }
                    }
                    else
                    {
                        // Logged with the status name; the ID is not recorded, so a repeat of the
                        // command is tried again.
                        AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} WAS not accepted! Mistake: {1}"), a_json.data.tradeid, acc.StatusCode.ToString()), AccountLogger));
                        if (acc.StatusCode==HttpStatusCode.InternalServerError)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(acc.Content.ReadAsStringAsync().Result))
                                {
                                    string errText = "";
                                    try
                                    {
                                        // A body that is not JSON is ignored and then logged as
                                        // raw text.
                                        errText = JsonConvert.DeserializeObject<dynamic>(acc.Content.ReadAsStringAsync().Result)["strError"];
                                    }
                                    catch
                                    {
                                    }
                                    if (!string.IsNullOrEmpty(errText))
                                    {
                                        AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error text: {0}"),errText),
                                            AccountLogger));
                                    } else AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Response text: {0}"),acc.Content.ReadAsStringAsync().Result),
                                        AccountLogger));
                                }
                            }
                            catch (Exception exception)
                            {
                                AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error displaying the text of the error: {0}"), exception.Message), AccountLogger));
                            }
                        }
                        else if (acc.StatusCode == HttpStatusCode.Unauthorized ||
                                 acc.StatusCode == HttpStatusCode.Forbidden)
                        {
                            string api_key;
                            // Same rule: a failed FindApi gives advice only; a 401 with a working
                            // FindApi logs the account out.
                            if (!FindApi(out api_key))
                            {
                                AcceptsLogAdd(new Util.Log(
                                    Translator.GetText("Requires ReLogin on steamcommunity.com!\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                    AccountLogger));
                                AcceptsLogAdd(new Util.Log(
                                    Translator.GetText("ATTENTION! If you often see ReLogin in the logs, make sure that you have turned off all such programs. SDA and other utilities / extensions that can create their own authorization sessions for this account"),
                                    AccountLogger));
                            }
                            else if (acc.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                AcceptsLogAdd(new Util.Log(
                                    Translator.GetText("Requires ReLogin on steamcommunity.com! (Unauthorized)\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                    AccountLogger));
                                Unlogin();
                            }
                        }
                    }
                }
                else if (json.name == "cancelTrade")
                {
                    // A cancel needs the sessionid cookie too; results are written to the sends
                    // log.
                    if (string.IsNullOrEmpty(this.steamid) || (!this.cookies.ContainsKey("sessionid")))
                    {
                        SendsLogAdd(new Util.Log(Translator.GetText("Error when checking the readiness of the account. ReLogin status set"), AccountLogger));
                        Unlogin();
                        return;   
                    }
                    var c_json = JsonConvert.DeserializeObject<Cancel_Trade>(e.Message);
                    // Both fields are required because together they form the dedup key and the
                    // seller ID picks the endpoint.
                    if (c_json.data == null || string.IsNullOrEmpty(c_json.data.trade_id) ||
                        string.IsNullOrEmpty(c_json.data.seller_steamid))
                    {
                        SendsLogAdd(new Util.Log(Translator.GetText("Error when cancel trade. trade_id or seller_steamid is empty."), AccountLogger));
                        return;
                    }
                    // The key joins both IDs, so trade "123" with seller "456" is stored as
                    // "123_456"; the same trade ID with another seller is treated as a different
                    // cancel.
                    if (MasDeclinedOffers.Contains(c_json.data.trade_id + "_" + c_json.data.seller_steamid)) return;
                    string form = "sessionid=" + FormValue(cookies["sessionid"].Value);
                    // If this account is the seller it cancels its own offer, otherwise it
                    // declines one sent to it; an empty string is passed as the last argument.
                    var response = await SteamRequest(
                        "https://steamcommunity.com/tradeoffer/" + Uri.EscapeDataString(c_json.data.trade_id) + "/" + (steamid == c_json.data.seller_steamid ? "cancel" : "decline"), form,true,true,"");
                    if (response.IsSuccessStatusCode)
                    {
                        // Success means the body contains "tradeofferid"; only then is the key
                        // recorded so repeats are skipped.
                        if (response.Content.ReadAsStringAsync().Result.Contains("tradeofferid"))
                        {
                            MasDeclinedOffers.Add(c_json.data.trade_id + "_" + c_json.data.seller_steamid);
                            SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} was canceled!"),c_json.data.trade_id.ToString()),AccountLogger));
                        }
                        else
                        {
                            SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Error when cancel an trade #{0}. No tradeid found!"), c_json.data.trade_id.ToString()), AccountLogger));
                        }
                    }
                    else
                    {
                        // On a status error the key stays unrecorded, so the same cancel can be
                        // tried again.
                        SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Trade #{0} WAS not canceled! Mistake: {1}"), c_json.data.trade_id, response.StatusCode.ToString()), AccountLogger));
                        if (response.StatusCode==HttpStatusCode.InternalServerError)
                        {
                            try
                            {
                                if (!string.IsNullOrEmpty(response.Content.ReadAsStringAsync().Result))
                                {
                                    string errText = "";
                                    try
                                    {
                                        // A body that is not JSON is ignored and then logged as
                                        // raw text.
                                        errText = JsonConvert.DeserializeObject<dynamic>(response.Content.ReadAsStringAsync().Result)["strError"];
                                    }
                                    catch
                                    {
                                    }
                                    if (!string.IsNullOrEmpty(errText))
                                    {
                                        SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Error text: {0}"),errText),
                                            AccountLogger));
                                    } else SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Response text: {0}"),response.Content.ReadAsStringAsync().Result),
                                        AccountLogger));
                                }
                            }
                            catch (Exception exception)
                            {
                                SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Error displaying the text of the error: {0}"), exception.Message), AccountLogger));
                            }
                        }
                        else if (response.StatusCode == HttpStatusCode.Unauthorized ||
                                 response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            string api_key;
                            // Same rule as the other branches: a failed FindApi gives advice only;
                            // a 401 with a working FindApi logs the account out.
                            if (!FindApi(out api_key))
                            {
                                SendsLogAdd(new Util.Log(
                                    Translator.GetText("Requires ReLogin on steamcommunity.com!\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                    AccountLogger));
                                SendsLogAdd(new Util.Log(
                                    Translator.GetText("ATTENTION! If you often see ReLogin in the logs, make sure that you have turned off all such programs. SDA and other utilities / extensions that can create their own authorization sessions for this account"),
                                    AccountLogger));
                            }
                            else if (response.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                SendsLogAdd(new Util.Log(
                                    Translator.GetText("Requires ReLogin on steamcommunity.com! (Unauthorized)\nIf this error occurs often, check whether you are logged in to steam from a different IP address (steam breaks the session when logging in from different addresses)"),
                                    AccountLogger));
                                Unlogin();
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Written to both logs because the exception may come from any branch, including a
                // failed parse or report call.
                AcceptsLogAdd(new Util.Log(string.Format(Translator.GetText("Error when working on websocket: {0}"),exception.Message),AccountLogger));
                SendsLogAdd(new Util.Log(string.Format(Translator.GetText("Error when working on websocket: {0}"),exception.Message),AccountLogger));
                // The full exception goes to the account log; the shorter logs above show only its
                // message.
                AccountLogger.Error(exception);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the next queued message can
                // start.
                locker.Release();
            }
        }

        /// <summary>
        /// Only logs; the socket is neither closed nor reopened here.
        /// </summary>
        private void Websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {
            AccountLogger.Info($"Websocket_Error -> {e.Exception?.Message}");
        }

        /// <summary>
        /// Clearing the field lets WebsocketInit and later calls see that no socket is open; its
        /// keep-alive timer stops with it. Calling it when nothing is open does nothing.
        /// </summary>
        public void WebsocketClose()
        {
            // The timer field is disposed but not cleared, so calling this again disposes the same
            // timer once more.
            _websocket_check?.Dispose();
            if (Websocket != null)
            {
                // Closed before the field is cleared; the handlers stay attached to the old
                // object.
                Websocket.Close();
                Websocket = null;
            }
        }

        /// <summary>
        /// A null value becomes an empty string; anything else is ToString'd and URL-encoded, so "a
        /// b&amp;c" becomes "a+b%26c".
        /// </summary>
        private static string FormValue(object value)
        {
            return WebUtility.UrlEncode(value?.ToString() ?? "");
        }
        #endregion

    }
}
