using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// The account's listings on the marketplace (list-items-steam), prices in thousandths.
    /// </summary>
    public class list_items_steam_get {
        public class Item {
            public string name { get; set; }
            public long price { get; set; }
            public long item_id { get; set; }
        }

        public bool success { get; set; }
        public List<Item> items { get; set; }
    }
}
