/*
 * Holds options parsed from the command line: one unnamed URL value, plus switches for purging the
 * license, user data or settings and for skipping browser closing or the elevation check. The
 * constructor sets every option to null or false.
 */
using Optimizer.Infrastructure.Attributes;

namespace ObriNo.Business
{
    public class OptimizerAppArguments
    {
        [CommandLineArgument(IsUnamed = true)]
        public string UrlParameter { get; set; }

        public bool PurgeLicense { get; set; }
        public bool PurgeUserdata { get; set; }
        public bool PurgeSettings { get; set; }
        public bool SkipKillingBrowsers { get; set; }
        public bool SkipElevateCheck { get; set; }

        public OptimizerAppArguments()
        {
            UrlParameter = null;
            PurgeLicense = false;
            PurgeSettings = false;
            PurgeUserdata = false;
            SkipKillingBrowsers = false;
            SkipElevateCheck = false;
        }
    }
}
