// Trades: Steam's trade offers (steamcommunity.com tradeoffer pages, api.steampowered.com
// IEconService), which need the sender's mobile confirmation before they can be accepted and move
// the items when accepted; and the marketplace's trade socket (wssx.drasavo.com/new?uid=) that asks
// a seller for the offer of each sale and tells the buyer to accept it once it is active, with
// steam-trade and ready-to-transfer-p2p, plus the sales socket (drasavo.com/ws, item:sold).
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer;

/// <summary>
/// Imitates Steam's trade offers over the shared State: community posts send, accept, cancel and
/// decline offers, and an accept moves the items between the two accounts. The Web API lists offers
/// by key or access token. For each sale, the marketplace's trade socket asks the seller to send an
/// offer, and tells the buyer to accept it once it is active. An item:sold message also goes out on
/// the sales socket.
/// </summary>
public class Offer
{
    public ulong id { get; set; }
    public SteamAccount sender { get; set; }
    public SteamAccount receiver { get; set; }
    public List<string> assets { get; set; } = new();
    public string message { get; set; }
    /// <summary>Steam's states: 9 needs confirmation, 2 active, 3 accepted, 6 cancelled, 7 declined.</summary>
    public int state { get; set; } = 9;
    public long created { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
}

public static class Trades
{
    const ulong steamid64Base = 76561197960265728UL;
    static readonly Dictionary<string, List<WebSocket>> tradeSockets = new();
    static readonly Dictionary<string, List<WebSocket>> salesSockets = new();

    static uint AccountId(string steamid) => (uint)(ulong.Parse(steamid) - steamid64Base);

