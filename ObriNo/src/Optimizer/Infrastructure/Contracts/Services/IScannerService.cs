using System.Collections.Generic;
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Holds the results of the current scan and the settings it runs with.
    /// </summary>
    public interface IScannerService
    {
        int TotalIssuesFound { get; set; }

        List<IScanResult> PrivacyProtectorScanResults { get; set; }

        List<IScanResult> SpeedBoosterScanResults { get; set; }

        List<IScanResult> ToolbarRemoverScanResults { get; set; }

        object PrivacyProtectorSettings { get; set; }

        object PrivacyProtectorChromeSettings { get; set; }

        object PrivacyProtectorEdgeSettings { get; set; }

        object PrivacyProtectorFirefoxSettings { get; set; }

        object PrivacyProtectorInternetExplorerSettings { get; set; }

        object SystemOptimizerSettings { get; set; }

        TempFilesSearchResult TempFilesSearchResult { get; set; }

        /// <summary>
        /// Empties the results and reads the settings again.
        /// </summary>
        void Reset();
    }
}
