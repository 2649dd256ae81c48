/*
 * Finds Mozilla-family profiles for Firefox, Thunderbird and SeaMonkey, then lists or removes
 * their cookies, history, cache and extensions. Profile directories come from each root's
 * profiles.ini and feed every getter. Cookies and history are read from each profile's SQLite
 * databases, cache size is summed from a cache2 folder, and extensions are gathered in parallel
 * from profile and install extension folders by parsing manifest.json or install.rdf. Getter items
 * carry what the deleters need: ProfileName holds the database file path for cookies and history,
 * ItemId holds the row id, and Path holds the cache index file. Deletion removes rows by id, and
 * history deletion also clears dependent rows.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Ionic.Zip;
using Newtonsoft.Json;
using Optimizer.Infrastructure.Contracts.Services;
using BrowserService.DatabaseTables.Mozilla;
using MozillaInternals = BrowserService.MozillaInternals;

namespace BrowserService.Adapters
{
    /// <summary>
    /// Builds on SqlBrowserServiceAdapter for database connections, table checks, file-size reads
    /// and logging. Every item it produces or accepts for deletion is tagged BrowserType.Firefox,
    /// even when the profile belongs to Thunderbird or SeaMonkey.
    /// </summary>
    internal class MozillaServiceAdapter : SqlBrowserServiceAdapter
    {
        #region [ Data Fields ]

        /// <summary>
        /// Used to list cache files recursively, to hash extension files and to delete cache files.
        /// </summary>
        private readonly IFileSystemService fileSystemService;

        /// <summary>
        /// GetHistory skips a places.sqlite file unless HasRequiredDbTables finds these tables in
        /// it.
        /// </summary>
        private static readonly string[] MozillaRequiredPlacesTables = new[] { "moz_annos", "moz_anno_attributes", "moz_bookmarks", "moz_favicons", "moz_historyvisits", "moz_hosts", "moz_inputhistory", "moz_items_annos", "moz_keywords", "moz_places" };

        /// <summary>
        /// GetCookies skips a cookies.sqlite file unless this table is present.
        /// </summary>
        private static readonly string[] MozillaRequiredCookieTables = new[] { "moz_cookies" };

        private static readonly string[] MozillaRequiredPermissionTables = new[] { "moz_hosts" };

        private static readonly string[] MozillaRequiredFormHistoryTables = new[] { "moz_deleted_formhistory", "moz_formhistory" };

        private const string CookiesDatabaseFilename = "cookies.sqlite";

        private const string PlacesDatabaseFilename = "places.sqlite";

        private const string FormHistoryDatabaseFilename = "formhistory.sqlite";

        private const string PermissionHistoryDatabaseFilename = "permissions.sqlite";

        private const string StorageDatabaseFilename = "storage.sqlite";

        /// <summary>
        /// There are six roots: the roaming and local application-data folders for each of Firefox,
        /// Thunderbird and SeaMonkey. Roots that do not exist, or that have no profiles.ini, add no
        /// profiles.
        /// </summary>
        private static readonly ReadOnlyCollection<string> MozillaProfileRootDirs = new ReadOnlyCollection<string>(new[]
        {
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Thunderbird"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "SeaMonkey"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mozilla", "Firefox"), 
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Thunderbird"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mozilla", "SeaMonkey")
        });

        /// <summary>
        /// There are eight install folders, one under ProgramFiles and one under ProgramFilesX86
        /// for each product. On a 32-bit system both special folders can resolve to the same path,
        /// so the same folder can be listed twice.
        /// </summary>
        private static readonly List<string> MozillaDefaultInstallDirs = new List<string> 
        {
	        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Mozilla Firefox"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Mozilla Firefox"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Mozilla Thunderbird"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Mozilla Thunderbird"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "SeaMonkey"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "SeaMonkey"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Nightly"),
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Nightly")
        };

        #endregion

        #region [ CTor ]

        /// <summary>
        /// The three log handlers go to the base class; fileSystemService is stored for the cache
        /// and extension work.
        /// </summary>
        public MozillaServiceAdapter(LogDebugMessage debugMessageHandler, LogErrorMessage errorMessageHandler, LogExceptionMessage exceptionMessageHandler, IFileSystemService fileSystemService) : base(debugMessageHandler, errorMessageHandler, exceptionMessageHandler)
        {
            this.fileSystemService = fileSystemService;
        }

        #endregion

        #region [ BrowserServiceAdapterBase - Implementation ] 

        #region [ Getters ]

        /// <summary>
        /// Walks every profile's cookies.sqlite and yields one item per moz_cookies row, ordered by
        /// baseDomain within each file. The callback, when given, decides which items are kept.
        /// Cancellation is only checked right after an item is kept, so rejected rows never stop
        /// the scan.
        /// </summary>
        public override IList<BrowserCookieItem> GetCookies(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            var items = new List<BrowserCookieItem>();
            foreach (var directory in GetMozillaProfileDirectories())
            {
                var cookieDb = Path.Combine(directory, CookiesDatabaseFilename);
                // A missing cookie database is logged and the next profile is tried. A profile
                // that has no cookies is not treated as an error for the whole call.
                if (!File.Exists(cookieDb))
                {
                    LogError("Failed to find file {0}", cookieDb);
                    continue;
                }

                using (var connection = ConnectToDatabaseFile(cookieDb))
                {
                    connection.Open();
                    // The continue leaves the using block, so the connection is still disposed
                    // before the next profile is read.
                    if (!HasRequiredDbTables(connection, MozillaRequiredCookieTables))
                    {
                        LogError("Failed to read cookies.sqlite. DB is missing required tables.");
                        continue;
                    }

                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandText = "SELECT id,baseDomain,name,path,isSecure,creationTime FROM moz_cookies order by baseDomain;";
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The array lists moz_cookies columns that the SELECT above does
                                // not fetch.
                                var cookie = new MozCookie(reader, new[] { "value", "host", "expiry", "lastAccessed", "isHttpOnly", "appId", "inBrowserElement" });
                                // ProfileName is set to the database file path, not the profile's
                                // name, because DeleteBrowserItems and DeleteBrowserItem open it
                                // again by that path. creationTime is divided by 1000 and added as
                                // milliseconds from 1970, so the stored value is read as
                                // microseconds. For example, 1,600,000,000,000,000 becomes
                                // 1,600,000,000,000 ms after the epoch.
                                var item = new BrowserCookieItem { Browser = BrowserType.Firefox, ProfileName = cookieDb, Url = cookie.baseDomain, Name = cookie.name, ItemId = cookie.id.ToString(), Timestamp = new DateTime(1970, 1, 1).AddMilliseconds(cookie.creationTime / 1000d), IsSelected = true };

                                if (callback == null || callback(item))
                                {
                                    items.Add(item);
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        // Returning here ends all loops at once. The items
                                        // gathered so far, including this one, are returned, and
                                        // the using blocks close the reader and connection.
                                        return items;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Produces at most one item per profile, summarising that profile's whole cache2 folder:
        /// Path is the index file and ContentSize is the sum of every file beneath the folder.
        /// </summary>
        public override IList<BrowserCacheItem> GetCachedContent(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            var items = new List<BrowserCacheItem>();

            foreach (var diskDir in GetMozillaProfileDirectories())
            {
                LogDebug("Cache: Reading Profile Dir: {0}", diskDir);

                var profileName = Path.GetFileName(diskDir);
                // The cache folder is always looked up under
                // LocalApplicationData\Mozilla\Firefox\Profiles, using the last path segment of
                // the profile directory. A profile whose folder name does not exist there yields
                // no cache item.
                var cacheRoot = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mozilla", "Firefox", "Profiles", profileName), "cache2");
                if (Directory.Exists(cacheRoot))
                {
                    var indexFile = Path.Combine(cacheRoot, "index");
                    // A cache2 folder without an index file is ignored, because DeleteCacheItem
                    // later derives the cache folder from this index path.
                    if (File.Exists(indexFile))
                    {
                        var cacheFiles = fileSystemService.GetFilesRecursive(cacheRoot, null);
                        long cacheSize = 0;
                        foreach (var cacheFile in cacheFiles)
                        {
                            // SafeGetFileSize is used so that a file which vanishes or is locked
                            // does not abort the sum.
                            cacheSize += SafeGetFileSize(cacheFile);
                        }

                        var item = new BrowserCacheItem { Browser = BrowserType.Firefox, Path = indexFile, ContentSize = cacheSize, ProfileName = profileName, Url = "Cache", IsSelected = true };

                        if (callback == null || callback(item))
                        {
                            items.Add(item);
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Lists each visited place in every profile's places.sqlite, leaving out places that a
        /// bookmark points to. Deleting such a place would also remove its bookmark.
        /// </summary>
        public override IList<BrowserHistoryItem> GetHistory(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            var items = new List<BrowserHistoryItem>();

            foreach (var diskDir in GetMozillaProfileDirectories())
            {
                var placesDb = Path.Combine(diskDir, PlacesDatabaseFilename);
                if (!File.Exists(placesDb))
                {
                    LogError("Failed to find file {0}", placesDb);
                    continue;
                }

                using (var connection = ConnectToDatabaseFile(placesDb))
                {
                    connection.Open();
                    if (!HasRequiredDbTables(connection, MozillaRequiredPlacesTables))
                    {
                        LogError("Failed to read places.sqlite. DB is missing required tables.");
                        continue;
                    }

                    // Holds the fk value of every moz_bookmarks row. Duplicates are allowed and
                    // are harmless, since the list is only used for Contains checks.
                    var bookmarkedPlaceIds = new List<int>();
                    using (var cmd = connection.CreateCommand())
                    {
                        // If the bookmark query fails, the error is logged and the list stays
                        // empty or partial. History is still listed, but bookmarked places are
                        // then no longer filtered out.
                        try
                        {
                            cmd.CommandText = "SELECT id, fk FROM moz_bookmarks;";
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    var bookmark = new MozBookmarks(reader, new[] { "type", "parent", "position", "title", "keyword_id", "folder_type", "dateAdded", "lastModified", "guid" });
                                    bookmarkedPlaceIds.Add(bookmark.fk);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogError("Failed to query bookmarks.", ex);
                        }
                    }

                    using (var cmd = connection.CreateCommand())
                    {
                        // DISTINCT yields each visited place once, even when it has many visits,
                        // so every place produces at most one item.
                        cmd.CommandText = "SELECT DISTINCT place_id FROM moz_historyvisits;";
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Only place_id is selected; the array names the moz_historyvisits
                                // columns left out.
                                var historyVisit = new MozHistoryVisit(reader, new[] { "id", "from_visit", "visit_date", "visit_type", "session" });
                                using (var cmdPlace = connection.CreateCommand())
                                {
                                    // A separate query runs per visited place on the same open
                                    // connection while the outer reader is still active. Because
                                    // id is unique, it returns at most one row.
                                    cmdPlace.CommandText = "SELECT id,url,title,visit_count,last_visit_date FROM moz_places WHERE id = @place_id order by frecency";
                                    cmdPlace.Prepare();
                                    cmdPlace.Parameters.AddWithValue("@place_id", historyVisit.place_id);
                                    using (var placeReader = cmdPlace.ExecuteReader())
                                    {
                                        while (placeReader.Read())
                                        {
                                            var place = new MozPlace(placeReader, new[] { "rev_host", "hidden", "typed", "favicon_id", "guid", "foreign_count", "url_hash", "frecency" });
                                            // Skips a place that any bookmark references, using
                                            // the ids collected above.
                                            if (bookmarkedPlaceIds.Contains(place.id))
                                            {
                                                LogDebug("Ignoring place item as it is a bookmark item.");
                                                continue;
                                            }
                                            
                                            // As with cookies, ProfileName carries the
                                            // places.sqlite path and ItemId carries the moz_places
                                            // id, which DeleteHistoryItem later uses.
                                            var item = new BrowserHistoryItem { Browser = BrowserType.Firefox, ProfileName = placesDb, Url = place.url, ItemId = place.id.ToString(), IsSelected = true };

                                            if (callback == null || callback(item))
                                            {
                                                items.Add(item);
                                                if (cancellationToken.IsCancellationRequested)
                                                {
                                                    return items;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Scans every profile and install extensions folder on parallel threads and collects the
        /// addons it finds into a ConcurrentQueue, so the result order can vary from run to run.
        /// The callback and cancellation token are not consulted here.
        /// </summary>
        public override IList<BrowserExtensionItem> GetExtensions(Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            // A ConcurrentQueue lets the Parallel.ForEach workers add results without extra
            // locking.
            var resultQueue = new ConcurrentQueue<BrowserExtensionItem>();

            // add RDF entries from the directories found
            Parallel.ForEach(GetFirefoxAddonDirectories(), (currentDir) =>
            {
                // An exception ends the scan of only the current directory. It is logged, and the
                // other directories still run.
                try
                {
                    //in pre new UI ESR build 45 the extensions are contained within zip files, newer unpackaged
                    if (Directory.Exists(currentDir))
                    {
                        //Look for .xpi files 
                        foreach (var file in Directory.GetFiles(currentDir).Where(file => file.EndsWith(".xpi")))
                        {
                            // The file name is placed into the message with string.Format first,
                            // and then LogDebug treats the message as a format string. Braces in
                            // the path are doubled so that a name such as {abc}.xpi is logged as
                            // written instead of being read as a placeholder.
                            LogDebug(string.Format("Reading compressed Gecko addon : {0}", file.Replace("{", "{{").Replace("}", "}}")));

                            //Unpack in memory
                            using (var zip = ZipFile.Read(file))
                            {
                                // Entries are scanned in archive order, and the first
                                // manifest.json or install.rdf found decides the addon. Each break
                                // below stops the scan of the current archive.
                                foreach (var entry in zip)
                                {
                                    // manifest.json is matched without regard to case, while
                                    // install.rdf below must match exactly.
                                    if (entry.FileName.ToLower() == "manifest.json")
                                    {
                                        using (var memoryStream = new MemoryStream())
                                        {
                                            entry.Extract(memoryStream);

                                            //reset postion for reading
                                            memoryStream.Seek(0, SeekOrigin.Begin);

                                            using (var streamReader = new StreamReader(memoryStream))
                                            {
                                                using (var jsonReader = new JsonTextReader(streamReader))
                                                {
                                                    var serializer = new JsonSerializer();
                                                    var manifest = serializer.Deserialize<MozillaInternals.MozillaXpiManifest>(jsonReader);

                                                    // Publisher comes from the manifest's Author. Packed
                                                    // archives are marked Unpack = false, with the .xpi
                                                    // file as Location.
                                                    var item = new FirefoxBrowserAddon() { Name = manifest.Name, Location = file, Unpack = false, Description = manifest.Description, Version = manifest.Version, Publisher = manifest.Author, Browser = BrowserType.Firefox };

                                                    resultQueue.Enqueue(item);

                                                    //extension found
                                                    break;
                                                }
                                            }
                                        }
                                    }

                                    if (entry.FileName == "install.rdf")
                                    {
                                        var memoryStream = new MemoryStream();
                                        entry.Extract(memoryStream);

                                        // ParseInstallRdf rewinds the stream itself. It returns
                                        // null on bad XML, and the break then gives up on this
                                        // archive, so no addon is added for it.
                                        var fbAddon = ParseInstallRdf(memoryStream);
                                        if (fbAddon == null)
                                        {
                                            break;
                                        }

                                        fbAddon.Location = file;
                                        // The hash is taken of the whole .xpi archive, whereas for
                                        // unpacked addons below it is taken of the install.rdf
                                        // file only.
                                        fbAddon.Sha1 = fileSystemService.GetSha256Hash(file);
                                        fbAddon.Browser = BrowserType.Firefox;

                                        resultQueue.Enqueue(fbAddon);

                                        //extension found
                                        break;
                                    }
                                }
                            }
                        }

                        // Unpacked addons are subfolders that contain an install.rdf. Subfolders
                        // without one are skipped, and so is any subfolder whose manifest cannot
                        // be parsed.
                        foreach (var dir in Directory.GetDirectories(currentDir))
                        {
                            var manifest = Path.Combine(dir, "install.rdf");
                            if (File.Exists(manifest))
                            {
                                var fbAddon = ParseInstallRdf(manifest);
                                if (fbAddon == null)
                                {
                                    continue;
                                }

                                fbAddon.Location = dir;
                                // Unpack = true and a folder Location mark this addon as unpacked
                                // on disk, unlike the .xpi entries above.
                                fbAddon.Unpack = true;
                                fbAddon.Sha1 = fileSystemService.GetSha256Hash(manifest);
                                fbAddon.Browser = BrowserType.Firefox;

                                resultQueue.Enqueue(fbAddon);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogException("Exception during PFE.", ex);
                }
            });

            // The queue is copied into a plain list once all parallel work has finished.
            return new List<BrowserExtensionItem>(resultQueue);
        }

        #endregion

        #region [ GetDirectories ]

        /// <summary>
        /// Reads profiles.ini in each existing root and returns one directory per [ProfileN]
        /// section, taken in order from Profile0. A single exception ends the whole scan, and the
        /// directories gathered up to that point are returned.
        /// </summary>
        public List<string> GetMozillaProfileDirectories()
        {
            var profileDirs = new List<string>();

            try
            {
                foreach (var profilesRootDir in MozillaProfileRootDirs)
                {
                    if (!Directory.Exists(profilesRootDir))
                    {
                        continue;
                    }

                    var profilesIni = Path.Combine(profilesRootDir, "profiles.ini");
                    if (File.Exists(profilesIni))
                    {
                        var iniFileParser = new IniFileParser(profilesIni);
                        // The do/while always reads Profile0 before checking that it exists. Later
                        // sections are read only while the next ProfileN still has a Name key, so
                        // numbering gaps end the list: Profile0, Profile1, Profile3 yields only
                        // the first two.
                        var i = 0;
                        do
                        {
                            var section = string.Format("Profile{0}", i);

                            var name = iniFileParser.Read("Name", section);
                            var isRelativeStr = iniFileParser.Read("IsRelative", section);
                            var path = iniFileParser.Read("Path", section);

                            //Replace '/' with path separator
                            path = path.Replace('/', Path.DirectorySeparatorChar);

                            LogDebug("Found Firefox user profile path of " + path + " for profile " + name);
                            // Only IsRelative=1 makes the path relative to the root. For example,
                            // root %APPDATA%\Mozilla\Firefox with Path=Profiles/abc.default gives
                            // %APPDATA%\Mozilla\Firefox\Profiles\abc.default. Any other value
                            // takes the path as absolute.
                            profileDirs.Add(isRelativeStr == "1" ? Path.Combine(profilesRootDir, path) : path);
                            ++i;
                        } while (iniFileParser.KeyExists("Name", string.Format("Profile{0}", i)));
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("Failed get profile directories.", ex);
            }

            return profileDirs;
        }

        /// <summary>
        /// For each default install folder, checks both an extensions folder and a
        /// browser\extensions folder and returns those that exist, so up to sixteen directories.
        /// </summary>
        public IEnumerable<string> GetMozillaSystemExtensionDirectories()
        {
            var dirs = new List<string>();
            try
            {
                foreach (var dir in MozillaDefaultInstallDirs)
                {
                    var ffDir = Path.Combine(dir, "extensions");
                    if (Directory.Exists(ffDir))
                    {
                        dirs.Add(ffDir);
                    }

                    ffDir = Path.Combine(dir, "browser", "extensions");
                    if (Directory.Exists(ffDir))
                    {
                        dirs.Add(ffDir);
                    }
                }
            }
            catch (Exception ex)
            {
                LogException("Failed to get install directory for mozilla.", ex);
            }

            return dirs;
        }

        /// <summary>
        /// Combines one extensions subfolder per profile with the install-level extensions folders.
        /// Profile entries are added whether or not the folder exists; GetExtensions checks
        /// existence later.
        /// </summary>
        private IEnumerable<string> GetFirefoxAddonDirectories()
        {
            var directoryList = new List<string>();

            try
            {
                directoryList.AddRange(GetMozillaProfileDirectories().Select(mozillaProfileDirectory => Path.Combine(mozillaProfileDirectory, "extensions")));
                directoryList.AddRange(GetMozillaSystemExtensionDirectories());
            }
            catch (Exception ex)
            {
                LogException("Failed to get addon directories for mozilla.", ex);
            }

            return directoryList;
        }

        /// <summary>
        /// Parses an install.rdf already extracted into memory. Failures are logged and reported as
        /// null rather than thrown, so callers only need a null check.
        /// </summary>
        public FirefoxBrowserAddon ParseInstallRdf(MemoryStream ms)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                // With no resolver, the document cannot load external DTDs or entities referenced
                // from the addon's XML.
                xmlDoc.XmlResolver = null;
                // The stream is rewound here because the caller's Extract leaves it positioned at
                // the end.
                ms.Seek(0, SeekOrigin.Begin);
                xmlDoc.Load(ms);
                return ParseInstallRdfXml(xmlDoc);
            }
            catch (Exception exc)
            {
                LogException("failed to parse rdf.", exc);
                return null;
            }
        }

        /// <summary>
        /// Same as the stream overload, but reads the install.rdf from disk. An unreadable file is
        /// also logged and returns null.
        /// </summary>
        public FirefoxBrowserAddon ParseInstallRdf(string path)
        {
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(File.ReadAllText(path));
                return ParseInstallRdfXml(xmlDoc);
            }
            catch (Exception exc)
            {
                LogException("Unkown error parsing extension rdf.", exc);
                return null;
            }
        }

        /// <summary>
        /// Each field is taken first from the first matching em: element anywhere in the document.
        /// id, name, description and creator then fall back to em: attributes on the
        /// install-manifest Description node, and version has no fallback. Missing values stay
        /// empty strings, so a document with none of them still yields an addon object.
        /// </summary>
        private FirefoxBrowserAddon ParseInstallRdfXml(XmlDocument doc)
        {
            try
            {
                var xmlNamespaceManager = new XmlNamespaceManager(doc.NameTable);

                xmlNamespaceManager.AddNamespace("RDF", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
                xmlNamespaceManager.AddNamespace("em", "http://www.mozilla.org/2004/em-rdf#");

                var id = string.Empty;
                XmlNode xmlNode = doc.SelectSingleNode("//em:id", xmlNamespaceManager);
                if (xmlNode != null)
                {
                    id = xmlNode.InnerText;
                }

                var version = string.Empty;
                xmlNode = doc.SelectSingleNode("//em:version", xmlNamespaceManager);
                if (xmlNode != null)
                {
                    version = xmlNode.InnerText;
                }

                var name = string.Empty;
                xmlNode = doc.SelectSingleNode("//em:name", xmlNamespaceManager);
                if (xmlNode != null)
                {
                    name = xmlNode.InnerText;
                }

                var description = string.Empty;
                xmlNode = doc.SelectSingleNode("//em:description", xmlNamespaceManager);
                if (xmlNode != null)
                {
                    description = xmlNode.InnerText;
                }

                var creator = string.Empty;
                xmlNode = doc.SelectSingleNode("//em:creator", xmlNamespaceManager);
                if (xmlNode != null)
                {
                    creator = xmlNode.InnerText;
                }

                var targetId = string.Empty;
                // The target application's id is read from an em:id nested anywhere under
                // em:targetApplication.
                xmlNode = doc.SelectSingleNode("//em:targetApplication//em:id", xmlNamespaceManager);
                if (xmlNode != null)
                {
                    targetId = xmlNode.InnerText;
                }
                // If there is no nested element, the first RDF:Description with any RDF:about is
                // tried. Its attribute is looked up by the literal name "em:id", which matches
                // only when the document itself uses the em prefix.
                if (targetId == string.Empty)
                {
                    xmlNode = doc.SelectSingleNode(string.Format("//RDF:Description[@RDF:about]"), xmlNamespaceManager);
                    if (xmlNode != null && xmlNode.Attributes != null && xmlNode.Attributes["em:id"] != null)
                    {
                        targetId = xmlNode.Attributes["em:id"].Value;
                    }
                }

                // The element values found above take priority. This node's attributes only fill
                // fields that are still empty, which covers manifests that store metadata as
                // attributes instead of child elements.
                xmlNode = doc.SelectSingleNode(string.Format("//RDF:Description[@RDF:about='{0}']", "urn:mozilla:install-manifest"), xmlNamespaceManager);
                if (xmlNode != null && xmlNode.Attributes != null)
                {
                    if (id == string.Empty)
                    {
                        id = xmlNode.Attributes["em:id"]?.Value ?? string.Empty;
                    }

                    if (creator == string.Empty)
                    {
                        creator = xmlNode.Attributes["em:creator"]?.Value ?? string.Empty;
                    }

                    if (description == string.Empty)
                    {
                        description = xmlNode.Attributes["em:description"]?.Value ?? string.Empty;
                    }

                    if (name == string.Empty)
                    {
                        name = xmlNode.Attributes["em:name"]?.Value ?? string.Empty;
                    }
                }

                return new FirefoxBrowserAddon { Name = name, Version = version, Description = description, Id = id, Publisher = creator, TargetId = targetId };
            }
            catch (Exception exc)
            {
                LogException("Failed to parse RDF file.", exc);
            }

            return null;
        }

        #endregion

        #region [ Deleters ]

        /// <summary>
        /// First opens one connection per distinct database file among the Firefox cookie and
        /// history items, then deletes the items in input order and returns those that failed.
        /// Items of other browsers are skipped and are not counted as failures. All opened
        /// connections are disposed in the finally block, even when an open or delete throws.
        /// </summary>
        public override List<BrowserItemBase> DeleteBrowserItems(IEnumerable<BrowserItemBase> items_, Func<BrowserItemBase, bool> callback, CancellationToken cancellationToken)
        {
            if (items_ == null)
            {
                throw new ArgumentNullException("items_");
            }

            // The input is materialised once because it is walked twice, and an enumerable that is
            // evaluated lazily could yield different items on the second pass.
            var items = items_.ToList();
            var failedItems = new List<BrowserItemBase>();

            // Keys are the ProfileName values, which the getters set to the SQLite file path. For
            // example, ten cookies from one profile share a single connection to that profile's
            // cookies.sqlite.
            var cookieConnections = new Dictionary<string, SQLiteConnection>();
            var historyConnections = new Dictionary<string, SQLiteConnection>();
            try
            {
                foreach (var itemToPurge in items)
                {
                    if (itemToPurge.Browser != BrowserType.Firefox)
                    {
                        continue;
                    }

                    if (itemToPurge is BrowserCookieItem)
                    {
                        if (!cookieConnections.ContainsKey(itemToPurge.ProfileName))
                        {
                            cookieConnections.Add(itemToPurge.ProfileName, ConnectToDatabaseFile(itemToPurge.ProfileName).OpenAndReturn());
                        }
                    }
                    else if (itemToPurge is BrowserHistoryItem && !historyConnections.ContainsKey(itemToPurge.ProfileName))
                    {
                        historyConnections.Add(itemToPurge.ProfileName, ConnectToDatabaseFile(itemToPurge.ProfileName).OpenAndReturn());
                    }
                }

                foreach (var itemToPurge in items)
                {
                    if (itemToPurge.Browser != BrowserType.Firefox)
                    {
                        continue;
                    }

                    // Cancellation and a callback returning false both stop the loop at once.
                    // Items not yet processed count neither as deleted nor as failed.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return failedItems;
                    }

                    if (callback != null && !callback(itemToPurge))
                    {
                        return failedItems;
                    }

                    if (itemToPurge is BrowserCacheItem)
                    {
                        if (!DeleteBrowserItem(itemToPurge))
                        {
                            failedItems.Add(itemToPurge);
                        }
                    }
                    else if (itemToPurge is BrowserExtensionItem)
                    {
                        // Extension items are passed to DeleteBrowserItem, which reports them as
                        // not deletable, so they always end up in failedItems.
                        if (!DeleteBrowserItem(itemToPurge))
                        {
                            failedItems.Add(itemToPurge);
                        }
                    }
                    else if (itemToPurge is BrowserCookieItem)
                    {
                        // The dictionary lookup cannot miss, because the first pass opened a
                        // connection for every Firefox cookie item's ProfileName.
                        if (!DeleteCookieItem(itemToPurge as BrowserCookieItem, cookieConnections[itemToPurge.ProfileName]))
                        {
                            failedItems.Add(itemToPurge);
                        }
                    }
                    else if (itemToPurge is BrowserHistoryItem && !DeleteHistoryItem(itemToPurge as BrowserHistoryItem, historyConnections[itemToPurge.ProfileName]))
                    {
                        failedItems.Add(itemToPurge);
                    }
                }

                return failedItems;
            }
            finally
            {
                foreach (var connection in cookieConnections.Values.Concat(historyConnections.Values))
                {
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// Deletes a single item with its own short-lived connection. Any exception is logged and
        /// reported as false, and items of other browsers also return false.
        /// </summary>
        public override bool DeleteBrowserItem(BrowserItemBase itemToPurge)
        {
            if (itemToPurge == null)
            {
                throw new ArgumentNullException("itemToPurge");
            }

            if (itemToPurge.Browser != BrowserType.Firefox)
            {
                return false;
            }

            try
            {
                if (itemToPurge is BrowserCacheItem)
                {
                    return DeleteCacheItem((BrowserCacheItem)itemToPurge);
                }

                if (itemToPurge is BrowserCookieItem)
                {
                    using (var connection = ConnectToDatabaseFile(itemToPurge.ProfileName).OpenAndReturn())
                    {
                        return DeleteCookieItem((BrowserCookieItem)itemToPurge, connection);
                    }
                }

                if (itemToPurge is BrowserHistoryItem)
                {
                    using (var connection = ConnectToDatabaseFile(itemToPurge.ProfileName).OpenAndReturn())
                    {
                        return DeleteHistoryItem((BrowserHistoryItem)itemToPurge, connection);
                    }
                }
                
                if (itemToPurge is BrowserExtensionItem)
                {
                    LogError("Unable to delete browser extension. NOT IMPLEMENTED.");
                    return false;
                }
            }
            catch (Exception exc)
            {
                LogException("Failed to remove browser item.", exc);
                return false;
            }

            return false;
        }

        /// <summary>
        /// The moz_places row is deleted first. Only if it existed are the input-history, visit and
        /// keyword rows with the same place_id removed. Those three steps report zero-row or SQLite
        /// failures only to the log, and the method still returns true.
        /// </summary>
        private bool DeleteHistoryItem(BrowserHistoryItem itemToPurge, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM moz_places WHERE id = @url_id";
                cmd.Prepare();
                cmd.Parameters.AddWithValue("@url_id", itemToPurge.ItemId);
                // Zero affected rows means the id is no longer in moz_places, for example when it
                // was already deleted. The dependent tables are then left untouched.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    LogError("Failed to delete history item {0}. Item does not exist.", itemToPurge.ItemId);
                    return false;
                }

                DeleteInputHistoryByPlaceId(conn, itemToPurge.ItemId);
                DeleteHistoryVisitsByPlaceId(conn, itemToPurge.ItemId);
                DeleteKeywordsByPlaceId(conn, itemToPurge.ItemId);

                return true;
            }
        }

        /// <summary>
        /// Returns false when no rows matched, which is normal for a place that was never typed
        /// into the address bar. DeleteHistoryItem ignores the result.
        /// </summary>
        private bool DeleteInputHistoryByPlaceId(SQLiteConnection connection, string itemId)
        {
            try
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM moz_inputhistory WHERE place_id = @place_id";
                    cmd.Prepare();
                    cmd.Parameters.AddWithValue("@place_id", itemId);
                    return cmd.ExecuteNonQuery() != 0;
                }
            }
            catch (SQLiteException exc)
            {
                LogException("Failed to delete inputhistory history item.", exc);
                return false;
            }
        }

        private bool DeleteHistoryVisitsByPlaceId(SQLiteConnection connection, string itemId)
        {
            try
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM moz_historyvisits WHERE place_id = @place_id";
                    cmd.Prepare();
                    cmd.Parameters.AddWithValue("@place_id", itemId);
                    return cmd.ExecuteNonQuery() != 0;
                }
            }
            catch (SQLiteException exc)
            {
                LogException("Failed to delete history visits history item.", exc);
                return false;
            }
        }

        private bool DeleteKeywordsByPlaceId(SQLiteConnection connection, string itemId)
        {
            try
            {
                using (var cmd = connection.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM moz_keywords WHERE place_id = @place_id";
                    cmd.Prepare();
                    cmd.Parameters.AddWithValue("@place_id", itemId);
                    return cmd.ExecuteNonQuery() != 0;
                }
            }
            catch (SQLiteException exc)
            {
                LogException("Failed to delete Keyword history item.", exc);
                return false;
            }
        }

        /// <summary>
        /// Success means exactly one moz_cookies row was removed. Zero rows, such as an id already
        /// deleted, is logged and returns false.
        /// </summary>
        private bool DeleteCookieItem(BrowserCookieItem itemToPurge, SQLiteConnection conn)
        {
            using (var cmd = conn.CreateCommand())
            {
                cmd.CommandText = "DELETE FROM moz_cookies WHERE id = @item_id";
                cmd.Prepare();
                cmd.Parameters.AddWithValue("@item_id", itemToPurge.ItemId);
                if (cmd.ExecuteNonQuery() == 1)
                {
                    return true;
                }

                LogError("Failed to delete cookie Item {0} {1} from {2}", itemToPurge.ItemId, itemToPurge.Url, itemToPurge.ProfileName);
                return false;
            }
        }

        /// <summary>
        /// Deletes the index file and then every file directly inside the doomed and entries
        /// folders next to it. Subfolders are not touched. It keeps going after a file fails to
        /// delete and returns false if any deletion failed.
        /// </summary>
        private bool DeleteCacheItem(BrowserCacheItem itemToPurge)
        {
            var cacheDir = Path.GetDirectoryName(itemToPurge.Path);
            if (string.IsNullOrEmpty(cacheDir))
            {
                LogError("Unable to clear cache, cache directory not foubnd.");
                return false;
            }

            // An index file that is already gone is not an error. Only a failed delete of an
            // existing index stops the method.
            if (File.Exists(itemToPurge.Path) && !fileSystemService.DeleteFile(itemToPurge.Path))
            {
                LogError("Failed to delete index file for cache. {0}", itemToPurge.Path);
                return false;
            }

            var doomedDir = Path.Combine(cacheDir, "doomed");
            var enteriesDir = Path.Combine(cacheDir, "entries");
            bool result = true;
            // Directory.GetFiles throws if the doomed or entries folder is missing.
            // DeleteBrowserItem catches that and reports false.
            foreach (var file in Directory.GetFiles(doomedDir))
            {
                if (!fileSystemService.DeleteFile(file))
                {
                    result = false;
                }
            }

            foreach (var file in Directory.GetFiles(enteriesDir))
            {
                if (!fileSystemService.DeleteFile(file))
                {
                    result = false;
                }
            }

            return result;
        }

        #endregion

        #endregion
    }
}
