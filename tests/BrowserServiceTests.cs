using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ObriNo.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Contracts.Services;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The browser cleanup (BrowserService) through IBrowserCleanerService and ITrackingCookieService composed by MEF, on
    /// made-up Chrome, Firefox and Edge profiles in the test HOME, where the adapters look for them. Internet
    /// Explorer's cookies, history and cache are WinINet's, which exists only on Windows: here they come back empty;
    /// its extensions are read from the registry.
    /// </summary>
    public class BrowserServiceTests
    {
        internal static readonly string ChromeUserData = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data");

        private static readonly string FirefoxRoot = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mozilla", "Firefox");

        private static readonly string[] ChromeHistoryTables =
        {
            "CREATE TABLE urls(id INTEGER PRIMARY KEY, url LONGVARCHAR, title LONGVARCHAR, visit_count INTEGER, typed_count INTEGER, last_visit_time INTEGER, hidden INTEGER, favicon_id INTEGER)",
            "CREATE TABLE visits(id INTEGER PRIMARY KEY, url INTEGER, visit_time INTEGER)",
            "CREATE TABLE segments(id INTEGER PRIMARY KEY, name VARCHAR, url_id INTEGER)",
            "CREATE TABLE segment_usage(id INTEGER PRIMARY KEY, segment_id INTEGER, time_slot INTEGER, visit_count INTEGER)",
            "CREATE TABLE keyword_search_terms(keyword_id INTEGER, url_id INTEGER, lower_term LONGVARCHAR, term LONGVARCHAR)",
            "CREATE TABLE downloads(id INTEGER PRIMARY KEY)", "CREATE TABLE downloads_url_chains(id INTEGER)",
            "CREATE TABLE meta(key LONGVARCHAR, value LONGVARCHAR)", "CREATE TABLE visit_source(id INTEGER, source INTEGER)"
        };

        private static readonly string[] ChromeCookieTables =
        {
            "CREATE TABLE cookies(creation_utc INTEGER NOT NULL, host_key TEXT, name TEXT, value TEXT, path TEXT, expires_utc INTEGER, secure INTEGER, httponly INTEGER, last_access_utc INTEGER, has_expires INTEGER, persistent INTEGER, priority INTEGER, encrypted_value BLOB, firstpartyonly INTEGER)",
            "CREATE TABLE meta(key LONGVARCHAR, value LONGVARCHAR)"
        };

        private static readonly string[] FirefoxPlacesTables =
        {
            "CREATE TABLE moz_places(id INTEGER PRIMARY KEY, url LONGVARCHAR, title LONGVARCHAR, rev_host LONGVARCHAR, visit_count INTEGER, hidden INTEGER, typed INTEGER, favicon_id INTEGER, frecency INTEGER, last_visit_date INTEGER, guid TEXT, foreign_count INTEGER, url_hash INTEGER)",
            "CREATE TABLE moz_historyvisits(id INTEGER PRIMARY KEY, from_visit INTEGER, place_id INTEGER, visit_date INTEGER, visit_type INTEGER, session INTEGER)",
            "CREATE TABLE moz_bookmarks(id INTEGER PRIMARY KEY, type INTEGER, fk INTEGER, parent INTEGER, position INTEGER, title LONGVARCHAR, keyword_id INTEGER, folder_type TEXT, dateAdded INTEGER, lastModified INTEGER, guid TEXT)",
            "CREATE TABLE moz_inputhistory(place_id INTEGER, input LONGVARCHAR, use_count INTEGER)",
            "CREATE TABLE moz_keywords(id INTEGER PRIMARY KEY, keyword TEXT, place_id INTEGER)",
            "CREATE TABLE moz_annos(id INTEGER PRIMARY KEY)", "CREATE TABLE moz_anno_attributes(id INTEGER PRIMARY KEY)",
            "CREATE TABLE moz_favicons(id INTEGER PRIMARY KEY)", "CREATE TABLE moz_hosts(id INTEGER PRIMARY KEY)",
            "CREATE TABLE moz_items_annos(id INTEGER PRIMARY KEY)"
        };

        private static readonly string[] FirefoxCookieTables =
        {
            "CREATE TABLE moz_cookies(id INTEGER PRIMARY KEY, baseDomain TEXT, name TEXT, value TEXT, host TEXT, path TEXT, expiry INTEGER, lastAccessed INTEGER, creationTime INTEGER, isSecure INTEGER, isHttpOnly INTEGER, appId INTEGER, inBrowserElement INTEGER)"
        };

        private static CompositionContainer Compose()
        {
            return Parts.Compose("BrowserService", "FileSystemService", "LoggingService", "SettingsService",
                "ApiService", "OperatingSystemInformationService");
        }

        private static IBrowserCleanerService Cleaner() => Compose().GetExportedValue<IBrowserCleanerService>();

        // ---- Chrome -------------------------------------------------------------------------------------------

        [Fact]
        public async Task Chrome_ListsCookiesHistoryAndCacheOfEachProfile()
        {
            var profile = ChromeProfile();
            var cleaner = Cleaner();

            var cookies = (await cleaner.GetCookiesForBrowser(null, BrowserType.Chrome, CancellationToken.None))
                .FoundItems.Cast<BrowserCookieItem>().Where(c => c.ProfileName == profile).OrderBy(c => c.Url).ToList();
            var history = (await cleaner.GetHistoryForBrowser(null, BrowserType.Chrome, CancellationToken.None))
                .FoundItems.Cast<BrowserHistoryItem>().Where(h => h.ProfileName == profile).OrderBy(h => h.ItemId).ToList();
            var cache = (await cleaner.GetCachedContentForBrowser(null, BrowserType.Chrome, CancellationToken.None))
                .FoundItems.Cast<BrowserCacheItem>().Where(c => c.Path.StartsWith(profile + Path.DirectorySeparatorChar))
                .OrderBy(c => c.Url).ToList();

            Assert.Equal(new[] { "ads.example/", "shop.example/cart" }, cookies.Select(c => c.Url));
            Assert.All(cookies, c => Assert.Equal(BrowserType.Chrome, c.Browser));
            Assert.Equal("13300000000000000", cookies[0].ItemId);
            Assert.Equal(2022, cookies[0].Timestamp.Year);
            Assert.Equal(new[] { "News", "Shop" }, history.Select(h => h.Title));
            Assert.Equal(new[] { "http://news.example/", "http://shop.example/" }, history.Select(h => h.Url));
            Assert.Equal(new[] { "Browser Cache", "GPU Shader Cache" }, cache.Select(c => c.Url));
            Assert.Equal(new long[] { 5 + 100, 5 }, cache.Select(c => c.ContentSize));
        }

        [Fact]
        public async Task Chrome_DeleteItems_RemovesTheSelectedItemsFromTheFiles()
        {
            var profile = ChromeProfile();
            var cleaner = Cleaner();
            var cookie = (await cleaner.GetCookiesForBrowser(null, BrowserType.Chrome, CancellationToken.None))
                .FoundItems.Cast<BrowserCookieItem>().Single(c => c.ProfileName == profile && c.Url == "ads.example/");
            var visit = (await cleaner.GetHistoryForBrowser(null, BrowserType.Chrome, CancellationToken.None))
                .FoundItems.Cast<BrowserHistoryItem>().Single(h => h.ProfileName == profile && h.Title == "News");
            var cache = (await cleaner.GetCachedContentForBrowser(null, BrowserType.Chrome, CancellationToken.None))
                .FoundItems.Cast<BrowserCacheItem>().Single(c => c.Path == Path.Combine(profile, "Cache", "index"));
            var deleting = new List<BrowserItemBase>();
            var open = SQLiteConnection.OpenCount - SQLiteConnection.CloseCount;

            var failed = await cleaner.DeleteItemsAsync(new List<BrowserItemBase> { cookie, visit, cache },
                item => { deleting.Add(item); return true; }, CancellationToken.None);

            Assert.Empty(failed.FoundItems);
            Assert.True(SQLiteConnection.OpenCount - SQLiteConnection.CloseCount <= open); // each connection it opened is closed
            Assert.Equal(3, deleting.Count);
            var cookies = Path.Combine(profile, "Cookies");
            Assert.Equal(new[] { "shop.example" }, Column(cookies, "SELECT host_key FROM cookies"));
            var history = Path.Combine(profile, "History");
            Assert.Equal(new[] { "Shop" }, Column(history, "SELECT title FROM urls"));
            Assert.Equal(new[] { "2" }, Column(history, "SELECT url FROM visits"));
            Assert.Equal(new[] { "2" }, Column(history, "SELECT url_id FROM segments"));
            Assert.Equal(new[] { "20" }, Column(history, "SELECT segment_id FROM segment_usage"));
            Assert.Equal(new[] { "2" }, Column(history, "SELECT url_id FROM keyword_search_terms"));
            Assert.Empty(Directory.GetFiles(Path.Combine(profile, "Cache")));
            Assert.True(File.Exists(Path.Combine(profile, "GPUCache", "index")));
        }

        [Fact]
        public async Task DeleteItems_GivesBackTheItemsItCouldNotDelete()
        {
            var profile = ChromeProfile();
            var cleaner = Cleaner();
            var cookie = (await cleaner.GetCookiesForBrowser(null, BrowserType.Chrome, CancellationToken.None))
                .FoundItems.Cast<BrowserCookieItem>().First(c => c.ProfileName == profile);
            Assert.Empty((await cleaner.DeleteItemsAsync(new List<BrowserItemBase> { cookie }, null, CancellationToken.None)).FoundItems);

            var again = await cleaner.DeleteItemsAsync(new List<BrowserItemBase> { cookie }, null, CancellationToken.None);

            Assert.Same(cookie, Assert.Single(again.FoundItems));
        }

        [Fact]
        public async Task Chrome_AProfileWithoutFilesOrFolder_GivesNoItemsAndTheOthersStillCome()
        {
            var empty = Path.Combine(ChromeUserData, "Empty " + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(empty);
            AddToLocalState(Path.GetFileName(empty));
            AddToLocalState("Missing " + Guid.NewGuid().ToString("N"));
            var profile = ChromeProfile();
            var cleaner = Cleaner();

            var cookies = (await cleaner.GetCookiesForBrowser(null, BrowserType.Chrome, CancellationToken.None)).FoundItems;
            var history = (await cleaner.GetHistoryForBrowser(null, BrowserType.Chrome, CancellationToken.None)).FoundItems;
            var cache = (await cleaner.GetCachedContentForBrowser(null, BrowserType.Chrome, CancellationToken.None)).FoundItems;

            Assert.Equal(2, cookies.Cast<BrowserCookieItem>().Count(c => c.ProfileName == profile));
            Assert.Equal(2, history.Cast<BrowserHistoryItem>().Count(h => h.ProfileName == profile));
            Assert.DoesNotContain(cookies.Concat(history), i => i.ProfileName.StartsWith(empty));
            Assert.DoesNotContain(cache.Cast<BrowserCacheItem>(), c => c.Path.StartsWith(empty));
        }

        [Fact]
        public async Task Extensions_EachGoesThroughTheCallbackOnce()
        {
            var profile = ChromeProfile();
            var extensions = Path.Combine(profile, "Extensions");
            foreach (var id in new[] { "first", "second" })
            {
                var version = Directory.CreateDirectory(Path.Combine(extensions, id, "1.0_0")).FullName;
                File.WriteAllText(Path.Combine(version, "Manifest.json"), "{\"name\":\"Extension " + id + "\",\"description\":\"d\"}");
            }
            var firefox = FirefoxProfile();
            var addon = Directory.CreateDirectory(Path.Combine(firefox, "extensions", "addon@example")).FullName;
            File.WriteAllText(Path.Combine(addon, "install.rdf"),
                "<?xml version=\"1.0\"?><RDF:RDF xmlns:RDF=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:em=\"http://www.mozilla.org/2004/em-rdf#\">" +
                "<RDF:Description RDF:about=\"urn:mozilla:install-manifest\"><em:id>addon@example</em:id><em:version>2.0</em:version>" +
                "<em:name>Firefox Addon</em:name><em:description>d</em:description><em:creator>Someone</em:creator></RDF:Description></RDF:RDF>");
            var cleaner = Cleaner();
            var seen = new List<BrowserItemBase>();

            var chrome = (await cleaner.GetExtensionsForBrowser(item => { seen.Add(item); return true; }, BrowserType.Chrome,
                CancellationToken.None)).FoundItems.Cast<ChromeBrowserAddon>().Where(e => e.Location.StartsWith(extensions)).ToList();
            var mozilla = (await cleaner.GetExtensionsForBrowser(item => { seen.Add(item); return true; }, BrowserType.Firefox,
                CancellationToken.None)).FoundItems.Cast<FirefoxBrowserAddon>().Where(e => e.Location == addon).ToList();

            Assert.Equal(new[] { "Extension first", "Extension second" }, chrome.Select(e => (string)e.Name).OrderBy(n => n));
            Assert.Equal("Firefox Addon", Assert.Single(mozilla).Name);
            Assert.All(chrome.Concat<BrowserItemBase>(mozilla), e => Assert.Single(seen, s => ReferenceEquals(s, e)));
            Assert.DoesNotContain(seen.OfType<BrowserExtensionItem>(), e => e.Location == extensions);
        }

        // ---- Firefox ------------------------------------------------------------------------------------------

        [Fact]
        public async Task Firefox_AnAddonWithoutCreatorOrDescription_IsListed()
        {
            var addon = Directory.CreateDirectory(Path.Combine(FirefoxProfile(), "extensions", "plain@example")).FullName;
            File.WriteAllText(Path.Combine(addon, "install.rdf"),
                "<?xml version=\"1.0\"?><RDF:RDF xmlns:RDF=\"http://www.w3.org/1999/02/22-rdf-syntax-ns#\" xmlns:em=\"http://www.mozilla.org/2004/em-rdf#\">" +
                "<RDF:Description RDF:about=\"urn:mozilla:install-manifest\" em:id=\"plain@example\" em:name=\"Plain Addon\"/></RDF:RDF>");

            var addons = (await Cleaner().GetExtensionsForBrowser(item => true, BrowserType.Firefox, CancellationToken.None)).FoundItems;

            Assert.Equal("Plain Addon", Assert.Single(addons.Cast<FirefoxBrowserAddon>(), e => e.Location == addon).Name);
        }

        [Fact]
        public async Task Firefox_ListsCookiesHistoryAndCacheOfEachProfile()
        {
            var profile = FirefoxProfile();
            var cleaner = Cleaner();

            var cookies = (await cleaner.GetCookiesForBrowser(null, BrowserType.Firefox, CancellationToken.None))
                .FoundItems.Cast<BrowserCookieItem>().Where(c => c.ProfileName.StartsWith(profile)).ToList();
            var history = (await cleaner.GetHistoryForBrowser(null, BrowserType.Firefox, CancellationToken.None))
                .FoundItems.Cast<BrowserHistoryItem>().Where(h => h.ProfileName.StartsWith(profile)).ToList();
            var cache = (await cleaner.GetCachedContentForBrowser(null, BrowserType.Firefox, CancellationToken.None))
                .FoundItems.Cast<BrowserCacheItem>().Where(c => c.ProfileName == Path.GetFileName(profile)).ToList();

            Assert.Equal(new[] { "ads.example", "shop.example" }, cookies.Select(c => c.Url));
            Assert.Equal(new[] { "tracker", "session" }, cookies.Select(c => c.Name));
            Assert.All(cookies, c => Assert.Equal(BrowserType.Firefox, c.Browser));
            Assert.Equal(new DateTime(2023, 11, 14, 22, 13, 20, 123), cookies[0].Timestamp);
            // One item per visited place, however often visited; the bookmarked place is left out.
            Assert.Equal(new[] { "http://news.example/", "http://shop.example/" }, history.Select(h => h.Url).OrderBy(u => u));
            var item = Assert.Single(cache);
            Assert.Equal(Path.Combine(FirefoxCache(profile), "index"), item.Path);
            Assert.Equal(3 + 10 + 20, item.ContentSize);
        }

        [Fact]
        public async Task Firefox_DeleteItems_RemovesTheSelectedItemsFromTheFiles()
        {
            var profile = FirefoxProfile();
            var cleaner = Cleaner();
            var cookie = (await cleaner.GetCookiesForBrowser(null, BrowserType.Firefox, CancellationToken.None))
                .FoundItems.Cast<BrowserCookieItem>().Single(c => c.ProfileName.StartsWith(profile) && c.Name == "tracker");
            var visit = (await cleaner.GetHistoryForBrowser(null, BrowserType.Firefox, CancellationToken.None))
                .FoundItems.Cast<BrowserHistoryItem>().First(h => h.ProfileName.StartsWith(profile) && h.Url == "http://news.example/");
            var cache = (await cleaner.GetCachedContentForBrowser(null, BrowserType.Firefox, CancellationToken.None))
                .FoundItems.Single(c => c.ProfileName == Path.GetFileName(profile));
            var open = SQLiteConnection.OpenCount - SQLiteConnection.CloseCount;

            var failed = await cleaner.DeleteItemsAsync(new List<BrowserItemBase> { cookie, visit, cache }, item => true,
                CancellationToken.None);

            Assert.Empty(failed.FoundItems);
            Assert.True(SQLiteConnection.OpenCount - SQLiteConnection.CloseCount <= open); // each connection it opened is closed
            Assert.Equal(new[] { "session" }, Column(Path.Combine(profile, "cookies.sqlite"), "SELECT name FROM moz_cookies"));
            var places = Path.Combine(profile, "places.sqlite");
            Assert.Equal(new[] { "http://bookmarked.example/", "http://shop.example/" },
                Column(places, "SELECT url FROM moz_places ORDER BY url"));
            Assert.Equal(new[] { "2", "3" }, Column(places, "SELECT place_id FROM moz_historyvisits ORDER BY place_id"));
            Assert.Equal(new[] { "2", "3" }, Column(places, "SELECT place_id FROM moz_inputhistory ORDER BY place_id"));
            Assert.Equal(new[] { "2", "3" }, Column(places, "SELECT place_id FROM moz_keywords ORDER BY place_id"));
            var cacheRoot = FirefoxCache(profile);
            Assert.False(File.Exists(Path.Combine(cacheRoot, "index")));
            Assert.Empty(Directory.GetFiles(Path.Combine(cacheRoot, "entries")));
            Assert.Empty(Directory.GetFiles(Path.Combine(cacheRoot, "doomed")));
        }

        [Fact]
        public async Task Firefox_AProfileWithoutDatabases_GivesNoItemsAndTheOthersStillCome()
        {
            var empty = Path.Combine(FirefoxRoot, "Profiles", Guid.NewGuid().ToString("N") + ".empty");
            Directory.CreateDirectory(empty);
            AddToProfilesIni(empty);
            AddToProfilesIni(Path.Combine(FirefoxRoot, "Profiles", Guid.NewGuid().ToString("N") + ".missing"));
            var profile = FirefoxProfile();
            var cleaner = Cleaner();

            var cookies = (await cleaner.GetCookiesForBrowser(null, BrowserType.Firefox, CancellationToken.None)).FoundItems;
            var history = (await cleaner.GetHistoryForBrowser(null, BrowserType.Firefox, CancellationToken.None)).FoundItems;
            var cache = (await cleaner.GetCachedContentForBrowser(null, BrowserType.Firefox, CancellationToken.None)).FoundItems;

            Assert.Equal(2, cookies.Count(c => c.ProfileName.StartsWith(profile)));
            Assert.Equal(2, history.Count(h => h.ProfileName.StartsWith(profile)));
            Assert.Single(cache, c => c.ProfileName == Path.GetFileName(profile));
            Assert.DoesNotContain(cookies.Concat(history), i => i.ProfileName.StartsWith(empty));
            Assert.DoesNotContain(cache, c => c.ProfileName == Path.GetFileName(empty));
        }

        // ---- Edge and Internet Explorer -----------------------------------------------------------------------

        [Fact]
        public async Task Edge_ListsTheCookiesOfItsCookieFiles_AndDeleteRemovesThem()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Packages\\Microsoft.MicrosoftEdge_8wekyb3d8bbwe\\AC", "#!" + Guid.NewGuid().ToString("N"), "MicrosoftEdge", "Cookies");
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "cookies.txt");
            var created = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc).ToFileTime();
            File.WriteAllText(file, EdgeCookie("tracker", "ads.example/", created) + EdgeCookie("session", "shop.example/", created + 1));
            var cleaner = Cleaner();

            var cookies = (await cleaner.GetCookiesForBrowser(null, BrowserType.MicrosoftEdge, CancellationToken.None))
                .FoundItems.Cast<BrowserCookieItem>().Where(c => c.ProfileName == file).ToList();

            Assert.Equal(new[] { "tracker", "session" }, cookies.Select(c => c.Name));
            Assert.Equal(new[] { "ads.example/", "shop.example/" }, cookies.Select(c => c.Url));
            Assert.All(cookies, c => Assert.Equal(BrowserType.Edge, c.Browser));
            Assert.Equal(DateTime.FromFileTime(created), cookies[0].Timestamp);

            var failed = await cleaner.DeleteItemsAsync(new List<BrowserItemBase> { cookies[0] }, null, CancellationToken.None);

            Assert.Empty(failed.FoundItems);
            Assert.Equal(EdgeCookie("session", "shop.example/", created + 1), File.ReadAllText(file));
            Assert.Empty((await cleaner.DeleteItemsAsync(new List<BrowserItemBase> { cookies[1] }, null, CancellationToken.None)).FoundItems);
            Assert.False(File.Exists(file));
        }

        [Fact]
        public async Task InternetExplorer_ListsItsRegisteredExtensions_AndWithoutWinInetNoCacheItems()
        {
            var classId = AddHelperObject("/opt/test/helper.dll");
            var cleaner = Cleaner();

            var extension = (await cleaner.GetExtensionsForBrowser(item => true, BrowserType.InternetExplorer, CancellationToken.None))
                .FoundItems.Cast<InternetExplorerBrowserAddon>().Single(e => string.Equals(e.Description, classId, StringComparison.OrdinalIgnoreCase));
            var cookies = await cleaner.GetCookiesForBrowser(null, BrowserType.InternetExplorer, CancellationToken.None);
            var history = await cleaner.GetHistoryForBrowser(null, BrowserType.InternetExplorer, CancellationToken.None);
            var cache = await cleaner.GetCachedContentForBrowser(null, BrowserType.InternetExplorer, CancellationToken.None);
            var cookie = new BrowserCookieItem { Browser = BrowserType.InternetExplorer, ItemId = "Cookie:user@ads.example/" };
            var failed = await cleaner.DeleteItemsAsync(new List<BrowserItemBase> { cookie }, null, CancellationToken.None);

            Assert.Equal("Test Helper", extension.Name);
            Assert.Equal("/opt/test/helper.dll", extension.Location);
            Assert.Equal(BrowserType.InternetExplorer, extension.Browser);
            Assert.Empty(cookies.FoundItems);
            Assert.Empty(history.FoundItems);
            Assert.Empty(cache.FoundItems);
            Assert.Same(cookie, Assert.Single(failed.FoundItems));
        }

        // ---- Tracking cookies ---------------------------------------------------------------------------------

        [Fact]
        public async Task TrackingCookies_AreRecognisedByPlainAndRegexEntries_DisabledEntriesIgnored()
        {
            var service = Compose().GetExportedValue<ITrackingCookieService>();
            ((BrowserService.TrackingCookieService)service).DbFilePath = Path.Combine(Parts.TempFolder(), "trackingcookie.db");
            File.WriteAllText(service.GetDatabasePath(), new JObject
            {
                ["Version"] = 20180101,
                ["Dataset"] = new JArray(
                    new JObject { ["Url"] = " DoubleClick.net ", ["Regex"] = false, ["Enabled"] = true },
                    new JObject { ["Url"] = @"^.*\.tracker\.com", ["Regex"] = true, ["Enabled"] = true },
                    new JObject { ["Url"] = "disabled.example", ["Regex"] = false, ["Enabled"] = false })
            }.ToString());

            Assert.Equal(20180101, await service.ReadDatabase(CancellationToken.None));

            Assert.Equal(3, service.GetTrackingCookiesFromDb().Count());
            var plain = service.IsTrackingCookie(new BrowserCookieItem { Url = "stats.doubleclick.NET/" });
            Assert.True(plain.Item1);
            Assert.Equal(" DoubleClick.net ", plain.Item2.Url);
            Assert.True(service.IsTrackingCookie(new BrowserCookieItem { Url = "ads.tracker.com/" }).Item1);
            Assert.False(service.IsTrackingCookie(new BrowserCookieItem { Url = "tracker.com/" }).Item1);
            var disabled = service.IsTrackingCookie(new BrowserCookieItem { Url = "disabled.example/" });
            Assert.False(disabled.Item1);
            Assert.Null(disabled.Item2);
        }

        [Fact]
        public async Task TrackingCookies_AnUnreadableDatabase_TracksNoCookie()
        {
            var service = Compose().GetExportedValue<ITrackingCookieService>();
            ((BrowserService.TrackingCookieService)service).DbFilePath = Path.Combine(Parts.TempFolder(), "trackingcookie.db");
            File.WriteAllText(service.GetDatabasePath(), "");

            Assert.Equal(0, await service.ReadDatabase(CancellationToken.None));

            Assert.False(service.IsTrackingCookie(new BrowserCookieItem { Url = "ads.example/" }).Item1);
            Assert.Empty(service.GetTrackingCookiesFromDb());
        }

        // ---- Made-up profiles ---------------------------------------------------------------------------------

        /// <summary>A Chrome profile listed in Local State: two cookies, two visited urls (with visits, segments,
        /// segment usage and search terms), a Cache (index + 100 bytes) and a GPUCache (index).</summary>
        private static string ChromeProfile()
        {
            var name = "Profile " + Guid.NewGuid().ToString("N");
            var profile = Path.Combine(ChromeUserData, name);
            Directory.CreateDirectory(profile);
            AddToLocalState(name);

            Sql(Path.Combine(profile, "Cookies"), ChromeCookieTables,
                ("INSERT INTO cookies(creation_utc, host_key, name, value, path) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    new object[] { 13300000000000000L, "ads.example", "id", "1", "/" }),
                ("INSERT INTO cookies(creation_utc, host_key, name, value, path) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    new object[] { 13300000000000001L, "shop.example", "cart", "2", "/cart" }));
            var history = new List<(string, object[])>();
            foreach (var (id, url, title) in new[] { (1, "http://news.example/", "News"), (2, "http://shop.example/", "Shop") })
            {
                history.Add(("INSERT INTO urls(id, url, title, visit_count) VALUES (@p0, @p1, @p2, 1)", new object[] { id, url, title }));
                history.Add(("INSERT INTO visits(url, visit_time) VALUES (@p0, 0)", new object[] { id }));
                history.Add(("INSERT INTO segments(id, name, url_id) VALUES (@p0, @p1, @p2)", new object[] { id * 10, title, id }));
                history.Add(("INSERT INTO segment_usage(segment_id, visit_count) VALUES (@p0, 1)", new object[] { id * 10 }));
                history.Add(("INSERT INTO keyword_search_terms(keyword_id, url_id, term) VALUES (1, @p0, @p1)", new object[] { id, title }));
            }
            Sql(Path.Combine(profile, "History"), ChromeHistoryTables, history.ToArray());

            foreach (var cacheDir in new[] { "Cache", "GPUCache" })
            {
                Directory.CreateDirectory(Path.Combine(profile, cacheDir));
                File.WriteAllText(Path.Combine(profile, cacheDir, "index"), "index");
            }
            File.WriteAllBytes(Path.Combine(profile, "Cache", "data_1"), new byte[100]);
            return profile;
        }

        internal static void AddToLocalState(string profileName)
        {
            Directory.CreateDirectory(ChromeUserData);
            var file = Path.Combine(ChromeUserData, "Local State");
            var localState = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
            if (localState["profile"] == null)
                localState["profile"] = new JObject();
            if (localState["profile"]["info_cache"] == null)
                localState["profile"]["info_cache"] = new JObject();
            localState["profile"]["info_cache"][profileName] = new JObject { ["name"] = profileName };
            File.WriteAllText(file, localState.ToString());
        }

        /// <summary>Registers an Internet Explorer browser helper object named "Test Helper" whose server is the given
        /// file or folder; gives back its class id.</summary>
        internal static string AddHelperObject(string location)
        {
            var classId = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
            using (Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\" + classId))
            using (var classKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\CLSID\" + classId))
            using (var server = classKey.CreateSubKey("InprocServer32"))
            {
                classKey.SetValue(null, "Test Helper");
                server.SetValue(null, location);
            }
            return classId;
        }

        /// <summary>A Firefox profile listed in profiles.ini: two cookies, three places (one bookmarked) with four
        /// visits, input history and keywords, and a cache2 folder (index 3 bytes, an entry 10, a doomed 20).</summary>
        private static string FirefoxProfile()
        {
            var profile = Path.Combine(FirefoxRoot, "Profiles", Guid.NewGuid().ToString("N").Substring(0, 8) + ".default");
            Directory.CreateDirectory(profile);
            AddToProfilesIni(profile);

            Sql(Path.Combine(profile, "cookies.sqlite"), FirefoxCookieTables,
                ("INSERT INTO moz_cookies(id, baseDomain, name, value, host, path, creationTime) VALUES (1, @p0, @p1, 'v', @p0, '/', @p2)",
                    new object[] { "ads.example", "tracker", 1700000000123000L }),
                ("INSERT INTO moz_cookies(id, baseDomain, name, value, host, path, creationTime) VALUES (2, @p0, @p1, 'v', @p0, '/', @p2)",
                    new object[] { "shop.example", "session", 1700000001000000L }));
            var places = new List<(string, object[])>();
            foreach (var (id, url) in new[] { (1, "http://news.example/"), (2, "http://shop.example/"), (3, "http://bookmarked.example/") })
            {
                places.Add(("INSERT INTO moz_places(id, url, title, visit_count, frecency) VALUES (@p0, @p1, @p1, 1, 100)", new object[] { id, url }));
                places.Add(("INSERT INTO moz_historyvisits(place_id, visit_date) VALUES (@p0, 0)", new object[] { id }));
                places.Add(("INSERT INTO moz_inputhistory(place_id, input) VALUES (@p0, @p1)", new object[] { id, url }));
                places.Add(("INSERT INTO moz_keywords(keyword, place_id) VALUES (@p0, @p1)", new object[] { url, id }));
            }
            places.Add(("INSERT INTO moz_historyvisits(place_id, visit_date) VALUES (@p0, 1)", new object[] { 1 }));
            places.Add(("INSERT INTO moz_bookmarks(type, fk, parent, title) VALUES (2, NULL, 0, @p0)", new object[] { "folder" }));
            places.Add(("INSERT INTO moz_bookmarks(type, fk, parent, title) VALUES (1, @p0, 1, @p1)", new object[] { 3, "bookmark" }));
            Sql(Path.Combine(profile, "places.sqlite"), FirefoxPlacesTables, places.ToArray());

            var cache = FirefoxCache(profile);
            Directory.CreateDirectory(Path.Combine(cache, "entries"));
            Directory.CreateDirectory(Path.Combine(cache, "doomed"));
            File.WriteAllBytes(Path.Combine(cache, "index"), new byte[3]);
            File.WriteAllBytes(Path.Combine(cache, "entries", "ABCDEF"), new byte[10]);
            File.WriteAllBytes(Path.Combine(cache, "doomed", "123456"), new byte[20]);
            return profile;
        }

        private static string FirefoxCache(string profile)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Mozilla", "Firefox",
                "Profiles", Path.GetFileName(profile), "cache2");
        }

        /// <summary>Adds the next [ProfileN] section, with a path relative to the Firefox folder.</summary>
        private static void AddToProfilesIni(string profile)
        {
            Directory.CreateDirectory(FirefoxRoot);
            var ini = Path.Combine(FirefoxRoot, "profiles.ini");
            var text = File.Exists(ini) ? File.ReadAllText(ini) : "[General]\nStartWithLastProfile=1\n";
            var number = text.Split('\n').Count(line => line.StartsWith("[Profile"));
            File.WriteAllText(ini, text + $"\n[Profile{number}]\nName={Path.GetFileName(profile)}\nIsRelative=1\n" +
                $"Path=Profiles/{Path.GetFileName(profile)}\n");
        }

        private static string EdgeCookie(string name, string hostPath, long created)
        {
            return string.Join("\n", name, "value", hostPath, "9728", "0", "31000000",
                (uint)(created & 0xFFFFFFFF), (uint)(created >> 32), "*") + "\n";
        }

        private static void Sql(string file, string[] tables, params (string Sql, object[] Values)[] rows)
        {
            using (var connection = new SQLiteConnection($"Data Source={file};Version=3").OpenAndReturn())
            {
                foreach (var (sql, values) in tables.Select(t => (t, new object[0])).Concat(rows))
                    using (var command = connection.CreateCommand())
                    {
                        command.CommandText = sql;
                        for (var i = 0; i < values.Length; i++)
                            command.Parameters.AddWithValue("@p" + i, values[i]);
                        command.ExecuteNonQuery();
                    }
            }
        }

        private static string[] Column(string file, string sql)
        {
            var values = new List<string>();
            using (var connection = new SQLiteConnection($"Data Source={file};Version=3").OpenAndReturn())
            using (var command = connection.CreateCommand())
            {
                command.CommandText = sql;
                using (var reader = command.ExecuteReader())
                    while (reader.Read())
                        values.Add(Convert.ToString(reader.GetValue(0)));
            }
            return values.ToArray();
        }
    }

    /// <summary>
    /// The tracking-cookie database update: BrowserService asks ApiService, which asks the API stand-in (its address from
    /// the ApiSettings setting), and the database it gets is stored and then read.
    /// </summary>
    [Collection("ApiServer")]
    public class TrackingCookieUpdateTests
    {
        private readonly ApiStandIn server;

        public TrackingCookieUpdateTests(ApiStandIn server)
        {
            this.server = server;
        }

        [Fact]
        public async Task UpdateToLatestDb_StoresTheServersDatabase_WhichIsThenRead()
        {
            File.WriteAllText(Path.Combine(server.DataFolder, "trackingcookie.db"),
                "{\"Version\":20190101,\"Dataset\":[{\"Url\":\"updated.example\",\"Regex\":false,\"Enabled\":true}]}");
            var service = server.Compose("BrowserService", "FileSystemService").GetExportedValue<ITrackingCookieService>();
            ((BrowserService.TrackingCookieService)service).DbFilePath = Path.Combine(Parts.TempFolder(), "trackingcookie.db");

            await service.UpdateToLatestDb(CancellationToken.None);

            Assert.Equal(20190101, await service.ReadDatabase(CancellationToken.None));
            Assert.True(service.IsTrackingCookie(new BrowserCookieItem { Url = "www.updated.example/" }).Item1);
        }
    }
}
