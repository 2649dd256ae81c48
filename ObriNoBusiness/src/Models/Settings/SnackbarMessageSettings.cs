/*
 * Remembers whether the save-settings message was dismissed; a missing JSON value populates it as
 * false.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace ObriNo.Business.Models.Settings
{
    public class SnackbarMessageSettings
    {
        [DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool SaveSettingsMessageDismissed { get; set; }
    }
}
