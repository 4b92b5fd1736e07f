// Steam's OpenID sign-in page (steamcommunity.com/openid/login): a signed-in account confirms the
// form and is sent back to the site with a signed assertion, which the site checks with
// check_authentication.
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace StubServer;

public static class SteamOpenId
{
    const string host = "steamcommunity.com";
    const string endpoint = "https://steamcommunity.com/openid/login";
    static readonly byte[] secret = RandomNumberGenerator.GetBytes(32);

    /// <summary>
    /// The signature is an HMAC-SHA256 over claimed_id, return_to and the nonce only, keyed by a
    /// secret made fresh at each start, so an assertion given out before a restart fails
    /// check_authentication; OpenID 2.0 signs the key-value form of every field named in
    /// openid.signed.
    /// </summary>
    static string Sign(string claimed, string returnTo, string nonce) =>
        Convert.ToBase64String(HMACSHA256.HashData(secret, Encoding.UTF8.GetBytes(claimed + "|" + returnTo + "|" + nonce)));

    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/openid/login", (HttpContext context) =>
        {
            var account = state.CommunityUser(context);
            if (account == null) return Results.Redirect("https://steamcommunity.com/login/home/");
            var returnTo = context.Request.Query["openid.return_to"].ToString();
            var openidparams = Convert.ToBase64String(Encoding.UTF8.GetBytes(returnTo));
            return Results.Text("<html><body><form id=\"openidForm\" action=\"https://steamcommunity.com/openid/login\" method=\"POST\">" +
                "<input type=\"hidden\" name=\"action\" value=\"steam_openid_login\" />" +
                "<input type=\"hidden\" name=\"openid.mode\" value=\"checkid_setup\" />" +
                $"<input type=\"hidden\" name=\"openidparams\" value=\"{openidparams}\" />" +
                $"<input type=\"hidden\" name=\"nonce\" value=\"{Convert.ToHexString(RandomNumberGenerator.GetBytes(8))}\" />" +
                "<input type=\"submit\" id=\"imageLogin\" /></form></body></html>", "text/html");
        }).RequireHost(host);

        app.MapPost("/openid/login", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            if (form["openid.mode"] == "check_authentication")
            {
                bool valid = form["openid.sig"] == Sign(form["openid.claimed_id"], form["openid.return_to"], form["openid.response_nonce"]);
                return Results.Text($"ns:http://specs.openid.net/auth/2.0\nis_valid:{(valid ? "true" : "false")}\n");
            }
            var account = state.CommunityUser(context);
            if (account == null || form["action"] != "steam_openid_login") return Results.Redirect("https://steamcommunity.com/login/home/");
            var returnTo = Encoding.UTF8.GetString(Convert.FromBase64String(form["openidparams"]));
            var claimed = "https://steamcommunity.com/openid/id/" + account.steamid;
            var nonce = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") + Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            var query = HttpUtility.ParseQueryString("");
            query["openid.ns"] = "http://specs.openid.net/auth/2.0";
            query["openid.mode"] = "id_res";
            query["openid.op_endpoint"] = endpoint;
            query["openid.claimed_id"] = claimed;
            query["openid.identity"] = claimed;
            query["openid.return_to"] = returnTo;
            query["openid.response_nonce"] = nonce;
            query["openid.signed"] = "signed,op_endpoint,claimed_id,identity,return_to,response_nonce";
            query["openid.sig"] = Sign(claimed, returnTo, nonce);
            return Results.Redirect(returnTo + (returnTo.Contains('?') ? "&" : "?") + query);
        }).RequireHost(host);
    }

    /// <summary>The site's check of an assertion, asked of Steam (this server, through its own name).</summary>
    public static async Task<string> Verify(IQueryCollection query)
    {
        using var client = new HttpClient();
        var fields = query.Where(x => x.Key.StartsWith("openid.")).ToDictionary(x => x.Key, x => x.Value.ToString());
        fields["openid.mode"] = "check_authentication";
        var answer = await (await client.PostAsync(endpoint, new FormUrlEncodedContent(fields))).Content.ReadAsStringAsync();
        return answer.Contains("is_valid:true") ? fields["openid.claimed_id"].Split('/').Last() : null;
    }
}
