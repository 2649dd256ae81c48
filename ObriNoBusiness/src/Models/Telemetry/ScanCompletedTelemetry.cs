/*
 * Telemetry record of a finished scan, holding its name and its length.
 */
namespace ObriNo.Business.Models.Telemetry
{
    public class ScanCompletedTelemetry
    {
        public string ScanName { get; set; }
        public long ScanLength { get; set; }
    }
}
