namespace ObriNo.Infrastructure.Events
{
    /// <summary>
    /// The status of the activation process
    /// </summary>
    public enum ActivationStatus
    {
        Activated,
        Deactivated,
        NotActivated,
        Expired
    }
}
