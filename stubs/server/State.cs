// The stand-in server's state: what stubs/seed.json seeds, kept in memory.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace StubServer;

public class SteamItem
{
    public string assetid { get; set; }
    public string name { get; set; }
}

public class SteamAccount
{
    public string login { get; set; }
    public string password { get; set; }
    public string steamid { get; set; }
    public string shared_secret { get; set; }
    public string identity_secret { get; set; }
    public List<SteamItem> items { get; set; } = new();
    /// <summary>The Web API key, once registered on the dev/apikey page.</summary>
    public string api_key { get; set; }
    /// <summary>The trade link token others need to send this account offers.</summary>
    public string trade_token { get; set; }
}

public class MarketUser
{
    public string id { get; set; }
    public string steamid { get; set; }
    /// <summary>Thousandths of a dollar.</summary>
    public long balance { get; set; }
    public string key { get; set; }
    public string steam_api { get; set; }
    public string tradelink { get; set; }
    public string referred_by { get; set; }
}

public class State
{
    public List<SteamAccount> steam { get; set; } = new();
    public List<MarketUser> drasavo { get; set; } = new();
    public Dictionary<string, decimal> currencies { get; set; } = new();
    public Dictionary<string, double> steam_prices { get; set; } = new();
    public Dictionary<string, double> buff_prices { get; set; } = new();

    /// <summary>The version the vendor offers, and the folder its archive is made from.</summary>
    public string latest_version { get; set; } = "1.0.1.0";
    public string update_folder { get; set; }

    /// <summary>Transfer sums the vendor was told of, per username.</summary>
    public Dictionary<string, long> transfers { get; } = new();

    /// <summary>Every user's listings on the marketplace.</summary>
    public List<Listing> listings { get; } = new();

    /// <summary>Told of every new listing (the items websocket announces it).</summary>
    public event Action<Listing> Listed;

    public void AddListing(Listing listing)
    {
        lock (listings) listings.Add(listing);
        Listed?.Invoke(listing);
    }

    /// <summary>Balance transfers between users, for their history.</summary>
    public List<(string from, string to, long amount, DateTime date)> transfer_log { get; } = new();

    /// <summary>Sales waiting for, or carried by, their Steam trade.</summary>
    public List<Sold> sold { get; } = new();

    /// <summary>Told of every sale (the seller's trade socket asks for the offer).</summary>
    public event Action<Sold> SoldItem;

    public Sold Sell(Listing listing, MarketUser buyer, string partner, string token)
    {
        var sale = new Sold { listing = listing, buyer = buyer, partner = partner, token = token };
        lock (sold)
        {
            sale.id = 5000 + sold.Count;
            sold.Add(sale);
        }
        SoldItem?.Invoke(sale);
        return sale;
    }

    /// <summary>The user's Steam items that are not listed.</summary>
    public List<SteamItem> Warehouse(MarketUser user)
    {
        var account = steam.FirstOrDefault(x => x.steamid == user.steamid);
        if (account == null) return new List<SteamItem>();
        lock (listings) lock (steam)
            return account.items.Where(x => !listings.Any(l => l.item_id.ToString() == x.assetid)).ToList();
    }

    /// <summary>Marketplace sign-in sessions (the drasavo_session cookie).</summary>
    public Dictionary<string, MarketUser> market_sessions { get; } = new();

    /// <summary>The marketplace's one user of a steamid, made on first sign-in.</summary>
    public MarketUser MarketUser(string steamid)
    {
        lock (drasavo)
        {
            var user = drasavo.FirstOrDefault(x => x.steamid == steamid);
            if (user == null) drasavo.Add(user = new MarketUser { steamid = steamid });
            user.id ??= "u" + steamid[^6..];
            return user;
        }
    }

    public MarketUser SessionUser(HttpContext context)
    {
        var session = context.Request.Cookies["drasavo_session"];
        lock (market_sessions) return session != null && market_sessions.TryGetValue(session, out var user) ? user : null;
    }

    public MarketUser KeyUser(string key)
    {
        lock (drasavo) return string.IsNullOrEmpty(key) ? null : drasavo.FirstOrDefault(x => x.key == key);
    }

    /// <summary>Mobile confirmations waiting for their account's authenticator.</summary>
    public List<Confirmation> confirmations { get; } = new();

