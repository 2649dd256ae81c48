/*
 * Settings model holding one settable enabled flag, visible only inside this assembly.
 */
namespace PrivacyProtectorModule.Models.Settings
{
    internal class PrivacyProtectorSettings
    {
        public bool IsEnabled { get; set; }
    }
}
