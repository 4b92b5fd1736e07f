/*
 * Backs the main account screen, exposing the shared account list, selection, and the language,
 * currency and price settings held in static classes. It runs bulk actions over every account,
 * mostly on background tasks that report back through tray notices. Each instance hooks the shared
 * Accounts collection and SelectedAccount, and the constructor unhooks the previous instance so
 * only the newest screen reacts. Selection changes pick the panel shown in Router (status or key
 * entry), and an emptied account list sends the main window to the add-account screen. Tab indices
 * drive the window width limits in WindowSettings, while relogin and key lookup run in batches of
 * ten accounts awaited together.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml.Converters;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using DynamicData;
using DynamicData.Binding;
using Flurl.Http;
using Notification.Avalonia;
using Newtonsoft.Json;
using ReactiveUI;
using SteamAuth;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using NLog;
using ZenveNo.Util;
using static Translator;
using static sSetting;
using static ZenveNo.LocalPath;
using ZenveNo.Views;
using NetCoreAudio;

namespace ZenveNo.ViewModels
{
    /// <summary>
    /// Acts both as a routed view of the main window and as a screen with two routers of its own:
    /// RouterAuth for the subscription panel and Router for the selected account's panel.
    /// </summary>
    public class MainViewModel : ReactiveObject, IRoutableViewModel, IScreen
    {
        public IScreen HostScreen { get; }

        public string UrlPathSegment { get; }

        public RoutingState RouterAuth { get; } = new RoutingState();

        public RoutingState Router { get; } = new RoutingState();

        /// <summary>
        /// auth_user, Accounts and SelectedAccount are taken from sSetting when the instance is
        /// built, so they are shared with every other instance and with the rest of the program.
        /// </summary>
        public sSetting.AuthUser auth_user { get; } = sSetting.auth_user;

        public ObservableCollectionExtended<Account> Accounts { get; } = sSetting.Accounts;

        public _SelectedAccount SelectedAccount { get; set; } = sSetting.SelectedAccount;

        public List<Language> languages { get; } = Translator.languages;
        /// <summary>
        /// Backing field for language, filled from Translator's current language when the instance
        /// is built; writing it directly skips the rebuild done by the setter.
        /// </summary>
        public Language _language = Translator.GetLanguage();
        /// <summary>
        /// Read from sSetting on each access, not cached.
        /// </summary>
        public bool isBot
        {
            get
            {
                return sSetting.isBot;
            }
        }

        public Updater updater
        {
             get
            {
                return Updater.updater;
            }
        }

        public string version
        {
            get
            {
                // The prefix depends on sSetting.isBot; both forms append Updater.version.
                if (!sSetting.isBot)
                {
                    return string.Format("ZenveNo version {0}", Updater.version);
                }
                return string.Format("DrasavoBot version {0}", Updater.version);
            }
        }

        public List<Conversion.Currency> currencies { get; } = Conversion.currencies;
        /// <summary>
        /// Backing field for currency, filled from Conversion's current currency at construction.
        /// </summary>
        public Conversion.Currency _currency = Conversion.GetCurrency();

        public List<SteamPrice.SteamSetting> steam_settings { get; } = SteamPrice.steam_settings;
        public SteamPrice.SteamSetting _steam_setting = SteamPrice.GetSteamSetting();

        /// <summary>
        /// Backing field for find_account; only the setter searches, so the initial empty value
        /// selects nothing.
        /// </summary>
        public string _find_account = "";

        /// <summary>
        /// Used for all main-window navigation and set once in the constructor.
        /// </summary>
        public MainWindowViewModel mainWindowViewModel { get; }

        public Language language
        {
            get { return _language; }
            // Changing the language rebuilds the screen. The setting is stored, the tab is reset
            // to 0 (which also resets the window widths), and a fresh MainViewModel is navigated
            // to. Its constructor takes over the shared event subscriptions from this instance.
            // language.name here is already the new value.
            set
            {
                this.RaiseAndSetIfChanged(ref _language, value);
                Translator.SetLanguage(language.name);
                tab_selected_index = 0;
                mainWindowViewModel.Router.Navigate.Execute(new MainViewModel(mainWindowViewModel));
            }
        }

        public Conversion.Currency currency
        {
            get { return _currency; }
            // Same rebuild path as language: the currency is stored through
            // Conversion.SetCurrency, the tab is reset to 0, and a new MainViewModel replaces this
            // one.
            set
            {
                this.RaiseAndSetIfChanged(ref _currency, value);
                Conversion.SetCurrency(currency.name);
                tab_selected_index = 0;
                mainWindowViewModel.Router.Navigate.Execute(new MainViewModel(mainWindowViewModel));
            }
        }

        public SteamPrice.SteamSetting steam_setting
        {
            get { return _steam_setting; }
            // Unlike language and currency, only the setting is stored; the screen is not rebuilt.
            set
            {
                this.RaiseAndSetIfChanged(ref _steam_setting, value);
                SteamPrice.SetSteamSetting(steam_setting.id);
            }
        }

        public string find_account
        {
            get { return _find_account; }
            set
            {
                this.RaiseAndSetIfChanged(ref _find_account, value);
                try
                {
                    // Selects the first account in list order whose lowercased username contains
                    // the lowercased query, or whose steamid contains it; later matches are
                    // ignored. The steamid is compared against the lowercased query without being
                    // lowered itself. An empty query matches the first account that has a username
                    // or steamid. A null query throws in ToLower, and the catch leaves the
                    // selection unchanged.
                    string find = find_account.ToLower();
                    foreach (Account account in sSetting.Accounts)
                    {
                        if ((!string.IsNullOrEmpty(account.username) && account.username.ToLower().Contains(find)) || (!string.IsNullOrEmpty(account.steamid) && account.steamid.Contains(find)))
                        {
                            account.SelectFromList();
                            break;
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Backing field for tab_selected_index; it is public, so writing it directly skips the
        /// width changes in the setter.
        /// </summary>
        public int _tab_selected_index = 0;
        public int tab_selected_index
        {
            get { return _tab_selected_index; }
            // Each tab gets fixed width limits in two writes: first one pixel above the final
            // value at once, then the final value 10 ms later on a worker task. For example, tab 1
            // gets 701/701 immediately, then 700/700. The first write makes the stored width
            // differ from the final one, so the final write is a change even when the previous tab
            // had the same width.
            set
            {
                this.RaiseAndSetIfChanged(ref _tab_selected_index, value);
                if (tab_selected_index == 0)
                {
                    sSetting.WindowSettings.min_width = 531;
                    sSetting.WindowSettings.max_width = 531;
                }
                else if (tab_selected_index == 1)
                {
                    sSetting.WindowSettings.min_width = 701;
                    sSetting.WindowSettings.max_width = 701;
                }
                else if (tab_selected_index == 2)
                {
                    sSetting.WindowSettings.min_width = 1051;
                    sSetting.WindowSettings.max_width = 1051;
                }
                else if (tab_selected_index == 3)
                {
                    sSetting.WindowSettings.min_width = 701;
                    sSetting.WindowSettings.max_width = 701;
                }
                else
                {
                    // Indices 4 and up get min 1051 and max 3001. Unlike tabs 0 to 3, they get no
                    // later write, so they keep those values.
                    sSetting.WindowSettings.min_width = 1051;
                    sSetting.WindowSettings.max_width = 3001;
                }

                _ = Task.Run(async () =>
                {
                    // The delayed step reads tab_selected_index again, so if the tab changed
                    // within the 10 ms, the widths follow the newer tab's branch.
                    await Task.Delay(10);
                    if (tab_selected_index == 0)
                    {
                        sSetting.WindowSettings.min_width = 530;
                        sSetting.WindowSettings.max_width = 530;
                    }
                    if (tab_selected_index == 1)
                    {
                        sSetting.WindowSettings.min_width = 700;
                        sSetting.WindowSettings.max_width = 700;
                    }
                    else if (tab_selected_index == 2)
                    {
                        // For tab 2 the minimum ends at 1050 either way. The maximum depends on
                        // the sub-tab: 1050 while sub-tab 0 is shown, 3000 otherwise.
                        sSetting.WindowSettings.min_width = 1050;
                        if (tab2_selected_index == 0)
                        {
                            sSetting.WindowSettings.max_width = 1050;
                        }
                        else
                        {
                            sSetting.WindowSettings.max_width = 3000;
                        }
                    }
                    else if (tab_selected_index == 3)
                    {
                        sSetting.WindowSettings.min_width = 700;
                        sSetting.WindowSettings.max_width = 700;
                    }
                });
            }
        }

        public int _tab2_selected_index = 0;
        public int tab2_selected_index
        {
            get { return _tab2_selected_index; }
            set
            {
                // Sub-tab 0 pins the maximum to 1050 through the same one-above step (1051 now,
                // 1050 after 10 ms). Any other sub-tab sets 3001 and keeps it. Only the maximum
                // changes here; the minimum set by tab 2 stays.
                this.RaiseAndSetIfChanged(ref _tab2_selected_index, value);
                if (tab2_selected_index == 0)
                {
                    sSetting.WindowSettings.max_width = 1051;
                }
                else
                {
                    sSetting.WindowSettings.max_width = 3001;
                }
                _ = Task.Run(async () =>
                {
                    await Task.Delay(10);
                    if (tab2_selected_index == 0)
                    {
                        sSetting.WindowSettings.max_width = 1050;
                    }
                });
            }
        }
        public int _tab3_selected_index = 0;
        public int tab3_selected_index
        {
            get { return _tab3_selected_index; }
            set
            {
                // Sub-tab 1 gets 1049 at once and 1050 after 10 ms, stepping from one below rather
                // than one above. Any other sub-tab gets 3000 with no follow-up.
                this.RaiseAndSetIfChanged(ref _tab3_selected_index, value);
                if (tab3_selected_index == 1)
                {
                    sSetting.WindowSettings.max_width = 1049;
                }
                else
                {
                    sSetting.WindowSettings.max_width = 3000;
                }
                _ = Task.Run(async () =>
                {
                    await Task.Delay(10);
                    if (tab3_selected_index == 1)
                    {
                        sSetting.WindowSettings.max_width = 1050;
                    }
                });
            }
        }

        public async void AddFromPanel()
        {

        }

        /// <summary>
        /// Opens the add-account screen in every case but one: bot mode with a paid subscription
        /// whose paid_accounts_count is reached. For example, with a limit of 5 and 5 accounts, 5
        /// &lt; 5 is false, so only a tray notice with the limit appears. Bot mode without an hwid,
        /// or without payment, is not limited here.
        /// </summary>
        public void AddMore()
        {
            if (isBot)
            {
                if (string.IsNullOrEmpty(sSetting.auth_user.hwid))
                {
                    mainWindowViewModel.Router.Navigate.Execute(new AddAccountViewModel(mainWindowViewModel));
                    return;
                }

                if (sSetting.auth_user.paid)
                {
                    if (Accounts.Count < sSetting.auth_user.paid_accounts_count)
                    {
                        mainWindowViewModel.Router.Navigate.Execute(new AddAccountViewModel(mainWindowViewModel));
                        return;
                    }
                    else
                    {
                        SystemTray.Notifi(string.Format(GetText("You cannot add more than {0} accounts. Expand your subscription."), sSetting.auth_user.paid_accounts_count), false);
                        return;
                    }
                }
                else
                {
                    mainWindowViewModel.Router.Navigate.Execute(new AddAccountViewModel(mainWindowViewModel));
                    return;
                }
            }
            else
            {
                mainWindowViewModel.Router.Navigate.Execute(new AddAccountViewModel(mainWindowViewModel));
                return;
            }
        }

        public void Transfer()
        {
            // Runs on a worker task. It writes a report under localFolder/Transfers, then asks
            // every other account in turn, in list order, to send its balance to the selected
            // account, and finally posts a tray notice. The start notice is posted first. Any
            // exception in the file or transfer steps ends the task with an error notice.
            _ = Task.Run(async () =>
            {
                SystemTray.Notifi(GetText("Started transferring balances to the selected account!"), false);
                try
                {
                    if (!Directory.Exists(Path.Combine(localFolder, "Transfers")))
                    {
                        Directory.CreateDirectory(Path.Combine(localFolder, "Transfers"));
                    }
                    long sum = 0;
                    double maxSum = 0;
                    double balance = 0;
                    // The file is named by the current local time, in the current culture's
                    // format, with '/', '\' and ':' turned into '.' so the name holds no path
                    // separators or colons.
                    using (StreamWriter file = new StreamWriter(Path.Combine(localFolder, "Transfers", DateTime.Now.ToString().Replace("/", ".").Replace("\\", ".").Replace(":", ".") + ".txt")))
                    {
                        file.WriteLine(GetText("Account balances:"));
                        foreach (Account account in sSetting.Accounts)
                        {
                            double balance_i = Conversion.ToDouble(account.balance);
                            file.WriteLine($"ID: {account.steamid} , Login: {account.username} , balance: {Conversion.ToCurrency(balance_i)}{Conversion.selected_currency.icon}");
                            balance += balance_i;
                        }
                        file.WriteLine(string.Format(GetText("Total amount of balances on all accounts: {0}{1}!"), Conversion.ToCurrency(balance), Conversion.selected_currency.icon));
                        file.WriteLine("\r\n------------------------------------------------------------------------------\r\n");
                        file.WriteLine(GetText("Balance transfer:"));
                        // Read after the balance list is written. With no steamid on the selected
                        // account, the task returns here, the file keeps only the balance section,
                        // and no closing notice is posted.
                        string steam_id = SelectedAccount.Account.steamid;
                        if (string.IsNullOrEmpty(steam_id))
                        {
                            return;
                        }
                        foreach (var account in sSetting.Accounts)
                        {
                            if (account.steamid != steam_id)
                            {
                                double balance_account = Conversion.ToDouble(account.balance);
                                // Accounts at zero are listed in the transfer section, but no
                                // transfer is requested for them.
                                if (balance_account == 0.0)
                                {
                                    file.WriteLine($"ID: {account.steamid} , Login: {account.username} , balance: {Conversion.ToCurrency(balance_account)}{Conversion.selected_currency.icon}");
                                    continue;
                                }
                                // maxSum adds parsed balances in currency units, while sum adds
                                // the values TransferMoney returns, which are shown only after
                                // dividing by 1000. For example, balances 3.5 and 2 give maxSum
                                // 5.5; transfers returning 3500 and 2000 give sum 5500, displayed
                                // as 5.5.
                                maxSum += balance_account;
                                long transferSum = await account.TransferMoney(steam_id, 0);
                                file.WriteLine($"ID: {account.steamid} , Login: {account.username} , balance: {Conversion.ToCurrency(transferSum / 1000.0)}{Conversion.selected_currency.icon}");
                                sum += transferSum;
                            }
                        }

                        file.WriteLine(string.Format(GetText("Transferred {0} {2} out of {1} {2} to {3} account!"), Conversion.ToCurrency(sum / 1000.0), Conversion.ToCurrency(maxSum), Conversion.selected_currency.icon, steam_id));
                        file.Close();
                    }

                    if (sSetting.isBot)
                    {
                        try
                        {
                            // In bot mode the raw sum (not divided by 1000) is sent with
                            // sSetting.bot_name as query parameters to an endpoint under
                            // Updater.app_domain. A failed or unsuccessful report is only logged
                            // and does not stop the closing notice.
                            Percent_Web stat = await (Updater.app_domain + "percent/AddTransfersBalance/?username_contact=" + sSetting.bot_name + "&sum=" + sum.ToString()).GetJsonAsync<Percent_Web>();
                            if (stat.success)
                            {
                                Program.logger.Info("MainView Transfer AddTransfersBalance success! sum=" + sum.ToString());
                            }
                            else
                            {
                                Program.logger.Info("MainView Transfer AddTransfersBalance Error! success == false!");
                            }
                        }
                        catch (Exception e1)
                        {
                            Program.logger.Error(e1, "MainView Transfer AddTransfersBalance error!");
                        }
                    }

                    SystemTray.Notifi(string.Format(GetText("Transferred {0} out of {1} to the selected account!"), Conversion.ToCurrency(sum / 1000.0), Conversion.ToCurrency(maxSum)), false);
                }
                catch (Exception e)
                {
                    Program.logger.Error(e, "MainView Transfer");
                    SystemTray.Notifi(string.Format(GetText("Error when transferring balances: {0}"), e.Message), false);
                }
            });
        }

        public void EnableList()
        {
            try
            {
                // Sets exposure_enable on each shared account. If the collection changes while the
                // foreach runs, its enumerator throws, and the empty catch leaves the accounts
                // already visited changed and the rest as they were. The same holds for the other
                // enable and disable toggles below.
                foreach (Account account in sSetting.Accounts)
                {
                    account.exposure_enable = true;
                }
            }
            catch
            {

            }
        }

        public void DisableList()
        {
            try
            {
                foreach (Account account in sSetting.Accounts)
                {
                    account.exposure_enable = false;
                }
            }
            catch
            {

            }
        }

        public void EnableCheckSales()
        {
            try
            {
                foreach (Account account in sSetting.Accounts)
                {
                    account.check_sales = true;
                }
            }
            catch
            {

            }
        }

        public void DisableCheckSales()
        {
            try
            {
                foreach (Account account in sSetting.Accounts)
                {
                    account.check_sales = false;
                }
            }
            catch
            {

            }
        }

        public void RemoveAllSales()
        {
            // Starts RemoveSales on all accounts at once and waits for them together. Task.WhenAll
            // rethrows if any of them fails, and the empty catch then swallows it. The success
            // notice is therefore posted only when every removal completes without an exception.
            _ = Task.Run(async () =>
            {
                try
                {
                    List<Task> tasks = new List<Task>();
                    foreach (Account account in sSetting.Accounts)
                    {
                        tasks.Add(account.RemoveSales());
                    }
                    await Task.WhenAll(tasks);
                    SystemTray.Notifi(GetText("Removed all items from sale on all accounts"), false);
                }
                catch
                {

                }
            });
        }
        /// <summary>
        /// Selects the first account with no drasavo_api, a status or can_p2p_status other than
        /// online, or no guard account. The "none found" notice appears only when every account
        /// passes.
        /// </summary>
        public void FindProblemAccount()
        {
            try
            {
                // Checks run in list order, so repeating the action selects the same earliest
                // failing account until that account passes.
                foreach (Account account in sSetting.Accounts)
                {
                    if (string.IsNullOrEmpty(account.drasavo_api) || account.status != Status.online || account.can_p2p_status != Status.online || account.steamGuardAccount == null)
                    {
                        account.SelectFromList();
                        return;
                    }
                }
                SystemTray.Notifi(GetText("No problem accounts found!"), false);
            }
            catch
            {

            }
        }
        public void EnableCheckPurchases()
        {
            try
            {
                foreach (Account account in sSetting.Accounts)
                {
                    account.check_purchase = true;
                }
            }
            catch
            {

            }
        }
        public void DisableCheckPurchases()
        {
            try
            {
                foreach (Account account in sSetting.Accounts)
                {
                    account.check_purchase = false;
                }
            }
            catch
            {

            }
        }

        public void LoadPrices()
        {
        }

        /// <summary>
        /// The result text from CheckDrasavoApi is shown when there is one. Otherwise a generic
        /// error is shown.
        /// </summary>
        public void Resend()
        {
            // CheckDrasavoApi runs on a worker task and reports through its out parameter. Both
            // flags are true here, whereas the background check on selection passes true, false.
            _ = Task.Run(() =>
            {
                if (SelectedAccount.Account.CheckDrasavoApi(out string result, true, true))
                {
                    SystemTray.Notifi(GetText("Successfully re-sent settings to drasavo!"), false);

                }
                else
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        SystemTray.Notifi(result, false);
                        return;
                    }
                    SystemTray.Notifi(GetText("Unknown error when sending settings to drasavo!"), false);
                }
            });
        }
        public void ConfirmAllSda()
        {
            _ = Task.Run(() =>
            {
                // checkmobile gets the selected account's SendsLogAdd and confirm_all: true. The
                // notice is posted after it returns and does not report its outcome.
                SelectedAccount.Account.checkmobile(SelectedAccount.Account.SendsLogAdd, confirm_all: true);
                SystemTray.Notifi(GetText("We sent a request for confirmation of all trades. See logs section."), false);
            });
        }

        public void ChangeStatus()
        {
            // The null-conditional calls in ChangeStatus and Unlogin make them do nothing when no
            // account is selected.
            sSetting.SelectedAccount?.Account?.ChangeStatus(mainWindowViewModel);
        }

        public void Unlogin()
        {
            sSetting.SelectedAccount?.Account?.Unlogin(true);
        }
        /// <summary>
        /// Toggle for OffOnAll: the first run sets every account offline, and each completed run
        /// flips the value, so runs alternate offline, online, offline.
        /// </summary>
        string status = Status.offline;
        public void OffOnAll()
        {
            // Accounts are set one after another, each awaited. The toggle flips only after the
            // loop and notice finish. An exception from any SetStatus is swallowed and leaves the
            // toggle unchanged, so the next run tries the same status again.
            _ = Task.Run(async () =>
              {
                  try
                  {
                      foreach (Account account in sSetting.Accounts)
                      {
                          await account.SetStatus(status);
                      }
                      SystemTray.Notifi(string.Format(GetText("Set status {0} on all account!"), status), false);
                      if (status == Status.offline)
                      {
                          status = Status.online;
                      }
                      else if (status == Status.online)
                      {
                          status = Status.offline;
                      }
                  }
                  catch
                  {

                  }
              });
        }

        /// <summary>
        /// Keeps the earlier account and removes any later one that shares its username or its
        /// steamid. An account without one (not yet logged in) shares it with none.
        /// </summary>
        public void RemoveDuplicate()
        {
            try
            {
                // Accounts.Count is re-read on each pass because removal shrinks the list, and j--
                // keeps the account that moves into slot j from being skipped. For example, with
                // A, B, A', A'', pass i=0 removes A' at j=2, then j returns to 2 and finds A''.
                for (int i = 0; i < Accounts.Count; i++)
                {
                    for (int j = i + 1; j < Accounts.Count; j++)
                    {
                        if ((!string.IsNullOrEmpty(Accounts[i].username) && Accounts[i].username == Accounts[j].username) || (!string.IsNullOrEmpty(Accounts[i].steamid) && Accounts[i].steamid == Accounts[j].steamid))
                        {
                            Accounts[j].RemoveFromList();
                            j--;
                            SystemTray.Notifi("Deleted duplicate: " + Accounts[i].username, false);
                        }
                    }
                }
                // Posted after the scan whether or not anything was removed.
                SystemTray.Notifi("All", false);
            }
            catch (Exception e)
            {
                SystemTray.Notifi("Error remove duplicate. Exeption: " + e.Message, false);
            }
        }

        public void UnloginAll()
        {
            // Calls Unlogin(true) on each account in turn on a worker task. The notice reuses the
            // set-status text with "Relogin" as the status.
            _ = Task.Run(async () =>
            {
                try
                {
                    foreach (Account account in sSetting.Accounts)
                    {
                        account.Unlogin(true);
                    }
                    SystemTray.Notifi(string.Format(GetText("Set status {0} on all account!"), "Relogin"), false);
                }
                catch
                {

                }
            });
        }

        public void ReloginAll()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    List<Account> accounts_all = new List<Account>();
                    foreach (Account i in sSetting.Accounts)
                    {
                        // Only accounts in error or relogin status are retried.
                        if (i.status == Status.error || i.status == Status.relogin)
                            accounts_all.Add(i);
                    }

                    // Batches of ten: (Count - 1) / 10 + 1 rounds up. For example, 23 accounts
                    // give 22 / 10 + 1 = 3 batches, covering slots 0-9, 10-19 and 20-22. With no
                    // accounts, -1 / 10 truncates to 0, so one empty batch runs and the closing
                    // notice is still posted.
                    for (int c = 0; c < (accounts_all.Count - 1) / 10 + 1; c++)
                    {
                        List<Account> accounts = new List<Account>();
                        for (int v = c * 10; v < Math.Min(accounts_all.Count, c * 10 + 10); v++)
                        {
                            accounts.Add(accounts_all[v]);
                        }
                        var tasks = new List<Task>();
                        accounts.ForEach(acc =>
                        {
                            tasks.Add(Task.Run(async () =>
                            {
                                try
                                {
                                    // Each account gets at most two tries. ReloginAccount returns
                                    // true when no retry is wanted and false after a failed login
                                    // step. An exception is logged to that account's logger and
                                    // does not affect others in the batch.
                                    for (int i = 0; i < 2; i++)
                                    {
                                        if (await ReloginAccount(acc))
                                            break;
                                    }
                                }
                                catch (Exception ea)
                                {
                                    acc.AccountLogger.Error(ea, "ReloginAll->ReloginAccount");
                                }
                            }));
                        });
                        // The next batch starts only when every task of this one finishes, so at
                        // most ten logins run at once.
                        await Task.WhenAll(tasks);
                    }
                    SystemTray.Notifi(string.Format("All accounts checked and relogin"), false);
                }
                catch (Exception e)
                {
                    SystemTray.Notifi(string.Format(GetText("Relogin all error. Exception: {0}"), e.Message), false);
                }
            });
        }

        /// <summary>
        /// Looks up the key only for accounts with no drasavo_api that are not in error or relogin,
        /// in batches of 10 like ReloginAll. A failure is logged per account and does not stop the
        /// others.
        /// </summary>
        public void DrasavoApiFindAll()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    List<Account> accounts_all = new List<Account>();
                    foreach (Account i in sSetting.Accounts)
                    {
                        if (i.status != Status.error && i.status != Status.relogin && string.IsNullOrEmpty(i.drasavo_api))
                            accounts_all.Add(i);
                    }
                    // Uses the same round-up batching as ReloginAll; the closing notice is posted
                    // even when no account matched.
                    for (int c = 0; c < (accounts_all.Count - 1) / 10 + 1; c++)
                    {
                        List<Account> accounts = new List<Account>();
                        for (int v = c * 10; v < Math.Min(accounts_all.Count, c * 10 + 10); v++)
                        {
                            accounts.Add(accounts_all[v]);
                        }
                        var tasks = new List<Task>();
                        accounts.ForEach(acc =>
                        {
                            tasks.Add(Task.Run(() =>
                            {
                                try
                                {
                                    acc.GetDrasavoApi(true);
                                }
                                catch (Exception ea)
                                {
                                    acc.AccountLogger.Error(ea, "DrasavoApiFindAll->Task");
                                }
                            }));
                        });
                        await Task.WhenAll(tasks);
                    }
                    SystemTray.Notifi(string.Format("All accounts checked and find drasavo api"), false);
                }
                catch (Exception e)
                {
                    SystemTray.Notifi(string.Format(GetText("DrasavoApiFindAll error. Exception: {0}"), e.Message), false);
                }
            });
        }

        public void GetLogs()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    // The dialog offers a zip filter and a default name of "logs " plus the local
                    // time with ':' replaced by '.'.
                    Avalonia.Controls.SaveFileDialog saveFileDialog = new Avalonia.Controls.SaveFileDialog
                    {
                        Filters = new List<FileDialogFilter> { new FileDialogFilter() { Name = "zip", Extensions = new List<string> { "zip" } } },
                        DefaultExtension = "zip",
                        InitialFileName = "logs " + DateTime.Now.ToString().Replace(":", "."),
                    };
                    // The dialog is opened through the dispatcher because it must run on the UI
                    // thread, and its chosen path is awaited back on the worker task. A null or
                    // empty path means nothing was chosen, and nothing is written.
                    string result = await Dispatcher.UIThread.InvokeAsync(() => saveFileDialog.ShowAsync(mainWindowViewModel.window));
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Zips the whole logs folder under localFolder into the chosen path.
                        // CreateFromDirectory throws if that file already exists, which ends in
                        // the error notice.
                        ZipFile.CreateFromDirectory(Path.Combine(localFolder, "logs"), result);
                        SystemTray.Notifi(string.Format(GetText("The archive with logs is saved to disk location of your choice!")), false);
                    }
                }
                catch (Exception e)
                {
                    SystemTray.Notifi(string.Format(GetText("Error create logs archive: {0}"), e.Message), false);
                }
            });
        }

        /// <summary>
        /// Performs a full login for one account in fixed order: Login_V2 with a freshly generated
        /// guard code, then JwtFinalizeLogin, session refresh from cookies, saving guard data and
        /// settings, FindApi, online status and key lookup. The result tells ReloginAll whether to
        /// stop. It returns true for success and for cases a retry cannot change (null account, no
        /// guard account). It returns false after any failed step, each of which also closes the
        /// account.
        /// </summary>
        public async Task<bool> ReloginAccount(Account account)
        {
            try
            {
                if (account == null)
                    return true;
                if (account.steamGuardAccount == null)
                {
                    account.Close();
                    return true;
                }
                string msg;
                if (!account.Login_V2(account.username, account.password, account.steamGuardAccount.GenerateSteamGuardCode(), out msg, account.steamGuardAccount))
                {
                    account.AccountLogger.Info("Login_V2 error: " + msg);
                    account.Close();
                    return false;
                }
                if (!account.JwtFinalizeLogin(out msg))
                {
                    account.AccountLogger.Info("JwtFinalizeLogin error: " + msg);
                    account.Close();
                    return false;
                }
                if (account.steamGuardAccount != null)
                {
                    // A missing Session is created with the account's proxy and the steamid parsed
                    // as ulong. A steamid that is empty or not numeric throws, and the catch
                    // returns false. An existing Session only gets the current proxy.
                    if (account.steamGuardAccount.Session == null)
                    {
                        account.steamGuardAccount.Session = new SessionData(account.proxy, account.proxy_type.type_id);
                        account.steamGuardAccount.Session.SteamID = ulong.Parse(account.steamid);
                    }
                    else
                    {
                        account.steamGuardAccount.Session.proxy = account.proxy;
                    }
                    // Each cookie is copied only when present, so a missing one leaves the earlier
                    // session value in place.
                    if (account.cookies.ContainsKey("sessionid"))
                        account.steamGuardAccount.Session.SessionID = account.cookies["sessionid"].Value;
                    if (account.cookies.ContainsKey("steamLoginSecure"))
                        account.steamGuardAccount.Session.SteamLoginSecure = account.cookies["steamLoginSecure"].Value;
                    if (account.cookies.ContainsKey("steamRememberLogin"))
                        account.steamGuardAccount.Session.steamRememberLogin = account.cookies["steamRememberLogin"].Value;
                    account.steamGuardAccount.AccountName = account.username;
                    // Guard data goes to the manifest, and then settings are saved, both before
                    // FindApi, so the new session is kept even if FindApi fails next.
                    sSetting.manifest.SaveAccount(account.steamGuardAccount, false);
                }

                sSetting.SaveSetting();

                if (!account.FindApi(out msg))
                {
                    SystemTray.Notifi(msg, false);
                    account.Close();
                    return false;
                }

                // The status is set on the UI thread because it drives bound views. A failure
                // ends up in the catch below.
                await Dispatcher.UIThread.InvokeAsync(() => account.SetStatus(Status.online));

                // Called after the status change; a throw from it still ends in the catch and
                // returns false.
                account.GetDrasavoApi(false);
                return true;
            }
            catch (Exception e)
            {
                // account is non-null here, because a null account returned true before the first
                // step.
                account?.Close();
                SystemTray.Notifi(string.Format(GetText("Relogin account Exception: {0}"), e.Message), false);
                account.AccountLogger.Error(e, "ReloginAccount");
                return false;
            }
        }

        public async Task UpdateCheck()
        {
            // UpdateCheck and Update delegate to Updater with no handling here, so their
            // exceptions reach the awaiting caller.
            await Updater.Check();
        }
        public async Task Update()
        {
            await Updater.Update();
        }

        /// <summary>
        /// Read once when the instance is built: true when ip.txt exists in localFolder. A file
        /// created later shows the button only on the next MainViewModel.
        /// </summary>
        public bool panelButtonVisible { get; } = File.Exists(Path.Combine(localFolder, "ip.txt"));

        /// <summary>
        /// The instance that listens to the shared static Accounts and SelectedAccount: the newest.
        /// </summary>
        static MainViewModel listening;

        /// <summary>
        /// Every instance subscribes to the shared static Accounts and SelectedAccount, and takes
        /// over from the one before it: a new main screen replaces the old one for good (language,
        /// currency, an added account), so the old one stops navigating and checking keys.
        /// </summary>
        public MainViewModel(MainWindowViewModel mainWindowViewModel)
        {
            this.mainWindowViewModel = mainWindowViewModel;
            // The previous instance's handlers are removed before this one's are added, so each
            // shared event has one handler from this class at a time.
            if (listening != null)
            {
                sSetting.Accounts.CollectionChanged -= listening.Accounts_CollectionChanged;
                sSetting.SelectedAccount.PropertyChanged -= listening.SelectedAccount_PropertyChanged;
            }
            listening = this;
            sSetting.Accounts.CollectionChanged += Accounts_CollectionChanged;
            sSetting.SelectedAccount.PropertyChanged += SelectedAccount_PropertyChanged;
            // Runs the selection handler once so Router shows a panel for the account already
            // selected; the handler does not read the sender or the "load" name.
            SelectedAccount_PropertyChanged(new object(), new PropertyChangedEventArgs("load"));
            // In bot mode the subscription data is loaded from file and checked off the UI thread.
            // The auth router is then pointed at the sign-in view when no hwid is known, and at
            // the info view otherwise. Navigation errors are swallowed.
            if (sSetting.isBot)
            {
                _ = Task.Run(async () =>
                  {
                      sSetting.LoadAuthUserFromFile();
                      await sSetting.CheckAuthUser();
                      await Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            try
                            {
                                if (string.IsNullOrEmpty(sSetting.auth_user.hwid))
                                {
                                    RouterAuth.Navigate.Execute(new AuthUserViewModel(this));
                                }
                                else
                                {
                                    RouterAuth.Navigate.Execute(new AuthUserInfoViewModel(this));
                                }
                            }
                            catch (Exception)
                            {
                            }
                        });
                  });
            }
        }

        private void Accounts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only a change that leaves the list empty matters. From a worker thread the
            // navigation is queued on the UI thread, and Wait blocks the caller until it has run.
            if (Accounts.Count == 0)
            {
                if (Dispatcher.UIThread.CheckAccess())
                {
                    mainWindowViewModel.Router.Navigate.Execute(new AddAccountViewModel(mainWindowViewModel));
                }
                else
                {
                    Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        mainWindowViewModel.Router.Navigate.Execute(new AddAccountViewModel(mainWindowViewModel));
                    }).Wait();
                }
            }
        }

        /// <summary>
        /// Shows the status panel when the selected account has a drasavo_api, and the key-entry
        /// panel otherwise. The key is re-checked in the background.
        /// </summary>
        private void SelectedAccount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sSetting.SelectedAccount?.Account != null)
            {
                try
                {
                    // The panel choice below uses drasavo_api as it is now, not the result of this
                    // background check.
                    _ = Task.Run(() =>
                    {
                        sSetting.SelectedAccount?.Account?.CheckDrasavoApi(out _, true, false);
                    });
                    sSetting.SelectedAccount.Account.ClearEvent();
                    sSetting.SelectedAccount.Account.ChangedNotificationEvent += Account_ChangedNotificationEvent;

                    // Both branches make the same choice; the second runs it on the UI thread and
                    // blocks until it completes.
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        if (!string.IsNullOrEmpty(sSetting.SelectedAccount.Account.drasavo_api))
                        {
                            Router.Navigate.Execute(new AccountStatusViewModel(this));
                        }
                        else
                        {
                            Router.Navigate.Execute(new ApiAddViewModel(this));
                        }
                    }
                    else
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            if (!string.IsNullOrEmpty(sSetting.SelectedAccount.Account.drasavo_api))
                            {
                                Router.Navigate.Execute(new AccountStatusViewModel(this));
                            }
                            else
                            {
                                Router.Navigate.Execute(new ApiAddViewModel(this));
                            }
                        }).Wait();
                    }
                }
                catch (Exception ea)
                {
                    Program.logger.Error(ea, "MainView SelectedAccount_PropertyChanged");
                }
            }
        }

        /// <summary>
        /// Keeps Router in step with the selected account's key. Losing the key shows the key-entry
        /// panel and resets the main tab to 0; gaining it moves from the key-entry panel to the
        /// status panel. The top of Router.NavigationStack is read by index, so at least one view
        /// must be on it. A view counts as key entry when its UrlPathSegment equals
        /// "ApiAddViewModel".
        /// </summary>
        private void Account_ChangedNotificationEvent()
        {
            if (SelectedAccount?.Account != null)
            {
                if (string.IsNullOrEmpty(SelectedAccount.Account.drasavo_api))
                {
                    if (Router.NavigationStack[Router.NavigationStack.Count - 1].UrlPathSegment == "ApiAddViewModel")
                    { return; }
                    tab_selected_index = 0;
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        Router.Navigate.Execute(new ApiAddViewModel(this));
                    }
                    else
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            Router.Navigate.Execute(new ApiAddViewModel(this));
                        }).Wait();
                    }
                }
                else
                {
                    if (Router.NavigationStack[Router.NavigationStack.Count - 1].UrlPathSegment != "ApiAddViewModel")
                    { return; }
                    if (Dispatcher.UIThread.CheckAccess())
                    {
                        Router.Navigate.Execute(new AccountStatusViewModel(this));
                    }
                    else
                    {
                        Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            Router.Navigate.Execute(new AccountStatusViewModel(this));
                        }).Wait();
                    }
                }
            }
        }

        public void OpenSalesPanel()
        {
            // The page is chosen by language name: "Russian" gets the Russian page and any other
            // language the English one. UseShellExecute lets the system open the address with its
            // default handler; on .NET it defaults to false, and a web address cannot be started
            // as a program.
            if (language.name == "Russian")
            {
                Process.Start(new ProcessStartInfo { FileName = "https://salespanel.ru/", UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo { FileName = "https://salespanel.ru/en/", UseShellExecute = true });
            }
        }

        public void OpenSalesPanelDocs()
        {
            // Follows the same language rule as OpenSalesPanel, for the documentation page.
            if (language.name == "Russian")
            {
                Process.Start(new ProcessStartInfo { FileName = "https://salespanel.ru/ru/doc1/", UseShellExecute = true });
            }
            else
            {
                Process.Start(new ProcessStartInfo { FileName = "https://salespanel.ru/en/doc1/", UseShellExecute = true });
            }
        }
    }
}
