/*
 * Prices and applies changes to the signed-in user's subscription. Choosing an account quantity or
 * a renewal period recomputes a price from fixed tables and the shared sSetting.auth_user, and
 * each price setter refreshes its button label through a property-change notification. The async
 * actions post to the server at Updater.app_domain and then call sSetting.CheckAuthUser to refresh
 * the shared user. The two invoice actions then re-run both selection setters, so the prices
 * follow the new paid state. Every action clears enable_button while it runs and sets it back at
 * the end, and each selection change also clears it for about one second.
 */
using DynamicData;
using DynamicData.Binding;
using Flurl.Http;
using ReactiveUI;
using System;
using System.Threading.Tasks;
using static sSetting;
using static VMProtect.SDK;

namespace ZenveNo.ViewModels
{
    public class AuthUserInfoViewModel : ReactiveObject, IRoutableViewModel
    {
        /// <summary>
        /// Kept alongside HostScreen because navigation goes through RouterAuth, a member of
        /// MainViewModel that IScreen does not expose.
        /// </summary>
        private MainViewModel mainViewModel { get; }
        public IScreen HostScreen { get; }
        public string UrlPathSegment { get { return "AuthUserInfoViewModel"; } }

        /// <summary>
        /// Uses the Russian template when the current language's name is Russian and the English
        /// one otherwise. Both go through Translator.GetText and are filled with
        /// change_account_price, so a price of 5 shows as ~5$.
        /// </summary>
        public string change_account_button_text
        {
            get
            {
                if (Translator.GetLanguage().name == "Russian")
                    return string.Format(Translator.GetText("Изменить количество за ~{0}$"), change_account_price);

                return string.Format(Translator.GetText("Change quantity at ~{0}$ price"), change_account_price);
            }
        }

        /// <summary>
        /// Built the same way as change_account_button_text, but from renew_subscription_price.
        /// </summary>
        public string renew_subscription_button_text
        {
            get
            {
                if (Translator.GetLanguage().name == "Russian")
                    return string.Format(Translator.GetText("Продлить подписку за ~{0}$"), renew_subscription_price);

                return string.Format(Translator.GetText("Renew subscription at ~{0}$ price"), renew_subscription_price);
            }
        }



        #region Buy account count inputs

        /// <summary>
        /// Wraps one option value so the option lists hold reference items; the selection setters
        /// read count from the chosen item.
        /// </summary>
        public class IntClass
        {
            public int count { get; set; }
        }

        /// <summary>
        /// Quantity options, filled by the constructor with 3, 10, 30 and 200.
        /// </summary>
        public ObservableCollectionExtended<IntClass> accounts_count { get; set; }


        private IntClass _selected_accounts_count;
        /// <summary>
        /// The code after RaiseAndSetIfChanged runs on every assignment, so reassigning the same
        /// item still recomputes the price. While the subscription is active, value must be
        /// non-null because its count is read.
        /// </summary>
        public IntClass selected_accounts_count
        {
            get => _selected_accounts_count;

            set
            {
                this.RaiseAndSetIfChanged(ref _selected_accounts_count, value);

                // An expired or never-paid subscription has no upgrade price, so the price is 0.
                if (sSetting.auth_user.paid_time > DateTime.UtcNow)
                {
                    // Only a quantity above the current paid quantity costs anything; the same or
                    // a lower quantity sets the price to 0.
                    if (selected_accounts_count.count > sSetting.auth_user.paid_accounts_count)
                    {
                        double price = 0.0f;

                        // The tables give the full 30-day price for going from the current paid
                        // quantity to the selected one. A pair not listed, or a current quantity
                        // other than 0, 3, 10 or 30, leaves the price at 0.
                        if(sSetting.auth_user.paid_accounts_count == 0)
                        {
                            switch (selected_accounts_count.count)
                            {
                                case 3:
                                    price = 15;
                                    break;
                                case 10:
                                    price = 22;
                                    break;
                                case 30:
                                    price = 30;
                                    break;
                                case 200:
                                    price = 45;
                                    break;
                            }
                        }
                        else if(sSetting.auth_user.paid_accounts_count == 3)
                        {
                            switch (selected_accounts_count.count)
                            {
                                case 10:
                                    price = 7;
                                    break;
                                case 30:
                                    price = 15;
                                    break;
                                case 200:
                                    price = 30;
                                    break;
                            }
                        }
                        else if(sSetting.auth_user.paid_accounts_count == 10)
                        {
                            switch (selected_accounts_count.count)
                            {
                                case 30:
                                    price = 8;
                                    break;
                                case 200:
                                    price = 23;
                                    break;
                            }
                        }
                        else if(sSetting.auth_user.paid_accounts_count == 30)
                        {
                            switch (selected_accounts_count.count)
                            {
                                case 200:
                                    price = 15;
                                    break;
                            }
                        }

                        // Prorates the 30-day price over the remaining paid time, adding 1 before
                        // truncating so a started day counts as a whole one. Paid 3, selected 30
                        // and 9.4 days left gives (int)10.4 = 10 days, so 15 / 30 * 10 = 5.
                        int remainDays = (int)((sSetting.auth_user.paid_time - DateTime.UtcNow).TotalDays + 1.0f);
                        price = (price / 30) * remainDays;

                        change_account_price = Math.Round(price, 3);
                    }
                    else
                    {
                        change_account_price = 0;
                    }
                }
                else
                {
                    change_account_price = 0;
                }


                // Disables the buttons for about one second after each selection change. The task
                // runs on the thread pool and is not awaited, so the setter returns at once.
                Task.Run(async () =>
                {
                    enable_button = false;
                    await Task.Delay(1000);
                    enable_button = true;
                });
            }
        }