    public static void Map(WebApplication app, State state)
    {
        const string community = "steamcommunity.com";

        app.MapPost("/tradeoffer/new/send", async (HttpContext context) =>
        {
            var sender = state.CommunityUser(context);
            var form = await context.Request.ReadFormAsync();
            if (sender == null) return Results.StatusCode(401);
            if (form["sessionid"] != context.Request.Cookies["sessionid"]) return Results.StatusCode(403);
            var receiver = state.steam.FirstOrDefault(x => AccountId(x.steamid).ToString() == form["partner"] || x.steamid == form["partner"]);
            var token = JsonNode.Parse(form["trade_offer_create_params"].ToString())?["trade_offer_access_token"]?.ToString();
            if (receiver == null || receiver.trade_token == null || receiver.trade_token != token)
                return Results.Json(new { strError = "There was an error sending your trade offer (15)" }, statusCode: 500);
            var assets = JsonNode.Parse(form["json_tradeoffer"].ToString())["me"]["assets"].AsArray().Select(x => x["assetid"].ToString()).ToList();
            lock (state.steam)
                if (assets.Count == 0 || assets.Any(a => sender.items.All(i => i.assetid != a)))
                    return Results.Json(new { strError = "There was an error sending your trade offer (26)" }, statusCode: 500);
            var offer = state.NewOffer(sender, receiver, assets, form["tradeoffermessage"]);
            return Results.Json(new { tradeofferid = offer.id.ToString(), needs_mobile_confirmation = true });
        }).RequireHost(community);

        app.MapPost("/tradeoffer/{id}/{action}", async (HttpContext context, ulong id, string action) =>
        {
            var user = state.CommunityUser(context);
            var form = await context.Request.ReadFormAsync();
            if (user == null) return Results.StatusCode(401);
            if (form["sessionid"] != context.Request.Cookies["sessionid"]) return Results.StatusCode(403);
            var offer = state.FindOffer(id);
            if (offer == null) return Results.Json(new { strError = "The trade offer does not exist" }, statusCode: 500);
            lock (state.steam)
            {
                if (action == "accept" && offer.receiver == user && offer.state == 2)
                {
                    foreach (var assetid in offer.assets)
                    {
                        var item = offer.sender.items.First(x => x.assetid == assetid);
                        offer.sender.items.Remove(item);
                        offer.receiver.items.Add(item);
                    }
                    offer.state = 3;
                    // The trade id here is the offer id plus 1000000, so offer 5 gives trade
                    // 1000005; Steam numbers its trades apart from its offers.
                    return Results.Json(new { tradeid = (offer.id + 1000000).ToString() });
                }
                if ((action == "cancel" && offer.sender == user || action == "decline" && offer.receiver == user) && (offer.state == 2 || offer.state == 9))
                {
                    offer.state = action == "cancel" ? 6 : 7;
                    return Results.Json(new { tradeofferid = offer.id.ToString() });
                }
            }
            return Results.Json(new { strError = "The trade offer cannot be " + action + "ed (" + offer.state + ")" }, statusCode: 500);
        }).RequireHost(community);

        app.MapGet("/profiles/{steamid}/tradeoffers/", (HttpContext context, string steamid) =>
        {
            var user = state.CommunityUser(context);
            if (user == null || user.steamid != steamid) return Results.Redirect("https://steamcommunity.com/login/home/");
            var html = new StringBuilder("<html><body>");
            // The page holds only an empty div with the id of each active offer received; Steam's
            // page also shows each offer's partner and items.
            foreach (var offer in state.Offers(x => x.receiver == user && x.state == 2))
                html.Append($"<div class=\"tradeoffer\" id=\"tradeofferid_{offer.id}\"></div>");
            return Results.Text(html.Append("</body></html>").ToString(), "text/html");
        }).RequireHost(community);

        // The Web API answers by the account's key or by its access token.
        SteamAccount ApiUser(HttpContext context)
        {
            var key = context.Request.Query["key"].ToString();
            return !string.IsNullOrEmpty(key) ? state.steam.FirstOrDefault(x => x.api_key == key) : state.TokenOwner(context.Request.Query["access_token"]);
        }

        // Every asset is described as appid 730, context 2, whatever was sent; Steam reports each
        // asset's own appid and contextid and adds fields such as expiration_time and
        // is_our_offer.
        object Describe(Offer offer, SteamAccount me) => new
        {
            tradeofferid = offer.id.ToString(),
            accountid_other = AccountId((offer.sender == me ? offer.receiver : offer.sender).steamid),
            message = offer.message,
            trade_offer_state = offer.state,
            items_to_give = offer.sender == me ? offer.assets.Select(a => new { appid = 730, contextid = "2", assetid = a }).ToList() : null,
            items_to_receive = offer.receiver == me ? offer.assets.Select(a => new { appid = 730, contextid = "2", assetid = a }).ToList() : null,
            time_created = offer.created
        };

        var api = JsonSerializerOptionsFor();
        app.MapGet("/IEconService/GetTradeOffers/v1/", (HttpContext context) =>
        {
            var me = ApiUser(context);
            if (me == null) return Results.StatusCode(403);
            bool activeOnly = context.Request.Query["active_only"] == "1";
            bool Wanted(Offer x) => !activeOnly || x.state == 2 || x.state == 9;
            return Results.Json(new
            {
                response = new
                {
                    trade_offers_received = context.Request.Query["get_received_offers"] == "1" ? state.Offers(x => x.receiver == me && Wanted(x)).Select(x => Describe(x, me)).ToList() : null,
                    trade_offers_sent = context.Request.Query["get_sent_offers"] == "1" ? state.Offers(x => x.sender == me && Wanted(x)).Select(x => Describe(x, me)).ToList() : null
                }
            }, api);
        }).RequireHost("api.steampowered.com");

        app.MapGet("/IEconService/GetTradeOffer/v1/", (HttpContext context, ulong tradeofferid) =>
        {
            var me = ApiUser(context);
            if (me == null) return Results.StatusCode(403);
            var offer = state.FindOffer(tradeofferid);
            return Results.Json(new { response = new { offer = offer == null || (offer.sender != me && offer.receiver != me) ? null : Describe(offer, me) } }, api);
        }).RequireHost("api.steampowered.com");

        // The marketplace's side of a sale's trade.
        var v1 = app.MapGroup("/api/v1").RequireHost("drasavo.com");
        v1.MapPost("/steam-trade/", (string api, TradeReport body) =>
        {
            var seller = state.KeyUser(api);
            var sale = state.sold.FirstOrDefault(x => x.id.ToString() == body.waxid && x.listing.steamid == seller?.steamid);
            if (sale == null) return Results.Json(new { success = false, msg = "No such sale" });
            var offer = state.FindOffer(ulong.Parse(body.tradeid));
            if (offer == null || offer.receiver.steamid != sale.buyer.steamid) return Results.Json(new { success = false, msg = "No such offer" });
            sale.tradeofferid = body.tradeid;
            if (offer.state == 2) AskToAccept(sale);
            return Results.Json(new { success = true });
        });

        v1.MapGet("/ready-to-transfer-p2p", (string steam_api) =>
        {
            var seller = state.steam.FirstOrDefault(x => x.api_key == steam_api);
            if (seller == null) return Results.Json(new { success = false });
            return Results.Json(new
            {
                success = true,
                offers = state.sold.Where(x => x.listing.steamid == seller.steamid && x.tradeofferid == null).Select(x => new
                {
                    costum_id = x.id.ToString(),
                    for_steamid64 = x.buyer.steamid,
                    trade_message = "Drasavo trade " + x.id,
                    tradelink = Tradelink(x),
                    items = new[] { new { item_id = x.listing.item_id } }
                })
            });
        });

        app.Map("/new", async (HttpContext context, string uid) => await Listen(context, uid, tradeSockets, state)).RequireHost("wssx.drasavo.com");
        app.Map("/ws", async (HttpContext context) => await Listen(context, null, salesSockets, state)).RequireHost("drasavo.com");

        state.SoldItem += sale =>
        {
            AskForOffer(sale);
            Tell(salesSockets, sale.listing.steamid, new { @event = "item:sold", item = new { id = sale.listing.item_id.ToString(), price = sale.listing.price }, steamid = sale.listing.steamid });
        };
        state.OfferActive += offer =>
        {
            var sale = state.sold.FirstOrDefault(x => x.tradeofferid == offer.id.ToString());
            if (sale != null) AskToAccept(sale);
        };

        void AskForOffer(Sold sale) => Tell(tradeSockets, sale.listing.steamid, new
        {
            name = "send-trade",
            data = new
            {
                waxid = sale.id.ToString(),
                wax_id = sale.id.ToString(),
                partner = sale.partner,
                tradeoffermessage = "Drasavo trade " + sale.id,
                tradelink = Tradelink(sale),
                json_tradeoffer = new
                {
                    newversion = true,
                    version = 2,
                    me = new { assets = new[] { new { appid = 730, contextid = "2", amount = 1, assetid = sale.listing.item_id.ToString() } }, currency = new object[0], ready = false },
                    them = new { assets = new object[0], currency = new object[0], ready = false }
                }
            }
        });

        void AskToAccept(Sold sale) => Tell(tradeSockets, sale.buyer.steamid, new
        {
            name = "accept-trade",
            data = new { tradeid = sale.tradeofferid, partner = AccountId(sale.listing.steamid).ToString() }
        });

        // A seller that connects later still gets the offers it owes.
        state.TradeSocketOpened += steamid =>
        {
            foreach (var sale in state.sold.Where(x => x.listing.steamid == steamid && x.tradeofferid == null).ToList()) AskForOffer(sale);
        };
    }

