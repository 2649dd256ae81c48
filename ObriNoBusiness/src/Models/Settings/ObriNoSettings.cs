/*
 * When read from JSON, a missing AutomaticUpdateEnabled becomes false and a missing
 * DataCollectionEnabled becomes true; these settings raise no change notifications.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObriNo.Business.Models.Settings
{
    public class ObriNoSettings
    {
        [DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool AutomaticUpdateEnabled { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool DataCollectionEnabled { get; set; }
    }
}
