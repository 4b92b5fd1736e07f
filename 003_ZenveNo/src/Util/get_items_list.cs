/*
 * List result: a success flag, a long total count, and items that carry only a name.
 */
namespace ZenveNo.Util {
    public class get_items_list {
        public class Item {
            public string name { get; set; }
        }

        public bool success { get; set; }
        public System.Collections.Generic.List<Item> items { get; set; }
        public long count { get; set; }
    }
}
