namespace Optimizer.Infrastructure.Contracts.Settings
{
    public interface IPrivacyProtectorSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether Internet Explorer should be scanned.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [scan internet explorer]; otherwise, <c>false</c>.
        /// </value>
        bool ScanInternetExplorer { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [scan gecko engine]; Firefox otherwise, <c>false</c>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [scan gecko engine]; otherwise, <c>false</c>.
        /// </value>
        bool ScanGeckoEngine { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [scan microsoft edge] otherwise, <c>false</c>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [scan microsoft edge]; otherwise, <c>false</c>.
        /// </value>
        bool ScanMicrosoftEdge { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [scan chromium otherwise, <c>false</c>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [scan chromium]; otherwise, <c>false</c>.
        /// </value>
        bool ScanChromium { get; set; }
    }
}
