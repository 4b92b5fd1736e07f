using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// The program's texts in the chosen language, from the translation data shipped inside the
/// program (Translations.json: language name -> source text -> translation). A text with no
/// translation stays as written.
/// </summary>
public static class Translator
{
    public class Language
    {
        public string name { get; set; }

        public override string ToString() => name;
    }

    public static List<Language> languages = new List<Language>
    {
        new Language { name = "English" },
        new Language { name = "Russian" },
        new Language { name = "China" }
    };

    static Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>();

    public static void Init()
    {
        using var stream = typeof(Translator).Assembly.GetManifestResourceStream("ZenveNo.Translations.json");
        using var reader = new StreamReader(stream);
        translations = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd());
    }

    public static Language GetLanguage()
    {
        return languages.FirstOrDefault(x => x.name == sSetting.setting.language) ?? languages[0];
    }

    public static void SetLanguage(string name)
    {
        sSetting.setting.language = name;
        sSetting.SaveSetting();
    }

    public static string GetText(string text)
    {
        if (text != null && translations.TryGetValue(GetLanguage().name, out var texts) && texts.TryGetValue(text, out var translated))
        {
            return translated;
        }
        return text;
    }

    /// <summary>A view's text (classWindow names the view); the same table serves every view.</summary>
    public static string GetText(string text, string classWindow)
    {
        return GetText(text);
    }
}
