using System.Collections.Generic;
using Optimizer.Infrastructure.Contracts;
using Optimizer.Infrastructure.Contracts.Services;
using Optimizer.Infrastructure.Ipc;
using Prism.Events;

namespace Optimizer.Infrastructure
{
    // The events the parts publish and subscribe through Prism's IEventAggregator, with their payloads.
    public class ActivationChangedEvent : PubSubEvent { }
    public class CancelAllScansEvent : PubSubEvent<bool> { }
    public class CloseActivationDialogEvent : PubSubEvent { }
    /// <summary>Payload: the name of the result list whose count goes down.</summary>
    public class DecrementCountEvent : PubSubEvent<string> { }
    public class DecrementScanResultTotalEvent : PubSubEvent { }
    public class DetailsBackButtonPressedEvent : PubSubEvent { }
    /// <summary>Payload: the name of the result list whose count goes up.</summary>
    public class IncrementCountEvent : PubSubEvent<string> { }
    public class IncrementScanResultTotalEvent : PubSubEvent { }
    public class IpcMessageEvent : PubSubEvent<IpcMessage> { }
    /// <summary>Payload: the new total of issues found.</summary>
    public class ObjectFoundCountIncrementEvent : PubSubEvent<int> { }
    public class PrivacyProtectorDecrementCountEvent : PubSubEvent<KeyValuePair<BrowserType, string>> { }
    public class PrivacyProtectorIncrementCountEvent : PubSubEvent<KeyValuePair<BrowserType, string>> { }
    public class ProgressInformationViewChangedEvent : PubSubEvent<string> { }
    public class RebootRequiredEvent : PubSubEvent { }
    /// <summary>Payload: the module whose removal completed.</summary>
    public class RemovalCompletedEvent : PubSubEvent<string> { }
    public class RemoveAllEvent : PubSubEvent { }
    public class RestoreDefaultSettingsEvent : PubSubEvent { }
    public class SaveSettingsEvent : PubSubEvent { }
    public class ScanCancelledEvent : PubSubEvent { }
    /// <summary>Payload: the module whose scan completed, and true.</summary>
    public class ScanCompletedEvent : PubSubEvent<KeyValuePair<string, bool>> { }
    /// <summary>Payload: progress by module name.</summary>
    public class ScanProgressChangedEvent : PubSubEvent<Dictionary<string, int>> { }
    public class ScanProgressViewLoadedEvent : PubSubEvent<bool> { }
    public class ScanResultsViewLoadedEvent : PubSubEvent { }
    public class ScanStartedEvent : PubSubEvent<IScanDetails> { }
    public class SettingsButtonEnabledEvent : PubSubEvent<bool> { }
    /// <summary>Payload: the module whose settings are shown.</summary>
    public class ShowSettingsEvent : PubSubEvent<string> { }
    public class ShowWindowEvent : PubSubEvent { }
    public class StartNewScanEvent : PubSubEvent<bool> { }
    public class StartScanEvent : PubSubEvent<bool> { }
    public class ToolbarScannerDetailsLoadedEvent : PubSubEvent { }
    public class ToolbarScannerQuarantineEvent : PubSubEvent { }
    public class TotalObjectFoundCountDecrementEvent : PubSubEvent { }
    public class TotalObjectFoundCountIncrementEvent : PubSubEvent { }
    public class UpdateQuarantineCountEvent : PubSubEvent { }
    public class UpdateResultsEvent : PubSubEvent { }
    public class UpdateToolbarScannerSettingsEvent : PubSubEvent { }
}
