// The vendor (bot-vendor.example): the start-up handshake, transfer statistics, and a licence,
// sign-in and billing stand-in that always refuses.
using System.Security.Cryptography;
using System.Text;

namespace StubServer;

public static class Vendor
{
    const string host = "bot-vendor.example";
    // The app's password and key, as the program names them.
    const string password = "<app-password>";
    const string key = "<app-key>";

    public static void Map(WebApplication app, State state)
    {
        // The request is the app's encrypted login/password/key; the answer names the marketplace
        // API (in two parts) and its websocket, each encrypted the same way, under a fresh tag.
        app.MapPost("/updater/Login/", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            var plain = Decrypt(form["data"], password, key);
            if (!plain.Contains("<login>") || !plain.Contains("<key>")) return Results.BadRequest();
            var tag = Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            var api = "https://drasavo.com/api/";
            return Results.Text($"<zenveno>{tag}</zenveno>" +
                $"<1{tag}>{Encrypt(api, password, key)}</1{tag}>" +
                $"<2{tag}>{Encrypt("v1/", password, key)}</2{tag}>" +
                $"<3{tag}>{Encrypt("wss://drasavo.com/ws", password, key)}</3{tag}>");
        }).RequireHost(host);

        app.MapGet("/percent/AddTransfersBalance/", (string username_contact, long sum) =>
        {
            lock (state.transfers)
            {
                state.transfers[username_contact] = state.transfers.GetValueOrDefault(username_contact) + sum;
            }
            return Results.Json(new { success = true });
        }).RequireHost(host);

        // Updates: the latest version (the stand-in's control sets it) and an archive of stubs/update/.
        app.MapGet("/updater/Version/", () => Results.Json(new { version = state.latest_version })).RequireHost(host);

        app.MapPost("/stand-in/version", (string value) =>
        {
            state.latest_version = value;
            return Results.Json(new { success = true });
        }).RequireHost(host);

        app.MapGet("/updater/Download/", () =>
        {
            var zip = new MemoryStream();
            System.IO.Compression.ZipFile.CreateFromDirectory(state.update_folder, zip);
            zip.Position = 0;
            return Results.File(zip, "application/zip", "update.zip");
        }).RequireHost(host);

        app.MapMethods("/auth/{**action}", new[] { "GET", "POST" }, () =>
            Results.Json(new { success = false, msg = "Licence service unavailable", message = "Licence service unavailable" }))
            .RequireHost(host);
    }

    // The program's EncLog scheme: AES-256-CBC, key and IV from PBKDF2-SHA256 of the password with the key as salt.
    static Aes Create(string password, string key)
    {
        var derived = Rfc2898DeriveBytes.Pbkdf2(password, Encoding.UTF8.GetBytes(key), 1000, HashAlgorithmName.SHA256, 48);
        var aes = Aes.Create();
        aes.Key = derived[..32];
        aes.IV = derived[32..];
        return aes;
    }

    static string Encrypt(string plain, string password, string key)
    {
        using var aes = Create(password, key);
        return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV));
    }

    static string Decrypt(string cipher, string password, string key)
    {
        using var aes = Create(password, key);
        return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(cipher), aes.IV));
    }
}
