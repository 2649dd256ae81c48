namespace Optimizer.Infrastructure.Contracts.Settings
{
    public interface IRegistryScannerSettings
    {
        /// <summary>
        /// Gets or sets a value indicating whether [scan current user only].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [scan current user only]; otherwise, <c>false</c>.
        /// </value>
        bool ScanCurrentUserOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [scan32 bit items]; otherwise, <c>false</c>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [scan32 bit]; otherwise, <c>false</c>.
        /// </value>
        bool Scan32Bit { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [scan64 bit items]; otherwise, <c>false</c>.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [scan64 bit]; otherwise, <c>false</c>.
        /// </value>
        bool Scan64Bit { get; set; }
    }
}
