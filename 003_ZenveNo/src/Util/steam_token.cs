/*
 * Result shape holding only a success flag and a message string.
 */
using Newtonsoft.Json;

namespace ZenveNo.Util {
    public class steam_token {

        public bool success { get; set; }
        public string msg { get; set; }
    }
}
