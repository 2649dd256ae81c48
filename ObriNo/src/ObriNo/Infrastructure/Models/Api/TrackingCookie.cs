using System.Collections.Generic;

namespace ObriNo.Infrastructure.Models.Api
{
    /// <summary>
    /// A tracking cookie: an address part or, if Regex is set, a regular expression matched against a cookie's address.
    /// </summary>
    public class TrackingCookie
    {
        public string Url { get; set; }
        public bool Regex { get; set; }
        public bool Enabled { get; set; }
    }

    /// <summary>
    /// The tracking cookie database (JSON) and its version.
    /// </summary>
    public class TrackingCookieDatabase
    {
        public long Version { get; set; }
        public List<TrackingCookie> Dataset { get; set; }
    }
}
