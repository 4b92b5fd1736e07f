/*
 * Keeps two name-to-dollar price tables from the price server, one for each source, and Init fills
 * both at start-up. The steam_setting id in the settings chooses which table GetSteamPrice reads,
 * and a missing name gives 0. GetBuffPrice always reads the Buff table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Flurl.Http;
using ZenveNo.Util;

namespace ZenveNo
{
    /// <summary>
    /// Item prices in dollars from the price server: Steam prices and Buff prices. The chosen
    /// source (stored in the settings) gives an item's steam_price.
    /// </summary>
    public static class SteamPrice
    {
        public class SteamSetting
        {
            public int id { get; set; }
            public string name { get; set; }

            public override string ToString() => name;
        }

        /// <summary>
        /// The settings store one of these ids, and an unknown id falls back to the first entry,
        /// Steam.
        /// </summary>
        public static List<SteamSetting> steam_settings = new List<SteamSetting>
        {
            new SteamSetting { id = 0, name = "Steam" },
            new SteamSetting { id = 1, name = "Buff" }
        };

        /// <summary>
        /// Each load replaces a whole dictionary. A failed load leaves the earlier one in place, at
        /// first empty.
        /// </summary>
        static Dictionary<string, double> steam_prices = new Dictionary<string, double>();
        static Dictionary<string, double> buff_prices = new Dictionary<string, double>();

        public static SteamSetting GetSteamSetting()
        {
            return steam_settings.FirstOrDefault(x => x.id == sSetting.setting.steam_setting) ?? steam_settings[0];
        }

        public static void SetSteamSetting(int id)
        {
            sSetting.setting.steam_setting = id;
            sSetting.SaveSetting();
        }

        public static double GetSteamPrice(string name)
        {
            // Only id 1 reads buff_prices. With Buff chosen, an item that Buff lacks gives 0 even
            // when Steam has a price for it.
            var prices = GetSteamSetting().id == 1 ? buff_prices : steam_prices;
            return prices.TryGetValue(name, out var price) ? price : 0;
        }

        public static double GetBuffPrice(string name)
        {
            return buff_prices.TryGetValue(name, out var price) ? price : 0;
        }

        public static void Init()
        {
            try
            {
                // The calling thread blocks until both loads finish, in order. If the Steam load
                // throws, the Buff load never runs, and the error is only logged, so lookups
                // return 0.
                LoadSteamPrice_TM().Wait();
                LoadBuffPrice().Wait();
            }
            catch (Exception ex)
            {
                sSetting.logger.Error(ex, "SteamPrice.Init");
            }
        }

        public static async Task LoadSteamPrice_TM()
        {
            steam_prices = await LinkGenerator.steam_prices_tm().GetJsonAsync<Dictionary<string, double>>();
        }

        public static async Task LoadBuffPrice()
        {
            buff_prices = await LinkGenerator.buff_prices().GetJsonAsync<Dictionary<string, double>>();
        }
    }
}
