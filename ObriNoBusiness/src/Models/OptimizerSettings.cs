/*
 * Holds the user's setting for whether telemetry is enabled.
 */
namespace ObriNo.Business.Models
{
    public class OptimizerSettings
    {
        public bool TelemtryEnabled { get; set; }
    }
}
