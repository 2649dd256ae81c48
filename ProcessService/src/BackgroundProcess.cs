/*
 * Starts a child process with no window and redirected standard input and output, and relays its
 * output lines and exit code as events. The constructor configures the process and attaches its
 * handlers. Start launches it and begins asynchronous line reading, after which OutputDataReceived
 * and Exited forward data through the On methods. Terminate kills it, tracing any error instead of
 * throwing.
 */
using ProcessService.Events;
using System;
using System.Diagnostics;

namespace ProcessService
{
    public class BackgroundProcess
    {
        private Process Process { get; set; }

        public event EventHandler<ProcessTextEventArgs> ConsoleOutputEvent;

        public event EventHandler<ProcessExitEventArgs> ProgramExitEvent;

        public BackgroundProcess(string application, string arguments)
        {
            var processStartInfo = new ProcessStartInfo
                                       {
                                           FileName = application,
                                           Arguments = arguments,
                                           CreateNoWindow = true,
                                           UseShellExecute = false,
                                           RedirectStandardOutput = true,
                                           RedirectStandardInput = true
                                       };

            // EnableRaisingEvents is needed for Exited to fire, and so for ProgramExitEvent to be
            // raised.
            Process = new Process
                          {
                              StartInfo = processStartInfo,
                              EnableRaisingEvents = true
                          };
            Process.OutputDataReceived += OutputDataReceived;
            Process.Exited += Exited;
        }

        public Process Start()
        {
            if (!Process.Start())
            {
                // Callers get null, not an exception, when Start reports that no new process was
                // started.
                return null;
            }
            // Asynchronous reading can only begin after a successful Start; it feeds
            // OutputDataReceived one line at a time.
            Process.BeginOutputReadLine();
            return Process;
        }

        public void Terminate()
        {
            try
            {
                Process.Kill();
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Error:" + ex.Message);
            }
        }

        private void OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Data is null once the output stream closes, so subscribers can receive a null Text.
            OnConsoleOutputEvent(new ProcessTextEventArgs { Text = e.Data });
        }

        private void Exited(object sender, EventArgs e)
        {
            OnConsoleProgramExitEvent(new ProcessExitEventArgs {ExitCode = Process.ExitCode});
        }

        protected virtual void OnConsoleOutputEvent(ProcessTextEventArgs e)
        {
            // Copying the delegate first keeps a concurrent unsubscribe from emptying it between
            // the check and the call.
            var handler = ConsoleOutputEvent;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnConsoleProgramExitEvent(ProcessExitEventArgs e)
        {
            var handler = ProgramExitEvent;
            if (handler != null) handler(this, e);
        }
    }
}
