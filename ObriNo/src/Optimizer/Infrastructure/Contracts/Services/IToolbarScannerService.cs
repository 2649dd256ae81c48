using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Optimizer.Infrastructure.Contracts.ScanResults;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Scans system for Toolbars and Browser plugins
    /// </summary>
    public interface IToolbarScannerService
    {
        /// <summary>
        /// Downloads newest version of the definitions file if one is availible and updates the working file
        /// </summary>
        /// <param name="updateProgress">The progress callback to facilitate passing updates to the user interface on the progress of the update.</param>
        /// <param name="token">The cancellation token object</param>
        /// <returns></returns>
        Task<bool> UpdateDefinitionsAsync(IProgress<string> updateProgress, CancellationToken token);

        /// <summary>
        /// Sets the definition file.  This is here mostly for testability purpose. 
        /// </summary>
        /// <param name="path">Full path to file.</param>
        /// <returns></returns>
        bool SetDefinitionFile(string path);

        /// <summary>
        /// Scans the system for Browser Helper Objects
        /// </summary>
        /// <param name="callback">Callback invoked when Browser Helper Object is found. Function containing bool Scan(BrowserItemBase BHO), returns true if want to remove</param>
        /// <param name="browserType">Browser to scan for.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        Task<IEnumerable<IScanResult>> ScanForToolbarsAsync(
            Func<BrowserItemBase, bool> callback,
            BrowserType browserType, CancellationToken cancellationToken);

        /// <summary>
        /// Performs the filesystem scan.
        /// </summary>
        /// <param name="validateCallback">The validate callback.</param>
        /// <param name="detectionCallback">The detection callback.</param>
        /// <param name="rootPath">The root path.</param>
        /// <param name="recurse">if set to <c>true</c> [recurse].</param>
        /// <param name="token">The cancellation token object</param>
        /// <returns></returns>
        Task<IList<IScanResult>> ScanFilesystemAsync(Func<string, bool> validateCallback,
            IProgress<Tuple<string, string>> detectionCallback, string rootPath, bool recurse,
            CancellationToken token);

        /// <summary>
        /// Performs the filesystem scan.
        /// </summary>
        /// <param name="validateCallback">The validate callback.</param>
        /// <param name="detectionCallback">The detection callback.</param>
        /// <param name="rootPath">The root path.</param>
        /// <param name="recurse">if set to <c>true</c> [recurse].</param>
        /// <param name="token">The cancellation token object</param>
        /// <returns></returns>
        IList<IScanResult> ScanFilesystem(Func<string, bool> validateCallback, IProgress<Tuple<string, string>> detectionCallback, string rootPath, bool recurse,
            CancellationToken token);

        /// <summary>
        /// Performs the registry scan.
        /// </summary>
        /// <param name="validateCallback">The validate callback.</param>
        /// <param name="detectionCallback">The detection callback.</param>
        /// <param name="maxDepth">The maximum depth.</param>
        /// <param name="key">The key.</param>
        /// <param name="view">The registry view.</param>
        /// <param name="token">The cancellation token object</param>
        /// <returns></returns>
        Task<IList<IScanResult>> ScanRegistryAsync(Func<string, string, string, RegistryValueKind, bool> validateCallback, IProgress<Tuple<string, string>> detectionCallback, int maxDepth, RegistryKey key, RegistryView view, CancellationToken token);

        /// <summary>
        /// Scans a RegistryKey for invalid items
        /// </summary>
        /// <param name="validateCallback">The a validation callback that allows the caller to validate the key,value against their own asserted logic.</param>
        /// <param name="detectionCallback">The detection callback.</param>
        /// <param name="maxDepth">The maximum depth to recursively scan</param>
        /// <param name="key">The key.</param>
        /// <param name="view"></param>
        /// <param name="token">The cancellation token object</param>
        /// <returns>A list of IScanItems that match the search criteria</returns>
        IList<IScanResult> ScanRegistryKey(Func<string, string, string, RegistryValueKind, bool> validateCallback, IProgress<Tuple<string, string>> detectionCallback, int maxDepth, RegistryKey key, RegistryView view,
            CancellationToken token);

        /// <summary>
        /// Removes the repair the specified item.
        /// </summary>
        /// <param name="item">The item to repair.</param>
        /// <param name="token">The cancellation token object</param>
        /// <returns></returns>
        bool Repair(IScanResult item, CancellationToken token);

        /// <summary>
        /// Repairs the asynchronous.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="token">The token.</param>
        /// <returns></returns>
        Task<bool> RepairAsync(IScanResult item, CancellationToken token);
    }

    /// <summary>
    /// Scan detection callback. The callback is passed the hive, view, key, value, kind and data associated with the item.
    /// If the scanner detects a problem, it should return true to indicate the item should be removed.
    /// If the callback wants all items returned, simply return false and all values will be returned.
    /// </summary>
    public delegate bool ScanCallback(RegistryHive hive, RegistryView view, string key, string value, object data, RegistryValueKind kind);

    public enum ScanType
    {
        FileSystem,
        Registry,
        Memory,
        Toolbar,
        TrackingCookie
    }
    
    [Flags]
    public enum ScannerCategories
    {
        Clsids = 1,
        Interfaces = 2,
        Typelibraries = 4,
        Uninstall = 8,
        Software = 16,
        FileExtensions = 32
    }
}
