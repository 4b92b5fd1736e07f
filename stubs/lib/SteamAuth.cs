// Stand-in for the SteamAuth library (the fork this program uses), which no registry serves.
// Only the members the program calls; guard codes and confirmations work against the Steam stand-in.
using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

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

        public Confirmation[] FetchConfirmations() => throw new NotImplementedException("Add a Steam account, keep its session, and the guard-code screen");

        public bool AcceptMultipleConfirmations(Confirmation[] confs) => throw new NotImplementedException("Add a Steam account, keep its session, and the guard-code screen");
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

    public static class TimeAligner
    {
        public static long GetSteamTime() => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        public static Task<long> GetSteamTimeAsync() => Task.FromResult(GetSteamTime());
    }

    /// <summary>The guard files (maFiles) kept in a folder.</summary>
    public class Manifest
    {
        public bool SaveAccount(SteamGuardAccount account, bool encrypt) => throw new NotImplementedException("Add a Steam account, keep its session, and the guard-code screen");
    }
}
