/*
 * Keeps a tracking-cookie database in memory and matches browser cookies against it. The database
 * is stored as JSON at DbFilePath. UpdateToLatestDb downloads a newer copy through the API service
 * into that file, and ReadDatabase parses the file into the database field. Until ReadDatabase
 * succeeds, database is null, so matching finds nothing, the dataset is empty and the version
 * reads 0. Downloading does not reload the field, so ReadDatabase must be called after an update
 * before the new entries are used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Utilities;
using ObriNo.Infrastructure.Contracts.Services;
using ObriNo.Infrastructure.Models.Api;

namespace BrowserService
{
    [Export(typeof(ITrackingCookieService))]
    public class TrackingCookieService : ITrackingCookieService
    {
        public string DbFilePath;
        private TrackingCookieDatabase database;
        private readonly ILogger logger;
        private readonly IApiService apiService;

        [ImportingConstructor]
        public TrackingCookieService(ILoggingService loggingService, IApiService apiService)
        {
            logger = loggingService.CreateLogger<TrackingCookieDatabase>();
            this.apiService = apiService;
            // The file sits in a company and product subfolder, named from assembly attributes,
            // under the all-users application data folder. DbFilePath is a public field, and both
            // loading and updating use its current value.
            DbFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), AssemblyHelpers.GetAssemblyCompanyName(), AssemblyHelpers.GetAssemblyProductName(), "trackingcookie.db");
        }

        /// <summary>
        /// Returns the first enabled entry that matches, in dataset order. Regex entries are
        /// matched case-sensitively against the raw cookie URL. A plain entry matches when the
        /// trimmed, lower-cased cookie URL contains the trimmed, lower-cased entry, so the entry
        /// "ads" matches "cdn.ADS.net".
        /// </summary>
        public Tuple<bool, TrackingCookie> IsTrackingCookie(BrowserCookieItem cookie)
        {
            foreach (TrackingCookie trackingCookie in database?.Dataset ?? new List<TrackingCookie>())
            {
                if (!trackingCookie.Enabled) continue;
                if (trackingCookie.Regex)
                {
                    if (Regex.Match(cookie.Url, trackingCookie.Url).Success) return new Tuple<bool, TrackingCookie>(true ,trackingCookie);
                }
                else
                {
                    if (cookie.Url.Trim().ToLower().Contains(trackingCookie.Url.Trim().ToLower()))
                    {
                        return new Tuple<bool, TrackingCookie>(true, trackingCookie);
                    } 
                }
            }
            
            return new Tuple<bool, TrackingCookie>(false, null);
        }

        public IEnumerable<TrackingCookie> GetTrackingCookiesFromDb()
        {
            return database?.Dataset ?? new List<TrackingCookie>();
        }

        public async Task<long> UpdateToLatestDb(CancellationToken token)
        {
            // Sends the loaded version, or "0" when nothing is loaded, and treats a null stream as
            // failure. Exceptions from this call or from Seek are outside the try and reach the
            // caller.
            using (Stream stream = await apiService.CheckForTrackingCookieDbUpdate((database?.Version.ToString() ?? "0"), token))
            {
                if (stream == null)
                {
                    logger.Error("Failed to update tracking cookie database.");
                    return 0;
                }

                // Rewinds before copying so the whole stream is written to the file.
                stream.Seek(0, SeekOrigin.Begin);

                try
                {
                    // FileMode.Create overwrites any existing file, and FileShare.None blocks
                    // other opens while the copy runs.
                    using (FileStream fileStream = File.Open(DbFilePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                    {
                        await stream.CopyToAsync(fileStream);
                        fileStream.Close();
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("Failed to update database.", ex);
                }
            }
            // Returns 0 on every path, whether or not the file was written.
            return 0;
        }

        public long GetDatabaseVersion()
        {
            return database?.Version ?? 0;
        }

        public string GetDatabasePath()
        {
            return DbFilePath;
        }

        public Task<long> ReadDatabase(CancellationToken token)
        {
            return Task.Run(() =>
            {
                LoadDatabase(DbFilePath);
                return GetDatabaseVersion();

            });
        }
        /// <summary>
        /// A missing path or file throws, which faults the task returned by ReadDatabase. A parse
        /// error is only logged and leaves the previous database in place.
        /// </summary>
        private void LoadDatabase(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                throw new ArgumentNullException("file");
            }

            if (!File.Exists(file))
            {
                throw new FileNotFoundException();
            }

            try
            {
                database = JsonConvert.DeserializeObject<TrackingCookieDatabase>(File.ReadAllText(DbFilePath, Encoding.UTF8));

            }
            catch (Exception ex)
            {
                logger.Error("Failed to parse tracking cookie DB.", ex);
            }
        }
    }
}
