// The marketplace's buying (drasavo.com): items by name, buying one listing p2p (the buyer's
// balance pays the seller, the listing is reserved for the trade), and the items websocket
// (socket.io, EIO 3) that announces every new listing.
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace StubServer;

public class Sold
{
    public long id { get; set; }
    public Listing listing { get; set; }
    public MarketUser buyer { get; set; }
    public string partner { get; set; }
    public string token { get; set; }
    public DateTime date { get; set; } = DateTime.UtcNow;
    /// <summary>The Steam offer that carries it, once the seller sent it.</summary>
    public string tradeofferid { get; set; }
}

public static class MarketBuy
{
    static readonly List<WebSocket> itemSockets = new();

    public static void Map(WebApplication app, State state)
    {
        var v1 = app.MapGroup("/api/v1").RequireHost("drasavo.com");

        v1.MapGet("/get-items-list", (string api, string search) =>
        {
            if (state.KeyUser(api) == null) return Results.Json(new { success = false, msg = "Wrong api key" });
            var known = state.steam_prices.Keys.Concat(state.steam.SelectMany(x => x.items).Select(x => x.name)).Distinct();
            var found = known.Where(x => !string.IsNullOrEmpty(search) && x.Contains(search, StringComparison.OrdinalIgnoreCase)).Take(1).ToList();
            return Results.Json(new { success = true, items = found.Select(name => new { name }), count = found.Count });
        });

        v1.MapGet("/buy-one-p2p", (string api, long item_id, long price, string partner, string token) =>
        {
            var buyer = state.KeyUser(api);
            if (buyer == null) return Results.Json(new { success = false, msg = "Wrong api key" });
            Sold sold;
            lock (state.listings) lock (state.drasavo)
            {
                var listing = state.listings.FirstOrDefault(x => x.item_id == item_id);
                if (listing == null) return Results.Json(new { success = false, msg = "Item not found" });
                if (listing.price != price) return Results.Json(new { success = false, msg = "Price changed" });
                if (listing.steamid == buyer.steamid) return Results.Json(new { success = false, msg = "Own item" });
                if (buyer.balance < price) return Results.Json(new { success = false, msg = "Not enough balance" });
                state.listings.Remove(listing);
                buyer.balance -= price;
                state.MarketUser(listing.steamid).balance += price;
                sold = state.Sell(listing, buyer, partner, token);
            }
            return Results.Json(new { success = true, id = sold.id });
        });

        app.Map("/socket.io/", async (HttpContext context) =>
        {
            if (!context.WebSockets.IsWebSocketRequest) return Results.BadRequest();
            using var socket = await context.WebSockets.AcceptWebSocketAsync();
            await Send(socket, "0{\"sid\":\"" + Guid.NewGuid().ToString("N") + "\",\"upgrades\":[],\"pingInterval\":25000,\"pingTimeout\":60000}");
            await Send(socket, "40");
            lock (itemSockets) itemSockets.Add(socket);
            var buffer = new byte[4096];
            try
            {
                while (socket.State == WebSocketState.Open)
                {
                    var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close) break;
                    if (Encoding.UTF8.GetString(buffer, 0, received.Count) == "2")
                        lock (socket) Send(socket, "3").Wait();
                }
            }
            catch (WebSocketException) { }
            lock (itemSockets) itemSockets.Remove(socket);
            return Results.Empty;
        }).RequireHost("drasavo.com");

        state.Listed += listing => Announce("new-item", new { listing.item_id, listing.name, listing.price });
    }

    static Task Send(WebSocket socket, string text) =>
        socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

    static void Announce(string name, object data)
    {
        var text = "42" + JsonSerializer.Serialize(new object[] { name, data });
        List<WebSocket> sockets;
        lock (itemSockets) sockets = itemSockets.ToList();
        foreach (var socket in sockets)
        {
            lock (socket) Send(socket, text).Wait();
        }
    }
}
