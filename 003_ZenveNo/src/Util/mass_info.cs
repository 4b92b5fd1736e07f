/*
 * Defines a batch lookup pair. mass_info_post carries a list of names and four int fields.
 * mass_info is the reply, mapping string keys to ItemInfo records that bundle listings, orders,
 * price history and a summary Info.
 */
using Newtonsoft.Json;
using System;
using ZenveNo.Contexts;

namespace ZenveNo.Util {
    public class mass_info_post {
        /// <summary>
        /// The list starts empty, so names can be added without a null check, and serializing it
        /// unfilled gives [] rather than null.
        /// </summary>
        public System.Collections.Generic.List<string> name { get; set; } = new System.Collections.Generic.List<string>();
        public int sell { get; set; }
        public int history { get; set; }
        public int orders { get; set; }
        public int steam { get; set; }
    }

    public class mass_info {

        public class Listing {
            public long price { get; set; }
            public long item_id { get; set; }
            public string name { get; set; }
            public string by { get; set; }
        }

        public class Order {
            public long id { get; set; }
            public string name { get; set; }
            public long price { get; set; }
            public string by { get; set; }
        }

        public class History {
            public int id { get; set; }
            public DateTime last_updated { get; set; }
            /// <summary>
            /// History.price is an int, while the Listing and Order prices are long.
            /// </summary>
            public int price { get; set; }
            public string name { get; set; }
        }

        public class Info {
            public string name { get; set; }
            public string type { get; set; }
            public int average { get; set; }
            public int current { get; set; }
            public int lowest_price { get; set; }
            /// <summary>
            /// highest_offer and color are typed object, so Newtonsoft stores whatever JSON arrives
            /// there (a primitive, null or a JObject) without a type conversion.
            /// </summary>
            public object highest_offer { get; set; }
            public string tag_type { get; set; }
            public string collection { get; set; }
            public object color { get; set; }
            public string ru_name { get; set; }
            public string ch_name { get; set; }
        }

        public class ItemInfo {
            public System.Collections.Generic.List<Listing> listings { get; set; }
            public System.Collections.Generic.List<Order> orders { get; set; }
            public System.Collections.Generic.List<History> history { get; set; }
            public Info info { get; set; }
        }

        public bool success { get; set; }
        /// <summary>
        /// Reading a key that the reply omits through the indexer throws KeyNotFoundException.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, ItemInfo> data { get; set; }
    }
}
