/*
 * Plain model whose only member is a settable Material Design PackIcon property, with no logic.
 */
namespace PrivacyProtectorModule.Models
{
    using MaterialDesignThemes.Wpf;

    public class BrowserResultToggleItem
    {
        public PackIcon PackIcon { get; set; }
    }
}
