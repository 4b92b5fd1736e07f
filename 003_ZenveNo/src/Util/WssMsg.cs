namespace ZenveNo.Util {
    /// <summary>
    /// Any message of the trade socket: its name says its kind.
    /// </summary>
    public class WssMsg {
        public string name { get; set; }
    }
}
