using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// The edit-items request: listings and their new prices in thousandths.
    /// </summary>
    public class edit_items_req {
        public class Item {
            public long item_id { get; set; }
            public long price { get; set; }
        }

        public List<Item> items { get; set; } = new List<Item>();
    }
}
