// The Drasavo marketplace's trading API (drasavo.com/api/v1, by key): the warehouse filled from
// the user's Steam inventory, listings and their prices (thousandths of a dollar), every user's
// listings by item name (mass-info), and the user's history. Steam's inventory page too.
using System.Text.Json;

namespace StubServer;

public class Listing
{
    public long item_id { get; set; }
    public string name { get; set; }
    public long price { get; set; }
    public string steamid { get; set; }
    public string by { get; set; }
}

public static class Market
{
    public class Priced
    {
        public long item_id { get; set; }
        public long price { get; set; }
    }

    public class PricedList
    {
        public List<Priced> items { get; set; } = new();
    }

    public class MassInfoBody
    {
        public List<string> name { get; set; } = new();
    }

    public class HistoryBody
    {
        public string startDate { get; set; }
        public string endDate { get; set; }
    }

    static IResult WrongKey() => Results.Json(new { success = false, msg = "Wrong api key" });

    public static void Map(WebApplication app, State state)
    {
        // In this stub each asset's classid is its own assetid and no instanceid is sent, so every
        // item has a description of its own. Steam gives one classid to all items of a kind and
        // matches descriptions by classid and instanceid.
        app.MapGet("/inventory/{steamid}/730/2", (string steamid) =>
        {
            var account = state.steam.FirstOrDefault(x => x.steamid == steamid);
            if (account == null) return Results.NotFound();
            lock (state.steam)
                return Results.Json(new
                {
                    assets = account.items.Select(x => new { appid = 730, contextid = "2", assetid = x.assetid, classid = x.assetid, amount = "1" }),
                    descriptions = account.items.Select(x => new { classid = x.assetid, market_hash_name = x.name }),
                    success = 1
                });
        }).RequireHost("steamcommunity.com");

        var v1 = app.MapGroup("/api/v1").RequireHost("drasavo.com");

        v1.MapGet("/fetch-my-inventory", (string api) => state.KeyUser(api) == null ? WrongKey() : Results.Json(new { success = true }));

        // The warehouse: the Steam items of the user not listed now.
        v1.MapGet("/get-my-inventory", (string api) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return WrongKey();
            var items = state.Warehouse(user);
            return Results.Json(new { success = true, items = items.Select(x => new { item_id = long.Parse(x.assetid), name = x.name }), count = items.Count });
        });

