using System.Collections.Generic;
using System.Linq;

namespace ZenveNo
{
    public static class help
    {
        /// <summary>The currency sign of each site's prices.</summary>
        public static Dictionary<Site, string> currencySites = new Dictionary<Site, string>
        {
            { Site.Russian, "₽" },
            { Site.English, "$" },
            { Site.China, "¥" }
        };

        /// <summary>The number as plain digits (no exponent), in the current culture as Convert.ToDouble reads it back.</summary>
        public static string ToPlainString(double value)
        {
            return value.ToString("0.##########");
        }

        /// <summary>True when the warehouse holds the item with that id (or, failing it, itemId); name is then its name.</summary>
        public static bool CheckBotListing(string id, string itemId, IEnumerable<Util.get_my_inventory.Item> warehouse, out string name)
        {
            var item = warehouse?.FirstOrDefault(x => x.item_id.ToString() == id) ?? warehouse?.FirstOrDefault(x => x.item_id.ToString() == itemId);
            name = item?.name;
            return item != null;
        }
    }
}
