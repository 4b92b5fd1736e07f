// The Drasavo marketplace (drasavo.com): sign-in through Steam's OpenID, the user's key, and the
// v1 API addressed by that key. One user per steamid; balances in thousandths of a dollar.
using System.Security.Cryptography;

namespace StubServer;

public static class Drasavo
{
    const string host = "drasavo.com";

    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/api/auth/steam", (string redirect) =>
            Results.Redirect("https://steamcommunity.com/openid/login?openid.ns=http%3A%2F%2Fspecs.openid.net%2Fauth%2F2.0&openid.mode=checkid_setup" +
                "&openid.return_to=https%3A%2F%2Fdrasavo.com%2Fapi%2Fauth%2Fsteam%2Freturn%3Fredirect%3D" + Uri.EscapeDataString(redirect ?? "profile") +
                "&openid.realm=https%3A%2F%2Fdrasavo.com&openid.identity=http%3A%2F%2Fspecs.openid.net%2Fauth%2F2.0%2Fidentifier_select" +
                "&openid.claimed_id=http%3A%2F%2Fspecs.openid.net%2Fauth%2F2.0%2Fidentifier_select"))
            .RequireHost(host);

        app.MapGet("/api/auth/steam/return", async (HttpContext context) =>
        {
            var steamid = await SteamOpenId.Verify(context.Request.Query);
            if (steamid == null) return Results.Redirect("https://drasavo.com/login-failed");
            var user = state.MarketUser(steamid);
            var session = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            lock (state.market_sessions) state.market_sessions[session] = user;
            context.Response.Cookies.Append("drasavo_session", session, new CookieOptions { Path = "/", Secure = true, HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddDays(30) });
            return Results.Redirect("https://drasavo.com/" + context.Request.Query["redirect"]);
        }).RequireHost(host);

        app.MapGet("/profile", () => Results.Text("<html><body>profile</body></html>", "text/html")).RequireHost(host);

        app.MapGet("/api/user", (HttpContext context) =>
        {
            var user = state.SessionUser(context);
            return user == null
                ? Results.Json(new { success = false, msg = "Not authorized" })
                : Results.Json(new { success = true, id = user.id, steamid = user.steamid, key = user.key });
        }).RequireHost(host);

        app.MapPost("/api/regeneratemy-wax-key", (HttpContext context) =>
        {
            var user = state.SessionUser(context);
            if (user == null) return Results.Json(new { success = false });
            user.key = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLower();
            return Results.Json(new { success = true, key = user.key });
        }).RequireHost(host);

        var v1 = app.MapGroup("/api/v1").RequireHost(host);

        v1.MapGet("/user", (string api) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return Results.Json(new { success = false, msg = "Wrong api key" });
            return Results.Json(new
            {
                success = true,
                id = user.id,
                balance = user.balance,
                can_p2p_status = user.steam_api != null && user.tradelink != null ? "online" : "offline"
            });
        });

        v1.MapGet("/set-my-steamapi", (string api, string steam_api) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return Results.Json(new { success = false, msg = "Wrong api key" });
            user.steam_api = steam_api;
            return Results.Json(new { success = true });
        });

        v1.MapPost("/change-tradelink", (string api, TradeLinkBody body) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return Results.Json(new { success = false, msg = "Wrong api key" });
            user.tradelink = body.tradelink;
            return Results.Json(new { success = true });
        });

        v1.MapGet("/transfer-money", (string api, string steam_id, long amount) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return Results.Json(new { success = false, msg = "Wrong api key" });
            var target = state.MarketUser(steam_id);
            lock (state.drasavo)
            {
                if (amount <= 0 || amount > user.balance) return Results.Json(new { success = false, msg = "Not enough balance" });
                user.balance -= amount;
                target.balance += amount;
                state.transfer_log.Add((user.steamid, target.steamid, amount, DateTime.UtcNow));
            }
            return Results.Json(new { success = true });
        });

        v1.MapGet("/im-reffered-by", (string api, string code, string login) =>
        {
            var user = state.KeyUser(api);
            if (user == null) return Results.Json(new { success = false, msg = "Wrong api key" });
            user.referred_by = login ?? code;
            return Results.Json(new { success = true });
        });
    }

    public class TradeLinkBody
    {
        public string tradelink { get; set; }
    }
}
