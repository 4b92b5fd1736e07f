/*
 * Backs the purchase page and works on whichever account sSetting.SelectedAccount holds at the
 * moment of each call. Setting the search text filters that account's purchase list at once. The
 * form fields start with the same values that a successful add resets them to. Add and remove-all
 * run the account's async calls on the thread pool and return at once.
 */
using ReactiveUI;
using System.Threading.Tasks;
using xNet;
using ZenveNo.Contexts;
using Notification.Avalonia.Messages;
using Notification.Avalonia.Enums;
using System;
using System.Diagnostics;

namespace ZenveNo.ViewModels
{
    public class PurchaseViewModel : ReactiveObject
    {
        public sSetting._SelectedAccount selectedAccount { get; } = sSetting.SelectedAccount;
        string _find_name = "";
        string _name_or_link = "";
        double _max_price = 0.5;
        int _count = 1;
        bool _add_enable = true;

        public string find_name
        {
            get => _find_name;
            set {
                this.RaiseAndSetIfChanged(ref _find_name, value);
                // Every change of the search text refilters the list, including clearing it to an
                // empty string.
                selectedAccount.Account.FindPurchase(find_name);
            }
        }

        public string name_or_link
        {
            get => _name_or_link;
            set => this.RaiseAndSetIfChanged(ref _name_or_link, value);
        }

        public double max_price
        {
            get => _max_price;
            set => this.RaiseAndSetIfChanged(ref _max_price, value);
        }

        public int count
        {
            get => _count;
            set => this.RaiseAndSetIfChanged(ref _count, value);
        }

        public bool add_enable
        {
            get => _add_enable;
            set => this.RaiseAndSetIfChanged(ref _add_enable, value);
        }

        /// <summary>
        /// The add button stays disabled until AddPurchase returns. The form is reset to the
        /// defaults (empty text, 0.5, 1) only on success, so a failed add keeps the input for
        /// another try.
        /// </summary>
        public void AddItem()
        {
            Task.Run(async () =>
            {
                add_enable = false;

                if (await selectedAccount.Account.AddPurchase(name_or_link, max_price, count))
                {
                    name_or_link = "";
                    max_price = 0.5;
                    count = 1;
                }

                add_enable = true;
            });
        }

        public void RemoveAll()
        {
            Task.Run(async () =>
            {
                await selectedAccount.Account.RemovePurchases();
            });
        }

        public void OpenFolder()
        {
            // UseShellExecute is needed for Process.Start to open a folder path in the system file
            // browser on .NET Core.
            Process.Start(new ProcessStartInfo()
            {
                FileName = LocalPath.localFolder,
                UseShellExecute = true
            });
        }

        public void ClearLogs()
        {
            selectedAccount.Account.PurchaseLogClear();
        }

        public void WsOpen()
        {
            // A socket is opened, and its ping started, only when none exists yet, so repeated
            // calls do not open a second connection.
            if (sSetting.websocket == null)
            {
                sSetting.wsOpen();
                sSetting.ping_wss();
            }
        }
    }
}
