/*
 * Starts the application: it fetches and decrypts the service addresses from the update server,
 * brings the local SQLite database up to date, loads translations, conversion data and settings,
 * and starts the recurring background jobs. The constructor does all of this in a fixed order on
 * the calling thread. It then picks the first page on the UI thread from the saved settings. The
 * timers share the global account list in sSetting and call that list's accounts in parallel. The
 * access-token and accept jobs stop their own timer while they run, so their runs never overlap.
 */
using Avalonia.Controls;
using Flurl.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Notification.Avalonia.Enums;
using Notification.Avalonia.Messages;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ZenveNo.Contexts;
using ZenveNo.Util;
using ZenveNo.Views;

namespace ZenveNo.ViewModels
{
    public class MainWindowViewModel:ReactiveObject, IScreen
    {
        /// <summary>
        /// Builds a string of pwdLength characters, each picked at random from ch, with repeats
        /// allowed; a character listed twice in ch is twice as likely to be picked. A pwdLength of
        /// 0 returns an empty string, and an empty ch throws as soon as a character is indexed.
        /// </summary>
        private string GetPassword(string ch, int pwdLength)
        {
            char[] b = ch.ToCharArray();
            string outPwd = "";

            for (int i = 0; i < pwdLength; i++)
            {

                outPwd += b[rndGen.Next(b.Length)].ToString();

            }
            return outPwd;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so this generator already exists
        /// when the constructor calls GetPassword.
        /// </summary>
        Random rndGen = new Random();
        public RoutingState Router { get; set; } = new RoutingState();

        public sSetting._WindowSettings windowSettings { get; } = sSetting.WindowSettings;
        public bool isBot { get; set; } = sSetting.isBot;
        Timer Accepts = new Timer();
        Timer CheckAccessTokenTimer = new Timer();
        Timer UpdateChecker = new Timer();

        public MainWindowViewModel(MainWindow window)
        {
            // The factory is set for all Flurl calls in the process and must be set before the
            // login request below, so that the request goes through it.
            Flurl.Http.FlurlHttp.Configure(settings =>
            {
                settings.HttpClientFactory = new Util.ProxyHttpClientFactory(string.Empty, 0, true);
            });


            this.window = window;

            // Login
            string password = "<app-password>";
            string key_login = "<app-key>";
            // The login, password and key parts are random on every start (30, 40 and 50
            // characters), and each is wrapped in its own tag before the three are joined and
            // encrypted together.
            string login =   "<login>" + GetPassword("LRDRHQFNABCDEGIJKMOPSTUVWXYZa0123456789", 30) + "</login>";
            string pass = "<password>" + GetPassword("LRDRHQFNABCDEGIJKMOPSTUVWXYZa0123456789", 40) + "</password>";
            string key = "<key>" + GetPassword("LRDRHQFNABCDEGIJKMOPSTUVWXYZa0123456789", 50) + (sSetting.isBot ? "Fe3DvRy": "") + "</key>";
            string login_data = EncLog.EncryptString(login + pass + key, password, key_login);

            // The call blocks the constructor until the server answers; a network failure here
            // throws out of the constructor.
            string result_login = (Updater.app_domain + "updater/Login/").PostUrlEncodedAsync(new { data = login_data }).ReceiveString().Result;
            // The value found inside the zenveno tags becomes the suffix of the three numbered
            // tags that hold the encrypted parts of the reply.
            string post_log = EncLog.Pars("<zenveno>", result_login, "</zenveno>");
            // The API base is two decrypted parts joined together, 1 then 2, and the socket
            // address is the third part.
            LinkGenerator.drasavo_api_v1 = EncLog.DecryptString(EncLog.Pars("<1" + post_log + ">", result_login, "</1" + post_log + ">"), password, key_login);
            LinkGenerator.drasavo_api_v1 += EncLog.DecryptString(EncLog.Pars("<2" + post_log + ">", result_login, "</2" + post_log + ">"), password, key_login);
            LinkGenerator.drasavo_wss = EncLog.DecryptString(EncLog.Pars("<3" + post_log + ">", result_login, "</3" + post_log + ">"), password, key_login);
            LinkGenerator.drasavo_items_wss = "wss://drasavo.com/socket.io/?EIO=3&transport=websocket";

            // The check treats a decrypted API base without "v1" as a failed login. The
            // constructor does not return here, so the steps below still run after Close.
            if (!LinkGenerator.drasavo_api_v1.Contains("v1"))
            {
                this.window.Close();
            }

            // Database update
            try
            {
                using (DataBase db = new DataBase())
                {
                    // This is the normal path: apply any pending EF Core migrations to the
                    // existing database file.
                    db.Database.Migrate();
                }
            }
            catch
            {
                try
                {
                    // Fallback when migration fails: save the rows of each table in memory,
                    // rebuild the file from scratch, then put the rows back.
                    List<Contexts.SalePorogInfo> Sales = null;
                    List<Contexts.OrderPorogInfo> Orders = null;
                    List<Purchase> Purchases = null;
                    List<TradeLink> TradeLinks = null;

                    // Each table is read in its own context and try block, so one unreadable table
                    // leaves its list null and does not stop the others from being saved.
                    try
                    {
                        using (DataBase db = new DataBase())
                        {
                            Sales = db.Sales.ToListAsync().Result;
                        }
                    }
                    catch { }

                    try
                    {
                        using (DataBase db = new DataBase())
                        {
                            Purchases = db.Purchases.ToListAsync().Result;
                        }
                    }
                    catch { }

                    try
                    {
                        using (DataBase db = new DataBase())
                        {
                            TradeLinks = db.TradeLinks.ToListAsync().Result;
                        }
                    }
                    catch { }

                    try
                    {
                        using (DataBase db = new DataBase())
                        {
                            Orders = db.Orders.ToListAsync().Result;
                        }
                    }
                    catch { }

                    // A copy left by an earlier failed migration is deleted first, because
                    // File.Copy throws if the target already exists.
                    if (File.Exists(Path.Combine(LocalPath.localFolder, "DataBase - copy.sqlite")))
                    {
                        File.Delete(Path.Combine(LocalPath.localFolder, "DataBase - copy.sqlite"));
                    }
                    File.Copy(Path.Combine(LocalPath.localFolder, "DataBase.sqlite"), Path.Combine(LocalPath.localFolder, "DataBase - copy.sqlite"));
                    // The original file is removed so that the Migrate call below creates a fresh
                    // database with the current schema.
                    File.Delete(Path.Combine(LocalPath.localFolder, "DataBase.sqlite"));

                    using (DataBase db = new DataBase())
                    {
                        db.Database.Migrate();

                        // A null list (read failed) or an empty list is skipped; null?.Count > 0
                        // is false.
                        if (Sales?.Count > 0)
                        {
                            db.Sales.AddRange(Sales);
                        }

                        if (Orders?.Count > 0)
                        {
                            db.Orders.AddRange(Orders);
                        }

                        if (Purchases?.Count > 0)
                        {
                            db.Purchases.AddRange(Purchases);
                        }

                        if (TradeLinks?.Count > 0)
                        {
                            db.TradeLinks.AddRange(TradeLinks);
                        }

                        db.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the copy, delete, re-migration or save fails; the user sees a
                    // 15-second tray message and the exception is logged.
                    SystemTray.Notifi("Error migrate database. Сontact support!", false, 15000);
                    Program.logger.Error(ex, "MainWindowViewModel database!");
                }
            }


            // Load Translate
            Translator.Init();
            Conversion.Init();


            // Load/Save Settings
            sSetting.LoadSetting();
            // Saving straight after loading writes the settings back to storage.
            sSetting.SaveSetting();


            // Accepting purchase
            Accepts.Interval = 120000;
            // Runs every 2 minutes (120000 ms).
            Accepts.Elapsed += Accepts_Elapsed;
            Accepts.Start();


            // Runs every 5 minutes (300000 ms); the first check is also run separately, 20 seconds
            // after start-up.
            CheckAccessTokenTimer.Interval = 300000;
            CheckAccessTokenTimer.Elapsed += CheckAccessTokenTimer_Elapsed;
            CheckAccessTokenTimer.Start();


            // Auto Update
            UpdateChecker.Interval = 1800000;
            UpdateChecker.Elapsed += UpdateChecker_Elapsed;
            UpdateChecker.Start();


            // SteamPriceLoader Update
            sSetting.SteamLoader_timer.Interval = 1800000;
            sSetting.SteamLoader_timer.Elapsed += SteamLoader_timer_Elapsed;
            sSetting.SteamLoader_timer.Start();

            // Price loading and the update check run off the UI thread, so the window can appear
            // before they finish; only navigation is marshalled back to the UI thread.
            Task.Run(async () =>
            {
                SteamPrice.Init();
                Updater.Check();

                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    // In bot mode without a bot_name the identity page comes first. In every other
                    // case the window height limits are set to 740 to 3000 and the account list
                    // decides the page. An empty list opens the add-account page, while a null
                    // list gives ?.Count == 0 as false and opens the main page.
                    if (sSetting.isBot)
                    {
                        if (!string.IsNullOrEmpty(sSetting.bot_name))
                        {
                            sSetting.WindowSettings.min_height = 740;
                            sSetting.WindowSettings.max_height = 3000;
                            if (sSetting.Accounts?.Count == 0)
                            {
                                Router.Navigate.Execute(new AddAccountViewModel(this));
                            }
                            else
                            {
                                Router.Navigate.Execute(new MainViewModel(this));
                            }
                        }
                        else
                        {
                            Router.Navigate.Execute(new IdentityViewModel(this));
                        }
                    }
                    else
                    {
                        sSetting.WindowSettings.min_height = 740;
                        sSetting.WindowSettings.max_height = 3000;
                        if (sSetting.Accounts?.Count == 0)
                        {
                            Router.Navigate.Execute(new AddAccountViewModel(this));
                        }
                        else
                        {
                            Router.Navigate.Execute(new MainViewModel(this));
                        }
                    }
                });

                // The first token check runs 20 seconds after start-up rather than waiting for the
                // first 5-minute tick.
                await Task.Delay(20000);
                await CheckAccessToken();
            });
        }

