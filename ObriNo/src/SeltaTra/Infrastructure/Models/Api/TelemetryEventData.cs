using Optimizer.Infrastructure.Contracts.Services;

namespace SeltaTra.Infrastructure.Models.Api
{
    /// <summary>
    /// One telemetry event as sent to the API server.
    /// </summary>
    public class TelemetryEventData
    {
        /// <summary>
        /// The UTC time of the event (DateTime.ToBinary).
        /// </summary>
        public long Timestamp { get; set; }
        public uint EventType { get; set; }
        public uint EventSubType { get; set; }
        public string EventData { get; set; }
        public EventDataFlags EventDataFlags { get; set; }
        public string MachineId { get; set; }
        public long SessionId { get; set; }
    }
}
