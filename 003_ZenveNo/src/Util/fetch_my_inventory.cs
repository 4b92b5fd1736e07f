/*
 * Result shape holding only a success flag and a message string.
 */
using Newtonsoft.Json;

namespace ZenveNo.Util {
    public class fetch_my_inventory {

        public bool success { get; set; }
        public string msg { get; set; }
    }
}
