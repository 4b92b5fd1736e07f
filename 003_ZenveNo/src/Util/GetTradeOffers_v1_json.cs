/*
 * Deserialization shape for the sent offers: response holds trade_offers_sent, each with its id,
 * attached message, state number, creation time and both item lists as untyped objects.
 */
using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// Steam's IEconService/GetTradeOffers answer for the offers an account sent.
    /// </summary>
    public class GetTradeOffers_v1_json {
        public class Offer {
            public string tradeofferid { get; set; }
            public string message { get; set; }
            public int trade_offer_state { get; set; }
            public List<object> items_to_give { get; set; }
            public List<object> items_to_receive { get; set; }
            public long time_created { get; set; }
        }

        public class Response {
            /// <summary>
            /// Stays null when the JSON lacks this key, so callers must check before iterating.
            /// </summary>
            public List<Offer> trade_offers_sent { get; set; }
        }

        public Response response { get; set; }
    }
}
