/*
 * Result shape holding a success flag, an int count and a message.
 */
using Newtonsoft.Json;

namespace ZenveNo.Util {
    public class remove_all {

        public bool success { get; set; }
        public int count { get; set; }
        public string msg { get; set; }
    }
}
