// Steam's sign-in as the program uses it (api.steampowered.com IAuthenticationService,
// login.steampowered.com finalizelogin, steamcommunity.com settoken): the password arrives RSA
// encrypted with this server's key, the guard code is checked against the account's shared secret.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StubServer;

public static class SteamLogin
{
    const string api = "api.steampowered.com";
    static readonly RSA rsa = RSA.Create(2048);
    static readonly long rsaTimestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    class Pending
    {
        public SteamAccount account;
        public string request_id;
        public bool confirmed;
    }

    static readonly Dictionary<string, Pending> pending = new();

    static IResult EResult(HttpContext context, int eresult)
    {
        context.Response.Headers["X-eresult"] = eresult.ToString();
        return Results.Json(new { response = new { } });
    }

    public static void Map(WebApplication app, State state)
    {
        app.MapGet("/IAuthenticationService/GetPasswordRSAPublicKey/v1/", (string account_name) =>
        {
            var key = rsa.ExportParameters(false);
            return Results.Json(new
            {
                response = new
                {
                    publickey_mod = Convert.ToHexString(key.Modulus),
                    publickey_exp = Convert.ToHexString(key.Exponent),
                    timestamp = rsaTimestamp.ToString()
                }
            });
        }).RequireHost(api);

        app.MapPost("/IAuthenticationService/BeginAuthSessionViaCredentials/v1/", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var account = state.steam.FirstOrDefault(x => x.login == form["account_name"]);
            string password;
            try
            {
                password = Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(form["encrypted_password"]), RSAEncryptionPadding.Pkcs1));
            }
            catch (Exception)
            {
                return EResult(context, 5);
            }
            if (account == null || account.password != password) return EResult(context, 5);

            var clientId = RandomNumberGenerator.GetInt32(int.MaxValue).ToString();
            var requestId = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            lock (pending) pending[clientId] = new Pending { account = account, request_id = requestId };
            return Results.Json(new
            {
                response = new
                {
                    client_id = clientId,
                    request_id = requestId,
                    interval = 1,
                    allowed_confirmations = new[] { new { confirmation_type = 3 } },
                    steamid = account.steamid
                }
            });
        }).RequireHost(api);

        app.MapPost("/IAuthenticationService/UpdateAuthSessionWithSteamGuardCode/v1/", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            Pending session;
            lock (pending) pending.TryGetValue(form["client_id"], out session);
            if (session == null) return EResult(context, 9);
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            bool valid = new[] { now - 30, now, now + 30 }.Any(t => Guard.Code(session.account.shared_secret, t) == form["code"]);
            if (!valid) return EResult(context, 88);
            session.confirmed = true;
            return Results.Json(new { response = new { } });
        }).RequireHost(api);

        app.MapPost("/IAuthenticationService/PollAuthSessionStatus/v1/", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            Pending session;
            lock (pending) pending.TryGetValue(form["client_id"], out session);
            if (session == null || session.request_id != form["request_id"]) return EResult(context, 9);
            if (!session.confirmed) return Results.Json(new { response = new { } });
            lock (pending) pending.Remove(form["client_id"]);
            // Both tokens come from State.NewToken: JWTs with alg none that only this process
            // recognises, by lookup in its own table, whereas Steam's tokens are signed and
            // checked by their signature.
            var refresh = state.NewToken(session.account, "refresh");
            return Results.Json(new
            {
                response = new { refresh_token = refresh, access_token = state.NewToken(session.account, "access"), account_name = session.account.login }
            });
        }).RequireHost(api);

        app.MapPost("/IAuthenticationService/GenerateAccessTokenForApp/v1/", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var account = state.TokenOwner(form["refresh_token"]);
            if (account == null || account.steamid != form["steamid"]) return EResult(context, 8);
            // Only a new access token comes back and no renewal_type is read, whereas Steam can
            // also hand out a fresh refresh token when asked to renew.
            return Results.Json(new { response = new { access_token = state.NewToken(account, "access") } });
        }).RequireHost(api);

        app.MapPost("/ITwoFactorService/QueryTime/v0001", () =>
            Results.Json(new { response = new { server_time = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() } }))
            .RequireHost(api);

        // The refresh token becomes the community's session cookie through settoken.
        app.MapPost("/jwt/finalizelogin", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var account = state.TokenOwner(form["nonce"]);
            if (account == null || string.IsNullOrEmpty(form["sessionid"])) return Results.Json(new { error = 8 });
            // transfer_info names only steamcommunity.com, with a fixed auth value; Steam lists
            // several of its domains, each with its own auth, so only the community gets a session
            // cookie here.
            return Results.Json(new
            {
                steamID = account.steamid,
                transfer_info = new[]
                {
                    new { url = "https://steamcommunity.com/login/settoken", @params = new { nonce = form["nonce"].ToString(), auth = "stand-in" } }
                }
            });
        }).RequireHost("login.steampowered.com");

        app.MapPost("/login/settoken", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var account = state.TokenOwner(form["nonce"]);
            // The auth value that finalizelogin handed out is never checked; a nonce that State
            // knows as a token, with the matching steamID, is enough to set the cookies.
            if (account == null || account.steamid != form["steamID"]) return Results.Json(new { result = 8 });
            var cookie = new CookieOptions { Path = "/", Secure = true, HttpOnly = true, Expires = DateTimeOffset.UtcNow.AddDays(30) };
            context.Response.Cookies.Append("steamLoginSecure", account.steamid + "||" + state.NewToken(account, "access"), cookie);
            context.Response.Cookies.Append("steamRememberLogin", account.steamid + "||stand-in", cookie);
            return Results.Json(new { result = 1 });
        }).RequireHost("steamcommunity.com");
    }
}

/// <summary>Steam guard codes and confirmation signatures, as the mobile authenticator makes them.</summary>
public static class Guard
{
    const string chars = "23456789BCDFGHJKMNPQRTVWXY";

    public static string Code(string sharedSecret, long time)
    {
        var step = BitConverter.GetBytes(time / 30L);
        if (BitConverter.IsLittleEndian) Array.Reverse(step);
        var hash = HMACSHA1.HashData(Convert.FromBase64String(sharedSecret), step);
        int offset = hash[19] & 0xF;
        int code = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
        var result = new StringBuilder();
        for (int i = 0; i < 5; i++)
        {
            result.Append(chars[code % chars.Length]);
            code /= chars.Length;
        }
        return result.ToString();
    }

    public static string ConfirmationKey(string identitySecret, long time, string tag)
    {
        var data = new byte[8 + Encoding.UTF8.GetByteCount(tag)];
        var timeBytes = BitConverter.GetBytes(time);
        if (BitConverter.IsLittleEndian) Array.Reverse(timeBytes);
        timeBytes.CopyTo(data, 0);
        Encoding.UTF8.GetBytes(tag).CopyTo(data, 8);
        return Convert.ToBase64String(HMACSHA1.HashData(Convert.FromBase64String(identitySecret), data));
    }
}
