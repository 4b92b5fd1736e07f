/*
 * Inventory result: a success flag, a message, an int count and a list of items, each with a
 * numeric id, name, color and type.
 */
using Newtonsoft.Json;
using ZenveNo.Contexts;

namespace ZenveNo.Util {
    public class get_my_inventory {

        public class Item {
            public long item_id { get; set; }
            public string name { get; set; }
            public string color { get; set; }
            public string type { get; set; }
        }

        public bool success { get; set; }
        public System.Collections.Generic.List<Item> items { get; set; }
        public int count { get; set; }
        public string msg { get; set; }
    }
}