        private double _change_account_price;
        /// <summary>
        /// Also raises a change for change_account_button_text, whose getter formats this value and
        /// would otherwise show an outdated price.
        /// </summary>
        public double change_account_price
        {
            get => _change_account_price;
            set
            {
                this.RaiseAndSetIfChanged(ref _change_account_price, value);
                this.RaisePropertyChanged(nameof(change_account_button_text));
            }
        }


        /// <summary>
        /// Renewal periods in days, filled by the constructor with 15, 30, 60 and 90.
        /// </summary>
        public ObservableCollectionExtended<IntClass> renew_days { get; set; }

        private IntClass _selected_renew_days;
        public IntClass selected_renew_days
        {
            get => _selected_renew_days;

            set
            {
                this.RaiseAndSetIfChanged(ref _selected_renew_days, value);

                // A user with no paid quantity has nothing to renew, so the price is 0; otherwise
                // value must be non-null because its count is read.
                if (sSetting.auth_user.paid_accounts_count > 0)
                {
                    double price = 0.0f;

                    // Looks up the 30-day price for the current paid quantity and scales it by the
                    // chosen days: paid 10 and 60 days gives 22 / 30 * 60 = 44. A positive paid
                    // quantity missing from the table leaves the price at 0.
                    switch (sSetting.auth_user.paid_accounts_count)
                    {
                        case 3:
                            price = 15;
                            break;
                        case 10:
                            price = 22;
                            break;
                        case 30:
                            price = 30;
                            break;
                        case 200:
                            price = 45;
                            break;
                    }

                    price = (price / 30) * selected_renew_days.count;

                    renew_subscription_price = Math.Round(price, 3);
                }
                else
                {
                    renew_subscription_price = 0;
                }



                Task.Run(async () =>
                {
                    enable_button = false;
                    await Task.Delay(1000);
                    enable_button = true;
                });
            }
        }

        private double _renew_subscription_price;
        public double renew_subscription_price
        {
            get => _renew_subscription_price;
            set
            {
                this.RaiseAndSetIfChanged(ref _renew_subscription_price, value);
                // Refreshes renew_subscription_button_text, which formats this value.
                this.RaisePropertyChanged(nameof(renew_subscription_button_text));
            }
        }

        #endregion


        private bool _enable_button;
        /// <summary>
        /// Cleared while an action runs and during the one-second delay after a selection change.
        /// The actions and those delayed tasks write it independently.
        /// </summary>
        public bool enable_button
        {
            get => _enable_button;
            set => this.RaiseAndSetIfChanged(ref _enable_button, value);
        }



        /// <summary>
        /// Fills both option lists. Both selections start null, so no price is computed until a
        /// selection is assigned.
        /// </summary>
        public AuthUserInfoViewModel(MainViewModel screen)
        {
            mainViewModel = screen;
            HostScreen = screen;
            accounts_count = new ObservableCollectionExtended<IntClass>
            {
                new IntClass { count = 3 }, new IntClass { count = 10 }, new IntClass { count = 30 }, new IntClass { count = 200 }
            };
            renew_days = new ObservableCollectionExtended<IntClass>
            {
                new IntClass { count = 15 }, new IntClass { count = 30 }, new IntClass { count = 60 }, new IntClass { count = 90 }
            };
        }

        /// <summary>
        /// Clears the stored user through sSetting.LogoutAuthUser and returns the auth router to a
        /// new start view.
        /// </summary>
        public void LogOut()
        {
            enable_button = false;
            sSetting.LogoutAuthUser();
            mainViewModel.RouterAuth.Navigate.Execute(new AuthUserViewModel(mainViewModel));
            enable_button = true;
        }

        /// <summary>
        /// Keeps the buttons disabled until sSetting.CheckAuthUser has refreshed the shared user.
        /// </summary>
        public async Task Reload()
        {
            enable_button = false;
            await sSetting.CheckAuthUser();
            enable_button = true;
        }

