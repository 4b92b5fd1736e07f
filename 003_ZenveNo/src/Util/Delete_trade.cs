namespace ZenveNo.Util {
    /// <summary>
    /// The trade socket's delete message: the sale that no longer needs an offer.
    /// </summary>
    public class Delete_trade {
        public class Data {
            public string value { get; set; }
        }

        public Data data { get; set; }
    }
}
