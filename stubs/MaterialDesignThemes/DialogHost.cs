// Stand-in for MaterialDesignThemes.Wpf.DialogHost (MaterialDesignThemes, not served here): a ContentControl that
// shows DialogContent over its content while IsOpen. DialogHost.Show(content, identifier) opens the loaded host
// whose Identifier matches and completes with the parameter the dialog is closed with (CloseDialogCommand's
// CommandParameter); null when IsOpen is set to false from outside.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogOpenedEventHandler(object sender, DialogOpenedEventArgs eventArgs);

    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogOpenedEventArgs : EventArgs
    {
    }

    public class DialogClosingEventArgs : EventArgs
    {
    }

    internal class DialogSession
    {
        private readonly DialogHost owner;

        internal DialogSession(DialogHost owner)
        {
            this.owner = owner;
        }

        public bool IsEnded { get; internal set; }

        public void Close(object parameter)
        {
            if (!IsEnded)
            {
                owner.Close(parameter);
            }
        }
    }

    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand("CloseDialog", typeof(DialogHost));

        public static readonly DependencyProperty IdentifierProperty = DependencyProperty.Register(
            nameof(Identifier), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost), new PropertyMetadata(null));

        private static readonly List<DialogHost> LoadedInstances = new List<DialogHost>();

        private DialogSession session;
        private TaskCompletionSource<object> result;
        private DialogClosingEventHandler closingHandler;

        static DialogHost()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogHost), new FrameworkPropertyMetadata(typeof(DialogHost)));
        }

        public DialogHost()
        {
            Loaded += (sender, e) => LoadedInstances.Add(this);
            Unloaded += (sender, e) => LoadedInstances.Remove(this);
            CommandBindings.Add(new CommandBinding(CloseDialogCommand,
                (sender, e) => session?.Close(e.Parameter),
                (sender, e) => e.CanExecute = session != null));
        }

        public object Identifier
        {
            get { return GetValue(IdentifierProperty); }
            set { SetValue(IdentifierProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        public static Task<object> Show(object content, object dialogIdentifier)
        {
            return Show(content, dialogIdentifier, null, null);
        }

        public static Task<object> Show(object content, object dialogIdentifier,
            DialogOpenedEventHandler openedEventHandler, DialogClosingEventHandler closingEventHandler)
        {
            var hosts = LoadedInstances.Where(h => Equals(h.Identifier, dialogIdentifier)).ToList();
            if (hosts.Count != 1)
            {
                throw new InvalidOperationException(hosts.Count + " loaded DialogHost instances have the identifier '" + dialogIdentifier + "'; one is needed.");
            }

            var host = hosts[0];
            if (host.IsOpen)
            {
                throw new InvalidOperationException("DialogHost '" + dialogIdentifier + "' is already open.");
            }

            host.result = new TaskCompletionSource<object>();
            host.closingHandler = closingEventHandler;
            host.DialogContent = content;
            host.SetCurrentValue(IsOpenProperty, true);
            openedEventHandler?.Invoke(host, new DialogOpenedEventArgs());
            return host.result.Task;
        }

        internal void Close(object parameter)
        {
            closingHandler?.Invoke(this, new DialogClosingEventArgs());
            End(parameter);
        }

        private void End(object parameter)
        {
            var ended = result;
            session.IsEnded = true;
            session = null;
            result = null;
            closingHandler = null;
            SetCurrentValue(IsOpenProperty, false);
            DialogContent = null;
            ended?.TrySetResult(parameter);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.NewValue)
            {
                host.session = new DialogSession(host);
            }
            else if (host.session != null)
            {
                host.End(null);
            }

            CommandManager.InvalidateRequerySuggested();
        }
    }
}
