/*
 * Deserialization shape of the received offers: response lists trade_offers_received, each with
 * its id, the other account's id, its state number and the items the account would give, as
 * untyped objects.
 */
using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// Steam's IEconService/GetTradeOffers answer for the offers an account received.
    /// </summary>
    public class resp {
        public class Offer {
            public string tradeofferid { get; set; }
            public long accountid_other { get; set; }
            public int trade_offer_state { get; set; }
            public List<object> items_to_give { get; set; }
        }

        public class Response {
            public List<Offer> trade_offers_received { get; set; }
        }

        public Response response { get; set; }
    }
}
