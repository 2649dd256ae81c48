using System.Collections.Generic;
using System.Data;

namespace BrowserService.DatabaseTables.Chromium
{
    /// <summary>A row of the urls table of Chrome's History database.</summary>
    internal class ChromiumUrl : SqlTableRow
    {
        public long id;
        public string url;
        public string title;
        public long visit_count;
        public long typed_count;
        public long last_visit_time;
        public bool hidden;
        public long favicon_id;

        public ChromiumUrl(IDataRecord row, IEnumerable<string> otherColumns) : base(row, otherColumns)
        {
        }
    }

    /// <summary>A row of the cookies table of Chrome's Cookies database (times in microseconds since 1601).</summary>
    internal class ChromiumCookie : SqlTableRow
    {
        public long creation_utc;
        public string host_key;
        public string name;
        public string path;
        public long expires_utc;
        public bool secure;
        public bool httponly;
        public long last_access_utc;
        public bool has_expires;
        public bool persistent;
        public long priority;
        public byte[] encrypted_value;
        public bool firstpartyonly;

        public ChromiumCookie(IDataRecord row, IEnumerable<string> otherColumns) : base(row, otherColumns)
        {
        }
    }

    /// <summary>A row of the segments table of Chrome's History database.</summary>
    internal class ChromiumSegments : SqlTableRow
    {
        public long id;
        public string name;
        public long url_id;

        public ChromiumSegments(IDataRecord row) : base(row, null)
        {
        }
    }
}
