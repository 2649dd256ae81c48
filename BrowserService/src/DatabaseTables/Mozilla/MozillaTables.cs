using System.Collections.Generic;
using System.Data;

namespace BrowserService.DatabaseTables.Mozilla
{
    /// <summary>A row of moz_cookies in cookies.sqlite (creationTime in microseconds since 1970).</summary>
    internal class MozCookie : SqlTableRow
    {
        public long id;
        public string baseDomain;
        public string name;
        public string path;
        public bool isSecure;
        public long creationTime;
        public string value;
        public string host;
        public long expiry;
        public long lastAccessed;
        public bool isHttpOnly;
        public long appId;
        public bool inBrowserElement;

        public MozCookie(IDataRecord row, IEnumerable<string> otherColumns) : base(row, otherColumns)
        {
        }
    }

    /// <summary>A row of moz_bookmarks in places.sqlite; fk is the bookmarked place (none for folders).</summary>
    internal class MozBookmarks : SqlTableRow
    {
        public long id;
        public int fk;
        public long type;
        public long parent;
        public long position;
        public string title;
        public long keyword_id;
        public string folder_type;
        public long dateAdded;
        public long lastModified;
        public string guid;

        public MozBookmarks(IDataRecord row, IEnumerable<string> otherColumns) : base(row, otherColumns)
        {
        }
    }

    /// <summary>A row of moz_historyvisits in places.sqlite.</summary>
    internal class MozHistoryVisit : SqlTableRow
    {
        public long id;
        public long from_visit;
        public long place_id;
        public long visit_date;
        public long visit_type;
        public long session;

        public MozHistoryVisit(IDataRecord row, IEnumerable<string> otherColumns) : base(row, otherColumns)
        {
        }
    }

    /// <summary>A row of moz_places in places.sqlite.</summary>
    internal class MozPlace : SqlTableRow
    {
        public int id;
        public string url;
        public string title;
        public long visit_count;
        public long last_visit_date;
        public string rev_host;
        public bool hidden;
        public bool typed;
        public long favicon_id;
        public string guid;
        public long foreign_count;
        public long url_hash;
        public long frecency;

        public MozPlace(IDataRecord row, IEnumerable<string> otherColumns) : base(row, otherColumns)
        {
        }
    }
}
