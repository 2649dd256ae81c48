using System;

namespace Optimizer.Infrastructure.Contracts
{
    /// <summary>
    /// Details of a scan that was started, published with ScanStartedEvent.
    /// </summary>
    public interface IScanDetails
    {
        string Name { get; set; }
        DateTime TimeStamp { get; set; }
        ScanStatus ScanStatus { get; set; }
    }
}