        /// <summary>
        /// The timer stays stopped until the check finishes. The next check therefore starts 5
        /// minutes after the previous one ends, and two checks never run at once.
        /// </summary>
        private void CheckAccessTokenTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            CheckAccessTokenTimer.Stop();
            Task.Run(async () =>
            {
                try
                {
                    await CheckAccessToken();
                }
                catch (Exception)
                {
                    
                }

                CheckAccessTokenTimer.Start();
            });
        }

        public MainWindow window { get; }

        public bool buttonVisible
        {
            get
            {
                // Returns false only on macOS, so the bound button is shown on every other
                // platform.
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Starts one task for each online account with accept_gifts set, so the accounts are
        /// handled in parallel, and then waits for all of them. With no matching accounts WhenAll
        /// completes at once. Any exception, including a null account list, is swallowed, so
        /// callers always get a completed task.
        /// </summary>
        public async Task Accept()
        {
            try
            {
                List<Task> Running = new List<Task>();

                foreach (Account acc in sSetting.Accounts)
                {
                    if (acc.status == Status.online && acc.accept_gifts == true)
                    {
                        Running.Add(Task.Run(async () =>
                        {
                            await acc.AcceptBuyedItemsAccessToken();
                        }));
                    }
                }

                await Task.WhenAll(Running.ToArray());
            }
            catch { }
        }

        /// <summary>
        /// Works like Accept but takes every online account, whatever its gift setting, and
        /// swallows errors in the same way.
        /// </summary>
        public async Task CheckAccessToken()
        {
            try
            {
                List<Task> Running = new List<Task>();

                foreach (Account acc in sSetting.Accounts)
                {
                    if (acc.status == Status.online)
                    {
                        Running.Add(Task.Run(async () =>
                        {
                            await acc.CheckAccessToken();
                        }));
                    }
                }

                await Task.WhenAll(Running.ToArray());
            }
            catch { }
        }

        /// <summary>
        /// Because Accept never throws, Start is always reached again, and the next run begins 2
        /// minutes after this one ends.
        /// </summary>
        private void Accepts_Elapsed(object sender, ElapsedEventArgs e)
        {
            Accepts.Stop();
            Task.Run(async () =>
            {
                await Accept();
                Accepts.Start();
            });
        }

        private void DeclineTradesTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// The three loads are awaited one after another, so currencies finish loading before the
        /// market prices are fetched.
        /// </summary>
        private async void SteamLoader_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            await Conversion.LoadCurrencys();
            await SteamPrice.LoadSteamPrice_TM();
            await SteamPrice.LoadBuffPrice();
        }

        private async void UpdateChecker_Elapsed(object sender, ElapsedEventArgs e)
        {
            await Updater.CheckUpdate();
        }
    }
}
