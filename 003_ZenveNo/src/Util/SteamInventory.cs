using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenveNo.Util {
    /// <summary>
    /// Steam's inventory page: the assets it holds.
    /// </summary>
    public class SteamInventory {
        public class Asset {
            [JsonProperty("assetid")]
            public string Assetid { get; set; }
        }

        [JsonProperty("assets")]
        public List<Asset> Assets { get; set; }
    }
}
