/*
 * Carries the exit code of a finished background process to ProgramExitEvent subscribers.
 */
using System;

namespace ProcessService.Events
{
    public class ProcessExitEventArgs : EventArgs
    {
        public int ExitCode;
    }
}
