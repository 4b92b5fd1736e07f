/*
 * Result shape holding a success flag and a returned key string.
 */
using Newtonsoft.Json;

namespace ZenveNo.Util {
    public class regeneratemy_wax_key {

        public bool success { get; set; }
        public string key { get; set; }
    }
}
