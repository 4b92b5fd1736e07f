/*
 * Search result: a success flag and a list of items, each with a name, a long price, a selling
 * flag, an image string and a numeric item id.
 */
namespace ZenveNo.Util {
    public class search_items_by_name {

        public class Item {
            public string name { get; set; }
            public long price { get; set; }
            public bool selling { get; set; }
            public string image { get; set; }
            public long item_id { get; set; }
        }

        public bool success { get; set; }
        public System.Collections.Generic.List<Item> items { get; set; }
    }
}
