/*
 * Tests the static conversion and translation helpers directly, with no window. Each test changes
 * a shared static setting, such as the currency or the language, and restores it in finally so
 * later tests see the saved value.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace ZenveNo.Tests
{
    /// <summary>The conversion and translation rules that every screen shows amounts and texts through.</summary>
    public class RulesTests
    {
        [Fact]
        public void AmountsAreKeptInDollarsAndShownInTheChosenCurrency()
        {
            var saved = sSetting.setting.currency;
            try
            {
                // With the EUR rate set to 0.92, 10 dollars shows as 9.2 and 9.2 converts back to
                // 10.
                Conversion.currencies.Single(c => c.name == "EUR").rate = 0.92;
                Conversion.SetCurrency("EUR");
                Assert.Equal(9.2, Conversion.ToCurrency(10));
                // The check allows nine decimal places because 9.2 / 0.92 in doubles need not give
                // exactly 10.
                Assert.Equal(10, Conversion.CurToDol(9.2), 9);
                // Typed text is read with either decimal separator.
                Assert.Equal(12.5, Conversion.ToDouble("12,5"));
                Assert.Equal(12.5, Conversion.ToDouble(" 12.5 "));

                // An unknown currency name leaves USD selected.
                Conversion.SetCurrency("XYZ");
                Assert.Equal("USD", Conversion.GetCurrency().name);
            }
            finally
            {
                Conversion.SetCurrency(saved);
            }
        }

        [Fact]
        public void DatesAreReadBackAsTheyAreShown()
        {
            var converter = new ZenveNo.conversionExtension.DateTimeConverter();
            var date = new System.DateTimeOffset(2026, 12, 25, 18, 30, 0, System.DateTimeOffset.Now.Offset);
            // The text is day.month.year hours:minutes, with no seconds, so the test date has zero
            // seconds and the local offset to survive the round trip.
            var shown = converter.Convert(date, typeof(string), null, CultureInfo.InvariantCulture);
            Assert.Equal("25.12.2026 18:30", shown);
            Assert.Equal(date, converter.ConvertBack(shown, typeof(System.DateTimeOffset), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void TextsAreTranslatedAndUnknownOnesStayAsWritten()
        {
            var saved = sSetting.setting.language;
            try
            {
                Translator.Init();
                Translator.SetLanguage("Russian");
                Assert.Equal("Загрузка", Translator.GetText("Loading"));
                // A view name as the second argument still gives the same Russian text for this
                // key.
                Assert.Equal("Загрузка", Translator.GetText("Loading", "ZenveNo.Views.SdaView"));
                // A text with no translation comes back unchanged.
                Assert.Equal("No such text", Translator.GetText("No such text"));

                Translator.SetLanguage("English");
                Assert.Equal("Loading", Translator.GetText("Loading"));
            }
            finally
            {
                Translator.SetLanguage(saved);
            }
        }
    }
}
