/*
 * Empty ReactiveObject base that gives view models ReactiveUI change notification.
 */
using Avalonia.Media.Imaging;
using ReactiveUI;

namespace ZenveNo.ViewModels
{
    public class ViewModelBase : ReactiveObject
    {
        public ViewModelBase()
        {
           
        }

       
    }
}
