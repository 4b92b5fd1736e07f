/*
 * Models a listing result: success and msg, plus listed entries and failed entries that repeat id,
 * name and price, with failed entries adding a reason. The nested Item type holds only an id and a
 * price, and the outer class has no field of that type.
 */
namespace ZenveNo.Util {
    public class list_items_steam_post {
        public class Listed {
            public long item_id { get; set; }
            public long price { get; set; }
            public string name { get; set; }
        }

        public class Failed {
            public long item_id { get; set; }
            public string reason { get; set; }
            public long price { get; set; }
            public string name { get; set; }
        }

        public class Item {
            public long item_id { get; set; }
            public long price { get; set; }
        }

        public bool success { get; set; }
        public string msg { get; set; }
        public System.Collections.Generic.List<Listed> listed { get; set; }
        public System.Collections.Generic.List<Failed> failed { get; set; }
    }
}
