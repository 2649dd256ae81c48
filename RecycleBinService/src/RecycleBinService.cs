namespace RecycleBinService
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using Optimizer.Infrastructure.Contracts.Services;

    /// <summary>
    /// The RecycleBinService class encapsulates access to Win32 Apis for getting and deleting recycle bin data.
    /// </summary>
    [Export(typeof(IRecycleBinService))]
    public class RecycleBinService : IRecycleBinService
    {
        private readonly ILogger logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecycleBinService"/> class.
        /// </summary>
        /// <param name="loggingService">
        /// A service to create a logger instance.
        /// </param>
        [ImportingConstructor]
        public RecycleBinService(ILoggingService loggingService)
        {
            this.logger = loggingService.CreateLogger<RecycleBinService>();
        }

        /// <summary>
        /// Returns information about the drives recycle bins.
        /// </summary>
        /// <remarks>Dotnet library functions do not work accessing the recycle bin. This method uses interop to access the win32 api.</remarks> 
        /// <returns>A list with the recycle bin information of each drive.</returns>
        public Task<List<RecycleBinInfo>> GetFilesInRecycleBinAsync(string[] drives)
        {
            if (drives == null || drives.Length == 0)
            {
                throw new ArgumentNullException("drives", "drives cannot be empty or null.");
            }

            return Task.Run(() =>
            {
                var recList = new List<RecycleBinInfo>();

                try
                {
                    foreach (string drive in drives)
                    {
                        // create reference object with properties formatted like the Win32 ShqueryRbInfo call expects
                        Native.ShqueryRbInfo recycleBinInfo = new Native.ShqueryRbInfo();

                        // set size correctly
                        recycleBinInfo.cbSize = Marshal.SizeOf(typeof(Native.ShqueryRbInfo));

                        // pass the drive's root path name and the reference
                        int res = Native.SHQueryRecycleBin(drive, ref recycleBinInfo);

                        RecycleBinInfo recycleBinInfoData = new RecycleBinInfo
                        {
                            Drive = drive,
                            NumberOfItems = recycleBinInfo.i64NumItems,
                            SizeOfObjects = recycleBinInfo.i64Size
                        };

                        recList.Add(recycleBinInfoData);

                        if (res != 0)
                        {
                            logger.Error("Failed to query drive {0}. Error {1}", drive, res);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Generic P/Invoke Error: ", ex);
                }

                return recList;
            });
        }

        /// <summary>
        /// Deletes all files in the drive's recycle bins.
        /// </summary>
        /// <returns>True if the recycle bin has been cleared, false otherwise.</returns>
        public Task<bool> DeleteFilesInRecycleBinAsync(string[] drives)
        {
            return Task.Run(() =>
            {
                var emptied = true;
                foreach (string drive in drives)
                {
                    int res = Native.SHEmptyRecycleBin(IntPtr.Zero, drive, Native.RecycleFlag.SHERB_NOCONFIRMATION | Native.RecycleFlag.SHERB_NOPROGRESSUI | Native.RecycleFlag.SHERB_NOSOUND);
                    emptied &= res == 0;
                }
                return emptied;
            });
        }
    }
}
