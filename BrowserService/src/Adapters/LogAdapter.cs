/*
 * Forwards debug, error and exception messages to handler delegates supplied at construction.
 * Subclasses call the protected Log methods, which skip any handler that is null.
 */
using System;

namespace BrowserService.Adapters {
    internal class LogAdapter {
        #region Handlers

        private LogDebugMessage LogDebugMessage { get; set; }
        private LogErrorMessage LogErrorMessage { get; set; }
        private LogExceptionMessage LogExceptionMessage { get; set; }

        public LogAdapter(
            LogDebugMessage debugMessageHandler,
            LogErrorMessage errorMessageHandler,
            LogExceptionMessage exceptionMessageHandler) {
            // A null handler leaves its property null, since the property starts null, so the null
            // checks below skip that kind of message.
            this.LogDebugMessage += debugMessageHandler;
            this.LogErrorMessage += errorMessageHandler;
            this.LogExceptionMessage += exceptionMessageHandler;
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected void LogDebug(string message, params object[] args) {
            if (this.LogDebugMessage != null) {
                // Without args the message passes through unchanged. With args it is formatted and
                // the braces are then doubled, e.g. "{0}" with "a{b" gives "a{{b".
                if (args.Length == 0)
                    this.LogDebugMessage(message);
                else
                    this.LogDebugMessage(string.Format(message, args).Replace("{", "{{").Replace("}", "}}"));
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected void LogError(string message, params object[] args) {
            if (this.LogErrorMessage != null) {
                if (args.Length == 0)
                    this.LogErrorMessage(message);
                else
                    this.LogErrorMessage(string.Format(message, args).Replace("{", "{{").Replace("}", "}}"));
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        protected void LogException(string message, Exception ex) {
            // Neither the message nor the exception is formatted or escaped.
            if (this.LogExceptionMessage != null)
                this.LogExceptionMessage(message, ex);
        }
        #endregion
    }
}
