/*
 * Carries one line of a background process's standard output to event subscribers.
 */
using System;

namespace ProcessService.Events
{
    public class ProcessTextEventArgs : EventArgs
    {
        public string Text;
    }
}
