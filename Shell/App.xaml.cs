using System;
using System.IO;
using System.IO.Pipes;
using System.Windows;
using Newtonsoft.Json;
using ObriNo.Business;
using Optimizer.Infrastructure;
using Optimizer.Infrastructure.Ipc;
using Optimizer.Infrastructure.Ipc.Commands;

namespace Optimizer
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // A second start hands its URL (or just the wish to be seen) to the running program and ends.
            var arguments = ApplicationArguments.Parse<OptimizerAppArguments>(Environment.GetCommandLineArgs());
            if (SendToRunningInstance(arguments.UrlParameter == null
                    ? new IpcMessage { Command = IpcCommands.ActivateChild }
                    : new IpcMessage { Command = IpcCommands.CustomUrlActivated, Message = arguments.UrlParameter }))
            {
                Shutdown();
                return;
            }

            new Bootstrapper().Run();
        }

        /// <summary>Writes the message to the PipeServer of a running instance; false when none listens.</summary>
        private static bool SendToRunningInstance(IpcMessage message)
        {
            using (var pipe = new NamedPipeClientStream(".", PipeServer.PipeName, PipeDirection.Out))
            {
                try
                {
                    pipe.Connect(500);
                }
                catch (TimeoutException)
                {
                    return false;
                }

                using (var writer = new StreamWriter(pipe))
                {
                    writer.WriteLine(JsonConvert.SerializeObject(message));
                }

                return true;
            }
        }
    }
}
