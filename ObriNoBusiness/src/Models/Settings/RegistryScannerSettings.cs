/*
 * Holds the switches for the registry scanner, one per area of the registry to check. Every switch
 * is populated from its DefaultValue when the JSON omits it, so all are true except
 * ScanCurrentUserOnly, which is false. A new instance made in code starts with all of them false,
 * and no change notifications are raised.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Optimizer.Infrastructure.Contracts.Settings;

namespace ObriNo.Business.Models.Settings
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class RegistryScannerSettings : IRegistryScannerSettings
    {
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// DisplayName is descriptive metadata only; Json.NET still uses the property name as the
        /// JSON key, so renaming a property changes the stored key while editing the label does
        /// not.
        /// </summary>
        [DefaultValue(false)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("Scan Registry of Current User Only.")]
        public bool ScanCurrentUserOnly { get; set; }

        /// <summary>
        /// Scan32Bit and Scan64Bit are independent flags that both default to true, so a settings
        /// file that lacks them enables both.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("Scan 32-bit registry entries only.")]
        public bool Scan32Bit { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("Scan 64-bit registry entries only.")]
        public bool Scan64Bit { get; set; }

        /// <summary>
        /// COM class ids
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("Scan com control class id tree for invalid entries.")]
        public bool ScanClsids { get; set; }

        /// <summary>
        ///  COM interface identifiers
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("Scan Interfaces for invalid entries.")]
        public bool ScanInterfaces { get; set; }

        /// <summary>
        /// Each remaining switch follows the same pattern: it defaults to true when missing, and
        /// nothing here makes one depend on another.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("ScanType Libraries for invalid entries")]
        public bool ScanTypeLibs { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("TODO: Scan Software Tree")]
        public bool ScanSoftware { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("TODO: Scan Software Tree")]
        public bool ScanEmptySoftware { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("TODO: Scan File Extensions.")]
        public bool ScanFileExtensions { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("TODO: Scan Startup Entries.")]
        public bool ScanStartupEntries { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("TODO: Scan File Extensions.")]
        public bool ScanMRULists { get; set; }

        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("TODO: Scan File Extensions.")]
        public bool ScanInvalidFonts { get; set; }


        /// <summary>
        /// As with every switch here, a value written in the JSON overrides the default; only an
        /// absent key is populated.
        /// </summary>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Populate)]
        [DisplayName("TODO: Scan File Extensions.")]
        public bool ScanSharedDlls { get; set; }
    }
}
