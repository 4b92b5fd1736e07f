using Avalonia.Media;

namespace ZenveNo.Styles {
    public class MyFontFamily : Avalonia.Markup.Xaml.MarkupExtension {

        /// <summary>
        /// The language is read once per instance. "China" selects the CJK font, and any other
        /// name selects Segoe UI; the font files are not shipped, so the system font stands in.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider) => new FontFamily(
            Translator.GetLanguage().name == "China" ? "Noto Sans CJK TC, $Default" : "Segoe UI, $Default"
        );
    }
}
