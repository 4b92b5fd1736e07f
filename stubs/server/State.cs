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
}

public class MarketUser
{
    public string steamid { get; set; }
    /// <summary>Thousandths of a dollar.</summary>
    public long balance { get; set; }
}

public class State
{
    public List<SteamAccount> steam { get; set; } = new();
    public List<MarketUser> drasavo { get; set; } = new();
    public Dictionary<string, decimal> currencies { get; set; } = new();
    public Dictionary<string, double> steam_prices { get; set; } = new();
    public Dictionary<string, double> buff_prices { get; set; } = new();

    /// <summary>Transfer sums the vendor was told of, per username.</summary>
    public Dictionary<string, long> transfers { get; } = new();

    public static State Load(string path) => JsonSerializer.Deserialize<State>(File.ReadAllText(path));
}
