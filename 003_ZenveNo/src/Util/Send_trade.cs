/*
 * Deserialization shape for the trade socket's send-trade message. Its data names the partner, the
 * trade link, the text for the offer and a json_tradeoffer whose me and them sides list the assets
 * to move.
 */
using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// The trade socket's send-trade message: the offer a seller must make in Steam.
    /// </summary>
    public class Send_trade {
        public class Asset {
            public int appid { get; set; }
            public string contextid { get; set; }
            public int amount { get; set; }
            /// <summary>
            /// Asset and context ids are kept as strings, exactly as the message carries them.
            /// </summary>
            public string assetid { get; set; }
        }

        public class Side {
            /// <summary>
            /// Both lists start empty, so a side whose JSON leaves out assets or currency still has
            /// an empty list here rather than null.
            /// </summary>
            public List<Asset> assets { get; set; } = new List<Asset>();
            public List<object> currency { get; set; } = new List<object>();
            public bool ready { get; set; }
        }

        public class JsonTradeOffer {
            public bool newversion { get; set; }
            public int version { get; set; }
            public Side me { get; set; }
            public Side them { get; set; }
        }

        public class Data {
            /// <summary>
            /// Both spellings are separate properties, and each is filled only if the message uses
            /// that key.
            /// </summary>
            public string waxid { get; set; }
            public string wax_id { get; set; }
            public string partner { get; set; }
            public string tradeoffermessage { get; set; }
            public string tradelink { get; set; }
            public JsonTradeOffer json_tradeoffer { get; set; }
        }

        public Data data { get; set; }
    }
}
