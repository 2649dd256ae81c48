using System;

namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// The kind of a telemetry event (sent as a number).
    /// </summary>
    public enum EventType : uint
    {
        App = 1,
        Error,
        Scan,
        FeatureRun,
        Performance
    }

    /// <summary>
    /// The detail of a telemetry event (sent as a number).
    /// </summary>
    public enum EventSubType : uint
    {
        Exception = 1,
        Scanner,
        ScanResult,
        ScanCompleted,
        ScanProgress,
        ScanAll,
        ScanModule,
        PrivacyProtector
    }

    [Flags]
    public enum EventDataFlags
    {
        None = 0,
        AppState = 1,
        ObriNo = 2
    }
}
