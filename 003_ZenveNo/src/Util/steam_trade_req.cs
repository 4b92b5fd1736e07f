namespace ZenveNo.Util {
    /// <summary>
    /// Tells the marketplace which Steam offer carries a sale (steam-trade).
    /// </summary>
    public class steam_trade_req {
        public string waxid { get; set; }
        public string tradeid { get; set; }
    }
}