        v1.MapGet("/list-items-steam", (string api) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return WrongKey();
            lock (state.listings)
                return Results.Json(new { success = true, items = state.listings.Where(x => x.steamid == user.steamid).Select(x => new { x.name, x.price, x.item_id }) });
        });

        v1.MapPost("/list-items-steam", (string api, PricedList body) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return WrongKey();
            var warehouse = state.Warehouse(user);
            var listed = new List<object>();
            var failed = new List<object>();
            foreach (var item in body.items)
            {
                var owned = warehouse.FirstOrDefault(x => x.assetid == item.item_id.ToString());
                if (owned == null || item.price <= 0)
                {
                    failed.Add(new { item.item_id, reason = owned == null ? "no item found" : "wrong price", item.price, name = owned?.name });
                    continue;
                }
                var listing = new Listing { item_id = item.item_id, name = owned.name, price = item.price, steamid = user.steamid, by = user.id };
                state.AddListing(listing);
                listed.Add(new { listing.item_id, listing.price, listing.name });
            }
            return Results.Json(new { success = true, listed, failed });
        });

        v1.MapPost("/edit-items", (string api, PricedList body) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return WrongKey();
            var updated = new List<object>();
            var failed = new List<object>();
            var removed = new List<long>();
            lock (state.listings)
                foreach (var item in body.items)
                {
                    var listing = state.listings.FirstOrDefault(x => x.item_id == item.item_id && x.steamid == user.steamid);
                    if (listing == null) failed.Add(new { item.item_id, msg = "no item found" });
                    else if (item.price <= 0)
                    {
                        state.listings.Remove(listing);
                        removed.Add(item.item_id);
                    }
                    else
                    {
                        listing.price = item.price;
                        updated.Add(new { item.item_id, item.price });
                    }
                }
            return Results.Json(new { success = true, updated, failed, removed });
        });

        v1.MapGet("/remove-all", (string api) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return WrongKey();
            int count;
            lock (state.listings) count = state.listings.RemoveAll(x => x.steamid == user.steamid);
            return count == 0 ? Results.Json(new { success = false, msg = "No items" }) : Results.Json(new { success = true, count });
        });

        // Every user's listings of each name, cheapest first.
        v1.MapPost("/mass-info", (string api, MassInfoBody body) =>
        {
            if (state.KeyUser(api) == null) return WrongKey();
            lock (state.listings)
                return Results.Json(new
                {
                    success = true,
                    // An item's lists are left out (null) when it has none: no listings, and no buy orders,
                    // which this stand-in does not keep.
                    data = body.name.Distinct().ToDictionary(name => name, name => new
                    {
                        listings = state.listings.Where(x => x.name == name).OrderBy(x => x.price).Select(x => new { x.price, x.item_id, x.name, x.by }).ToList() is { Count: > 0 } found ? found : null,
                        orders = (List<object>)null,
                        history = new List<object>(),
                        info = new { name }
                    })
                });
        });

        v1.MapGet("/search-items-by-name", (HttpContext context, string api) =>
        {
            if (state.KeyUser(api) == null) return WrongKey();
            // The program sends the names as "names=name=A&name=B&".
            var names = context.Request.Query["name"].Concat(context.Request.Query["names"].Select(x => x.StartsWith("name=") ? x[5..] : x)).ToHashSet();
            lock (state.listings)
                return Results.Json(new { success = true, items = state.listings.Where(x => names.Contains(x.name)).Select(x => new { x.name, x.price, selling = true, image = "", x.item_id }) });
        });

        v1.MapGet("/steam-prices/", (string name) =>
            Results.Json(new { success = true, items = new Dictionary<string, double> { [name] = state.steam_prices.GetValueOrDefault(name) } }));

        v1.MapPost("/user/steam-token/", (string api) => state.KeyUser(api) == null ? WrongKey() : Results.Json(new { success = true }));

        v1.MapPost("/my-history", (string api, HistoryBody body) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return WrongKey();
            // Within the days asked for, from startDate up to and including endDate (yyyy-MM-dd).
            DateTime from = DateTime.Parse(body.startDate), to = DateTime.Parse(body.endDate);
            bool InSpan(DateTime date) => date.Date >= from && date.Date <= to;
            // Trades: the user's sales and purchases; transactions: its balance transfers.
            var trades = state.sold.Where(x => (x.listing.steamid == user.steamid || x.buyer.steamid == user.steamid) && InSpan(x.date)).Select(x =>
            {
                bool bought = x.buyer.steamid == user.steamid;
                var offer = x.tradeofferid == null ? null : state.FindOffer(ulong.Parse(x.tradeofferid));
                string asset = x.listing.item_id.ToString();
                return new
                {
                    offerId = (int)x.id,
                    itemId = asset,
                    itemName = x.listing.name,
                    name = x.listing.name,
                    price = x.listing.price,
                    game = "csgo",
                    action = bought ? "buy" : "sell",
                    status = offer?.state == 3 ? 5 : offer != null ? 4 : 2,
                    date = x.date,
                    offeredYou = bought,
                    deliverItems = bought ? "" : asset,
                    receiveItems = bought ? asset : ""
                };
            }).ToList();
            var transactions = state.transfer_log.Where(x => (x.from == user.steamid || x.to == user.steamid) && InSpan(x.date)).Select(x => new
            {
                wallet = "balance",
                type = "transfer",
                status = "success",
                give_amount = x.amount,
                direction = x.from == user.steamid ? "out" : "in",
                date = x.date,
                updatedAt = x.date
            }).ToList();
            return Results.Json(new { success = true, data = new { trades, transactions } });
        });
    }
}
