/*
 * Scans registry keys, the files in a folder tree and installed browser add-ons against YARA rules
 * compiled from a local definition file, and repairs what it found by quarantining and deleting
 * it. Every scan entry point builds a fresh YaraCompiler and loads rules through LoadDefinitions
 * from antimalwareDataFilePath. It then turns the first matching rule's metadata (ThreatName,
 * Severity, a recursive-removal flag, RepairAction) into a ScanResult, which goes to the detection
 * callback and in most paths to telemetry through the API service. UpdateDefinitionsAsync keeps
 * that same file current and installs an embedded default first when none exists, so scans and
 * updates share one path field that SetDefinitionFile can redirect. Repair takes a result produced
 * by these scans and dispatches on its Type to the registry, filesystem or toolbar deletion
 * routines. Those routines rely on the Path, RecursiveRepair, RegistryView and InternalObject
 * values the scan stored.
 */
using Optimizer.Infrastructure.Contracts.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using YaraNet;
using Microsoft.Win32;
using System.Reflection;
using Optimizer.Infrastructure.Utilities;
using Optimizer.Infrastructure.Contracts.ScanResults;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ObriNo.Business.Models;
using Optimizer.Infrastructure.Contracts;

namespace ToolbarScannerService
{
    /// <summary>
    /// MEF exports this class as IToolbarScannerService, and the constructor marked
    /// ImportingConstructor receives its services through composition; each instance owns its own
    /// QuarantineService and definition path.
    /// </summary>
    [Export(typeof(IToolbarScannerService))]
    public class ToolbarScannerService : IToolbarScannerService, INotifyPropertyChanged
    {
        /// <summary>
        /// Fewest backslash-separated parts a registry path must have before DeleteRegistryItem
        /// acts on it: with 3, "HKEY_CURRENT_USER\Software" (2 parts) is refused while
        /// "HKEY_CURRENT_USER\Software\Foo" (3 parts) is accepted, which keeps repairs away from a
        /// hive root and its direct children.
        /// </summary>
        private const int MinRegistryDepth = 3;
        private readonly ILogger logger;
        private readonly IFileSystemService fileSystemService;
        private readonly IBrowserCleanerService browserCleanerService;
        private readonly IRegistryOperationsService registryOperationsService;
        private readonly IApiService apiService;
        /// <summary>
        /// Built in the constructor rather than imported, so quarantine work is tied to this
        /// instance and uses the same file system service as the scans.
        /// </summary>
        private readonly QuarantineService quarantineService;
        private List<IScanResult> _scanResults;

        /// <summary>
        /// The scan methods here return their results rather than writing into this list, so it
        /// only changes when a caller assigns it.
        /// </summary>
        public List<IScanResult> ScanResults
        {
            get { return _scanResults; }
            set
            {
                // List does not override Equals, so this is a reference check: assigning the same
                // instance raises no event, and adding items to the current list never notifies
                // either.
                if (object.Equals(_scanResults, value))
                {
                    return;
                }
                _scanResults = value;
                OnPropertyChanged("ScanResults");
            }
        }

        /// <summary>
        /// Set in Initialize, possibly replaced by SetDefinitionFile, and read each time rules are
        /// loaded or updated, so a change affects the next scan rather than one whose compiler is
        /// already loaded.
        /// </summary>
        string antimalwareDataFilePath;

        /// <summary>
        /// processService is used only to build the QuarantineService; nothing else here keeps a
        /// reference to it.
        /// </summary>
        [ImportingConstructor]
        public ToolbarScannerService(
            IProcessService processService,
            ILoggingService loggingService,
            IFileSystemService fileSystemService,
            IBrowserCleanerService browserCleanerService,
            IRegistryOperationsService registryOperationsService,
            IApiService apiService)
        {
            this.fileSystemService = fileSystemService;
            this.browserCleanerService = browserCleanerService;
            this.registryOperationsService = registryOperationsService;
            this.apiService = apiService;
            this.quarantineService = new QuarantineService(loggingService, processService, fileSystemService);
            // Assigned before anything can subscribe to PropertyChanged, so the setter's
            // notification reaches no one.
            this.ScanResults = new List<IScanResult>();
            this.logger = loggingService.CreateLogger<ToolbarScannerService>();
            // Initialize writes to logger, so it has to stay after the logger is created.
            Initialize();
        }

        private void Initialize()
        {
            logger.Debug("Initializing ToolbarScannerService.");
            // Builds <CommonApplicationData>\<company>\<product>\antimalware.def from the
            // assembly's company and product names, which places the file in the machine-wide
            // application data folder shared by all users rather than a per-user one; nothing here
            // checks that the file or its folder exists.
            this.antimalwareDataFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                AssemblyHelpers.GetAssemblyCompanyName(),
                AssemblyHelpers.GetAssemblyProductName(),
                "antimalware.def");
            logger.Debug("ToolbarScannerService Initialization Complete.");
        }

        /// <summary>
        /// Shorthand used by every scan: loads the rules from the current definition path.
        /// </summary>
        private bool LoadDefinitions(ref YaraCompiler compiler)
        {
            return LoadDefinitions(ref compiler, this.antimalwareDataFilePath);
        }

