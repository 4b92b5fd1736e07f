// The currency service (pretixe.com) and the price server (any host; the program's setting
// price_server points at this machine): rates and item prices from the seed.
namespace StubServer;

public static class Rates
{
    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/v1/get-currencies", () => Results.Json(new { success = true, rates = state.currencies }))
            .RequireHost("pretixe.com");

        app.MapGet("/api/Pricempire/GetSteamPrices/{game}/USD/", (string game) => Results.Json(state.steam_prices));
        app.MapGet("/api/Pricempire/GetPrices/USD/", () => Results.Json(state.buff_prices));
    }
}
