/*
 * Backs the sales page for the selected account. It sets the minimum or maximum sale price of
 * items to a percentage of their Steam price, either once on demand or every 10 minutes when the
 * auto flags are on. It reloads an account's sales when the selection changes and that account has
 * none loaded. Most other commands pass straight to the selected account on the thread pool. The
 * settings button is disabled while a price run is in progress.
 */
using ReactiveUI;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Timers;
using ZenveNo.Contexts;

namespace ZenveNo.ViewModels
{
    public class SaleViewModel : ReactiveObject
    {
        public sSetting._SelectedAccount selectedAccount { get; } = sSetting.SelectedAccount;
        string _find_name = "";
        private bool _visible_setting;
        private bool _only_empty = true;
        private bool _on_all;
        private bool _set_min_auto ;
        private bool _set_max_auto ;
        private bool _enable_setting_button  = true;

        /// <summary>
        /// 600000 ms, so the auto-price job runs every 10 minutes.
        /// </summary>
        Timer auto_price_timer = new Timer(600000);

        public string find_name
        {
            get => _find_name;
            set { 
                this.RaiseAndSetIfChanged(ref _find_name, value);
                selectedAccount.Account.FindSales(find_name);
            }
        }

        public bool visible_setting
        {
            get => _visible_setting;
            set => this.RaiseAndSetIfChanged(ref _visible_setting, value);
        }

        public bool only_empty
        {
            get => _only_empty;
            set => this.RaiseAndSetIfChanged(ref _only_empty, value);
        }

        public bool on_all
        {
            get => _on_all;
            set => this.RaiseAndSetIfChanged(ref _on_all, value);
        }

        public bool enable_setting_button
        {
            get => _enable_setting_button;
            set => this.RaiseAndSetIfChanged(ref _enable_setting_button, value);
        }

        public bool set_min_auto
        {
            get => _set_min_auto;
            set => this.RaiseAndSetIfChanged(ref _set_min_auto, value);
        }

        public bool set_max_auto
        {
            get => _set_max_auto;
            set => this.RaiseAndSetIfChanged(ref _set_max_auto, value);
        }

        public bool edit_only_min_price_set
        {
            get => sSetting.edit_only_min_price_set;
            // The value is stored in the shared sSetting field rather than in this instance, so
            // every instance and the rest of the program see the same flag.
            set => this.RaiseAndSetIfChanged(ref sSetting.edit_only_min_price_set, value);
        }

        private int _percent_steam = 100;
        public int percent_steam
        {
            get => _percent_steam;
            set => this.RaiseAndSetIfChanged(ref _percent_steam, value);
        }

        
        public SaleViewModel()
        {
            selectedAccount.PropertyChanged += SelectedAccount_PropertyChanged;

            auto_price_timer.AutoReset = true;
            auto_price_timer.Elapsed += Auto_price_timer_Elapsed;
            auto_price_timer.Start();
        }

        /// <summary>
        /// The timer is stopped while the work runs and restarted afterwards. SetMin and SetMax
        /// catch their own errors, so Start is always reached. The minimum price is set before the
        /// maximum when both flags are on.
        /// </summary>
        private void Auto_price_timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Task.Run(async () =>
            {
                auto_price_timer.Stop();

                if (set_min_auto == true)
                {
                    await SetMin();
                }

                if (set_max_auto == true)
                {
                    await SetMax();
                }

                auto_price_timer.Start();
            });
        }

