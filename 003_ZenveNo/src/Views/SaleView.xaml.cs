using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ZenveNo.Views
{
    /// <summary>The sales tab: the selected account's listings, their limits and the repricing commands.</summary>
    public class SaleView : UserControl
    {
        public SaleView()
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
