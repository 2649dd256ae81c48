// Stand-in for MaterialDesignThemes.Wpf.PackIcon and PackIconKind (MaterialDesignThemes, not served here): an icon
// control with a Kind, drawn plainly as the kind's name scaled into the icon's box. PackIconKind holds exactly the
// kinds this program names, in code and as strings bound to Kind.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Alert,
        ArrowDownBold,
        Bug,
        CacheOutline,
        CacheRefresh,
        CheckCircle,
        Cookie,
        CookieOutline,
        CookiesOutline,
        Database,
        DressShirt,
        Edge,
        File,
        FileDocumentOutline,
        Firefox,
        GoogleChrome,
        History,
        HistoryRestore,
        InternetExplorer,
        Registry,
        UserCh,
        Web
    }

    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon), new PropertyMetadata(default(PackIconKind)));

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
