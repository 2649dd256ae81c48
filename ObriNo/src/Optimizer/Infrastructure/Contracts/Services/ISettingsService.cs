namespace Optimizer.Infrastructure.Contracts.Services
{
    /// <summary>
    /// Stores one settings object per settings type.
    /// </summary>
    public interface ISettingsService
    {
        /// <summary>
        /// Gets the saved settings of that type, or the defaults if none are saved.
        /// </summary>
        T GetSettingsForType<T>() where T : class, new();

        /// <summary>
        /// Gets a new settings object filled with the [DefaultValue] of each property.
        /// </summary>
        T GetDefaultSettingsForType<T>() where T : class, new();

        bool SaveSettingsForType<T>(T settings) where T : class, new();
    }
}
