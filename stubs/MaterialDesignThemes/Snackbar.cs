// Stand-in for MaterialDesignThemes.Wpf.Snackbar (MaterialDesignThemes, not served here): shows the messages of its
// MessageQueue one at a time, each with its action button, for a few seconds or until the action is clicked (which
// runs the message's action handler).
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace MaterialDesignThemes.Wpf
{
    [TemplatePart(Name = ActionButtonPartName, Type = typeof(ButtonBase))]
    public class Snackbar : Control
    {
        public const string ActionButtonPartName = "PART_ActionButton";

        public static readonly DependencyProperty MessageQueueProperty = DependencyProperty.Register(
            nameof(MessageQueue), typeof(SnackbarMessageQueue), typeof(Snackbar), new PropertyMetadata(null, OnMessageQueueChanged));

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            nameof(Message), typeof(SnackbarMessage), typeof(Snackbar), new PropertyMetadata(null));

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Snackbar), new PropertyMetadata(false));

        private readonly DispatcherTimer timer;
        private ButtonBase actionButton;

        static Snackbar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Snackbar), new FrameworkPropertyMetadata(typeof(Snackbar)));
        }

        public Snackbar()
        {
            timer = new DispatcherTimer(TimeSpan.FromSeconds(5), DispatcherPriority.Normal, (sender, e) => Hide(), Dispatcher);
            timer.Stop();
        }

        public SnackbarMessageQueue MessageQueue
        {
            get { return (SnackbarMessageQueue)GetValue(MessageQueueProperty); }
            set { SetValue(MessageQueueProperty, value); }
        }

        /// <summary>The message on show, null while none is.</summary>
        public SnackbarMessage Message
        {
            get { return (SnackbarMessage)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            if (actionButton != null)
            {
                actionButton.Click -= OnActionClick;
            }

            base.OnApplyTemplate();
            actionButton = GetTemplateChild(ActionButtonPartName) as ButtonBase;
            if (actionButton != null)
            {
                actionButton.Click += OnActionClick;
            }
        }

        private static void OnMessageQueueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var snackbar = (Snackbar)d;
            if (e.OldValue is SnackbarMessageQueue oldQueue)
            {
                oldQueue.MessageQueued -= snackbar.OnMessageQueued;
            }

            if (e.NewValue is SnackbarMessageQueue newQueue)
            {
                newQueue.MessageQueued += snackbar.OnMessageQueued;
                snackbar.ShowNext();
            }
        }

        private void OnMessageQueued(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(ShowNext));
        }

        private void ShowNext()
        {
            if (IsActive || MessageQueue == null || !MessageQueue.TryDequeue(out var message))
            {
                return;
            }

            Message = message;
            IsActive = true;
            timer.Start();
        }

        private void OnActionClick(object sender, RoutedEventArgs e)
        {
            var message = Message;
            Hide();
            message?.ActionHandler?.Invoke();
        }

        private void Hide()
        {
            timer.Stop();
            IsActive = false;
            Message = null;
            ShowNext();
        }
    }
}