        /// <summary>
        /// Sends the stored username and password to the server's ClearHwid route. On success it
        /// reloads the user so the shared state matches the server.
        /// </summary>
        public async Task BindToPC()
        {
            enable_button = false;
            try
            {
                ResponseRegisterAuth response_register;

                response_register = await (Updater.app_domain + DecryptString("auth/ClearHwid/"))
                                        .WithHeader("AppLanguage", Translator.GetLanguage().name)
                                        .PostJsonAsync(new
                                        {
                                            username = sSetting.auth_user.username,
                                            password = sSetting.auth_user.password
                                        })
                                        .ReceiveJson<ResponseRegisterAuth>();

                // When success is not true, the server's msg is shown if present, and a generic
                // translated error otherwise.
                if (response_register.success == true)
                {
                    await sSetting.CheckAuthUser();
                }
                else if (!string.IsNullOrEmpty(response_register?.msg))
                {

                    SystemTray.Notifi(response_register?.msg, false, 15000);
                }
                else
                {

                    SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try again later!")), false, 15000);
                }
            }
            catch { }
            enable_button = true;
        }


        /// <summary>
        /// JSON body of both invoice requests. Each request sets only one of the two amounts, so
        /// the other is sent as 0.
        /// </summary>
        public class Invoice
        {
            public string username { get; set; }
            public string drasavo_api_key { get; set; }
            public int need_accounts_count { get; set; }
            public int need_add_days { get; set; }
        }

        /// <summary>
        /// Requests an invoice that changes the paid quantity to the selected one, using the
        /// selected account's API key.
        /// </summary>
        public async Task ChangeAccountCount()
        {
            enable_button = false;
            try
            {
                // An invoice needs the selected trading account's Drasavo API key. An empty key
                // stops before any request is sent.
                if (!string.IsNullOrEmpty(sSetting.SelectedAccount.Account.drasavo_api))
                {
                    ResponseRegisterAuth response_register;

                    response_register = await (Updater.app_domain + DecryptString("auth/InvoiceEditSlots/"))
                                            .WithHeader("AppLanguage", Translator.GetLanguage().name)
                                            .PostJsonAsync(new Invoice()
                                            {
                                                username = sSetting.auth_user.username,
                                                drasavo_api_key = sSetting.SelectedAccount.Account.drasavo_api,
                                                need_accounts_count = selected_accounts_count.count
                                            })
                                            .ReceiveJson<ResponseRegisterAuth>();

                    // On success the shared user is reloaded first, so the prices recomputed below
                    // use the new paid quantity and paid time.
                    if (response_register.success == true)
                    {
                        await sSetting.CheckAuthUser();
                    }
                    else if (!string.IsNullOrEmpty(response_register?.msg))
                    {

                        SystemTray.Notifi(response_register?.msg, false, 15000);
                    }
                    else
                    {

                        SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try again later!")), false, 15000);
                    }
                }
                else
                {
                    SystemTray.Notifi(Translator.GetText(DecryptString("Selected account has an empty Drasavo API key")), false, 15000);
                }
            }
            catch (Exception ex)
            {
                // Unlike in BindToPC, any exception from the checks or the request is reported
                // with its message.
                SystemTray.Notifi(string.Format(Translator.GetText(DecryptString("Error: {0}")), ex.Message), false, 15000);
            }


            // Assigning each selection to itself re-runs both setters, which recomputes both
            // prices from the refreshed user and starts the one-second disable again.
            // RaiseAndSetIfChanged raises no change here because the item is the same.
            selected_accounts_count = selected_accounts_count;
            selected_renew_days = selected_renew_days;

            // The delayed tasks started by the setters above can still set enable_button after
            // this line, first false and then true a second later.
            enable_button = true;
        }

        /// <summary>
        /// Follows the same flow as ChangeAccountCount against the add-days invoice route, sending
        /// the selected number of days and leaving need_accounts_count at 0.
        /// </summary>
        public async Task RenewSubscription()
        {
            enable_button = false;
            try
            {
                if (!string.IsNullOrEmpty(sSetting.SelectedAccount.Account.drasavo_api))
                {
                    ResponseRegisterAuth response_register;

                    response_register = await (Updater.app_domain + DecryptString("auth/InvoiceAddDays/"))
                                            .WithHeader("AppLanguage", Translator.GetLanguage().name)
                                            .PostJsonAsync(new Invoice()
                                            {
                                                username = sSetting.auth_user.username,
                                                drasavo_api_key = sSetting.SelectedAccount.Account.drasavo_api,
                                                need_add_days = selected_renew_days.count
                                            })
                                            .ReceiveJson<ResponseRegisterAuth>();

                    if (response_register.success == true)
                    {
                        await sSetting.CheckAuthUser();
                    }
                    else if (!string.IsNullOrEmpty(response_register?.msg))
                    {

                        SystemTray.Notifi(response_register?.msg, false, 15000);
                    }
                    else
                    {

                        SystemTray.Notifi(Translator.GetText(DecryptString("Error. Try again later!")), false, 15000);
                    }
                }
                else
                {
                    SystemTray.Notifi(Translator.GetText(DecryptString("Selected account has an empty Drasavo API key")), false, 15000);
                }
            }
            catch (Exception ex)
            {
                SystemTray.Notifi(string.Format(Translator.GetText(DecryptString("Error: {0}")), ex.Message), false, 15000);
            }

            selected_accounts_count = selected_accounts_count;
            selected_renew_days = selected_renew_days;

            enable_button = true;
        }
    }
}