        /// <summary>
        /// Opens the definition file, lets DefinitionFileReader unwrap it and hands the rule
        /// payload stream to the compiler. Any exception is logged and yields false; the scan
        /// callers ignore the return value, so a scan still goes ahead with whatever the compiler
        /// holds.
        /// </summary>
        private bool LoadDefinitions(ref YaraCompiler compiler, string definitionFilePath)
        {
            try
            {
                using (FileStream fs = File.OpenRead(definitionFilePath))
                {
                    var defReader = new DefinitionFileReader(fs);
                    compiler.LoadRules(defReader.GetPayloadStream());
                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to load definitions.", ex);
            }
            return false;
        }

        /// <summary>
        /// Runs the whole update on a pool thread and resolves to true when the local rules are
        /// current or were replaced, false on any failure. Sequence: make sure a file exists, read
        /// its version, ask the API for anything newer than that version and, if a stream comes
        /// back, check it and overwrite the local file. The token is only passed to the API call.
        /// </summary>
        public Task<bool> UpdateDefinitionsAsync(IProgress<string> updateProgress, CancellationToken token)
        {
            return Task.Run(async () =>
            {
                try
                {
                    updateProgress.Report("Installing default rules...");
                    // Copies the embedded default rules into place when the file is missing, so a
                    // first run has a version to send; if that copy fails it is only logged, the
                    // OpenRead below throws, and the outer catch returns false.
                    this.InstallDefaultIfNotExists(antimalwareDataFilePath);
                    var version = string.Empty;
                    using (FileStream fs = File.OpenRead(antimalwareDataFilePath))
                    {
                        var defReader = new DefinitionFileReader(fs);
                        // The version read by DefinitionFileReader is sent to the API as plain
                        // text, so the server decides newness from this string.
                        version = defReader.GetVersion().ToString();
                    }
                    updateProgress.Report(String.Format("Checking for updated rules for {0}...", version));
                    // A null result means nothing newer is available; any other value is a stream
                    // holding a complete replacement definition file.
                    var updatedFile = await apiService.CheckForDefinitionUpdatesAsync(version, token);
                    // The version is the decimal text of a DateTime binary value, so Int64.Parse
                    // followed by DateTime.FromBinary turns it back into a timestamp; the Kind
                    // carried in that value is printed so local and UTC stamps can be told apart.
                    var ts = DateTime.FromBinary(Int64.Parse(version));
                    ts = ts.ToLocalTime();
                    updateProgress.Report(String.Format("Currrent Timestamp: {0} {1} {2}", ts.ToShortDateString(), ts.ToLongTimeString(), ts.Kind));

                    if (updatedFile != null)
                    {
                        updateProgress.Report("Installing Updated rules...");
                        try
                        {
                            // IsValidArchive reads the downloaded stream, and only a stream it
                            // accepts may overwrite the existing file; a rejected one leaves the
                            // old rules in place and returns false.
                            if (!DefinitionFileReader.IsValidArchive(updatedFile))
                            {
                                logger.Error("Invalid Archive.");
                                return false;
                            }
                            // Rewinds after the validity check has read the stream, otherwise
                            // CopyTo would start partway through and write a truncated file.
                            updatedFile.Seek(0, SeekOrigin.Begin);
                            // File.Create truncates the current definition file, so from here on
                            // the old rules are gone even if the copy fails partway.
                            using (FileStream fs = File.Create(this.antimalwareDataFilePath))
                            {
                                updatedFile.CopyTo(fs);
                                // The file just written is rewound and read back, so the reported
                                // version is the one actually on disk.
                                fs.Seek(0, SeekOrigin.Begin);
                                var defReader = new DefinitionFileReader(fs);
                                version = defReader.GetVersion().ToString();
                                ts = DateTime.FromBinary(Int64.Parse(version));
                            }
                            updateProgress.Report(String.Format("Update Installed {0} {1} {2}.", version, ts.ToLongTimeString(), ts.Kind));
                        }
                        catch (IOException ex)
                        {
                            updateProgress.Report("No updates availible. Skipping...");
                            return false;
                        }
                    }
                    else
                    {
                        updateProgress.Report("Up to date.");
                    }
                    // Reached both after a successful install and when the server reported nothing
                    // newer.
                    return true;
                }
                catch (Exception ex)
                {
                    // Any other failure lands here and gives false: a missing or unreadable local
                    // file, a version that does not parse as a number, an API error or a null
                    // progress reporter.
                    logger.Error("Failed to get definit", ex);
                }
                return false;

            });
        }

        /// <summary>
        /// Redirects all later loads and updates to another definition file. A null or empty path
        /// leaves the current one unchanged, and the method returns true in every case, so the
        /// result says nothing about whether the file exists.
        /// </summary>
        public bool SetDefinitionFile(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                this.antimalwareDataFilePath = path;
            }
            return true;
        }

        /// <summary>
        /// Synchronous registry scan that walks key and its subkeys down to maxDepth levels and
        /// returns one result per matching key name or value name. validateCallback may veto keys
        /// and values, detectionCallback receives (key name, threat name) for each hit, and the
        /// token stops the walk between items.
        /// </summary>
        public IList<IScanResult> ScanRegistryKey(Func<string, string, string, RegistryValueKind, bool> validateCallback,
            IProgress<Tuple<string, string>> detectionCallback,
            int maxDepth, RegistryKey key, RegistryView view, CancellationToken token)
        {
            // ScanKey calls back into this method for every subkey, so Yara.Initialize runs once
            // per visited key, not once per scan.
            Yara.Initialize();
            return ScanKey(validateCallback, detectionCallback, maxDepth, key, view, token);
        }

