namespace ZenveNo.Util {
    /// <summary>
    /// The trade socket's cancelTrade message: the Steam offer to cancel and its seller.
    /// </summary>
    public class Cancel_Trade {
        public class Data {
            public string trade_id { get; set; }
            public string seller_steamid { get; set; }
        }

        public Data data { get; set; }
    }
}