    static JsonSerializerOptions JsonSerializerOptionsFor() => new() { DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull };

    static string Tradelink(Sold sale) => $"https://steamcommunity.com/tradeoffer/new/?partner={sale.partner}&token={sale.token}";

    public class TradeReport
    {
        public string waxid { get; set; }
        public string tradeid { get; set; }
    }

    static async Task<IResult> Listen(HttpContext context, string uid, Dictionary<string, List<WebSocket>> registry, State state)
    {
        if (!context.WebSockets.IsWebSocketRequest) return Results.BadRequest();
        using var socket = await context.WebSockets.AcceptWebSocketAsync();
        var buffer = new byte[16384];
        string key = uid;
        if (key != null) Register(registry, key, socket, state);
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                if (received.MessageType == WebSocketMessageType.Close) break;
                var message = JsonNode.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
                var name = message?["name"]?.ToString();
                if (name == "ping") Send(socket, JsonSerializer.Serialize(new { name = "pong" }));
                else if (name == "auth" && key == null)
                {
                    key = message["steamid"]?.ToString();
                    if (key != null) Register(registry, key, socket, state);
                }
            }
        }
        catch (WebSocketException) { }
        catch (JsonException) { }
        if (key != null) lock (registry) registry[key].Remove(socket);
        return Results.Empty;
    }

    static void Register(Dictionary<string, List<WebSocket>> registry, string key, WebSocket socket, State state)
    {
        lock (registry)
        {
            if (!registry.TryGetValue(key, out var list)) registry[key] = list = new List<WebSocket>();
            list.Add(socket);
        }
        if (registry == tradeSockets) Task.Run(() => state.OnTradeSocketOpened(key));
    }

    static void Send(WebSocket socket, string text)
    {
        lock (socket) socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
    }

    static void Tell(Dictionary<string, List<WebSocket>> registry, string steamid, object message)
    {
        List<WebSocket> sockets;
        lock (registry) sockets = registry.TryGetValue(steamid, out var list) ? list.ToList() : new List<WebSocket>();
        foreach (var socket in sockets.Where(x => x.State == WebSocketState.Open)) Send(socket, JsonSerializer.Serialize(message));
    }
}
