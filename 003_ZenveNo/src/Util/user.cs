namespace ZenveNo.Util {
    /// <summary>
    /// The marketplace's user: its key (api/user, signed in), or its id, balance (thousandths) and
    /// p2p readiness (v1 user, by key).
    /// </summary>
    public class user {
        public bool success { get; set; }
        public string msg { get; set; }
        public string id { get; set; }
        public string key { get; set; }
        public long balance { get; set; }
        public string can_p2p_status { get; set; }
    }
}
