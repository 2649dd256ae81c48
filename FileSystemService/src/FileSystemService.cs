/*
 * Provides file operations exported through MEF as IFileSystemService: deleting with escalating
 * fallbacks, checking delete rights, SHA-256 hashing, and listing files. DeleteFile first tries a
 * plain delete. If that fails, it strips attributes, takes ownership and grants the current user
 * full control. On IO or access errors it hands the path to ScheduleDeleteOnReboot, which
 * publishes a reboot-required event and queues the delete through the native MoveFileEx call. Most
 * methods log failures through the logger built in the constructor and return false, null or empty
 * instead of throwing. The event aggregator is resolved from the service locator only when a
 * reboot delete is needed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.Practices.ServiceLocation;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Contracts.Services;
using Prism.Events;
using ILogger = Optimizer.Infrastructure.Contracts.Services.ILogger;

namespace FileSystemService
{
    [Export(typeof(IFileSystemService))]
    public class FileSystemService : IFileSystemService
    {
        /// <summary>
        /// Left null until ScheduleDeleteOnReboot assigns it.
        /// </summary>
        private IEventAggregator eventAggregator;
        private readonly ILogger logger;

        [ImportingConstructor]
        public FileSystemService(ILoggingService loggingService)
        {
            this.logger = loggingService.CreateLogger<FileSystemService>();
        }

        /// <summary>
        /// Returns true once the file is gone, false if it never existed, or the reboot-scheduling
        /// result after IO or access failures. Other exception types propagate to the caller.
        /// </summary>
        public bool DeleteFile(string path)
        {
            if(string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            if(File.Exists(path) == false)
                return false;

            try
            {
                try
                {
                    File.Delete(path);
                    // A delete that raises no exception can still leave the file present; in that
                    // case control falls through to the permission reset below.
                    if (File.Exists(path) == false)
                        return true;
                }
                catch (Exception e)
                {
                    logger.Error("Failed to delete file normally. Resetting permissions.", e);
                }

                logger.Debug("Removing restrictive attributes. path: {0}", path);
                // Clears only the four listed attributes and keeps every other bit. For example,
                // ReadOnly|Archive becomes Archive.
                File.SetAttributes(path, File.GetAttributes(path) & ~(FileAttributes.ReadOnly | FileAttributes.Temporary | FileAttributes.System | FileAttributes.Hidden));

                var currentUser = WindowsIdentity.GetCurrent().User;
                var fileSecurity = File.GetAccessControl(path);

                logger.Debug("Setting ownership to 'everyone'. path: {0}", path);
                // Ownership is taken first so the current user can then rewrite the access list.
                fileSecurity.SetOwner(currentUser);

                logger.Debug("Giving fullcontrol to 'everyone'. path: {0}", path);
                var accessRule = new FileSystemAccessRule(currentUser, FileSystemRights.FullControl, AccessControlType.Allow);
                fileSecurity.AddAccessRule(accessRule);
                // The rule is only applied when the modified security object is written back here.
                File.SetAccessControl(path, fileSecurity);

                logger.Debug("Deleting file using File.Delete method. path: {0}", path);
                File.Delete(path);
                return File.Exists(path) == false;
            }
            catch (IOException ex)
            {
                logger.Error(string.Format("Error deleting file: {0}", path), ex);
                return ScheduleDeleteOnReboot(path);
            }
            catch (UnauthorizedAccessException ex)
            {
                logger.Error(string.Format("Permissions issue when deleting file: {0}", path), ex);
                return ScheduleDeleteOnReboot(path);
            }
        }

        /// <summary>
        /// Only explicit and inherited rules that include the Delete right and match the current
        /// user or one of their groups are considered. A Deny wins over any Allow: allowed through
        /// a group but denied for the user gives false. With no matching rule the result is also
        /// false, as it is on any exception.
        /// </summary>
        public bool HasDeletePermission(string filename)
        {
            try
            {
                var acl = File.GetAccessControl(filename);
                if (acl == null)
                {
                    logger.Warn(string.Format("Unable to read AccessControlList of file {0}.", filename));
                    return false;
                }

                var accessRules = acl.GetAccessRules(true, true, typeof(SecurityIdentifier));
                var identity = WindowsIdentity.GetCurrent();

                var isDenied = false;
                var isAllowed = false;

                foreach (FileSystemAccessRule accessRule in accessRules)
                {
                    if ((accessRule.FileSystemRights & FileSystemRights.Delete) == FileSystemRights.Delete
                        && (accessRule.IdentityReference == identity.User || identity.Groups.Contains(accessRule.IdentityReference)))
                    {
                        switch (accessRule.AccessControlType)
                        {
                            case AccessControlType.Allow:
                                isAllowed = true;
                                break;
                            case AccessControlType.Deny:
                                isDenied = true;
                                break;
                        }
                    }
                }

                return isAllowed && !isDenied;
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("Unable to check if file {0} can be deleted.", filename), ex);
                return false;
            }
        }

        /// <summary>
        /// The reboot event is published before MoveFileEx runs, so it goes out even when
        /// scheduling fails. A null destination with DelayUntilReboot asks Windows to delete the
        /// file at the next restart.
        /// </summary>
        private bool ScheduleDeleteOnReboot(string path)
        {
            eventAggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
            logger.Debug("Deleting file using MoveFileEx method. path: {0}", path);
            eventAggregator.GetEvent<RebootRequiredEvent>().Publish();
            var result = NativeMethods.MoveFileEx(path, null, MoveFileFlags.DelayUntilReboot);

            // SetLastError on the import keeps the Win32 code readable here.
            if (!result)
                Console.WriteLine(Marshal.GetLastWin32Error());

            return result;
        }

        public bool QuarantineFile(string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path");

            return false;
        }

        public byte[] GetSha256Hash(string filename)
        {
            if (string.IsNullOrEmpty(filename))
                throw new ArgumentNullException("filename");

            try
            {
                // The stream is disposed by the using block even if hashing throws; errors are
                // logged and null is returned.
                using (var fs = File.OpenRead(filename))
                {
                    var sha256 = new SHA256Managed();
                    var hash = sha256.ComputeHash(fs);
                    fs.Close();
                    return hash;
                }
            }
            catch (Exception e)
            {
                logger.Fatal(e);
            }

            return null;
        }

        /// <summary>
        /// If GetSha256Hash returns null, BitConverter.ToString throws and the catch yields an
        /// empty string. Bytes 0x0A,0xFF become "0A-FF" and then "0AFF".
        /// </summary>
        public string GetSha256HashAsString(string filename)
        {
            try
            {
                return BitConverter.ToString(GetSha256Hash(filename)).Replace("-", string.Empty);
            }
            catch (Exception e)
            {
                logger.Fatal(e);
            }

            return string.Empty;
        }

        /// <summary>
        /// Walks directories breadth-first with a queue and yields matching files lazily. Because
        /// it is an iterator, nothing, including the null-predicate default, runs until enumeration
        /// starts.
        /// </summary>
        public IEnumerable<string> GetFilesRecursive(string path, Func<string, bool> predicate)
        {
            if (predicate == null)
                predicate = s => true;

            var pending = new Queue<string>();
            pending.Enqueue(path);

            while (pending.Count > 0)
            {
                path = pending.Dequeue();

                try
                {
                    foreach (var subDir in Directory.EnumerateDirectories(path))
                    {
                        pending.Enqueue(subDir);
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    logger.Error(string.Format("Access denied to path {0}", path), ex);
                    // Access denied on listing subdirectories skips this directory's files as
                    // well; any other error still lets the file listing be tried.
                    continue;
                }
                catch (Exception ex)
                {
                    logger.Error("Generic Filesystem exception.", ex);
                }

                string[] enumeratedFiles = null;

                try
                {
                    // ToArray applies the predicate inside the try, so a failure while filtering
                    // leaves this directory with no results instead of breaking the iterator.
                    enumeratedFiles =
                         Directory
                             .EnumerateFiles(path)
                             .Where(predicate)
                             .ToArray();
                }
                catch (Exception ex)
                {
                    logger.Error("Generic Filesystem exception.", ex);
                }


                if (enumeratedFiles != null)
                {
                    foreach (var subPath in enumeratedFiles)
                    {
                        yield return subPath;
                    }
                }
            }
        }

        /// <summary>
        /// Lists only the immediate files and subdirectories; the listing is read eagerly while the
        /// filter is applied lazily.
        /// </summary>
        public IEnumerable<string> GetFileSystemEntries(string path, Func<string, bool> predicate)
        {
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException("path");

            if (predicate == null)
                predicate = _ => true;

            return Directory.GetFileSystemEntries(path).Where(predicate);
        }
    }
}
