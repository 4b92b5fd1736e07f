using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Flurl.Http;
using ZenveNo.Util;

namespace ZenveNo
{
    /// <summary>
    /// Amounts are kept in US dollars; the chosen currency (stored in the settings) is for display
    /// and input. Rates come from the currency service.
    /// </summary>
    public static class Conversion
    {
        public class Currency
        {
            public string name { get; set; }
            public string icon { get; set; }
            /// <summary>Units of this currency for one dollar.</summary>
            public double rate { get; set; } = 1;

            public override string ToString() => name;
        }

        /// <summary>The currency service's answer: units of each currency for one dollar.</summary>
        public class Rates
        {
            public bool success { get; set; }
            public Dictionary<string, decimal> rates { get; set; }
        }

        public static List<Currency> currencies = new List<Currency>
        {
            new Currency { name = "USD", icon = "$" },
            new Currency { name = "EUR", icon = "€" },
            new Currency { name = "RUB", icon = "₽" },
            new Currency { name = "CNY", icon = "¥" }
        };

        /// <summary>The currency of each marketplace site, for sSetting.exchange_rates.</summary>
        static readonly Dictionary<Site, string> siteCurrencies = new Dictionary<Site, string>
        {
            { Site.Russian, "RUB" },
            { Site.English, "USD" },
            { Site.China, "CNY" }
        };

        public static Currency selected_currency => GetCurrency();

        public static Currency GetCurrency()
        {
            return currencies.FirstOrDefault(x => x.name == sSetting.setting.currency) ?? currencies[0];
        }

        public static void SetCurrency(string name)
        {
            sSetting.setting.currency = name;
            sSetting.SaveSetting();
        }

        /// <summary>A number, or text with either decimal separator.</summary>
        public static double ToDouble(object value)
        {
            if (value is string text)
            {
                return double.Parse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>Dollars in the chosen currency, to thousandths.</summary>
        public static double ToCurrency(double value)
        {
            return Math.Round(value * selected_currency.rate, 3);
        }

        /// <summary>An amount in the chosen currency back in dollars.</summary>
        public static double CurToDol(double value)
        {
            return value / selected_currency.rate;
        }

        public static void Init()
        {
            try
            {
                Task.Run(LoadCurrencys).Wait();
            }
            catch (Exception ex)
            {
                sSetting.logger.Error(ex, "Conversion.Init");
            }
        }

        public static async Task LoadCurrencys()
        {
            var answer = await LinkGenerator.get_currencies().GetJsonAsync<Rates>();
            if (!answer.success) return;
            foreach (var currency in currencies)
            {
                if (answer.rates.TryGetValue(currency.name, out var rate)) currency.rate = (double)rate;
            }
            foreach (var site in siteCurrencies)
            {
                if (answer.rates.TryGetValue(site.Value, out var rate)) sSetting.exchange_rates[site.Key.ToString()] = rate;
            }
        }
    }
}
