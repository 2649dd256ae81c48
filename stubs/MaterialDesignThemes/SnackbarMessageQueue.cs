// Stand-in for MaterialDesignThemes.Wpf.SnackbarMessageQueue (MaterialDesignThemes, not served here):
// a plain queue of messages that a Snackbar shows one after another. Kept free of WPF types so that
// the classes holding one can be loaded under Mono.
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        private readonly Queue<SnackbarMessage> messages = new Queue<SnackbarMessage>();
        private readonly object sync = new object();

        // Raised after a message was queued; a Snackbar listening takes it with TryDequeue.
        public event EventHandler MessageQueued;

        public void Enqueue(object content, object actionContent, Action actionHandler)
        {
            lock (sync) messages.Enqueue(new SnackbarMessage(content, actionContent, actionHandler));
            MessageQueued?.Invoke(this, EventArgs.Empty);
        }

        public bool TryDequeue(out SnackbarMessage message)
        {
            lock (sync)
            {
                message = messages.Count > 0 ? messages.Dequeue() : null;
                return message != null;
            }
        }
    }

    public class SnackbarMessage
    {
        public SnackbarMessage(object content, object actionContent, Action actionHandler)
        {
            Content = content;
            ActionContent = actionContent;
            ActionHandler = actionHandler;
        }

        public object Content { get; }

        public object ActionContent { get; }

        public Action ActionHandler { get; }
    }
}
