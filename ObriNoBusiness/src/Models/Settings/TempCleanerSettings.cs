/*
 * Holds three temp-cleaner switches with no defaults declared, so all are false unless set
 * explicitly.
 */
using Optimizer.Infrastructure.Contracts.Settings;

namespace ObriNo.Business.Models.Settings
{
    public class TempCleanerSettings : ITempCleanerSettings
    {
        public bool SkipSystemFiles { get; set; }
        public bool SkipReadOnlyFiles { get; set; }
        public bool ScanSystemFolders { get; set; }
    }
}
