// steamcommunity.com as the program uses it: the sessionid cookie, the signed-in profile (/my/),
// the Web API key page, the trade link page and the mobile confirmations.
using System.Security.Cryptography;

namespace StubServer;

public class Confirmation
{
    public ulong id { get; set; }
    public ulong nonce { get; set; }
    public ulong creator_id { get; set; }
    public string steamid { get; set; }
    public bool accepted { get; set; }
}

public static class SteamCommunity
{
    const string host = "steamcommunity.com";

    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/", (HttpContext context) =>
        {
            if (string.IsNullOrEmpty(context.Request.Cookies["sessionid"]))
                context.Response.Cookies.Append("sessionid", Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLower(), new CookieOptions { Path = "/", Secure = true });
            return Results.Text("<html><body>stand-in for steamcommunity.com</body></html>", "text/html");
        }).RequireHost(host);

        app.MapGet("/my/", (HttpContext context) =>
        {
            var account = state.CommunityUser(context);
            return Results.Redirect(account == null ? "https://steamcommunity.com/login/home/?goto=%2Fmy%2F" : $"https://steamcommunity.com/profiles/{account.steamid}/");
        }).RequireHost(host);

        app.MapGet("/dev/apikey", (HttpContext context) =>
        {
            var account = state.CommunityUser(context);
            if (account == null) return Results.Redirect("https://steamcommunity.com/login/home/?goto=%2Fdev%2Fapikey");
            // Both pages are bare: either the registration form with a single domain field or one
            // paragraph holding the key, where Steam serves its full site markup around them.
            var body = account.api_key == null
                ? "<form id=\"editForm\" action=\"https://steamcommunity.com/dev/registerkey\" method=\"POST\"><input name=\"domain\"/></form>"
                : $"<div id=\"bodyContents_ex\"><h2>Your Steam Web API Key</h2><p>Key: {account.api_key}</p></div>";
            return Results.Text($"<html><body>{body}</body></html>", "text/html");
        }).RequireHost(host);

        app.MapPost("/dev/registerkey", async (HttpContext context) =>
        {
            var account = state.CommunityUser(context);
            var form = await context.Request.ReadFormAsync();
            if (account == null || form["sessionid"] != context.Request.Cookies["sessionid"] || form["agreeToTerms"] != "agreed") return Results.StatusCode(403);
            account.api_key ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            return Results.Redirect("https://steamcommunity.com/dev/apikey");
        }).RequireHost(host);

        app.MapGet("/profiles/{steamid}/tradeoffers/privacy", (HttpContext context, string steamid) =>
        {
            var account = state.CommunityUser(context);
            if (account == null || account.steamid != steamid) return Results.Redirect("https://steamcommunity.com/login/home/");
            account.trade_token ??= Convert.ToHexString(RandomNumberGenerator.GetBytes(4)).ToLower();
            var partner = ulong.Parse(account.steamid) - 76561197960265728UL;
            return Results.Text($"<html><body><input type=\"text\" id=\"trade_offer_access_url\" value=\"https://steamcommunity.com/tradeoffer/new/?partner={partner}&amp;token={account.trade_token}\" readonly></body></html>", "text/html");
        }).RequireHost(host);

        // Confirmations are listed and answered only with the request signed by the account's identity secret.
        app.MapGet("/mobileconf/getlist", (HttpContext context, string a, string k, long t, string tag) =>
        {
            var account = state.CommunityUser(context);
            if (account == null || account.steamid != a) return Results.Json(new { success = false, needauth = true });
            if (k != Guard.ConfirmationKey(account.identity_secret, t, tag ?? "conf")) return Results.Json(new { success = false, message = "Invalid authenticator" });
            // Each entry carries only id, nonce, creator_id and a type fixed at 2, whatever the
            // confirmation is for; Steam's list gives each entry its own type and further fields
            // such as titles and times.
            lock (state.confirmations)
                return Results.Json(new
                {
                    success = true,
                    conf = state.confirmations.Where(x => x.steamid == a && !x.accepted)
                        .Select(x => new { id = x.id.ToString(), nonce = x.nonce.ToString(), creator_id = x.creator_id.ToString(), type = 2 }).ToList()
                });
        }).RequireHost(host);

        app.MapPost("/mobileconf/multiajaxop", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var account = state.CommunityUser(context);
            if (account == null || account.steamid != form["a"]) return Results.Json(new { success = false, needauth = true });
            if (form["k"] != Guard.ConfirmationKey(account.identity_secret, long.Parse(form["t"]), form["tag"])) return Results.Json(new { success = false });
            var ids = form["cid[]"].ToList();
            var keys = form["ck[]"].ToList();
            lock (state.confirmations)
            {
                for (int i = 0; i < ids.Count; i++)
                {
                    var conf = state.confirmations.FirstOrDefault(x => x.id.ToString() == ids[i] && x.nonce.ToString() == keys[i] && x.steamid == account.steamid);
                    if (conf == null) return Results.Json(new { success = false });
                    // Any op other than allow only removes the confirmation and leaves its offer
                    // waiting unconfirmed, while on Steam cancelling a trade confirmation also
                    // cancels the offer.
                    if (form["op"] == "allow") state.Confirm(conf);
                    else state.confirmations.Remove(conf);
                }
            }
            return Results.Json(new { success = true });
        }).RequireHost(host);

        // The stand-in's own control: ends every session of an account, as Steam does when it drops a login.
        app.MapPost("/stand-in/drop-session", (string steamid) =>
        {
            state.DropTokens(steamid);
            return Results.Json(new { success = true });
        }).RequireHost(host);
    }
}
