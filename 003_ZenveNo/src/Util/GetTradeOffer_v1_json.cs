/*
 * Deserialization shape for a single-offer lookup: response wraps one offer with its id, the other
 * side's account id, its state number and the item lists of both sides, left as untyped objects.
 */
using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// Steam's IEconService/GetTradeOffer answer.
    /// </summary>
    public class GetTradeOffer_v1_json {
        public class Offer {
            public string tradeofferid { get; set; }
            public long accountid_other { get; set; }
            public int trade_offer_state { get; set; }
            public List<object> items_to_give { get; set; }
            public List<object> items_to_receive { get; set; }
        }

        public class Response {
            public Offer offer { get; set; }
        }

        public Response response { get; set; }
    }
}
