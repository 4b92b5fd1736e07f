namespace ZenveNo.Util {
    /// <summary>
    /// The trade socket's accept-trade message: the Steam offer a buyer should accept.
    /// </summary>
    public class Accept_trade {
        public class Data {
            public string tradeid { get; set; }
            public string partner { get; set; }
        }

        public Data data { get; set; }
    }
}
