using Prism.Events;

namespace ToolbarScannerModule
{
    /// <summary>Payload: whether the quarantine dialog about to open deletes or restores.</summary>
    internal class DeleteRestoreDialogEvent : PubSubEvent<DeleteRestoreDialogType> { }
}
