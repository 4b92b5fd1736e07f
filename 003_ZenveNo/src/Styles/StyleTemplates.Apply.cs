using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Styling;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Styling;

namespace ZenveNo.Styles
{
    internal partial class StyleTemplates
    {
        /// <summary>
        /// Fills the empty templates of Styles.xaml: the switch (CheckBox.uberbox), the DataGrid
        /// column header and the context menu's list get the templates built here; any other empty
        /// template is dropped, so the theme's template stands.
        /// </summary>
        public static void Apply(IStyle styles)
        {
            if (styles is StyleInclude include) styles = include.Loaded;
            if (styles is Avalonia.Styling.Styles list)
            {
                foreach (var child in list) Apply(child);
                return;
            }
            if (styles is not Style style) return;
            var template = style.Setters.OfType<Setter>().FirstOrDefault(x => x.Property == TemplatedControl.TemplateProperty && x.Value is ControlTemplate { Content: null });
            if (template == null) return;
            style.Setters.Remove(template);
            IControlTemplate built = style.Selector?.ToString() switch
            {
                "CheckBox.uberbox" => new FuncControlTemplate((control, scope) => SwitchTemplate.Build(scope)),
                "DataGridColumnHeader" => new FuncControlTemplate((control, scope) => ColumnHeaderTemplate.Build(scope)),
                "ContextMenu" => new FuncControlTemplate((control, scope) => ListTemplate.Build(scope)),
                _ => null
            };
            if (built != null) style.Setters.Add(new Setter(TemplatedControl.TemplateProperty, built));
        }
    }
}
