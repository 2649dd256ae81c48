/*
 * Moves files and registry keys into a per-user quarantine folder and back. A quarantined file is
 * recorded in a SQLite table keyed by its SHA-256 hash, along with its original path and SDDL
 * security descriptor; its bytes are stored encrypted as "<hash>.quarantined" beside the database,
 * and the original is deleted. Restoring reverses this: the file is decrypted to its original
 * path, the descriptor is reapplied, and then the row and the copy are removed. Registry keys are
 * exported with reg.exe to a .reg file in the same folder before the key tree is deleted, and are
 * re-imported from that file; an item with an empty FileHash is such a .reg file. Each database
 * step opens its own connection from InitializeSQLiteDatabase, which creates the schema the first
 * time it runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using ObriNo.Business.Extensions;
using ObriNo.Business.Models;
using ObriNo.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Contracts.ScanResults;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;

using ToolbarScannerService.Encryption;

namespace ToolbarScannerService
{
    /// <summary>
    /// Exported through MEF as the IQuarantineService implementation and built with the importing
    /// constructor.
    /// </summary>
    [Export(typeof(IQuarantineService))]
    public class QuarantineService : IQuarantineService
    {
        /// <summary>
        /// The same bytes go to RC4.Encrypt in QuarantineFile and to RC4.Decrypt in
        /// MoveFileToOriginalLocation, so copies are read back with the key they were written with.
        /// </summary>
        private readonly byte[] encryptionKey;
        /// <summary>
        /// Full path of Quarantine.sqlite. Its directory also holds the .quarantined copies and the
        /// .reg exports, and the methods below derive all those paths from it.
        /// </summary>
        private readonly string databaseFullPath;
    
        private readonly IProcessService processService;
        private readonly IFileSystemService fileSystemService;
        private readonly ILogger logger;

        /// <summary>
        /// Snapshot filled by KillProcessesForFile and read by ProcessesWithModuleLoaded, so the
        /// second relies on the first having run.
        /// </summary>
        private Process[] runningProcesses;
        /// <summary>
        /// Besides storing the services, the constructor fixes the quarantine folder and makes sure
        /// the database exists, so later methods can assume databaseFullPath is set.
        /// </summary>
        [ImportingConstructor]
        public QuarantineService(ILoggingService loggingService, IProcessService processService, IFileSystemService fileSystemService)
        {
            this.processService = processService;
            this.fileSystemService = fileSystemService;
    
            logger = loggingService.CreateLogger<QuarantineService>();

            encryptionKey = Encoding.UTF8.GetBytes("QUARANTINE_KEY_PLACEHOLDER");
            // The folder is LocalApplicationData\<company>\<product>, with both names taken from
            // assembly attributes.
            var appData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                AssemblyHelpers.GetAssemblyCompanyName(), AssemblyHelpers.GetAssemblyProductName());

            if (appData != null)
            {
                var quarantineDirectory = Path.Combine(appData, "Quarantine");
                if (!Directory.Exists(quarantineDirectory))
                {
                    Directory.CreateDirectory(quarantineDirectory);
                }
                databaseFullPath = Path.Combine(quarantineDirectory, "Quarantine.sqlite");

                // Connection strings use |DataDirectory|, which SQLite resolves from this
                // AppDomain value. It must therefore be set before InitializeSQLiteDatabase runs,
                // and it names the same folder as databaseFullPath.
                AppDomain.CurrentDomain.SetData("DataDirectory", Path.Combine(appData, "Quarantine"));
            }

            // Creates the database file and tables on first run; the returned connection is not
            // used here.
            InitializeSQLiteDatabase();
        }

        /// <summary>
        /// Gets all quarantined items
        /// </summary>
        /// <returns>List of Quarantined Elements</returns>
        public List<IScanResult> GetAllItems()
        {
            var scanResults = new List<IScanResult>();

            try
            {
                // A fresh connection is created for this query and closed once the rows have been
                // read.
                var connection = InitializeSQLiteDatabase();
                const string sql = "SELECT * FROM FileSystemEntries";
                connection.Open();
                using (var cmd = new SQLiteCommand(sql, connection))
                {
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Each row gets a fixed threat name and severity, and its stored
                            // Unix-time integer is converted back to a DateTime.
                            scanResults.Add(new ScanResult
                            {
                                IsSelected = true,
                                Path = reader["FullPath"].ToString(),
                                FileHash = reader["FileHash"].ToString(),
                                ThreatName = "test",
                                SeverityString = "Moderate",
                                TimeStamp = ((long)reader["TimeStamp"]).FromUnixTime()
                            });
                        }
                    }
                }
                connection.Close();

                //Get all registry files
                var registryFiles = Directory.EnumerateFiles(Path.GetDirectoryName(databaseFullPath));
                foreach (var file in registryFiles)
                {
                    if (file.EndsWith(".reg"))
                        scanResults.Add(new ScanResult
                        {
                            IsSelected = true,
                            Path = file,
                            ThreatName = "registry",
                            SeverityString = "Moderate",
                            TimeStamp = DateTime.Now
                        });
                }

            }
            catch (Exception exception)
            {
                // Errors are only logged, and whatever items were collected before the failure are
                // still returned.
                logger.Warn("Error getting quarantined items.", exception);
            }

            return scanResults;
        }

        /// <summary>
        /// Deletes the specified item, removing it completely from the users computer
        /// </summary>
        /// <param name="item">Scan Result to delete</param>
        /// <returns>Status of the deletion</returns>
        public bool DeleteItem(IScanResult item)
        {
            if (item == null)
            {
                return false;
            }

            var success = false;

            // Only the concrete ScanResult type is handled, so other IScanResult implementations
            // give false.
            var scanResult = item as ScanResult;

            if (scanResult == null)
            {
                return false;
            }

            // With no hash the item is a registry export from GetAllItems, so Path is the .reg
            // file, and deleting it discards that backup. Otherwise the hash locates both the
            // encrypted copy and the database row.
            if (string.IsNullOrWhiteSpace(scanResult.FileHash))
            {
                success = fileSystemService.DeleteFile(scanResult.Path);
            }
            else
            {
                success = DeleteFile(scanResult.FileHash);
            }

            return success;
        }

        /// <summary>
        /// Restores the specified item and moves it back to its original location
        /// </summary>
        public bool RestoreItem(IScanResult item)
        {
            if (item == null)
            {
                return false;
            }

            bool success;

            var scanResult = item as ScanResult;

            if (scanResult == null)
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(scanResult.FileHash))
            {
                // For a registry item, Path is the .reg file, and its name ending picks which
                // reg.exe imports it.
                success = RestoreRegistryKey(scanResult.Path);
            }
            else
            {
                success = RestoreFile(scanResult.FileHash);
            }

            return success;
        }

        /// <summary>
        /// Add a file into quarantine and create a backup of the original file
        /// </summary>
        public bool QuarantineFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }

            if (!File.Exists(file))
            {
                return false;
            }

            try
            {
                //Sometimes files are locked and can't be quarantined.  Killing the process for the file forces it to break the lock
                KillProcessesForFile(file);

                //Compute the file checksum and read all of the bytes ahead of time for safe keeping
                var fileHash = fileSystemService.GetSha256HashAsString(file);
                // The bytes are read before the original is deleted at the end, so the encrypted
                // copy is made from this in-memory snapshot.
                var bytes = File.ReadAllBytes(file);

                //Lets check to make sure the file isn't already in our database
                var connection = InitializeSQLiteDatabase();
                // The hash is the identity of a quarantined file, so two files with identical
                // content share one row and one encrypted copy.
                const string sql = "SELECT FileHash FROM FileSystemEntries WHERE FileHash = @fileHash";
                connection.Open();
                var fileHashList = new List<string>();
                using (var cmd = new SQLiteCommand(sql, connection))
                {
                    cmd.Parameters.AddWithValue("@fileHash", fileHash);
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            fileHashList.Add(Convert.ToString(reader["FileHash"]));
                        }
                    }
                }
                connection.Close();

                // A duplicate is only deleted and gets no row of its own. Restoring that hash
                // recreates just the first recorded path.
                if (fileHashList.Any())
                {
                    //The file exists already.  Just delete it and move onto the next file to save time
                    logger.Debug("File already exists in database.");
                    fileSystemService.DeleteFile(file);
                    return true;
                }

                //Get file security descriptor and save it off to the database for safe keeping
                var securityDescriptor = File.GetAccessControl(file)
                    .GetSecurityDescriptorSddlForm(AccessControlSections.All);

                //Create an entry in the database to track the computed file hash, and some original file details
                var connection2 = InitializeSQLiteDatabase();
                connection2.Open();
                using (var cmd = new SQLiteCommand("INSERT INTO FileSystemEntries " +
                                                   "(Id, FileHash, FullPath, SecurityDescriptor, TimeStamp) VALUES " +
                                                   "(@Id, @FileHash, @FullPath, @SecurityDescriptor, @TimeStamp)", connection2))
                {
                    // Passing null for Id lets the autoincrement primary key assign it.
                    cmd.Parameters.AddWithValue("@Id", null);
                    cmd.Parameters.AddWithValue("@FileHash", fileHash);
                    cmd.Parameters.AddWithValue("@FullPath", file);
                    cmd.Parameters.AddWithValue("@SecurityDescriptor", securityDescriptor);
                    // Stored as Unix seconds, and read back with FromUnixTime in GetAllItems and
                    // RestoreFile.
                    cmd.Parameters.AddWithValue("@TimeStamp", DateTime.Now.ToUnixTime());
                    logger.Debug(cmd.CommandText);
                    cmd.ExecuteNonQuery();
                }
                connection2.Close();

                //Encrypt our file in memory, and write out to disk
                var encrypted = RC4.Encrypt(encryptionKey, bytes);
                File.WriteAllBytes(Path.Combine(Path.GetDirectoryName(databaseFullPath),
                    $"{fileHash}.quarantined"), encrypted);

                //Delete the original file that we have quarantined
                fileSystemService.DeleteFile(file);
            }
            catch (Exception exception)
            {
                // Steps already taken, such as closing processes or inserting the row, are not
                // undone when false is returned.
                logger.Error($"Error quarantining file. {exception.Message}", exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Restores a file with the specified file hash back to its original file location
        /// </summary>
        /// <param name="fileHash">The file Hash</param>
        /// <returns>Status of the restore</returns>
        public bool RestoreFile(string fileHash)
        {
            if (string.IsNullOrWhiteSpace(fileHash))
            {
                return false;
            }

            //get file details
            var connection = InitializeSQLiteDatabase();
            connection.Open();
            const string sql = "SELECT * FROM FileSystemEntries WHERE FileHash = @fileHash";
            // If no row matches, this stays empty, and MoveFileToOriginalLocation looks for a file
            // named only ".quarantined", normally finds none and returns false.
            var restoreResult = new RestoreResult();
            using (var cmd = new SQLiteCommand(sql, connection))
            {
                cmd.Parameters.AddWithValue("@fileHash", fileHash);
                using (var reader = cmd.ExecuteReader())
                {
                    // When several rows share a hash, the last one read wins.
                    while (reader.Read())
                    {
                        restoreResult.FileHash = fileHash;
                        restoreResult.FilePath = Convert.ToString(reader["FullPath"]);
                        restoreResult.SecurityDescriptor = Convert.ToString(reader["SecurityDescriptor"]);
                        restoreResult.TimeStamp = ((long)reader["TimeStamp"]).FromUnixTime();
                    }
                }
            }
            connection.Close();

            // The content goes back first, then the descriptor (which needs the file to exist),
            // and only after both succeed is the backup removed. A failed step keeps the copy and
            // the row, so the restore can be tried again.
            if (!MoveFileToOriginalLocation(restoreResult))
            {
                return false;
            }

            if (!SetFileSecurity(restoreResult.FilePath, restoreResult.SecurityDescriptor))
            {
                return false;
            }

            //The file is back in place: remove its database entry and quarantined copy
            DeleteFile(fileHash);

            return true;
        }

        /// <summary>
        /// Deletes a file with a given file hash
        /// </summary>
        /// <param name="fileHash">The file hash to be deleted</param>
        /// <returns>Status of the deletion</returns>
        public bool DeleteFile(string fileHash)
        {
            if (string.IsNullOrWhiteSpace(fileHash))
            {
                return false;
            }

            var success = false;

            // The copy is found purely by hash. RestoreFile also calls this method to clean up
            // after a successful restore.
            var quarantinedFile = Path.Combine(Path.GetDirectoryName(databaseFullPath), $"{fileHash}.quarantined");

            logger.Debug($"Trying to delete: {quarantinedFile}");
            //Delete the quarantined file
            if (File.Exists(quarantinedFile))
            {
                // This result is overwritten below, so the return value only says whether at least
                // one database row was deleted.
                success = fileSystemService.DeleteFile(quarantinedFile);
            }

            //Delete the file from the database
            var connection = InitializeSQLiteDatabase();
            connection.Open();
            using (var cmd = new SQLiteCommand("DELETE FROM FileSystemEntries WHERE FileHash = @fileHash", connection))
            {
                cmd.Parameters.AddWithValue("@fileHash", fileHash);
                success = cmd.ExecuteNonQuery() > 0;
            }
            connection.Close();

            return success;
        }

        /// <summary>
        /// Moves a file back into its original location
        /// </summary>
        /// <param name="result">RestoreResult object that contains all pertinent file information</param>
        /// <returns>Status of the move operation</returns>
        private bool MoveFileToOriginalLocation(RestoreResult result)
        {
            if (result == null)
            {
                return false;
            }

            try
            {
                // The copy is looked up by hash in the database folder, while FilePath is the
                // recorded original location.
                var quarantinedFile = Path.Combine(Path.GetDirectoryName(databaseFullPath),
                    $"{result.FileHash}.quarantined");

                if (!File.Exists(quarantinedFile))
                {
                    return false;
                }

                //Read the quarantined file and decrypt it
                var encrypted = File.ReadAllBytes(quarantinedFile);
                var decrypted = RC4.Decrypt(encryptionKey, encrypted);

                //Make sure the destination directory exists before moving the file
                var fileDirectory = Path.GetDirectoryName(result.FilePath);
                // GetDirectoryName returns null for a root path, which is skipped. The write below
                // overwrites any file now at the original path.
                if (fileDirectory != null && !Directory.Exists(fileDirectory))
                {
                    Directory.CreateDirectory(fileDirectory);
                }

                //write the decrypted file back to its original path
                File.WriteAllBytes(result.FilePath, decrypted);
            }
            catch (Exception exception)
            {
                logger.Error($"Error moving file to original location: {result.FilePath}", exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the security descriptor of a specified file
        /// </summary>
        /// <param name="file">The file for which to change the security properties</param>
        /// <param name="securityDescriptor">The file owner, group, and ACL security</param>
        /// <returns>Status of the change</returns>
        private bool SetFileSecurity(string file, string securityDescriptor)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(securityDescriptor))
            {
                return false;
            }

            //Lets make sure the restored file actually exists before setting the file security
            if (!File.Exists(file))
            {
                return false;
            }

            try
            {
                // The current ACL object only serves as a carrier: SetSecurityDescriptorSddlForm
                // loads the SDDL saved at quarantine time into it before it is written back.
                var fileSecurity = File.GetAccessControl(file);
                fileSecurity.SetSecurityDescriptorSddlForm(securityDescriptor);
                File.SetAccessControl(file, fileSecurity);
            }
            catch (Exception exception)
            {
                logger.Error($"Error restoring file security: {file}", exception);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses the windows utility REG.EXE to export and quarantine a specific registry item
        /// </summary>
        /// <param name="hive">Registry Hive to export registry item from, must be a valid location</param>
        /// <param name="view">Registry View to use for export; 64bit or 32bit</param>
        /// <param name="key">Registry Key to export</param>
        /// <param name="value">Registry Key Value name</param>
        /// <param name="data">Registry Key Value data</param>
        public bool QuarantineRegistryKey(string hive, RegistryView view, string key, string value = null, string data = null)
        {
            // A value name or data means only a value was targeted. Those calls return true
            // without exporting or deleting anything, so only whole keys are ever quarantined.
            if (data != null)
            {
                return true;
            }

            if (value != null)
            {
                return true;
            }

            // Backslashes become underscores so the key can be part of a file name. For example,
            // key Software\Foo with view Registry64 gives Software_Foo_Registry64.reg, and
            // RestoreRegistryKey reads that name ending to choose the 64-bit reg.exe.
            var sanitizedKey = key.Replace(@"\", "_");

            //Exporting registry to .reg
            var filePath = Path.Combine(Path.GetDirectoryName(databaseFullPath), $"{sanitizedKey}_{view}.reg");
            logger.Debug($"filepath: {filePath}");

            //Determine the proper post-fix needed for reg.exe
            var variablePostFix = view == RegistryView.Registry64 ? "/reg:64" : "/reg:32";

            //Quotes would break out of the quoted reg.exe arguments
            if ((hive != null && hive.Contains("\"")) || key.Contains("\""))
            {
                return false;
            }

            // The hive and key are quoted together as one reg.exe argument, and /y lets a new
            // export overwrite an older file with the same name.
            var exportProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = "reg.exe",
                    Arguments = $"export \"{hive}\\{key}\" \"{filePath}\" /y {variablePostFix}",
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };

            logger.Debug($"{exportProcess.StartInfo.FileName} {exportProcess.StartInfo.Arguments}");
      
            exportProcess.Start();
            // Waits at most 15 seconds for the export before checking for the file.
            exportProcess.WaitForExit(15000);

            //delete the registry key
            if (File.Exists(filePath))
            {
                // The key tree is deleted only when the .reg export exists, so a failed export
                // leaves the key in place. The hive string is mapped to the base key with the same
                // view used for the export.
                using (var regKey = RegistryKey.OpenBaseKey(GetHiveFromString(hive), view))
                {
                    try
                    {
                        regKey.DeleteSubKeyTree(key);
                    }
                    catch (ArgumentException argumentException)
                    {
                        // A key that is already gone counts as success. Any other
                        // ArgumentException is swallowed and the result falls through to the exit
                        // code, while other exception types propagate.
                        if (argumentException.Message.Contains("Cannot delete a subkey tree because the subkey does not exist."))
                        {
                            logger.Debug($"Key {key} does not exist.");
                            return true;
                        }
                    }
                }

            }

            // Success is judged by reg.exe's exit status, where 0 means the export worked.
            return exportProcess.ExitCode == 0;
        }

        /// <summary>
        /// Restores a registry key back to its original state
        /// </summary>
        /// <param name="path">File path of the file that contains the registry key data</param>
        /// <returns>Status of the file import, restore</returns>
        public bool RestoreRegistryKey(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (!File.Exists(path))
            {
                return false;
            }

            // The system folder comes from the file name: exports made with the 64-bit view are
            // imported with system32's reg.exe and others with syswow64's, while 32-bit Windows
            // always uses system32.
            var windowsDirectory = Environment.GetEnvironmentVariable("WINDIR");
            var systemFolder = Path.GetFileNameWithoutExtension(path).EndsWith("Registry64") ? @"system32" : @"syswow64";
            if (!Environment.Is64BitOperatingSystem)
            {
                systemFolder = @"system32";
            }

            var importProcess = new Process
            {
                StartInfo = new ProcessStartInfo
                {
                    FileName = $"{windowsDirectory}\\{systemFolder}\\reg.exe",
                    Arguments = $"import \"{path}\"",
                    CreateNoWindow = true,
                    RedirectStandardError = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false
                }
            };
            importProcess.Start();
            // Unlike the export, the import is waited for with no time limit.
            importProcess.WaitForExit();

            var success = (importProcess.ExitCode == 0);

            // The .reg file is deleted only after a successful import, which also drops the item
            // from GetAllItems.
            if (success)
            {
                 File.Delete(path);
            }

            return success;
        }

        /// <summary>
        /// Accepts short or full hive names in any case, such as "HKCU" or "hkey_current_user". Any
        /// other string falls back to LocalMachine, and a null hive throws from ToLower.
        /// </summary>
        private RegistryHive GetHiveFromString(string hive)
        {
            RegistryHive returnHive;
            switch (hive.ToLower())
            {
                case "hklm":
                case "hkey_local_machine":
                    returnHive = RegistryHive.LocalMachine;
                    break;
                case "hkcu":
                case "hkey_current_user":
                    returnHive = RegistryHive.CurrentUser;
                    break;
                case "hkcr":
                case "hkey_classes_root":
                    returnHive = RegistryHive.ClassesRoot;
                    break;
                case "hku":
                case "hkey_users":
                    returnHive = RegistryHive.Users;
                    break;
                case "hkcc":
                case "hkey_current_config":
                    returnHive = RegistryHive.CurrentConfig;
                    break;
                default:
                    returnHive = RegistryHive.LocalMachine;
                    break;
            }

            return returnHive;
        }

        /// <summary>
        /// Initialize the flat file database
        /// </summary>
        private bool InitializeFlatFileDatabase()
        {
            return false;
        }

        /// <summary>
        /// Initialize the SQLiteDatabase
        /// </summary>
        private SQLiteConnection InitializeSQLiteDatabase()
        {
            // Creates the file and both tables only when the database file is missing, then
            // returns a new unopened connection that the caller opens and closes. A file that
            // exists but lacks the tables is left as it is.
            logger.Debug("Initializing quarantine database.");
            if (!File.Exists(databaseFullPath))
            {
                logger.Debug($"Quarantine Database not found. Creating new one at:");
                logger.Debug($"{databaseFullPath}");
                SQLiteConnection.CreateFile(databaseFullPath);
                
                // Reaches the same file as databaseFullPath only through the DataDirectory value
                // set in the constructor.
                var dbConnection = new SQLiteConnection("Data Source=|DataDirectory|\\Quarantine.sqlite;Version=3");
                dbConnection.Open();
                var cmd =
                  new SQLiteCommand("create table FileSystemEntries (Id integer primary key autoincrement, "
                  + "FileHash varchar(64), FullPath varchar(255), SecurityDescriptor varchar(255), TimeStamp integer)",
                  dbConnection);
                 cmd.ExecuteNonQuery();
               
                // RegistryEntries is created here but never read or written by this class.
                cmd = new SQLiteCommand("create table RegistryEntries (Id integer primary key autoincrement, " +
              "Key varchar(255), TimeStamp integer)", dbConnection);
              
                cmd.ExecuteNonQuery();

                dbConnection.Close();
            }

            return new SQLiteConnection("Data Source=|DataDirectory|\\Quarantine.sqlite;Version=3");
        }

        private void KillProcessesForFile(string file)
        {
            if (string.IsNullOrWhiteSpace(file))
            {
                return;
            }

            // The snapshot is also used by ProcessesWithModuleLoaded, and only .dll and .exe paths
            // lead to any process being closed.
            runningProcesses = Process.GetProcesses();
            if (file.EndsWith(".dll"))
            {
                logger.Debug($"dll file detected");
                var processes = ProcessesWithModuleLoaded(Path.GetFileName(file));
                if (processes.Any())
                {
                    logger.Debug("Found processes with dll loaded into it");
                    foreach (var process in processes)
                    {
                        try
                        {
                            // Names in this fixed list are never closed. They are matched exactly,
                            // so the case has to agree.
                            if (process.Equals("csrss") || process.Equals("dwm") || process.Equals("lsass") || process.Equals("smss") ||
                                process.Equals("lsm") || process.Equals("ssrangsv") || process.Equals("obrino"))
                            {
                                continue;
                            }
                            // The list holds one entry per process that has the module loaded, so
                            // a name can appear several times, and CloseProcess is called by name
                            // each time.
                            var closed = processService.CloseProcess(process);
                            logger.Debug($"Process to close: {process} closed: {closed}");
                        }
                        catch (Exception exception)
                        {
                            logger.Warn("Error closing process", exception);
                        }
                    }
                }

            }
            else if (file.EndsWith(".exe"))
            {
                // An .exe is matched to running processes by file name without extension and
                // regardless of folder, so every process with that name is targeted, once per
                // running instance.
                var processName = Path.GetFileNameWithoutExtension(file);

                foreach (var process in runningProcesses)
                {
                    if (processName == process.ProcessName)
                    {
                        logger.Debug($"closing: {processName}");
                        try
                        {
                            processService.CloseProcess(processName);
                        }
                        catch (Exception exception)
                        {
                            logger.Warn("Error closing process", exception);
                        }
                    }
                }
            }
        }

        private List<string> ProcessesWithModuleLoaded(string moduleName)
        {
          logger.Debug($"Checking modules for: {moduleName}");
            var processes = new List<string>();
            foreach (var process in runningProcesses)
            {
                try
                {
                    
                    // Reading Modules can throw for processes the caller cannot inspect; those are
                    // logged and skipped, and the rest are still checked.
                    foreach (ProcessModule module in process.Modules)
                    {                        
                        // Compares exactly and case-sensitively against the bare file name passed
                        // in from KillProcessesForFile.
                        if (module.ModuleName == moduleName)
                        {
                            processes.Add(process.ProcessName);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Warn("Error getting modules for process", ex);
                }
                    
            }
            return processes;
        }
    }

    /// <summary>
    /// Carries one database row into RestoreFile. FileHash also names the encrypted copy and the
    /// row that is deleted after a successful restore.
    /// </summary>
    internal class RestoreResult
    {
        public string FileHash { get; set; }
        public string FilePath { get; set; }
        public string SecurityDescriptor { get; set; }
        public DateTime TimeStamp { get; set; }
    }
}
