/*
 * The items dictionary maps string keys to untyped values, and JSON objects among them arrive as
 * JObject.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using ZenveNo.Contexts;

namespace ZenveNo.Util {
    public class steam_price {
        public bool success { get; set; }
        public Dictionary<string, object> items { get; set; }
    }
}
