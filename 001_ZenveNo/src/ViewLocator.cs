/*
 * Data template that turns any ViewModelBase object into a control by swapping "ViewModel" for
 * "View" in its full type name and creating that type.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using ZenveNo.ViewModels;

namespace ZenveNo
{
    public class ViewLocator : IDataTemplate
    {
        public bool SupportsRecycling => false;

        public Control Build(object data)
        {
            // Maps a view model to its view by name, e.g. ZenveNo.ViewModels.MainWindowViewModel
            // becomes ZenveNo.Views.MainWindowView.
            var name = data.GetType().FullName.Replace("ViewModel", "View");
            // Without an assembly-qualified name, Type.GetType searches only the calling assembly
            // and the core library, and returns null if nothing matches.
            var type = Type.GetType(name);

            if (type != null)
            {
                return (Control)Activator.CreateInstance(type);
            }

            // A missing view shows this placeholder text rather than throwing.
            return new TextBlock { Text = "Not Found: " + name };
        }

        public bool Match(object data)
        {
            return data is ViewModelBase;
        }
    }
}
