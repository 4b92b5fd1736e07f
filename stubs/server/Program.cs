// The stand-in for every outside server the program talks to: Steam, the Drasavo marketplace, the
// vendor, the currency service and the price server, told apart by the Host header. State lives
// in memory, seeded from stubs/seed.json. Listens on 127.0.0.1:80 and :443 (the certificate that
// stubs/start makes).
using Microsoft.AspNetCore.Server.Kestrel.Core;
using StubServer;

var arguments = args.Select((value, index) => (value, index)).ToDictionary(x => x.value, x => x.index);
string Argument(string name, string fallback) => arguments.TryGetValue(name, out var i) && i + 1 < args.Length ? args[i + 1] : fallback;

var state = State.Load(Argument("--seed", Path.Combine(AppContext.BaseDirectory, "seed.json")));
var builder = WebApplication.CreateBuilder();
builder.Logging.SetMinimumLevel(LogLevel.Warning);
builder.WebHost.ConfigureKestrel(kestrel =>
{
    kestrel.Listen(System.Net.IPAddress.Loopback, int.Parse(Argument("--http", "80")));
    var pfx = Argument("--pfx", null);
    if (pfx != null)
        kestrel.Listen(System.Net.IPAddress.Loopback, int.Parse(Argument("--https", "443")), listen =>
        {
            listen.Protocols = HttpProtocols.Http1;
            listen.UseHttps(pfx, "stand-in");
        });
});
builder.Services.AddSingleton(state);

var app = builder.Build();
app.UseWebSockets();
Vendor.Map(app, state);
Rates.Map(app, state);
SteamLogin.Map(app, state);
SteamCommunity.Map(app, state);
SteamOpenId.Map(app, state);
Drasavo.Map(app, state);
Market.Map(app, state);
MarketBuy.Map(app, state);
Trades.Map(app, state);
// The stand-in's own control, for tests: back to the seed.
app.MapPost("/stand-in/reset", () =>
{
    state.Reset();
    return Results.Json(new { success = true });
});
app.MapGet("/", (HttpContext context) => $"stand-in for {context.Request.Host.Host}\n")
    .RequireHost("drasavo.com", "wssx.drasavo.com", "bot-vendor.example", "pretixe.com", "api.steampowered.com", "login.steampowered.com");
app.Run();
