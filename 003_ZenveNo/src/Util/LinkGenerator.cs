/*
 * Builds endpoint URLs as plain strings and sends nothing itself. The *_v1 methods append a path
 * and a query to the static prefix drasavo_api_v1, and the rest return fixed addresses or ones
 * rooted at sSetting.setting.price_server. The prefix fields are static and read on every call, so
 * they must be assigned before the first *_v1 call, and a later assignment changes every URL built
 * after it. Query values go in exactly as passed, except bot_name in im_reffered_by_v1, which is
 * URL-encoded.
 */
using System.Web;

namespace ZenveNo.Util {
    public class LinkGenerator {
        /// <summary>
        /// Each path is joined to this prefix with no separator, so the prefix has to end with its
        /// slash: a prefix P ending in '/' and key K give P + "user?api=K" from user_v1.
        /// </summary>
        public static string drasavo_api_v1 = "";
        public static string drasavo_wss = "";
        public static string drasavo_items_wss = "";
        public static string set_my_steamapi_v1(string drasavo_api, string steam_api) {
            return string.Concat(drasavo_api_v1, "set-my-steamapi?api=", drasavo_api, "&steam_api=", steam_api);
        }
        public static string change_tradelink_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "change-tradelink?api=", drasavo_api);
        }
        public static string user_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "user?api=", drasavo_api);
        }
        public static string ready_to_transfer_p2p_v1(string steam_api) {
            return string.Concat(drasavo_api_v1, "ready-to-transfer-p2p?steam_api=", steam_api);
        }
        public static string list_items_steam_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "list-items-steam?api=", drasavo_api);
        }
        public static string edit_items_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "edit-items?api=", drasavo_api);
        }
        public static string steam_trade_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "steam-trade/?api=", drasavo_api);
        }
        public static string search_items_by_name_v1(string drasavo_api, string items_data) {
            // items_data is inserted unchanged, so a '&' inside it would start a new query
            // parameter.
            return string.Concat(drasavo_api_v1, "search-items-by-name?api=", drasavo_api, "&names=", items_data);
        }
        public static string mass_info_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "mass-info?api=", drasavo_api);
        }
        public static string get_my_inventory_v1(string drasavo_api) {
            // skip=0 and game=730 are fixed, so this URL always starts at offset 0 and cannot
            // select another game.
            return string.Concat(drasavo_api_v1, "get-my-inventory?api=", drasavo_api, "&skip=0&game=730");
        }
        public static string remove_all_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "remove-all?api=", drasavo_api);
        }
        public static string update_rank_v1(string drasavo_api, string rank) {
            return string.Concat(drasavo_api_v1, "update-rank/?api=", drasavo_api, "&rank=", rank);
        }
        public static string im_reffered_by_v1(string drasavo_api, string bot_name) {
            // A null or empty bot_name drops the login parameter entirely. Otherwise UrlEncode
            // keeps the name from breaking the query, so "a b&c" becomes "a+b%26c".
            if (!string.IsNullOrEmpty(bot_name)) {
                return string.Concat(drasavo_api_v1, "im-reffered-by?api=", drasavo_api, "&code=botref&login=", HttpUtility.UrlEncode(bot_name));
            }

            return string.Concat(drasavo_api_v1, "im-reffered-by?api=", drasavo_api, "&code=botref");
        }
        public static string fetch_my_inventory_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "fetch-my-inventory?api=", drasavo_api);
        }
        public static string steam_token_v1(string drasavo_api) {
            return string.Concat(drasavo_api_v1, "user/steam-token/?api=", drasavo_api);
        }
        public static string transfer_money_v1(string drasavo_api, string steam_id, long amount) {
            // amount is rendered with long.ToString(), so 1500 becomes "1500" with no group
            // separators.
            return string.Concat(drasavo_api_v1, "transfer-money?api=", drasavo_api, "&steam_id=", steam_id, "&amount=", amount.ToString());
        }

        public static string check_wss_user_v1(string drasavo_api, string steam_id) {
            return string.Concat(drasavo_api_v1, "check-wss-user?api=", drasavo_api, "&steamid=", steam_id);
        }

        /// <summary>
        /// These fixed addresses do not use drasavo_api_v1.
        /// </summary>
        public static string auth_api_user() {
            return "https://drasavo.com/api/auth/steam?redirect=profile";
        }
        public static string check_sell_status() {
            return "https://drasavo.com/api/check-sell-status";
        }
        public static string regeneratemy_wax_key() {
            return "https://drasavo.com/api/regeneratemy-wax-key";
        }
        public static string api_user() {
            return "https://drasavo.com/api/user";
        }
        public static string steam_inventory(string steam_id) {
            // This address is not built on the prefix. The steam_id path segment, the 730/2
            // segments, the Russian language and the 2000-item count are all fixed in the string.
            return "https://steamcommunity.com/inventory/" + steam_id + "/730/2?l=russian&count=2000";
        }
        public static string get_currencies() {
            return "https://pretixe.com/v1/get-currencies";
        }
        public static string get_items_list_v1(string drasavo_api, string name) {
            // limit=1 with sort=desc asks for a single entry, and name is appended last without
            // encoding.
            return drasavo_api_v1 + "get-items-list?api=" + drasavo_api + "&skip=0&limit=1&sort=desc&minified=0&game=csgo&search=" + name;
        }
        public static string buy_one_p2p_v1(string drasavo_api, long item_id, long price, string partner, string token) {
            // item_id and price are longs that the + operator turns to text, while partner and
            // token are inserted unchanged.
            return drasavo_api_v1 + "buy-one-p2p?api=" + drasavo_api + "&item_id=" + item_id + "&price=" + price + "&partner=" + partner + "&token=" + token;
        }
        public static string steam_prices_v1(string name) {
            return drasavo_api_v1 + "steam-prices/?name=" + name;
        }
        /// <summary>
        /// game_id defaults to "730", and the host is fixed rather than taken from drasavo_api_v1.
        /// </summary>
        public static string steam_prices_tm(string game_id = "730") {
            // price_server is read on each call and the result ends in "/USD/", so game_id "570"
            // gives price_server + "/api/Pricempire/GetSteamPrices/570/USD/".
            return sSetting.setting.price_server + "/api/Pricempire/GetSteamPrices/" + game_id + "/USD/";
        }
        public static string buff_prices() {
            return sSetting.setting.price_server + "/api/Pricempire/GetPrices/USD/";
        }
        public static string my_history_v1(string drasavo_api) {
            return drasavo_api_v1 + "my-history?api=" + drasavo_api;
        }
    }
}
