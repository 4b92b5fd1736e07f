/*
 * Result shape holding a success flag, a long id and a message.
 */
using Newtonsoft.Json;

namespace ZenveNo.Util {
    public class buy_one_p2p {
        public bool success { get; set; }
        public long id { get; set; }
        public string msg { get; set; }
    }
}