    /// <summary>An accepted confirmation makes its trade offer active.</summary>
    public void Confirm(Confirmation confirmation)
    {
        confirmation.accepted = true;
        var offer = FindOffer(confirmation.creator_id);
        if (offer != null && offer.state == 9)
        {
            offer.state = 2;
            Task.Run(() => OfferActive?.Invoke(offer));
        }
    }

    /// <summary>Steam's trade offers.</summary>
    readonly List<Offer> offers = new();
    public event Action<Offer> OfferActive;
    public event Action<string> TradeSocketOpened;

    public void OnTradeSocketOpened(string steamid) => TradeSocketOpened?.Invoke(steamid);

    /// <summary>A new offer waits for its sender's mobile confirmation.</summary>
    public Offer NewOffer(SteamAccount sender, SteamAccount receiver, List<string> assets, string message)
    {
        Offer offer;
        lock (offers)
        {
            offer = new Offer { id = 7000000UL + (ulong)offers.Count, sender = sender, receiver = receiver, assets = assets, message = message };
            offers.Add(offer);
        }
        lock (confirmations)
            confirmations.Add(new Confirmation { id = 9000000UL + (ulong)confirmations.Count, nonce = (ulong)Random.Shared.NextInt64(1, long.MaxValue), creator_id = offer.id, steamid = sender.steamid });
        return offer;
    }

    public Offer FindOffer(ulong id)
    {
        lock (offers) return offers.FirstOrDefault(x => x.id == id);
    }

    public List<Offer> Offers(Func<Offer, bool> which)
    {
        lock (offers) return offers.Where(which).ToList();
    }

    /// <summary>Issued Steam tokens (JWTs whose sub is the steamid) and their accounts.</summary>
    readonly Dictionary<string, SteamAccount> tokens = new();

    public string NewToken(SteamAccount account, string kind)
    {
        static string Part(object value) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(value)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var token = Part(new { typ = "JWT", alg = "none" }) + "." +
                    Part(new { sub = account.steamid, aud = new[] { kind }, exp = DateTimeOffset.UtcNow.AddDays(1).ToUnixTimeSeconds(), jti = Guid.NewGuid().ToString("N") }) + ".stand-in";
        lock (tokens) tokens[token] = account;
        return token;
    }

    public SteamAccount TokenOwner(string token)
    {
        lock (tokens) return token != null && tokens.TryGetValue(token, out var account) ? account : null;
    }

    /// <summary>Tokens a session dropped (the Steam stand-in's way to end a login).</summary>
    public void DropTokens(string steamid)
    {
        lock (tokens)
            foreach (var token in tokens.Where(x => x.Value.steamid == steamid).Select(x => x.Key).ToList())
                tokens.Remove(token);
    }

    /// <summary>The account signed in by the request's steamLoginSecure cookie, or null.</summary>
    public SteamAccount CommunityUser(HttpContext context)
    {
        var cookie = context.Request.Cookies["steamLoginSecure"];
        if (string.IsNullOrEmpty(cookie)) return null;
        var parts = Uri.UnescapeDataString(cookie).Split("||");
        var account = parts.Length == 2 ? TokenOwner(parts[1]) : null;
        return account != null && account.steamid == parts[0] ? account : null;
    }

    string seed;

    public static State Load(string path)
    {
        var state = JsonSerializer.Deserialize<State>(File.ReadAllText(path));
        state.seed = path;
        state.update_folder = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), "update");
        return state;
    }

    /// <summary>Back to the seed: accounts, items and balances as seeded, and no sessions, listings, sales or offers.</summary>
    public void Reset()
    {
        var fresh = Load(seed);
        lock (steam) { steam.Clear(); steam.AddRange(fresh.steam); }
        lock (drasavo) { drasavo.Clear(); drasavo.AddRange(fresh.drasavo); }
        lock (listings) listings.Clear();
        lock (sold) sold.Clear();
        lock (offers) offers.Clear();
        lock (confirmations) confirmations.Clear();
        lock (market_sessions) market_sessions.Clear();
        lock (tokens) tokens.Clear();
        lock (transfers) transfers.Clear();
        lock (drasavo) transfer_log.Clear();
        latest_version = fresh.latest_version;
    }
}
