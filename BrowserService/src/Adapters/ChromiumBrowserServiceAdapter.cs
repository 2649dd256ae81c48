/*
 * Lists and deletes Chrome data for the current user: history and cookie rows from each profile's
 * SQLite databases, cache folders, and installed extensions. Profile directories come from the
 * "Local State" JSON under the Chrome user data root. Every reader walks those profiles, builds
 * item objects, offers each one to an optional callback filter and collects the accepted ones.
 * Each item records its profile path and either a row key (url id or cookie creation time) or a
 * cache index path, which the delete methods later use to reopen the same database or directory.
 * Batch deletion opens one connection per profile and database up front, deletes item by item, and
 * disposes every connection at the end.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using BrowserService.ChromeInternals;
using BrowserService.DatabaseTables.Chromium;
using BrowserService.Json;
using Newtonsoft.Json;
using Optimizer.Infrastructure.Contracts.Services;
using ChromiumUrl = BrowserService.DatabaseTables.Chromium.ChromiumUrl;

namespace BrowserService.Adapters
{
    /// <summary>
    /// Chromium adapter built on the SQL adapter base, which supplies ConnectToDatabaseFile,
    /// HasRequiredDbTables, SafeGetFileSize and the logging helpers used throughout.
    /// </summary>
    internal class ChromiumBrowserServiceAdapter : SqlBrowserServiceAdapter
    {
        public ChromiumBrowserServiceAdapter(LogDebugMessage debugMessageHandler, LogErrorMessage errorMessageHandler,
            LogExceptionMessage exceptionMessageHandler, IFileSystemService fileSystemService) : base(
                debugMessageHandler, errorMessageHandler, exceptionMessageHandler)
        {
            // Used only by DeleteCacheItem, which removes cache files through this service rather
            // than directly.
            this.fileSystemService = fileSystemService;
        }

        #region Properties

        /// <summary>
        /// SQLite database filenames inside each profile directory, combined with a profile path
        /// both when reading and when deleting.
        /// </summary>
        private const string CookiesDatabaseFilename = "Cookies";
        private const string HistoryDatabaseFilename = "History";
        private readonly IFileSystemService fileSystemService;

        /// <summary>
        /// Only one root is listed: the Chrome user data folder under the current user's local
        /// application data. Each entry is expected to hold a "Local State" file naming its
        /// profiles.
        /// </summary>
        private static readonly ReadOnlyCollection<string> ChromiumProfileRootDirs =
            new ReadOnlyCollection<string>(new List<string>
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google",
                    "Chrome", "User Data")
            });

        /// <summary>
        /// Checked with HasRequiredDbTables before each query. A profile database lacking any of
        /// these tables is logged and skipped rather than queried.
        /// </summary>
        private static readonly string[] ChromiumRequiredHistoryTables =
        {
            "downloads", "downloads_url_chains", "keyword_search_terms", "meta", "segment_usage", "segments", "urls",
            "visit_source", "visits"
        };

        /// <summary>
        /// Same gate as above, for the Cookies database.
        /// </summary>
        private static readonly string[] ChromiumRequiredCookieTables =
        {
            "cookies", "meta"
        };

        #endregion

        #region BrowserServiceAdapterBase

        /// <summary>
        /// Reads the urls table of every profile's History database. A null callback accepts every
        /// item, and a callback returning false drops that item while reading continues.
        /// Cancellation is checked only after an accepted item is added, so the returned list
        /// includes that item. A failure in one profile is logged and the next profile is still
        /// read.
        /// </summary>
        public override IList<BrowserHistoryItem> GetHistory(Func<BrowserItemBase, bool> callback,
            CancellationToken cancellationToken)
        {
            var retVal = new List<BrowserHistoryItem>();

            foreach (var path in GetAllBrowserProfilesInDataDirectories())
                try
                {
                    // ProfileName keeps this full profile path, which DeleteHistoryItem and
                    // DeleteBrowserItems later combine with the filename again.
                    using (var connection = ConnectToDatabaseFile(Path.Combine(path, HistoryDatabaseFilename)))
                    {
                        connection.Open();

                        if (!HasRequiredDbTables(connection, ChromiumRequiredHistoryTables))
                        {
                            LogError("History database missing required tables. Check Chrome Version.");
                            // continue leaves both using blocks, so the connection is disposed
                            // before the next profile is opened.
                            continue;
                        }

                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText =
                                "SELECT id, url, title FROM urls;";

                            using (var reader = command.ExecuteReader())
                                while (reader.Read())
                                {
                                    // Only id, url and title are selected; the array passed in
                                    // names the other urls columns that the query leaves out.
                                    var chromeRecord = new ChromiumUrl(reader, new[]
                                    {
                                        "visit_count", "typed_count", "last_visit_time", "hidden", "favicon_id"
                                    });
                                    // ItemId holds urls.id as text, and DeleteHistoryItem binds it
                                    // back as the url_id in every delete.
                                    var item = new BrowserHistoryItem
                                    {
                                        Title = chromeRecord.title, Browser = BrowserType.Chromium, ProfileName = path,
                                        Url = chromeRecord.url, ItemId = chromeRecord.id.ToString(), IsSelected = true
                                    };

                                    if (callback?.Invoke(item) ?? true)
                                    {
                                        retVal.Add(item);

                                        if (cancellationToken.IsCancellationRequested)
                                            return retVal;
                                    }
                                }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogException("Failed to read profile data.", e);
                }

            return retVal;
        }

        /// <summary>
        /// Mirrors GetHistory for the Cookies database, with the same callback, cancellation and
        /// per-profile error rules.
        /// </summary>
        public override IList<BrowserCookieItem> GetCookies(Func<BrowserItemBase, bool> callback,
            CancellationToken cancellationToken)
        {
            var retVal = new List<BrowserCookieItem>();

            foreach (var path in GetAllBrowserProfilesInDataDirectories())
                try
                {
                    using (var connection = ConnectToDatabaseFile(Path.Combine(path, CookiesDatabaseFilename)))
                    {
                        connection.Open();

                        if (!HasRequiredDbTables(connection, ChromiumRequiredCookieTables))
                        {
                            LogError("cookie database missing required tables. Check Chrome Version.");
                            continue; // missing required tables? Wrong database?
                        }

                        using (var command = connection.CreateCommand())
                        {
                            command.CommandText =
                                "SELECT creation_utc, host_key,name,path FROM cookies;";

                            using (var reader = command.ExecuteReader())
                                while (reader.Read())
                                {
                                    var chromeRecord = new ChromiumCookie(reader, new[]
                                    {
                                        "expires_utc", "secure", "httponly", "last_access_utc", "has_expires",
                                        "persistent", "priority", "encrypted_value", "firstpartyonly"
                                    });
                                    // creation_utc serves as the cookie's key, because
                                    // DeleteCookieItem deletes by that value. The Url joins
                                    // host_key and path, so ".example.com" and "/" give
                                    // ".example.com/".
                                    var item = new BrowserCookieItem
                                    {
                                        ItemId = chromeRecord.creation_utc.ToString(),
                                        Timestamp = ConvertFromChromeEpocTime(chromeRecord.creation_utc),
                                        Browser = BrowserType.Chromium,
                                        ProfileName = path,
                                        Url = string.Format("{0}{1}", chromeRecord.host_key, chromeRecord.path),
                                        IsSelected = true
                                    };

                                    if (callback?.Invoke(item) ?? true)
                                    {
                                        retVal.Add(item);

                                        if (cancellationToken.IsCancellationRequested)
                                            return retVal;
                                    }
                                }
                        }
                    }
                }
                catch (Exception e)
                {
                    LogException("Failed to read profile data.", e);
                }

            return retVal;
        }

        /// <summary>
        /// Deletes a mixed batch. The first pass gives each distinct profile one Cookies and one
        /// History connection, reused for all of its items. Non-Chromium items are ignored and not
        /// counted as failures. Cancellation or a callback returning false stops the run and
        /// returns the failures gathered so far; a null callback never stops it. If opening a
        /// connection throws, the exception leaves the method, but the finally block still disposes
        /// whatever was already opened.
        /// </summary>
        public override List<BrowserItemBase> DeleteBrowserItems(IEnumerable<BrowserItemBase> items_,
            Func<BrowserItemBase, bool> callback,
            CancellationToken cancellationToken)
        {
            // Materialized because the sequence is enumerated twice: once to open connections and
            // once to delete.
            var items = items_.ToList();
            var failedDeletions = new List<BrowserItemBase>();
            var cookieConnections = new Dictionary<string, SQLiteConnection>();
            var historyConnections = new Dictionary<string, SQLiteConnection>();

            try
            {
                // open connections to all browser databases
                foreach (var item in items)
                    if (item.Browser == BrowserType.Chromium)
                    {
                        if (item is BrowserCookieItem)
                        {
                            if (!cookieConnections.ContainsKey(item.ProfileName))
                                cookieConnections.Add(item.ProfileName,
                                    ConnectToDatabaseFile(Path.Combine(item.ProfileName, CookiesDatabaseFilename))
                                        .OpenAndReturn());
                        }
                        else if (item is BrowserHistoryItem)
                        {
                            if (!historyConnections.ContainsKey(item.ProfileName))
                                historyConnections.Add(item.ProfileName,
                                    ConnectToDatabaseFile(Path.Combine(item.ProfileName, HistoryDatabaseFilename))
                                        .OpenAndReturn());
                        }
                    }

                foreach (var item in items)
                    if (item.Browser == BrowserType.Chromium)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return failedDeletions;

                        // Here a false from the callback ends the whole batch, whereas in the
                        // readers it only skips one item.
                        if (callback?.Invoke(item) == false)
                            return failedDeletions;

                        if (item is BrowserCookieItem)
                        {
                            // The lookup cannot miss, because the first loop added a connection
                            // for every cookie item's ProfileName; history items are covered the
                            // same way.
                            if (!DeleteCookieItem(item as BrowserCookieItem, cookieConnections[item.ProfileName]))
                                failedDeletions.Add(item);
                        }
                        else if (item is BrowserHistoryItem)
                        {
                            if (!DeleteHistoryItem(item as BrowserHistoryItem, historyConnections[item.ProfileName]))
                                failedDeletions.Add(item);
                        }
                        else if (!DeleteBrowserItem(item)) // fallback for non-cookie/history things (urls, cache, etc)
                        {
                            failedDeletions.Add(item);
                        }
                    }

                return failedDeletions;
            }
            finally
            {
                // Runs on normal return, early return and exception alike, so each connection
                // opened above is disposed.
                foreach (var connection in cookieConnections.Values.Concat(historyConnections.Values))
                    connection.Dispose();
            }
        }

        /// <summary>
        /// Deletes one item, opening and disposing its own connection for cookie and history items.
        /// Returns false for a non-Chromium item, an extension, an unrecognized item type, or any
        /// exception, which is logged. Only a null argument throws.
        /// </summary>
        public override bool DeleteBrowserItem(BrowserItemBase itemToPurge)
        {
            if (itemToPurge == null)
                throw new ArgumentNullException("itemToPurge");

            if (itemToPurge.Browser != BrowserType.Chromium)
                return false;

            try
            {
                // Cache items need no database, because DeleteCacheItem works from the index path
                // stored on the item.
                if (itemToPurge is BrowserCacheItem)
                    return DeleteCacheItem((BrowserCacheItem) itemToPurge);
                if (itemToPurge is BrowserCookieItem)
                    using (var connection = ConnectToDatabaseFile(Path.Combine(itemToPurge.ProfileName, CookiesDatabaseFilename))
                            .OpenAndReturn())
                        return DeleteCookieItem((BrowserCookieItem) itemToPurge, connection);
                if (itemToPurge is BrowserHistoryItem)
                    using (var connection = ConnectToDatabaseFile(Path.Combine(itemToPurge.ProfileName, HistoryDatabaseFilename))
                            .OpenAndReturn())
                        return DeleteHistoryItem((BrowserHistoryItem) itemToPurge, connection);
                if (itemToPurge is BrowserExtensionItem)
                {
                    LogError("Unable to delete browser extension. NOT IMPLEMENTED.");
                    return false;
                }
            }
            catch (Exception e)
            {
                LogException("Failed to remove browser item.", e);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Converts a Chrome timestamp, counted in microseconds from an epoch 11644473600 seconds
        /// before the Unix epoch. Integer division drops the sub-second part, and the subtraction
        /// rebases the count onto 1970. For example, 13000000000000000 becomes 13000000000 seconds;
        /// minus 11644473600, that leaves 1355526400 seconds added to the base.
        /// </summary>
        private DateTime ConvertFromChromeEpocTime(long unixTime)
        {
            var st = new DateTime(1970, 1, 1, 0, 0, 0, 0); // base local epoch time
            // ToLocalTime treats this Unspecified-kind value as UTC, so the base shifts by the
            // machine's UTC offset and the result is in local time.
            st = st.ToLocalTime();
            return st.AddSeconds(unixTime/1000000 - 11644473600); //11644473600 - 1970 - 1601 in seconds
        }

        /// <summary>
        /// Reports each profile's cache folders as items: one per listed subdirectory that exists
        /// and contains an "index" file. A callback returning false skips only that folder. An
        /// exception in one folder is logged and the remaining folders are still checked.
        /// </summary>
        public override IList<BrowserCacheItem> GetCachedContent(Func<BrowserItemBase, bool> callback,
            CancellationToken cancellationToken)
        {
            var retVal = new List<BrowserCacheItem>();
            // Paths relative to each profile directory; the last one is nested two levels deep.
            var cacheProfileSubDirectories = new List<string>
            {
                @"Cache",
                @"GPUCache",
                @"Application Cache\Cache"
            };

            foreach (var path in GetAllBrowserProfilesInDataDirectories())
                foreach (var subDir in cacheProfileSubDirectories)
                    try
                    {
                        var cacheDirPath = Path.Combine(path, subDir); // subs from known browser data dirs

                        if (!Directory.Exists(cacheDirPath))
                            continue;

                        // The index file's path becomes the item's Path, from which
                        // DeleteCacheItem recovers the directory.
                        var cacheIndexPath = Path.Combine(cacheDirPath, "index");

                        if (!File.Exists(cacheIndexPath))
                            continue; // no index, no cache

                        // Sizes only the files directly in the folder, because EnumerateFiles
                        // without a search option does not descend into subdirectories.
                        var totalFilesize =
                            Directory.EnumerateFiles(cacheDirPath).Sum(file => SafeGetFileSize(file));

                        // ProfileName here is only the last path segment (e.g. "Default"), unlike
                        // history and cookie items, which keep the full profile path. Url carries
                        // a display label rather than an address.
                        var item = new BrowserCacheItem
                        {
                            Browser = BrowserType.Chromium,
                            ContentSize = totalFilesize,
                            Path = cacheIndexPath,
                            ProfileName = GetChromeProfileName(path),
                            Cancelled = false,
                            Url = subDir == "GPUCache" ? "GPU Shader Cache" : "Browser Cache",
                            IsSelected = true
                        };


                        if (callback?.Invoke(item) == false)
                            continue; // skip this item if they ask us to.

                        retVal.Add(item);
                    }
                    catch (Exception e)
                    {
                        LogException("Failed to get cache directory.", e);
                    }

            return retVal;
        }

        /// <summary>
        /// Lists extensions from every profile's Extensions folder by parsing each subdirectory.
        /// Null results and those the callback rejects are dropped; a null callback keeps all. A
        /// failure in one Extensions folder is logged and the next folder is still read.
        /// </summary>
        public override IList<BrowserExtensionItem> GetExtensions(Func<BrowserItemBase, bool> callback,
            CancellationToken cancellationToken)
        {
            var retVal = new List<BrowserExtensionItem>();

            foreach (var path in GetChromeExtensionDirectories())
                try
                {
                    LogDebug("Reading Chrome Addon Directory: {0}", path);

                    if (Directory.Exists(path) && Directory.GetDirectories(path).Any())
                    {
                        // AddRange enumerates the query at once, so the callbacks for one folder
                        // run before the next folder is visited.
                        retVal.AddRange(
                            Directory.GetDirectories(path).Select(ParseChromeExtensionDirectory)
                                .Where(extension => extension != null && callback?.Invoke(extension) != false));
                    }
                }
                catch (Exception e)
                {
                    LogException("failed to get directories.", e);
                }

            return retVal.Where(x => x != null).ToList();
        }

        #endregion

        #region internals

        /// <summary>
        /// Builds the list of profile directories for every root. When Local State has a profile
        /// section, each key of its profile cache list becomes a directory under the root, so
        /// "Default" gives "...\User Data\Default". Without that section, the root itself counts as
        /// a single profile if it holds a Preferences file; otherwise an error is logged. A root
        /// whose Local State is absent or unreadable contributes nothing.
        /// </summary>
        internal IEnumerable<string> GetAllBrowserProfilesInDataDirectories()
        {
            var retVal = new List<string>();

            foreach (var userDataDir in ChromiumProfileRootDirs)
                try
                {
                    var localStateFile = Path.Combine(userDataDir, "Local State");

                    if (!File.Exists(localStateFile))
                    {
                        LogDebug("Local State file not found: {0}", localStateFile);
                        continue;
                    }

                    // A null deserialization result adds no profiles and logs nothing.
                    var localState = JsonConvert.DeserializeObject<ChromeLocalState>(File.ReadAllText(localStateFile));

                    if (localState != null)
                    {
                        if (localState.Profile != null)
                            retVal.AddRange(localState.Profile.ProfileCacheList.Keys
                                .Select(profileName => Path.Combine(userDataDir, profileName)));
                        else if (File.Exists(Path.Combine(userDataDir, "Preferences")))
                            retVal.Add(userDataDir);
                        else LogError("Failed to parse Local State file.");
                    }
                }
                catch (Exception e)
                {
                    LogException(string.Format("failed to read profile data for folder {0}", userDataDir), e);
                }

            return retVal;
        }

        internal IEnumerable<ChromeVisitedLinkEntry> ParseVistiedLinksFileForProfile(string profileDir)
        {
            try
            {
                var vlinkFile = new VLnkParser(Path.Combine(profileDir, "Visited Links"));
            }
            catch (IOException e)
            {
                LogException("Failed to open Visitied Links file.", e);
            }

            return null;
        }

        /// <summary>
        /// Finds Extensions folders by parsing Local State dynamically. The try surrounds the whole
        /// loop, so an exception at any root ends the search with the folders found so far, logged
        /// only at debug level.
        /// </summary>
        internal IEnumerable<string> GetChromeExtensionDirectories()
        {
            var retVal = new List<string>();

            try
            {
                foreach (var userDataDir in ChromiumProfileRootDirs)
                {
                    if (Directory.Exists(userDataDir))
                    {
                        dynamic localState =
                            JsonConvert.DeserializeObject(
                                File.ReadAllText(Path.Combine(userDataDir, "Local State")));

                        if (localState.profile != null)
                        {
                            if (localState.profile.info_cache != null)
                                foreach (var profile in localState.profile.info_cache)
                                {
                                    var folder = Path.Combine(Path.Combine(userDataDir, profile.Name), "Extensions");

                                    if (Directory.Exists(folder))
                                        retVal.Add(folder);
                                }
                        }
                        else
                        {
                            // Without a profile section, Extensions is looked for directly under
                            // the root.
                            var folder = Path.Combine(userDataDir, "Extensions");

                            if (Directory.Exists(folder))
                                retVal.Add(folder);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogDebug("Failed to get chrome extension directories.", e);
            }

            return retVal;
        }

        /// <summary>
        /// Parses one extension folder, treating its first subdirectory as the installed version.
        /// Returns null when there is no subdirectory. Any other failure is logged and produces a
        /// minimal addon whose Name is the parent directory path of the extension folder.
        /// </summary>
        private ChromeBrowserAddon ParseChromeExtensionDirectory(string path)
        {
            try
            {
                if (!Directory.GetDirectories(path).Any())
                    return null;

                // Strips the folder prefix to get the version folder's name: "...\abc" with
                // subfolder "...\abc\1.2_0" gives "1.2_0".
                var version = Directory.GetDirectories(path)[0].Replace(path + "\\", string.Empty);
                LogDebug(string.Format("Reading {0}", path));

                dynamic manifest =
                    JsonConvert.DeserializeObject(
                        File.ReadAllText(Path.Combine(Directory.GetDirectories(path)[0], "Manifest.json")));

                var name = manifest.name;
                var description = manifest.description.ToString();
                var default_locale = (string) manifest.default_locale;

                // With a default locale, the manifest's name and description may be message keys
                // that are resolved from _locales\<locale>\messages.json under the version folder.
                if (!string.IsNullOrEmpty(default_locale))
                {
                    var chromeExtensionLocaleFile =
                        Path.Combine(
                            Path.Combine(Directory.GetDirectories(path)[0], "_locales", default_locale),
                            "messages.json");

                    if (File.Exists(chromeExtensionLocaleFile))
                    {
                        dynamic manifestMessages =
                            JsonConvert.DeserializeObject(File.ReadAllText(chromeExtensionLocaleFile));

                        string nameId = name.ToString();

                        // A key such as "__MSG_appName__" becomes "appName": the prefix is removed
                        // first, then the remaining double underscores.
                        nameId = nameId.Replace("__MSG_", String.Empty).Replace("__", String.Empty);

                        // When found, the entry's message property replaces the value.
                        // GetDynamicMember is called twice, once to test and once to read.
                        if (GetDynamicMember(manifestMessages, nameId) != null)
                        {
                            name = GetDynamicMember(manifestMessages, nameId).message;
                            LogDebug("{0} is now {1}", nameId, name.ToString());
                        }
                        else
                        {
                            // When the exact key is not found, its lowercase form is tried, e.g.
                            // "appname".
                            nameId = nameId.ToLower();
                            if (GetDynamicMember(manifestMessages, nameId) != null)
                            {
                                name = GetDynamicMember(manifestMessages, nameId).message;
                                LogDebug("{0} is now {1}", nameId, name.ToString());
                            }
                        }

                        // The description goes through the same resolution; a description with no
                        // matching key is left as it was.
                        string descriptionId = description.ToString();

                        descriptionId = descriptionId.Replace("__MSG_", String.Empty).Replace("__", String.Empty);

                        if (GetDynamicMember(manifestMessages, descriptionId) != null)
                        {
                            description = GetDynamicMember(manifestMessages, descriptionId).message;
                            LogDebug("{0} is now {1}", descriptionId, description.ToString());
                        }
                        else
                        {
                            descriptionId = descriptionId.ToLower();
                            if (GetDynamicMember(manifestMessages, descriptionId) != null)
                            {
                                description = GetDynamicMember(manifestMessages, descriptionId).message;
                                LogDebug("{0} is now {1}", descriptionId, description.ToString());
                            }
                        }
                    }
                }

                return new ChromeBrowserAddon
                {
                    Location = path,
                    Name = name,
                    Description = description,
                    Publisher = "Unknown",
                    Version = version,
                    Browser = BrowserType.Chromium
                };
            }
            catch (Exception e)
            {
                LogException("Failed to parse extension.", e);
                return new ChromeBrowserAddon {Location = path, Name = Path.GetDirectoryName(path)};
            }
        }

        /// <summary>
        /// Reads a member by name at runtime through the C# runtime binder, so a key computed as a
        /// string can be looked up on a dynamic JSON object. Any binder exception is logged and
        /// yields null, which callers treat like an absent key.
        /// </summary>
        private dynamic GetDynamicMember(object obj, string memberName)
        {
            try
            {
                var binder =
                    Microsoft.CSharp.RuntimeBinder.Binder.GetMember(
                        Microsoft.CSharp.RuntimeBinder.CSharpBinderFlags.None, memberName, obj.GetType(),
                        new[]
                        {
                            Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo.Create(
                                Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfoFlags.None, null)
                        });
                var callsite = System.Runtime.CompilerServices.CallSite<Func<System.Runtime.CompilerServices.CallSite, object, object>>.Create(binder);
                return callsite.Target(callsite, obj);
            }
            catch (Exception e)
            {
                LogException("Failed to get dynamic member.", e);
            }
            return null;
        }

        /// <summary>
        /// Returns the last path segment, used as the cache item's profile label.
        /// </summary>
        private string GetChromeProfileName(string path)
        {
            return Path.GetFileName(path);
        }

        /// <summary>
        /// Removes every cookie row whose creation_utc equals the item's ItemId. Returns false when
        /// no row matched and true otherwise.
        /// </summary>
        private bool DeleteCookieItem(BrowserCookieItem item, SQLiteConnection connection)
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"DELETE FROM cookies WHERE creation_utc = @creation_utc";
                command.Parameters.AddWithValue("@creation_utc", item.ItemId);
                command.Prepare();

                if (command.ExecuteNonQuery() == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes a url and its dependent rows. The urls row goes first; if it does not exist, the
        /// method returns false and leaves the other tables untouched. Absent visits, segments,
        /// segment usage or keyword terms are only logged, and the method still returns true.
        /// Exceptions are not caught in this method.
        /// </summary>
        private bool DeleteHistoryItem(BrowserHistoryItem item, SQLiteConnection connection)
        {
            var segments = new List<ChromiumSegments>();

            // remove url
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"DELETE FROM urls WHERE id = @url_id";
                command.Parameters.AddWithValue("@url_id", item.ItemId);
                command.Prepare();

                if (command.ExecuteNonQuery() == 0)
                {
                    LogDebug("No results for url_id {0}", item.ItemId);
                    return false;
                }
            }

            // remove visit
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"DELETE FROM visits WHERE url = @url_id";
                command.Parameters.AddWithValue("@url_id", item.ItemId);
                command.Prepare();

                if (command.ExecuteNonQuery() == 0)
                    LogDebug("No Chrome Visits to DELETE using url_id {0}", item.ItemId);
            }

            // get list of chrome segments corresponding to the specific url_id
            using (var command = connection.CreateCommand())
            {
                // Segment ids must be read before the segments rows are deleted, because
                // segment_usage is keyed by segment id and those ids could not be found
                // afterwards.
                command.CommandText = @"SELECT * FROM segments WHERE url_id = @url_id";
                command.Parameters.AddWithValue("@url_id", item.ItemId);
                command.Prepare();

                using (var result = command.ExecuteReader())
                    while (result.Read())
                    {
                        var chromeRecord = new ChromiumSegments(result);
                        segments.Add(chromeRecord);
                    }
            }

            // delete the segment_usage rows if there are any corresponding chrome segments
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"DELETE FROM segment_usage WHERE segment_id = @segment_id";
                // One delete runs per collected segment id; with no segments, the loop does
                // nothing.
                foreach (var segment in segments)
                {
                    command.Parameters.AddWithValue("@segment_id", segment.id);
                    command.Prepare();

                    if (command.ExecuteNonQuery() == 0)
                        LogDebug("No SegmentUsage to DELETE {0}", segment.id);
                }
            }

            // delete the segments corresponding to the original url_id
            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"DELETE FROM segments WHERE url_id = @url_id";
                command.Parameters.AddWithValue("@url_id", item.ItemId);
                command.Prepare();

                if (command.ExecuteNonQuery() == 0)
                    LogDebug("No segment to DELETE {0}", item.ItemId);
            }

            using (var command = connection.CreateCommand())
            {
                command.CommandText = @"DELETE FROM keyword_search_terms WHERE url_id = @url_id";
                command.Parameters.AddWithValue("@url_id", item.ItemId);
                command.Prepare();

                if (command.ExecuteNonQuery() == 0)
                    LogDebug("No keyword_search_terms to DELETE {0}", item.ItemId);
            }

            return true;
        }

        /// <summary>
        /// Deletes every file directly inside the directory that holds the item's index file,
        /// through the file system service. A failed file does not stop the rest. The result is
        /// false if the directory does not exist or any deletion reported failure. Subdirectories
        /// are left in place.
        /// </summary>
        private bool DeleteCacheItem(BrowserCacheItem item)
        {
            var cacheDir = Path.GetDirectoryName(item.Path);

            if (!Directory.Exists(cacheDir))
                return false;

            var files = Directory.EnumerateFiles(cacheDir);
            var success = true;

            foreach (var file in files)
                if (!fileSystemService.DeleteFile(file))
                    success = false;

            return success;
        }

        #endregion
    }
}
