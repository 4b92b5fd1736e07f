using System.Collections.Generic;

namespace ZenveNo.Util {
    /// <summary>
    /// Steam's IEconService/GetTradeOffer answer, as the accepting code reads it.
    /// </summary>
    public class respoffer {
        public class Offer {
            public string tradeofferid { get; set; }
            public List<object> items_to_give { get; set; }
            public List<object> items_to_receive { get; set; }
        }

        public class Response {
            public Offer offer { get; set; }
        }

        public Response response { get; set; }
    }
}
