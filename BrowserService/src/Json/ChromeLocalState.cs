using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrowserService.Json
{
    /// <summary>
    /// Chrome's "Local State" file (JSON): profile.info_cache lists the profiles by their folder name.
    /// </summary>
    internal class ChromeLocalState
    {
        [JsonProperty("profile")]
        public ChromeLocalStateProfile Profile { get; set; }
    }

    internal class ChromeLocalStateProfile
    {
        [JsonProperty("info_cache")]
        public Dictionary<string, JObject> ProfileCacheList { get; set; } = new Dictionary<string, JObject>();
    }
}
