// Stand-in for the SteamAuth library (the fork this program uses), which no registry serves.
// Only the members the program calls; guard codes and confirmations work against the Steam stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SteamAuth
{
    public class SteamGuardAccount
    {
        [JsonProperty("shared_secret")] public string SharedSecret { get; set; }
        [JsonProperty("identity_secret")] public string IdentitySecret { get; set; }
        [JsonProperty("account_name")] public string AccountName { get; set; }
        [JsonProperty("device_id")] public string DeviceID { get; set; }
        [JsonProperty("Session")] public SessionData Session { get; set; }

        static readonly byte[] codeChars = Encoding.ASCII.GetBytes("23456789BCDFGHJKMNPQRTVWXY");

        public string GenerateSteamGuardCode() => GenerateSteamGuardCodeForTime(TimeAligner.GetSteamTime());

        /// <summary>Five characters from the HMAC-SHA1 of the 30-second step, keyed with the shared secret.</summary>
        public string GenerateSteamGuardCodeForTime(long time)
        {
            if (string.IsNullOrEmpty(SharedSecret)) return "";
            byte[] step = BitConverter.GetBytes(time / 30L);
            if (BitConverter.IsLittleEndian) Array.Reverse(step);
            byte[] hash = new HMACSHA1(Convert.FromBase64String(SharedSecret)).ComputeHash(step);
            int offset = hash[19] & 0xF;
            int code = ((hash[offset] & 0x7F) << 24) | (hash[offset + 1] << 16) | (hash[offset + 2] << 8) | hash[offset + 3];
            var result = new StringBuilder();
            for (int i = 0; i < 5; i++)
            {
                result.Append((char)codeChars[code % codeChars.Length]);
                code /= codeChars.Length;
            }
            return result.ToString();
        }

        /// <summary>The confirmations waiting on steamcommunity.com, asked for with the session and the identity secret.</summary>
        public Confirmation[] FetchConfirmations()
        {
            long time = TimeAligner.GetSteamTime();
            string url = "https://steamcommunity.com/mobileconf/getlist?" + ConfirmationQuery(time, "conf");
            var answer = JObject.Parse(Send(new HttpRequestMessage(HttpMethod.Get, url)));
            if (answer.Value<bool?>("needauth") == true) throw new Exception("Session expired (WGTokenExpired)");
            if (answer.Value<bool>("success") != true) throw new Exception("Confirmations were refused: " + answer.Value<string>("message"));
            return answer["conf"].Select(x => new Confirmation
            {
                ID = ulong.Parse((string)x["id"]),
                Key = ulong.Parse((string)x["nonce"]),
                Creator = ulong.Parse((string)x["creator_id"])
            }).ToArray();
        }

        public bool AcceptMultipleConfirmations(Confirmation[] confs)
        {
            if (confs.Length == 0) return true;
            long time = TimeAligner.GetSteamTime();
            var form = ConfirmationQuery(time, "allow") + "&op=allow" +
                       string.Concat(confs.Select(x => "&cid[]=" + x.ID + "&ck[]=" + x.Key));
            var request = new HttpRequestMessage(HttpMethod.Post, "https://steamcommunity.com/mobileconf/multiajaxop")
            {
                Content = new StringContent(form, Encoding.UTF8, "application/x-www-form-urlencoded")
            };
            return JObject.Parse(Send(request)).Value<bool>("success");
        }

        string ConfirmationQuery(long time, string tag)
        {
            return "p=" + Uri.EscapeDataString(DeviceID ?? "") + "&a=" + Session.SteamID + "&k=" + Uri.EscapeDataString(ConfirmationKey(time, tag)) +
                   "&t=" + time + "&m=react&tag=" + tag;
        }

        string ConfirmationKey(long time, string tag)
        {
            byte[] timeBytes = BitConverter.GetBytes(time);
            if (BitConverter.IsLittleEndian) Array.Reverse(timeBytes);
            byte[] data = timeBytes.Concat(Encoding.UTF8.GetBytes(tag)).ToArray();
            return Convert.ToBase64String(new HMACSHA1(Convert.FromBase64String(IdentitySecret)).ComputeHash(data));
        }

        /// <summary>Sends with the session's cookies (and proxy), giving the answer's text.</summary>
        string Send(HttpRequestMessage request)
        {
            var handler = new HttpClientHandler { UseCookies = false };
            if (!string.IsNullOrEmpty(Session.proxy))
            {
                handler.Proxy = new WebProxy((Session.proxy_type == 1 ? "socks5://" : "http://") + Session.proxy);
            }
            using var client = new HttpClient(handler);
            request.Headers.Add("Cookie", "sessionid=" + Session.SessionID + "; steamLoginSecure=" + Session.SteamLoginSecure);
            return client.Send(request).Content.ReadAsStringAsync().Result;
        }
    }

    public class SessionData
    {
        public SessionData() { }

        public SessionData(string proxy, int proxy_type)
        {
            this.proxy = proxy;
            this.proxy_type = proxy_type;
        }

        public ulong SteamID { get; set; }
        public string SessionID { get; set; }
        public string SteamLoginSecure { get; set; }
        public string steamRememberLogin { get; set; }
        public string proxy { get; set; }
        public int proxy_type { get; set; }
    }

    public class Confirmation
    {
        public ulong ID { get; set; }
        public ulong Key { get; set; }
        public ulong Creator { get; set; }
    }

    /// <summary>Steam's time: the local clock corrected once by Steam's QueryTime answer.</summary>
    public static class TimeAligner
    {
        static long? difference;

        public static long GetSteamTime() => GetSteamTimeAsync().Result;

        public static async Task<long> GetSteamTimeAsync()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            if (difference == null)
            {
                try
                {
                    using var client = new HttpClient();
                    var answer = await client.PostAsync("https://api.steampowered.com/ITwoFactorService/QueryTime/v0001", new StringContent("steamid=0", Encoding.UTF8, "application/x-www-form-urlencoded")).ConfigureAwait(false);
                    difference = long.Parse((string)JObject.Parse(await answer.Content.ReadAsStringAsync().ConfigureAwait(false))["response"]["server_time"]) - now;
                }
                catch (Exception)
                {
                    return now;
                }
            }
            return now + difference.Value;
        }
    }

    /// <summary>The guard files (maFiles): one JSON file per account in Folder.</summary>
    public class Manifest
    {
        public string Folder { get; set; }

        /// <summary>
        /// In this stub the encrypt flag is ignored and true is always returned; the account is
        /// written as plain JSON to SteamID.maFile, or to the account name when the session has no
        /// SteamID. The library's manifest encrypts the file when encryption is asked for and a
        /// passkey is given.
        /// </summary>
        public bool SaveAccount(SteamGuardAccount account, bool encrypt)
        {
            Directory.CreateDirectory(Folder);
            string name = account.Session?.SteamID > 0 ? account.Session.SteamID.ToString() : account.AccountName;
            File.WriteAllText(Path.Combine(Folder, name + ".maFile"), JsonConvert.SerializeObject(account));
            return true;
        }
    }
}
