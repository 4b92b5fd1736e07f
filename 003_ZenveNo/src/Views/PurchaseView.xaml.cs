using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ZenveNo.Views
{
    /// <summary>The purchases tab: the selected account's orders, a new order, and the purchase log.</summary>
    public class PurchaseView : UserControl
    {
        public PurchaseView()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
