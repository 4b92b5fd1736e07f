/*
 * Record of three string properties, n, mnP and mxP, stored as text with no conversion.
 */
namespace ZenveNo.signalR {
    public class ItemPrice {
        public string n { get; set; }
        public string mnP { get; set; }
        public string mxP { get; set; }
    }
}