        /// <summary>
        /// Runs on any property change of the selection holder. A null account or null sales list
        /// makes ?.Count == 0 false, so only a loaded, empty list triggers a refresh.
        /// </summary>
        private async void SelectedAccount_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (selectedAccount?.Account?.Sales?.Count == 0)
            {
                await selectedAccount.Account.RefreshSales();
            }
        }

        /// <summary>
        /// With on_all the change covers every account's full sales list, otherwise only the
        /// selected account's list. With only_empty only items whose min_price is still 0 are
        /// changed, and without it every item is overwritten. The button is re-enabled after both
        /// success and error.
        /// </summary>
        public async Task SetMin()
        {
            await Task.Run(() =>
            {
                try
                {
                    enable_setting_button = false;

                    SystemTray.Notifi(Translator.GetText("Started setting min prices!"), false);

                    if (on_all)
                    {
                        foreach (var acc in sSetting.Accounts)
                        {
                            foreach (var item in acc.Sales_All)
                            {
                                if (!only_empty || (only_empty && item.porog_info.min_price == 0))
                                {
                                    // Multiplies before dividing, so a Steam price of 10 at
                                    // percent_steam 90 gives 9.
                                    item.porog_info.min_price = item.price_info.steam_price * percent_steam / 100;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in selectedAccount.Account.Sales_All)
                        {
                            if (!only_empty || (only_empty && item.porog_info.min_price == 0))
                            {
                                item.porog_info.min_price = item.price_info.steam_price * percent_steam / 100;
                            }
                        }
                    }

                    SystemTray.Notifi(Translator.GetText("Set min prices successful!"), false);
                }
                catch(Exception ex)
                {
                    sSetting.logger.Error(ex, "SetMinPrices");
                    SystemTray.Notifi(String.Format(Translator.GetText("Set min prices error: {0}"), ex.Message), false);
                }


                enable_setting_button = true;
            });
        }

        /// <summary>
        /// Starts SetMin without awaiting it; errors are handled inside SetMin.
        /// </summary>
        public void SetMinPrices()
        {
            SetMin();
        }

        /// <summary>
        /// Works like SetMin but reads and writes max_price, using the same percent_steam and
        /// filters.
        /// </summary>
        public async Task SetMax()
        {
            await Task.Run(() =>
            {
                try
                {
                    enable_setting_button = false;

                    SystemTray.Notifi(Translator.GetText("Started setting max prices!"), false);

                    if (on_all)
                    {
                        foreach (var acc in sSetting.Accounts)
                        {
                            foreach (var item in acc.Sales_All)
                            {
                                if (!only_empty || (only_empty && item.porog_info.max_price == 0))
                                {
                                    item.porog_info.max_price = item.price_info.steam_price * percent_steam / 100;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (var item in selectedAccount.Account.Sales_All)
                        {
                            if (!only_empty || (only_empty && item.porog_info.max_price == 0))
                            {
                                item.porog_info.max_price = item.price_info.steam_price * percent_steam / 100;
                            }
                        }
                    }

                    SystemTray.Notifi(Translator.GetText("Set max prices successful!"), false);
                }
                catch (Exception ex)
                {
                    sSetting.logger.Error(ex, "SetMaxPrices");
                    SystemTray.Notifi(String.Format(Translator.GetText("Set max prices error: {0}"), ex.Message), false);
                }

                enable_setting_button = true;
            });
        }

        public void SetMaxPrices()
        {
            SetMax();
        }

        public void ShowSetting()
        {
            visible_setting = !visible_setting;
        }

        public void ShowPrices()
        {
            // The isUse flag is toggled first so that the refresh below already uses the new
            // value.
            selectedAccount.Account.isUse = !selectedAccount.Account.isUse;
            Task.Run(async () =>
            {
                await selectedAccount.Account.RefreshSales();
            });
        }

        public void RemovePrices()
        {
            Task.Run(async () =>
            {
                // Unused prices are removed before the refresh, so the reloaded list no longer
                // contains them.
                selectedAccount.Account.RemoveDontUsePrices();
                await selectedAccount.Account.RefreshSales();
            });
        }
        public void LowerMin()
        {
            selectedAccount.Account.LowerPrices(false);
        }

        public void LowerMax()
        {
            selectedAccount.Account.LowerPrices(true);
        }

        public void LowerPrices()
        {
            Task.Run(async () =>
            {
                await selectedAccount.Account.LowerPrices();
            });
        }

        public void RefreshSales()
        {
            Task.Run(async () =>
            {
                await selectedAccount.Account.RefreshSales();
            });
        }

        public void RemoveAll()
        {
            Task.Run(async () =>
            {
                await selectedAccount.Account.RemoveSales();
            });
        }
    }
}
