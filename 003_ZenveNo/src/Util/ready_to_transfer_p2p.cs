/*
 * Deserialization shape of the marketplace's pending-transfer list. Each offer gives the buyer's
 * SteamID64, the trade link and message to use, a costum_id, and the listing ids whose items must
 * be sent.
 */
using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// The marketplace's ready-to-transfer-p2p answer: the trades a seller still owes.
    /// </summary>
    public class ready_to_transfer_p2p {
        public class Item {
            public long item_id { get; set; }
        }

        public class Offer {
            public string costum_id { get; set; }
            public string for_steamid64 { get; set; }
            public string trade_message { get; set; }
            public string tradelink { get; set; }
            public List<Item> items { get; set; }
        }

        public bool success { get; set; }
        /// <summary>
        /// Null when the answer has no offers key; success alone does not promise a list.
        /// </summary>
        public List<Offer> offers { get; set; }
    }
}
