using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Newtonsoft.Json;

namespace Optimizer.Infrastructure.Ipc
{
    /// <summary>
    /// Listens on the named pipe <see cref="PipeName"/> from construction on, one client at a time. A client writes
    /// one IpcMessage as JSON per line; each is raised as MessageRecv on the listening thread.
    /// </summary>
    public class PipeServer
    {
        public const string PipeName = "Optimizer.Ipc";

        public event EventHandler<IpcMessage> MessageRecv;

        public PipeServer()
        {
            new Thread(Listen) { IsBackground = true, Name = "PipeServer" }.Start();
        }

        private void Listen()
        {
            while (true)
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(PipeName, PipeDirection.In))
                    {
                        pipe.WaitForConnection();
                        using (var reader = new StreamReader(pipe))
                        {
                            string line;
                            while ((line = reader.ReadLine()) != null)
                            {
                                var message = JsonConvert.DeserializeObject<IpcMessage>(line);
                                if (message != null)
                                {
                                    MessageRecv?.Invoke(this, message);
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.WriteLine("PipeServer: " + e.Message);
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
