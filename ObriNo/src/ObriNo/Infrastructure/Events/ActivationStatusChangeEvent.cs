using Prism.Events;

namespace ObriNo.Infrastructure.Events
{
    /// <summary>
    /// Published by the licensing service when the licence is activated or removed.
    /// </summary>
    public class ActivationStatusChangeEvent : PubSubEvent<ActivationStatus>
    {
    }
}
