/*
 * Holds a single switch for the privacy protector; if the JSON omits IsEnabled, Json.NET populates
 * it with true.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Optimizer.Infrastructure.Contracts.Settings;

namespace ObriNo.Business.Models.Settings
{
    public class PrivacyProtectorSettings : IOptimizerSettings
    {
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsEnabled { get; set; }
    }
}
