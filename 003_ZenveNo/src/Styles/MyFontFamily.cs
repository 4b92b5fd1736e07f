using Avalonia.Media;

namespace ZenveNo.Styles {
    public class MyFontFamily : FontFamily {

        /// <summary>
        /// The language is read once per instance. "China" selects the embedded CJK font, and any
        /// other name selects the Segoe UI one.
        /// </summary>
        public MyFontFamily() : base(
            Translator.GetLanguage().name == "China" ? "resm:ZenveNo.Fonts.*.otf?assembly=ZenveNo#Noto Sans CJK TC" : "resm:ZenveNo.Fonts.*.ttf?assembly=ZenveNo#Segoe UI"
        )
        { }
    }
}
