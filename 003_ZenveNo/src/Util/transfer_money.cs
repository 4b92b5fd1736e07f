/*
 * Result shape holding only a success flag and a message string.
 */
using ZenveNo.Models;
using Newtonsoft.Json;

namespace ZenveNo.Util {
    public class transfer_money {
        public bool success { get; set; }
        public string msg { get; set; }
    }
}
