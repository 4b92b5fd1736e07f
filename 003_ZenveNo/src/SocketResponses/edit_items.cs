using System.Collections.Generic;

namespace ZenveNo.SocketResponses {
    /// <summary>
    /// The marketplace's answer to edit-items: the prices it took (thousandths), the listings it
    /// refused and the ones it removed.
    /// </summary>
    public class edit_items {
        public class Updated {
            public long item_id { get; set; }
            public long price { get; set; }
        }

        public class Failed {
            public long item_id { get; set; }
            public string msg { get; set; }
        }

        public bool success { get; set; }
        public string msg { get; set; }
        public List<Updated> updated { get; set; }
        public List<Failed> failed { get; set; }
        public List<long> removed { get; set; }
    }
}
