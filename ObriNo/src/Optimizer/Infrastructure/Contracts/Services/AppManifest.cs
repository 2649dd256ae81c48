using System.Collections.Generic;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// The installed files (by lower-cased relative name) and licence profile, sent with an update request and
    /// shipped inside an update package.
    /// </summary>
    public class AppManifest
    {
        public int LicensedFeatures { get; set; }
        public string LicenseProfile { get; set; }
        public IDictionary<string, AppFileInfo> CoreFiles { get; set; } = new Dictionary<string, AppFileInfo>();
        public IDictionary<string, AppFileInfo> ModuleFiles { get; set; } = new Dictionary<string, AppFileInfo>();
    }

    public class AppFileInfo
    {
        public string Sha256Hash { get; set; }
        public string Version { get; set; }
    }
}
