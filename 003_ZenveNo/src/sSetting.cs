/*
 * Keeps the program-wide state in static fields and persists it. LoadSetting fills setting,
 * bot_name, the timeout values and Accounts from settings.json, and Sales from the database;
 * SaveSetting writes the same fields back under a lock. Accounts and SelectedAccount stay empty
 * until LoadSetting runs. The class also holds a per-name price cache and the licence user. That
 * user is checked against the vendor service and remembered in auth_user.json only after an
 * accepted answer. Finally, it owns the marketplace items websocket, whose new-item messages fan
 * out to every account's BuyListing while ping_wss keeps the socket open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DynamicData.Binding;
using Flurl.Http;
using Newtonsoft.Json;
using NLog;
using ReactiveUI;
using SteamAuth;
using ZenveNo;
using ZenveNo.Contexts;

/// <summary>
/// The program's shared state and its settings file (settings.json in the data folder): the
/// stored choices, the bot name and the accounts.
/// </summary>
public static class sSetting
{
    /// <summary>The stored choices.</summary>
    public class Setting
    {
        /// <summary>
        /// A second timeout_sales_timer is stored at the top level of the file; the two values are
        /// loaded and saved independently.
        /// </summary>
        public double timeout_sales_timer { get; set; } = 60000;
        public bool set_for_max_price { get; set; }
        public int limit_one_req { get; set; } = 100;
        public bool use_mass_info { get; set; } = true;
        public long sales_step { get; set; } = 1;
        public long sales_step_max { get; set; } = 10;
        public bool enable_site_translation { get; set; }
        public Site SelectedSite { get; set; } = Site.Russian;
        public string language { get; set; }
        public string currency { get; set; }
        public int steam_setting { get; set; }
        /// <summary>The price server's address; the default is the one the program names.</summary>
        public string price_server { get; set; } = "http://203.0.113.10:6152";
    }

    /// <summary>
    /// Only username and password come back from auth_user.json on load; the licence fields are
    /// refilled by CheckAuthUser.
    /// </summary>
    public class AuthUser
    {
        public string username { get; set; }
        public string password { get; set; }
        public string hwid { get; set; }
        public DateTime paid_time { get; set; }
        public int paid_accounts_count { get; set; }
        public bool paid { get; set; }
    }

    public class CheckAuthUserResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
    }

    public class ResponseRegisterAuth
    {
        public class Data
        {
            public string username { get; set; }
            public string password { get; set; }
        }

        public bool success { get; set; }
        public string msg { get; set; }
        public Data data { get; set; }
    }

    public class _WindowSettings : ReactiveObject
    {
        /// <summary>
        /// Min equals max in each pair, so the window starts fixed at 530 by 270 until other code,
        /// such as the bot-name screen, widens the height range.
        /// </summary>
        double _min_width = 530, _max_width = 530, _min_height = 270, _max_height = 270;
        public double min_width { get => _min_width; set => this.RaiseAndSetIfChanged(ref _min_width, value); }
        public double max_width { get => _max_width; set => this.RaiseAndSetIfChanged(ref _max_width, value); }
        public double min_height { get => _min_height; set => this.RaiseAndSetIfChanged(ref _min_height, value); }
        public double max_height { get => _max_height; set => this.RaiseAndSetIfChanged(ref _max_height, value); }
    }

    public class _SelectedAccount : ReactiveObject
    {
        /// <summary>
        /// View models read SelectedAccount.Account when they are constructed, so a later change
        /// reaches only bindings that watch this object.
        /// </summary>
        Account _Account;
        public Account Account { get => _Account; set => this.RaiseAndSetIfChanged(ref _Account, value); }
    }

    /// <summary>What settings.json holds.</summary>
    class SettingFile
    {
        public Setting setting { get; set; }
        public string bot_name { get; set; }
        /// <summary>
        /// The misspelt name is the JSON key in settings.json; renaming the property would stop
        /// stored values from loading.
        /// </summary>
        public bool use_individual_timeount { get; set; }
        /// <summary>
        /// Has no initializer, so a settings file that lacks this key loads 0 into the static field
        /// rather than 60000.
        /// </summary>
        public double timeout_sales_timer { get; set; }
        public bool edit_only_min_price_set { get; set; }
        public List<Account> Accounts { get; set; }
    }

    public static Setting setting = new Setting();
    public static AuthUser auth_user = new AuthUser();
    public static ObservableCollectionExtended<Account> Accounts = new ObservableCollectionExtended<Account>();
    public static _SelectedAccount SelectedAccount = new _SelectedAccount();
    public static _WindowSettings WindowSettings = new _WindowSettings();
    /// <summary>
    /// A null ProcessPath yields an empty name, so isBot is then false.
    /// </summary>
    public static bool isBot = Path.GetFileNameWithoutExtension(Environment.ProcessPath ?? "") == "DrasavoBot";
    public static string bot_name;
    public static bool use_individual_timeount;
    public static double timeout_sales_timer = 60000;
    public static bool edit_only_min_price_set;
    /// <summary>
    /// Keyed by id and replaced as a whole by LoadSetting.
    /// </summary>
    public static Dictionary<string, SalePorogInfo> Sales = new Dictionary<string, SalePorogInfo>();
    public static Dictionary<string, decimal> exchange_rates = new Dictionary<string, decimal>();
    public static Logger logger = LogManager.GetLogger("sSetting");
    public static System.Timers.Timer SteamLoader_timer = new System.Timers.Timer();
    /// <summary>
    /// Null while no socket is open; ping_wss stops once it sees null.
    /// </summary>
    public static WebSocket4Net.WebSocket websocket;
    public static Manifest manifest = new Manifest { Folder = Path.Combine(LocalPath.localFolder, "maFiles") };

    /// <summary>
    /// Caches one PriceInfo per item name so every caller shares the same object.
    /// </summary>
    static readonly Dictionary<string, PriceInfo> prices = new Dictionary<string, PriceInfo>();
    /// <summary>
    /// Serializes writes to settings.json, which come from both the UI thread and pool threads.
    /// </summary>
    static readonly object fileLock = new object();

    static string SettingPath => Path.Combine(LocalPath.localFolder, "settings.json");

    /// <summary>The one PriceInfo of an item, its Steam and Buff prices taken from SteamPrice.</summary>
    public static PriceInfo GetPriceInfo(string name)
    {
        // The lock makes two concurrent first calls for one name create a single entry.
        lock (prices)
        {
            if (!prices.TryGetValue(name, out var info))
            {
                info = new PriceInfo(name);
                prices.Add(name, info);
            }
            // Prices are refreshed on every call, cached entries included; the cache keeps object
            // identity, not values.
            info.steam_price = SteamPrice.GetSteamPrice(name);
            info.buff_price = SteamPrice.GetBuffPrice(name);
            return info;
        }
    }

    /// <summary>Reads settings.json (a missing file keeps the defaults) and the stored price limits.</summary>
    public static void LoadSetting()
    {
        try
        {
            // With no file, the defaults stay, but the price limits below are still loaded.
            if (File.Exists(SettingPath))
            {
                var file = JsonConvert.DeserializeObject<SettingFile>(File.ReadAllText(SettingPath));
                // A file without a setting object gets a fresh Setting with its defaults.
                setting = file.setting ?? new Setting();
                bot_name = file.bot_name;
                use_individual_timeount = file.use_individual_timeount;
                timeout_sales_timer = file.timeout_sales_timer;
                edit_only_min_price_set = file.edit_only_min_price_set;
                Accounts.Load(file.Accounts ?? new List<Account>());
                foreach (var account in Accounts) account.LoadPurchases();
                // Selects the first account, or null when the list is empty.
                SelectedAccount.Account = Accounts.FirstOrDefault();
            }
            using (var db = new DataBase())
            {
                lock (Sales)
                {
                    // ToDictionary throws on a duplicate id before the assignment, so Sales keeps
                    // its previous contents and the error is logged.
                    Sales = db.Sales.ToDictionary(x => x.id);
                }
            }
        }
        catch (Exception ex)
        {
            // Fields assigned before a failure keep their new values; for example, file data stays
            // loaded when only the database read fails.
            logger.Error(ex, "LoadSetting");
        }
    }

    public static void SaveSetting()
    {
        lock (fileLock)
        {
            Directory.CreateDirectory(LocalPath.localFolder);
            // The whole file is rewritten on each call; Accounts is copied to a list first.
            File.WriteAllText(SettingPath, JsonConvert.SerializeObject(new SettingFile
            {
                setting = setting,
                bot_name = bot_name,
                use_individual_timeount = use_individual_timeount,
                timeout_sales_timer = timeout_sales_timer,
                edit_only_min_price_set = edit_only_min_price_set,
                Accounts = Accounts.ToList()
            }, Formatting.Indented));
        }
    }

    static string AuthUserPath => Path.Combine(LocalPath.localFolder, "auth_user.json");

    /// <summary>This machine's id: a hash of its machine and user names.</summary>
    static string Hwid => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.UserName)))[..32];

    /// <summary>What the vendor's licence service answers about a user.</summary>
    class AuthUserAnswer : CheckAuthUserResponse
    {
        public DateTime paid_time { get; set; }
        public int paid_accounts_count { get; set; }
        public bool paid { get; set; }
    }

    /// <summary>
    /// Asks the vendor's licence service about the stored user from this machine. Only an accepted
    /// answer binds the user here (hwid) with its paid state; any other answer clears them.
    /// </summary>
    public static async Task<CheckAuthUserResponse> CheckAuthUser()
    {
        AuthUserAnswer answer;
        try
        {
            // With no username the network call is skipped; the default answer has success false,
            // so the clearing below runs.
            answer = string.IsNullOrEmpty(auth_user.username)
                ? new AuthUserAnswer()
                : await (Updater.app_domain + "auth/CheckUser/").PostJsonAsync(new { auth_user.username, auth_user.password, hwid = Hwid }).ReceiveJson<AuthUserAnswer>();
        }
        catch (Exception ex)
        {
            logger.Error(ex, "CheckAuthUser");
            // A network or parse error becomes a failed answer carrying the exception message.
            answer = new AuthUserAnswer { message = ex.Message };
        }
        // On any failure every licence field is reset, so a previously paid user reads as unpaid.
        auth_user.hwid = answer.success ? Hwid : null;
        auth_user.paid = answer.success && answer.paid;
        auth_user.paid_time = answer.success ? answer.paid_time : default;
        auth_user.paid_accounts_count = answer.success ? answer.paid_accounts_count : 0;
        if (answer.success)
        {
            // The whole auth_user, name and password included, is written only after an accepted
            // answer.
            File.WriteAllText(AuthUserPath, JsonConvert.SerializeObject(auth_user));
        }
        return answer;
    }

    public static void LogoutAuthUser()
    {
        auth_user.username = auth_user.password = auth_user.hwid = null;
        auth_user.paid = false;
        auth_user.paid_time = default;
        auth_user.paid_accounts_count = 0;
        // File.Delete does not throw when the file is already missing.
        File.Delete(AuthUserPath);
    }

    /// <summary>The user signed in before (its name and password); the licence itself is checked again.</summary>
    public static void LoadAuthUserFromFile()
    {
        if (File.Exists(AuthUserPath))
        {
            // Stored licence fields are ignored, so the paid state always comes from the next
            // CheckAuthUser.
            var stored = JsonConvert.DeserializeObject<AuthUser>(File.ReadAllText(AuthUserPath));
            auth_user.username = stored.username;
            auth_user.password = stored.password;
        }
    }

    /// <summary>
    /// The marketplace's items websocket (socket.io framing): each listing it announces is offered
    /// to every account's purchase orders.
    /// </summary>
    public static void wsOpen()
    {
        var socket = new WebSocket4Net.WebSocket(ZenveNo.Util.LinkGenerator.drasavo_items_wss);
        socket.MessageReceived += (sender, e) =>
        {
            // In socket.io framing, a "42" prefix marks an event whose JSON array follows; other
            // frames, such as pings, are skipped.
            if (!e.Message.StartsWith("42")) return;
            var message = Newtonsoft.Json.Linq.JArray.Parse(e.Message.Substring(2));
            if ((string)message[0] != "new-item") return;
            var item = message[1];
            // ToList takes a snapshot, so accounts added on the UI thread do not break this loop.
            foreach (var account in Accounts.ToList())
            {
                // Each account handles the listing on its own task, so a slow account does not
                // delay the others.
                Task.Run(() => account.BuyListing((long)item["item_id"], (string)item["name"], (long)item["price"]));
            }
        };
        // Clearing the field lets the ping timer dispose itself on its next tick.
        socket.Closed += (sender, e) => websocket = null;
        socket.Error += (sender, e) => logger.Error(e.Exception, "items websocket");
        // Assigned before Open so ping_wss can see the socket as soon as it connects.
        websocket = socket;
        socket.Open();
    }

    /// <summary>Keeps the items websocket alive: socket.io's ping every 25 seconds while it is open.</summary>
    public static void ping_wss()
    {
        // Each call starts its own timer, so calling twice sends two pings per interval.
        var timer = new System.Timers.Timer(25000);
        timer.Elapsed += (sender, e) =>
        {
            // Called before wsOpen has assigned a socket, the timer disposes itself on its first
            // tick.
            if (websocket == null) timer.Dispose();
            else if (websocket.State == WebSocket4Net.WebSocketState.Open) websocket.Send("2");
        };
        timer.Start();
    }
}