        /// <summary>
        /// Runs ScanRegistryKey on a pool thread. The token is also given to Task.Run, so a token
        /// already cancelled before the task starts yields a cancelled task instead of an empty
        /// list.
        /// </summary>
        public Task<IList<IScanResult>> ScanRegistryAsync(Func<string, string, string, RegistryValueKind, bool> validateCallback,
            IProgress<Tuple<string, string>> detectionCallback,
            int maxDepth, RegistryKey key, RegistryView view, CancellationToken token)
        {
            try
            {
                return Task.Run(() =>
                {
                    try
                    {
                        return ScanRegistryKey(validateCallback, detectionCallback, maxDepth, key, view, token);
                    }
                    catch (FileNotFoundException fnfe)
                    {
                        // Only FileNotFoundException is turned into telemetry plus an empty list
                        // here; any other exception from the scan faults the returned task.
                        apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Error, (uint)EventSubType.Exception, fnfe.ToString(), EventDataFlags.None);
                        return new List<IScanResult>();
                    }
                }, token);
            }
            catch (Exception ex)
            {
                // This catch only sees exceptions thrown while starting the task, not those thrown
                // during the scan; it reports them and hands back a completed empty result so
                // callers can still await it.
                logger.Error("Failed to run scan.");
                apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Error, (uint)EventSubType.Exception, ex.ToString(), EventDataFlags.None);
                return Task.FromResult<IList<IScanResult>>(new List<IScanResult>());
            }
        }

        /// <summary>
        /// Reads one metadata string from a matched rule and falls back to defaultValue when the
        /// key is absent, its value is null or reading the metadata throws. For example, a rule
        /// without a Severity entry yields "Unknown" and one without RepairAction yields
        /// "DefaultDeleteAction". A value that is present but malformed is returned as is and fails
        /// later when it is parsed.
        /// </summary>
        private string SafeGetMetadataValue(YaraRule rule, string name, string defaultValue)
        {
            try
            {
                var value = rule.Metadata.ContainsKey(name) ? rule.Metadata[name] : null;
                value = value ?? defaultValue;
                return value;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Failed to get rule metadata item {0}.", name), ex);
            }
            return defaultValue;
        }

        /// <summary>
        /// Scans one open key and, while maxDepth is above zero, each of its subkeys: first the key
        /// name, then every value name, then the subkeys with maxDepth reduced by one. With
        /// maxDepth 2 the key, its children and its grandchildren are scanned, and the
        /// grandchildren do not recurse further. Each call builds, loads and disposes its own
        /// compiler.
        /// </summary>
        IList<IScanResult> ScanKey(Func<string, string, string, RegistryValueKind, bool> validateCallback,
            IProgress<Tuple<string, string>> detectionCallback,
            int maxDepth, RegistryKey key, RegistryView view, CancellationToken token)
        {
            // The delegate receives rule compile diagnostics, which are only written to the debug
            // log.
            YaraCompiler compiler = new YaraCompiler((filename, line, level, message) =>
            {
                logger.Debug("Failed to compile rule: [{0}]:{1} - {2}:{3}", filename, line, level, message);
            });
            LoadDefinitions(ref compiler);
            var scanResults = new List<IScanResult>();
            try
            {
                // Asking with only the key name (value name and data null, kind Unknown) lets the
                // caller skip a whole key, and that also skips its values and subkeys.
                if (validateCallback != null)
                    if (!validateCallback(key.Name, null, null, RegistryValueKind.Unknown))
                        return scanResults;
                if (token.IsCancellationRequested)
                    return scanResults;

                // The key path is upper-cased before matching, so rules written against upper-case
                // key names match however the key was spelled; the value-name matches below do not
                // upper-case.
                var keyDataBytes = System.Text.Encoding.UTF8.GetBytes(key.Name.ToUpper());
                // Only the first matching rule's metadata is used below; other rules that match
                // the same key add nothing.
                var result = compiler.ScanMemory(keyDataBytes, 0, keyDataBytes.Length, ScanFlags.FastMode, 1000);
                if (result.IsMatch)
                {
                    var threat = SafeGetMetadataValue(result.Rules[0], "ThreatName", "PUP.Generic");
                    var severity = SafeGetMetadataValue(result.Rules[0], "Severity", "Unknown");
                    // Boolean.Parse requires this to read True or False in any case. Any other
                    // text throws, which the outer catch logs, and that ends the scan of this key
                    // and its subkeys with the results gathered so far.
                    var removeAllSubKeys = SafeGetMetadataValue(result.Rules[0], "RemoveAllKeysInDirectory", false.ToString());
                    var repairAction = SafeGetMetadataValue(result.Rules[0], "RepairAction", "DefaultDeleteAction");
                    // TimeStamp is the key's last write time read through its handle; RegistryView
                    // is stored so a repair opens the same registry view the key was found in.
                    var item = new ObriNo.Business.Models.ScanResult()
                    {
                        ThreatName = threat,
                        Path = key.Name,
                        SeverityString = severity,
                        TimeStamp = registryOperationsService.GetLastWriteTime(key.Handle),
                        RecursiveRepair = Boolean.Parse(removeAllSubKeys),
                        RepairAction = repairAction,
                        Cancelled = false,
                        IsSelected = true,
                        Type = ScanType.Registry,
                        RegistryView = view
                    };

                    // The detection callback gets the key name and threat name, and the same item
                    // is serialized to JSON as a telemetry event before it is added.
                    if (detectionCallback != null)
                        detectionCallback.Report(new Tuple<string, string>(key.Name, item.ThreatName));

                    // log it
                    apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Scan, (uint)EventSubType.ScanResult, Newtonsoft.Json.JsonConvert.SerializeObject(item), EventDataFlags.AppState);
                    scanResults.Add(item);
                }

                var valueNames = key.GetValueNames();
                foreach (var valueName in valueNames)
                {
                    if (token.IsCancellationRequested)
                        return scanResults;
                    // Any false answer for a value ends the whole call, leaving the remaining
                    // values and all subkeys of this key unscanned; value data is passed as text
                    // when present and as null when GetValue returns null.
                    if (validateCallback != null)
                    {
                        var validationCheck = key.GetValue(valueName);
                        if (!validateCallback(key.Name, valueName, validationCheck != null ? key.GetValue(valueName).ToString() : null, key.GetValueKind(valueName)))
                            return scanResults;
                    }

                    // Value matches use the text "<key name>;VALUE=<value name>", for example
                    // "HKEY_CURRENT_USER\Software\Foo;VALUE=Updater", in its stored case, so a
                    // rule can target a value name under a specific key.
                    var keyString = new System.Text.StringBuilder(key.Name);
                    keyString.Append($";VALUE={valueName}");
                    keyDataBytes = System.Text.Encoding.UTF8.GetBytes(keyString.ToString());
                    result = compiler.ScanMemory(keyDataBytes, 0, keyDataBytes.Length, ScanFlags.FastMode, 1000);
                    if (result.IsMatch)
                    {
                        var threat = SafeGetMetadataValue(result.Rules[0], "ThreatName", "PUP.Generic");
                        var severity = SafeGetMetadataValue(result.Rules[0], "Severity", "Unknown");
                        var removeAllSubKeys = SafeGetMetadataValue(result.Rules[0], "RemoveAllKeysInDirectory", false.ToString());
                        var repairAction = SafeGetMetadataValue(result.Rules[0], "RepairAction", "DefaultDeleteAction");
                        // Same shape as a key match but with ValueName set, so the result still
                        // points at the key path and records which value triggered it.
                        var valueItem = new ObriNo.Business.Models.ScanResult()
                        {
                            ThreatName = threat,
                            Path = key.Name,
                            SeverityString = severity,
                            TimeStamp = registryOperationsService.GetLastWriteTime(key.Handle),
                            RecursiveRepair = Boolean.Parse(removeAllSubKeys),
                            RepairAction = repairAction,
                            Cancelled = false,
                            IsSelected = true,
                            Type = ScanType.Registry,
                            RegistryView = view,
                            ValueName = valueName

                        };

                        if (detectionCallback != null)
                            detectionCallback.Report(new Tuple<string, string>(key.Name, valueItem.ThreatName));
                        // log it
                        apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Scan, (uint)EventSubType.ScanResult, Newtonsoft.Json.JsonConvert.SerializeObject(valueItem), EventDataFlags.AppState);
                        scanResults.Add(valueItem);
                    }

                }
                // A maxDepth of zero or less scans only this key's name and values.
                if (maxDepth > 0)
                {
                    logger.Debug($"maxDepth: {maxDepth}");
                    var subKeyNames = key.GetSubKeyNames();
                    foreach (var subKeyName in subKeyNames)
                    {
                        try
                        {
                            // The Enum subkey of any key under HKEY_LOCAL_MACHINE\SYSTEM\ (for
                            // example SYSTEM\CurrentControlSet\Enum) is not descended into.
                            // Because the prefix ends in a backslash, a subkey named Enum directly
                            // below HKEY_LOCAL_MACHINE\SYSTEM itself is still scanned.
                            if ("Enum".Equals(subKeyName, StringComparison.CurrentCultureIgnoreCase) && key.Name.StartsWith("HKEY_LOCAL_MACHINE\\SYSTEM\\"))
                            {
                                continue;
                            }

                            // Opened read-only; a null return is logged and the loop moves on to
                            // the next name.
                            var subKey = key.OpenSubKey(subKeyName, false);

                            if (subKey != null)
                            {
                                // Recursion goes through ScanRegistryKey, so each subkey gets its
                                // own compiler and rule load, and its results are appended after
                                // this key's own.
                                scanResults.AddRange(ScanRegistryKey(validateCallback, detectionCallback, maxDepth - 1, subKey, view, token));
                                subKey.Close();
                            }
                            else
                            {
                                // Braces are doubled so that a subkey name containing them, such
                                // as a GUID, prints literally if the logger treats the message as
                                // a format string.
                                logger.Error(string.Format("Failed to open subkey {0}", subKeyName.Replace("{", "{{").Replace("}", "}}")));
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception for one subkey, such as a security exception while
                            // opening it, is logged and the remaining sibling subkeys are still
                            // scanned.
                            logger.Warn(string.Format("Failed to recurse subkeys of {0}", key.Name.Replace("{", "{{").Replace("}", "}}")), ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to scan registry.", ex);
            }
            // Frees the native compiler built at the top of this call before the gathered results
            // are returned, early returns included.
            finally
            {
                compiler.Dispose();
            }
            return scanResults;
        }

        /// <summary>
        /// Synchronous file scan of rootPath and, when recurse is true, every subfolder;
        /// Yara.Initialize and Yara.ThreadCleanup bracket the whole walk on the calling thread.
        /// </summary>
        public IList<IScanResult> ScanFilesystem(Func<string, bool> validateCallback,
            IProgress<Tuple<string, string>> detectionCallback,
            string rootPath, bool recurse, CancellationToken token)
        {
            Yara.Initialize();
            var results = ScanFolder(validateCallback, detectionCallback, rootPath, recurse, token);
            Yara.ThreadCleanup();
            return results;
        }

        /// <summary>
        /// Scans the files directly in rootPath, then recurses into each subfolder with a separate
        /// call. Unlike the registry walk, a false from validateCallback skips only that file. Each
        /// call has its own compiler and its own record of paths it has already reported.
        /// </summary>
        IList<IScanResult> ScanFolder(Func<string, bool> validateCallback,
            IProgress<Tuple<string, string>> detectionCallback,
            string rootPath, bool recurse, CancellationToken token)
        {
            var results = new List<IScanResult>();
            // Paths reported by this call; a matched file found here is not reported again after
            // an earlier match has expanded to its whole directory.
            var dirScanned = new List<string>();

            var rootInfo = new DirectoryInfo(rootPath);
            // Folders that are reparse points (junctions, symbolic links, mount points) are
            // neither scanned nor descended into, which keeps the walk from following a link into
            // another tree or looping back on itself.
            if (rootInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                logger.Debug($"Reparse point found at {rootPath}");
                return results;
            }
            logger.Debug(String.Format("Scanning File: {0}", rootPath));
            YaraCompiler compiler = new YaraCompiler((filename, line, level, message) =>
            {
                logger.Debug("Failed to compile rule: [{0}]:{1} - {2}:{3}", filename, line, level, message);
            });
            LoadDefinitions(ref compiler);
            try
            {
                // Files are enumerated lazily, so an access error on the folder itself surfaces
                // here and reaches the outer catch, ending this folder's scan.
                foreach (string fileName in Directory.EnumerateFiles(rootPath))
                {
                    try
                    {
                        if (validateCallback != null)
                            if (!validateCallback(fileName))
                                continue;

                        // Cancellation is checked for each file after validation, and once more
                        // before subfolders are entered.
                        if (token.IsCancellationRequested)
                            return results;

                        // Whole files are scanned here, with a much larger timeout value than the
                        // registry scans use for short name strings.
                        var result = compiler.ScanFile(fileName, ScanFlags.FastMode, 100000);
                        if (result.IsMatch)
                        {
                            logger.Debug($"Match found");
                            var threat = SafeGetMetadataValue(result.Rules[0], "ThreatName", "PUP.Generic");
                            var severity = SafeGetMetadataValue(result.Rules[0], "Severity", "Unknown");
                            // Files read RemoveAllFilesInDirectory, not the registry rules'
                            // RemoveAllKeysInDirectory; a missing entry becomes "False".
                            var removeRecursive = SafeGetMetadataValue(result.Rules[0], "RemoveAllFilesInDirectory", false.ToString());
                            var repairAction = SafeGetMetadataValue(result.Rules[0], "RepairAction", "DefaultDeleteAction");
                            // Directory-wide reporting only happens when the matched path contains
                            // this text, checked case-sensitively and anywhere in the path.
                            var defaultExpectedFolder = "Program Files";
                            logger.Debug($"ThreatName: {threat}");
                            logger.Debug($"Severity: {severity}");
                            logger.Debug($"RemoveRecursive: {removeRecursive}");
                            logger.Debug($"RepairAction: {repairAction}");
                            // Convert.ToBoolean accepts True or False in any case. Other text
                            // throws FormatException, which none of the per-file catches handle,
                            // so it ends the scan of this folder and its subfolders through the
                            // outer catch.
                            bool removeAllRecursiveBool = Convert.ToBoolean(removeRecursive);
                            logger.Debug($"RemoveAllRecursiveBool: {removeAllRecursiveBool}");

                            // Example: a match on C:\Program Files\Foo\bar.exe with the flag True
                            // reports every file under C:\Program Files\Foo, each with the rule's
                            // threat name, instead of bar.exe alone.
                            if (removeAllRecursiveBool && fileName.Contains(defaultExpectedFolder))
                            {
                                if (dirScanned.Contains(fileName))
                                {
                                    continue;
                                }
                                // The filter accepts every file and the walk includes subfolders,
                                // so one match can add many results.
                                var files = fileSystemService.GetFilesRecursive(Path.GetDirectoryName(fileName), s => true);
                                foreach (var file in files)
                                {
                                    var element = new ObriNo.Business.Models.ScanResult()
                                    {
                                        ThreatName = threat,
                                        Path = file,
                                        SeverityString = severity,
                                        TimeStamp = File.GetCreationTime(file),
                                        RecursiveRepair = Convert.ToBoolean(removeRecursive),
                                        RepairAction = repairAction,
                                        Cancelled = false,
                                        IsSelected = true,
                                        Type = ScanType.FileSystem
                                    };
                                    // Each expanded file reports the matched file's name to the
                                    // callback, not its own path.
                                    if (detectionCallback != null)
                                        detectionCallback.Report(new Tuple<string, string>(fileName, element.ThreatName));
                                    results.Add(element);
                                    // Each expanded file is remembered, so when the foreach later
                                    // reaches one of them and it matches, it is skipped instead of
                                    // reported again.
                                    dirScanned.Add(file);
                                }
                            }
                            else
                            {
                                // log it
                                var element = new ObriNo.Business.Models.ScanResult()
                                {
                                    ThreatName = threat,
                                    Path = fileName,
                                    SeverityString = severity,
                                    TimeStamp = File.GetCreationTime(fileName),
                                    RecursiveRepair = Convert.ToBoolean(removeRecursive),
                                    RepairAction = repairAction,
                                    Cancelled = false,
                                    IsSelected = true,
                                    Type = ScanType.FileSystem
                                };
                                if (detectionCallback != null)
                                    detectionCallback.Report(new Tuple<string, string>(fileName, element.ThreatName));
                                results.Add(element);
                                // A single-file match is also sent as telemetry, which the
                                // directory expansion above does not do.
                                apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Scan, (uint)EventSubType.ScanResult, Newtonsoft.Json.JsonConvert.SerializeObject(element), EventDataFlags.AppState);
                                dirScanned.Add(fileName);
                            }
                        }
                    }
                    catch (YaraNet.YaraException ex)
                    {
                        // Per-file failures are logged and the loop moves on: YaraNet errors,
                        // native faults surfaced as SEHException, files that vanished and files
                        // that cannot be read.
                        logger.Error("Failed to complete filesystem scan.", ex);
                    }
                    catch (System.Runtime.InteropServices.SEHException ex)
                    {
                        logger.Error("Failed to complete filesystem scan.", ex);
                    }
                    catch (FileNotFoundException ex)
                    {
                        logger.Warn($"Requested file {fileName} not found.", ex);
                    }
                    catch (UnauthorizedAccessException ex)
                    {
                        logger.Warn($"Access Denied to file {fileName}", ex);
                    }
                }
                // Subfolders are entered only after every file in this folder has been tried, and
                // each gets a full ScanFolder call with its own compiler.
                if (recurse)
                {
                    if (token.IsCancellationRequested)
                        return results;
                    foreach (string subdir in Directory.EnumerateDirectories(rootPath))
                    {
                        results.AddRange(ScanFolder(validateCallback, detectionCallback, subdir, true, token));
                    }
                }
            }
            catch (Exception ex)
            {
                // Anything not handled per file, such as a folder enumeration error or a bad
                // recursive flag, stops this folder and its subfolders but keeps the results
                // already collected.
                logger.Error("Failed to complete filesystem scan.", ex);
            }
            finally
            {
                compiler.Dispose();
            }
            return results;
        }

        /// <summary>
        /// Runs ScanFilesystem on a pool thread. Every exception during the scan becomes telemetry
        /// plus an empty list. The token is not given to Task.Run, so cancellation only acts
        /// through the scan's own checks.
        /// </summary>
        public Task<IList<IScanResult>> ScanFilesystemAsync(Func<string, bool> validateCallback,
            IProgress<Tuple<string, string>> detectionCallback,
            string rootPath, bool recurse, CancellationToken token)
        {
            try
            {
                return Task.Run<IList<IScanResult>>(() =>
                {
                    try
                    {
                        return ScanFilesystem(validateCallback, detectionCallback, rootPath, recurse, token);
                    }
                    catch (Exception scanEx)
                    {
                        apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Error, (uint)EventSubType.Exception, scanEx.ToString(), EventDataFlags.None);
                        return new List<IScanResult>();
                    }
                });
            }
            catch (Exception ex)
            {
                logger.Error("Failed to run scan.");
                apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Error, (uint)EventSubType.Exception, ex.ToString(), EventDataFlags.None);
                return Task.FromResult<IList<IScanResult>>(new List<IScanResult>());
            }
        }

        /// <summary>
        /// Lists the add-ons of one browser through the browser cleaner service and scans each one
        /// with the rules, returning results for those that match. Chrome add-ons and unpacked
        /// Firefox add-ons are folders whose files are scanned until the first hit. Packed Firefox
        /// add-ons are scanned as a file and then entry by entry as a zip. Internet Explorer
        /// add-ons are scanned as a file, or file by file when their location is a folder. callback
        /// is passed to the listing and also called before each scan; its return value is ignored
        /// here.
        /// </summary>
        public Task<IEnumerable<IScanResult>> ScanForToolbarsAsync(Func<BrowserItemBase, bool> callback, BrowserType browserType, CancellationToken cancellationToken)
        {
            return Task.Run(async () =>
            {
                var results = new List<IScanResult>();

                // Initialization and rule loading happen once per call, so every add-on in this
                // call is checked against the same compiled rules.
                Yara.Initialize();
                YaraCompiler compiler = new YaraCompiler((filename, line, level, message) =>
                {
                    logger.Debug("Failed to compile rule: [{0}]:{1} - {2}:{3}", filename, line, level, message);
                });
                LoadDefinitions(ref compiler);
                try
                {
                    var scanResult = await this.browserCleanerService.GetExtensionsForBrowser(callback, browserType, cancellationToken);
                    foreach (var item in scanResult.FoundItems)
                    {
                        // Every listed add-on is marked selected, whether or not it matches below.
                        item.IsSelected = true;
                        try
                        {
                            switch (browserType)
                            {
                                // Each case casts to that browser's own add-on type; an item of
                                // another type is skipped without a result.
                                case BrowserType.Chrome:
                                    var chromeAddon = item as ChromeBrowserAddon;
                                    if (chromeAddon != null)
                                    {
                                        logger.Info("Extension Location: {0}", chromeAddon.Location);
                                        if ((File.GetAttributes(chromeAddon.Location)) == FileAttributes.Directory)
                                        {
                                            try
                                            {
                                                // Set at the first hit, after which the remaining
                                                // files of this add-on are passed over unscanned, so
                                                // each add-on gives at most one result.
                                                var malwarePresence = false;
                                                foreach (string fileName in this.fileSystemService.GetFilesRecursive(chromeAddon.Location,
                                                    null
                                                ))
                                                {
                                                    if (!malwarePresence)
                                                    {
                                                        // Called before each file scan as a progress signal;
                                                        // it carries the add-on, not the file name.
                                                        callback(chromeAddon);
                                                        var result = compiler.ScanFile(fileName, ScanFlags.None, 10000);
                                                        if (result.IsMatch)
                                                        {
                                                            var threat = SafeGetMetadataValue(result.Rules[0], "ThreatName", "PUP.Generic");
                                                            var severity = SafeGetMetadataValue(result.Rules[0], "Severity", "Unknown");
                                                            var removeRecursive = SafeGetMetadataValue(result.Rules[0], "RemoveAllFilesInDirectory", false.ToString());
                                                            var repairAction = SafeGetMetadataValue(result.Rules[0], "RepairAction", "DefaultDeleteAction");
                                                            var removeRecursiveBool = Convert.ToBoolean(removeRecursive);
                                                            // The result points at the add-on folder, not the
                                                            // matching file, so a repair acts on the whole
                                                            // extension. The hash is of the file that matched,
                                                            // and InternalObject carries the add-on that
                                                            // DeleteToolbarItem reads.
                                                            var arbitraryItem = new ObriNo.Business.Models.ScanResult()
                                                            {
                                                                Cancelled = false,
                                                                IsSelected = true,
                                                                FileHash = this.fileSystemService.GetSha256HashAsString(fileName),
                                                                TimeStamp = DateTime.Now,
                                                                RecursiveRepair = removeRecursiveBool,
                                                                Path = chromeAddon.Location,
                                                                ThreatName = threat,
                                                                RepairAction = repairAction,
                                                                Type = ScanType.Toolbar,
                                                                InternalObject = chromeAddon,
                                                                SeverityString = severity
                                                            };
                                                            results.Add(arbitraryItem);
                                                            // log it
                                                            apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Scan, (uint)EventSubType.ScanResult, Newtonsoft.Json.JsonConvert.SerializeObject(arbitraryItem), EventDataFlags.AppState);
                                                            malwarePresence = true;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception f)
                                            {
                                                // A failure inside one add-on's folder is logged,
                                                // and the next add-on is scanned.
                                                logger.Warn("Exception in Chrome Toolbars: {0}", f);
                                            }
                                        }
                                    }
                                    break;
                                case BrowserType.Firefox:
                                    var firefoxAddon = item as FirefoxBrowserAddon;
                                    if (firefoxAddon != null)
                                    {
                                        logger.Info("Extension Location: {0}", firefoxAddon.Location);
                                        // Firefox add-ons are either unpacked as a folder or
                                        // packed as a single file; the Directory flag is masked so
                                        // other attributes on the folder do not change which path
                                        // is taken.
                                        if ((File.GetAttributes(firefoxAddon.Location) & FileAttributes.Directory) == FileAttributes.Directory)
                                        {
                                            try
                                            {
                                                var malwarePresence = false;
                                                foreach (string fileName in this.fileSystemService.GetFilesRecursive(firefoxAddon.Location,
                                                    null
                                                ))
                                                {
                                                    if (!malwarePresence)
                                                    {
                                                        callback(firefoxAddon);
                                                        var result = compiler.ScanFile(fileName, ScanFlags.None, 10000);
                                                        if (result.IsMatch)
                                                        {
                                                            var threat = SafeGetMetadataValue(result.Rules[0], "ThreatName", "PUP.Generic");
                                                            var severity = SafeGetMetadataValue(result.Rules[0], "Severity", "Unknown");
                                                            var removeRecursive = SafeGetMetadataValue(result.Rules[0], "RemoveAllFilesInDirectory", false.ToString());
                                                            var repairAction = SafeGetMetadataValue(result.Rules[0], "RepairAction", "DefaultDeleteAction");
                                                            var removeRecursiveBool = Convert.ToBoolean(removeRecursive);
                                                            var arbitraryItem = new ObriNo.Business.Models.ScanResult()
                                                            {
                                                                Cancelled = false,
                                                                IsSelected = true,
                                                                FileHash = this.fileSystemService.GetSha256HashAsString(fileName),
                                                                TimeStamp = DateTime.Now,
                                                                RecursiveRepair = removeRecursiveBool,
                                                                Path = firefoxAddon.Location,
                                                                ThreatName = threat,
                                                                RepairAction = repairAction,
                                                                Type = ScanType.Toolbar,
                                                                InternalObject = firefoxAddon,
                                                                SeverityString = severity

                                                            };
                                                            results.Add(arbitraryItem);
                                                            // log it
                                                            apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Scan, (uint)EventSubType.ScanResult, Newtonsoft.Json.JsonConvert.SerializeObject(arbitraryItem), EventDataFlags.AppState);
                                                            malwarePresence = true;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception f)
                                            {
                                                logger.Warn("Exception in Firefox Toolbars: {0}", f);
                                            }
                                            // An unpacked add-on is finished after its folder
                                            // walk, and this break leaves the switch, so the file
                                            // and zip scans below only run for packed add-ons.
                                            break;
                                        }
                                        callback(firefoxAddon);
                                        // The packed add-on file is first scanned as a whole; a
                                        // hit adds the add-on item itself to the results rather
                                        // than a built ScanResult.
                                        var packedResult = compiler.ScanFile(firefoxAddon.Location, ScanFlags.None, 10000);
                                        if (packedResult.IsMatch)
                                        {
                                            results.Add(firefoxAddon);
                                        }
                                        // Packed add-ons are zip archives, so their entries are
                                        // decompressed and scanned one by one; patterns inside
                                        // compressed data would not be visible to the whole-file
                                        // scan.
                                        if (Ionic.Zip.ZipFile.IsZipFile(firefoxAddon.Location))
                                        {

                                            using (var zipFile = Ionic.Zip.ZipFile.Read(firefoxAddon.Location))
                                            {
                                                var malwarePresence = false;
                                                // Scanning stops at the first matching entry; the
                                                // whole-file hit above and an entry hit can both be
                                                // added for the same add-on.
                                                foreach (var file in zipFile.Entries)
                                                {
                                                    if (!malwarePresence)
                                                    {
                                                        using (var data = new System.IO.MemoryStream())
                                                        {
                                                            try
                                                            {
                                                                // Each entry is extracted into memory in full before
                                                                // scanning, so memory use grows with the largest
                                                                // entry.
                                                                file.Extract(data);
                                                                // Entries that extract to no data, such as folder
                                                                // entries, are skipped.
                                                                if (data.Length > 0)
                                                                {
                                                                    byte[] dataArray = data.ToArray();
                                                                    var dataResult = compiler.ScanMemory(dataArray, 0, dataArray.Length, ScanFlags.None, 10000);
                                                                    if (dataResult.IsMatch)
                                                                    {
                                                                        var threat = SafeGetMetadataValue(dataResult.Rules[0], "ThreatName", "PUP.Generic");
                                                                        var severity = SafeGetMetadataValue(dataResult.Rules[0], "Severity", "Unknown");
                                                                        var removeRecursive = SafeGetMetadataValue(dataResult.Rules[0], "RemoveAllFilesInDirectory", false.ToString());
                                                                        var repairAction = SafeGetMetadataValue(dataResult.Rules[0], "RepairAction", "DefaultDeleteAction");
                                                                        var removeRecursiveBool = Convert.ToBoolean(removeRecursive);
                                                                        // No hash is recorded for an entry match, because
                                                                        // the matching data exists only in memory.
                                                                        var arbitraryItem = new ObriNo.Business.Models.ScanResult()
                                                                        {
                                                                            Cancelled = false,
                                                                            IsSelected = true,
                                                                            FileHash = string.Empty,
                                                                            TimeStamp = DateTime.Now,
                                                                            RecursiveRepair = removeRecursiveBool,
                                                                            Path = firefoxAddon.Location,
                                                                            ThreatName = threat,
                                                                            RepairAction = repairAction,
                                                                            Type = ScanType.Toolbar,
                                                                            InternalObject = firefoxAddon,
                                                                            SeverityString = severity

                                                                        };
                                                                        results.Add(arbitraryItem);
                                                                        // log it
                                                                        apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Scan, (uint)EventSubType.ScanResult, Newtonsoft.Json.JsonConvert.SerializeObject(arbitraryItem), EventDataFlags.AppState);
                                                                        malwarePresence = true;
                                                                    }
                                                                }
                                                            }
                                                            catch (Ionic.Zip.ZipException e)
                                                            {
                                                                // An entry that cannot be read is logged, and the
                                                                // next entry is tried.
                                                                logger.Warn($"Failed to read zip stream. {e}");
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                    // Reached only when the item was not a FirefoxBrowserAddon.
                                    logger.Debug("extension is null.");
                                    break;
                                case BrowserType.InternetExplorer:
                                    var ieAddon = item as InternetExplorerBrowserAddon;
                                    if (ieAddon != null)
                                    {
                                        logger.Info("Extension Location: {0}", ieAddon.Location);
                                        // An IE add-on location that is a file is scanned
                                        // directly, and a hit adds the add-on item itself.
                                        if (File.Exists(ieAddon.Location))
                                        {
                                            callback(ieAddon);
                                            var result = compiler.ScanFile(ieAddon.Location, ScanFlags.None, 10000);
                                            if (result.IsMatch)
                                            {
                                                results.Add(ieAddon);
                                            }
                                        }
                                        if ((File.GetAttributes(ieAddon.Location)) == FileAttributes.Directory)
                                        {
                                            try
                                            {
                                                callback(ieAddon);
                                                // libyara cannot open a folder, so the add-on's files
                                                // are scanned until the first one that matches.
                                                var hit = this.fileSystemService.GetFilesRecursive(ieAddon.Location, null)
                                                    .Select(fileName => Tuple.Create(fileName, compiler.ScanFile(fileName, ScanFlags.None, 10000)))
                                                    .FirstOrDefault(scan => scan.Item2.IsMatch);
                                                var result = hit != null ? hit.Item2 : new YaraScanResult();
                                                if (result.IsMatch)
                                                {
                                                    var threat = SafeGetMetadataValue(result.Rules[0], "ThreatName", "PUP.Generic");
                                                    var severity = SafeGetMetadataValue(result.Rules[0], "Severity", "Unknown");
                                                    var removeRecursive = SafeGetMetadataValue(result.Rules[0], "RemoveAllFilesInDirectory", false.ToString());
                                                    var repairAction = SafeGetMetadataValue(result.Rules[0], "RepairAction", "DefaultDeleteAction");
                                                    var removeRecursiveBool = Convert.ToBoolean(removeRecursive);
                                                    // A hit in this branch builds a full ScanResult with
                                                    // a SHA-256 hash of the matching file, unlike the plain
                                                    // add-on item added above.
                                                    var arbitraryItem = new ObriNo.Business.Models.ScanResult()
                                                    {
                                                        Cancelled = false,
                                                        IsSelected = true,
                                                        FileHash = this.fileSystemService.GetSha256HashAsString(hit.Item1),
                                                        TimeStamp = DateTime.Now,
                                                        RecursiveRepair = removeRecursiveBool,
                                                        Path = ieAddon.Location,
                                                        ThreatName = threat,
                                                        RepairAction = repairAction,
                                                        Type = ScanType.Toolbar,
                                                        InternalObject = ieAddon,
                                                        SeverityString = severity
                                                    };
                                                    results.Add(arbitraryItem);
                                                    // log it
                                                    apiService.EnqueueTelementryEvent(DateTime.UtcNow, (uint)EventType.Scan, (uint)EventSubType.ScanResult, Newtonsoft.Json.JsonConvert.SerializeObject(arbitraryItem), EventDataFlags.AppState);
                                                }
                                            }
                                            catch (Exception f)
                                            {
                                                logger.Warn("Exception in InternetExplorer Toolbars: {0}", f);
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                        catch (Exception itemScanEx)
                        {
                            // A failure on one add-on is logged and sent as telemetry with the
                            // item's text, and the loop continues with the next add-on.
                            logger.Error("Failed to scan for toolbar item" + item, itemScanEx);
                            apiService.EnqueueTelementryEvent(EventType.Error, EventSubType.Exception, itemScanEx.Message + "\n" + item, EventDataFlags.None);
                        }
                    }
                    // Releases YaraNet's per-thread state once every add-on has been scanned.
                    Yara.ThreadCleanup();

                }
                catch (Exception ex)
                {
                    // A failure of the listing itself lands here; any results collected so far are
                    // still returned.
                    logger.Error(string.Concat("Failed to scan for Toolbars.", ex.Message, ex.StackTrace));

                    apiService.EnqueueTelementryEvent(EventType.Error, EventSubType.Exception, ex.Message + "\n" + ex.StackTrace, EventDataFlags.None);
                }
                return results.AsEnumerable();
            });
        }

        /// <summary>
        /// Writes the default definitions embedded in this assembly to where, but only when no file
        /// exists there, so an updated file is never replaced by the embedded one. Errors such as a
        /// missing resource or a missing folder are logged and not rethrown; the caller then fails
        /// on its own open.
        /// </summary>
        private void InstallDefaultIfNotExists(string @where)
        {
            try
            {
                if (!System.IO.File.Exists(@where))
                {
                    var assembly = System.Reflection.Assembly.GetExecutingAssembly();

                    // A manifest resource name is the default namespace plus the folder and file
                    // name, so renaming or moving the embedded file changes this string.
                    using (Stream resource = assembly.GetManifestResourceStream("ToolbarScannerService.Resources.default.def"))
                    {
                        // Without the resource no file is created, so no empty file blocks later loads.
                        if (resource == null)
                        {
                            throw new FileNotFoundException("The default definitions are not embedded.");
                        }
                        using (FileStream file = System.IO.File.Create(@where))
                        {
                            resource.CopyTo(file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Failed to install default def.", ex);
            }
        }

        /// <summary>
        /// Runs Repair on a pool thread; the token is passed through, but none of the repair
        /// routines check it, so cancelling does not stop a repair already started.
        /// </summary>
        public Task<bool> RepairAsync(IScanResult item, CancellationToken token)
        {
            return Task.Run(() =>
            {
                return Repair(item, token);
            });
        }

        /// <summary>
        /// Removes one filesystem result. A folder with RecursiveRepair set is quarantined file by
        /// file and then deleted; anything else goes to QuarantineFile as a single path. Returns
        /// false when the path does not exist or folder removal throws, and true otherwise.
        /// </summary>
        private bool DeleteFilesystemItem(ObriNo.Business.Models.ScanResult itemToRepair)
        {
            // Trailing separators are trimmed first, so "C:\Foo\Bar\" becomes "C:\Foo\Bar" and the
            // checks below see the item itself; this also changes the Path stored on the result.
            while (itemToRepair.Path.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                || itemToRepair.Path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                itemToRepair.Path = itemToRepair.Path.Substring(0, itemToRepair.Path.Length - 1);
            }

            var fileInfo = new FileInfo(itemToRepair.Path);
            var folder = false;

            // The Directory attribute picks the existence check: folders are confirmed with
            // Directory.Exists because FileInfo.Exists is false for a folder.
            if (fileInfo.Attributes.HasFlag(FileAttributes.Directory))
            {
                folder = true;
                if (!Directory.Exists(itemToRepair.Path))
                {
                    logger.Error($"Directory {itemToRepair.Path} doesn't exist.");
                    return false;
                }
            }
            else if (!fileInfo.Exists)
            {
                logger.Error($"file {itemToRepair.Path} doesn't exist.");
                return false;
            }

            if (folder && itemToRepair.RecursiveRepair)
            {
                try
                {
                    logger.Info($"Deleting Directory (Recursive) {itemToRepair.Path}");
                    // An empty folder is deleted directly; otherwise every file under it is
                    // quarantined first and the folder tree is deleted afterwards.
                    if (!Directory.EnumerateFileSystemEntries(itemToRepair.Path).Any())
                    {
                        Directory.Delete(itemToRepair.Path, true);
                    }
                    else
                    {
                        var files = fileSystemService.GetFilesRecursive(itemToRepair.Path, null);
                        foreach (var item in files)
                        {
                            quarantineService.QuarantineFile(item);
                        }
                        Directory.Delete(itemToRepair.Path, true);
                    }
                }
                catch (Exception ex)
                {
                    // A failure in the quarantine or delete steps returns false; steps already
                    // done are not undone.
                    logger.Error($"Failed to delete directory.{itemToRepair.Path}", ex);
                    return false;
                }
            }
            else
            {
                logger.Info($"Quarantining file: {itemToRepair.Path}");
                // The quarantine outcome only changes the log line; the method still goes on to
                // return true.
                var quarantined = this.quarantineService.QuarantineFile(itemToRepair.Path);
                logger.Info(quarantined ? $"Successfully qaurantined file: {itemToRepair.Path}"
                    : $"Failed to quarantine file: {itemToRepair.Path}");

                if (itemToRepair.RecursiveRepair)
                {
                    try
                    {
                        if (!Directory.EnumerateFileSystemEntries(itemToRepair.Path).Any())
                        {
                            Directory.Delete(itemToRepair.Path, true);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Info("Failed to delete Directory", ex);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Removes a toolbar result according to its add-on's browser, read from the InternalObject
        /// set during the scan. All three browsers end in DeleteFilesystemItem on the result's
        /// Path, and any other browser value gives false.
        /// </summary>
        public bool DeleteToolbarItem(ObriNo.Business.Models.ScanResult item)
        {
            var addon = item.InternalObject as BrowserExtensionItem;
            switch (addon.Browser)
            {
                case BrowserType.Chrome:
                    return DeleteFilesystemItem(item);

                case BrowserType.Firefox:
                    // An unpacked Firefox add-on lives in a folder, so the repair is switched to
                    // recursive and the folder is removed with its contents.
                    if ((addon as FirefoxBrowserAddon).Unpack == true)
                    {
                        item.RecursiveRepair = true;
                    }
                    return DeleteFilesystemItem(item);

                case BrowserType.InternetExplorer:
                    return DeleteFilesystemItem(item);
            }
            return false;
        }

        /// <summary>
        /// Turns a registry result's path into a hive and subkey path and quarantines the key, which
        /// exports and removes it; if that did not happen, a recursive repair deletes the matched key
        /// with its whole subtree from its parent. A value-name match without RecursiveRepair is not
        /// quarantined: only that value is deleted from the key.
        /// Example: "HKEY_CURRENT_USER\Software\Foo\Bar" with RecursiveRepair gives hive
        /// CurrentUser, opens "Software\Foo" for writing and removes the subtree "Bar". It returns
        /// true when the quarantine removed the key, that subtree deletion runs or the value is
        /// deleted.
        /// </summary>
        public bool DeleteRegistryItem(ObriNo.Business.Models.ScanResult itemToRepair)
        {
            // Splits on both separators and drops empty pieces, so doubled or trailing backslashes
            // create no empty parts.
            var parts = itemToRepair.Path.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < MinRegistryDepth)
            {
                logger.Warn($"Cannot repair registry item {itemToRepair.Path} - path is too shallow: MinDepth is {MinRegistryDepth}, path is {parts.Length}.");
                return false;
            }
            // The hive name is upper-cased, so a mixed-case prefix still maps; the rest of the
            // path keeps its case.
            var root = parts[0].ToUpper();
            IEnumerable<string> keyParts = parts.Skip(1);
            if (itemToRepair.RecursiveRepair)
            {
                // Drops the last part so that the parent key is opened; that last part is the
                // subkey to remove.
                keyParts = keyParts.Reverse().Skip(1).Reverse();
            }
            var path = string.Join(@"\", keyParts);
            Microsoft.Win32.RegistryHive hive;
            switch (root)
            {
                case @"HKEY_CLASSES_ROOT":
                    hive = RegistryHive.ClassesRoot;
                    break;

                case @"HKEY_CURRENT_USER":
                    hive = RegistryHive.CurrentUser;
                    break;

                case @"HKEY_LOCAL_MACHINE":
                    hive = RegistryHive.LocalMachine;
                    break;

                case @"HKEY_USERS":
                    hive = RegistryHive.Users;
                    break;

                case @"HKEY_CURRENT_CONFIG":
                    hive = RegistryHive.CurrentConfig;
                    break;

                default:
                    logger.Error($"Failed to parse registry string. {root}");
                    return false;
            }
            // Quarantine runs before anything is opened or deleted, with the hive name, the view
            // and the matched key itself (never its parent, whose whole tree it would remove); no
            // value name or data is given. When it exported and removed the key, the repair is done.
            // A value-name match without RecursiveRepair skips it, since it would remove the whole key.
            var valueName = itemToRepair.RecursiveRepair ? null : itemToRepair.ValueName;
            if (valueName == null && quarantineService.QuarantineRegistryKey(root, itemToRepair.RegistryView, string.Join(@"\", parts.Skip(1)), null, null))
            {
                return true;
            }
            try
            {

                // Opened writable in the view recorded at scan time, so a key found in the 32-bit
                // view is deleted from that view too.
                using (var rootKey = Microsoft.Win32.RegistryKey.OpenBaseKey(hive, itemToRepair.RegistryView).OpenSubKey(path, true))
                {
                    if (rootKey == null)
                    {
                        logger.Warn($"Failed to open registry path {path} in {hive} {itemToRepair.RegistryView}.");
                        return false;
                    }

                    logger.Debug("");

                    if (itemToRepair.RecursiveRepair)
                    {
                        // The target is the last piece of the original path, and the lookup among
                        // the subkey names is an exact string comparison, case included.
                        var target = parts.LastOrDefault();
                        var subKeys = rootKey.GetSubKeyNames();
                        if (!subKeys.Contains(target))
                        {
                            logger.Warn($"Failed to find {target}");
                            return false;
                        }
                        // Removes the key and everything under it.
                        rootKey.DeleteSubKeyTree(target);
                        return true;
                    }
                    if (valueName != null)
                    {
                        // Removes only the matched value from the matched key itself.
                        rootKey.DeleteValue(valueName);
                        return true;
                    }
                }
            }

            catch (Exception ex)
            {
                // Any exception while opening or deleting gives false.
                logger.Error("Error: Failed to delete a key or something.", ex);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Synchronous entry point for repairs that validates the result and dispatches on its
        /// Type. A null item or an empty Path throws ArgumentNullException; otherwise the boolean
        /// comes from the chosen routine, and an unknown type returns false.
        /// </summary>
        public bool Repair(IScanResult item, CancellationToken token)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item", "item to repair is invalid.");
            }
            // The routines below need the concrete ScanResult fields set by this class's scans,
            // such as RecursiveRepair, RegistryView and InternalObject.
            var itemToRepair = item as ObriNo.Business.Models.ScanResult;
            // A whole-file add-on match is returned as the add-on item itself; it is repaired
            // through its location like the add-on results built as ScanResult.
            var addon = item as BrowserExtensionItem;
            if (itemToRepair == null && addon != null)
            {
                itemToRepair = new ObriNo.Business.Models.ScanResult { Path = addon.Location, Type = ScanType.Toolbar, InternalObject = addon };
            }
            if (string.IsNullOrEmpty(itemToRepair?.Path))
            {
                throw new ArgumentNullException("Path", "Path must not be null.");
            }

            logger.Debug("Starting repair operation on item:" + itemToRepair.Path);
            switch (itemToRepair.Type)
            {
                case ScanType.Registry:
                    return this.DeleteRegistryItem(itemToRepair);

                case ScanType.FileSystem:
                    return this.DeleteFilesystemItem(itemToRepair);

                case ScanType.Toolbar:
                    return this.DeleteToolbarItem(itemToRepair);
            }
            return false;
        }

        /// <summary>
        /// NonSerialized on the compiler-generated backing field keeps subscribers out of any
        /// binary serialization of the service.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler first means a subscriber removed on another thread between the
            // null check and the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
