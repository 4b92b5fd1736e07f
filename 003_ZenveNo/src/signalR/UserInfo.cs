/*
 * Plain record of account details: username and password strings, a steamID, the shared, identity
 * and proxy strings, and cookie as an array of string key/value pairs.
 */
using System.Collections.Generic;

namespace ZenveNo.signalR {
    public class UserInfo {
        public string username { get; set; }
        public string password { get; set; }
        public string steamID { get; set; }
        public string shared { get; set; }
        public string identity { get; set; }
        public string proxy { get; set; }
        public KeyValuePair<string, string>[] cookie { get; set; }
    }
}
