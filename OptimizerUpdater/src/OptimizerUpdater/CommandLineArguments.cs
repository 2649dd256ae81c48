/*
 * Parses "/name=value" switches from the process command line into properties that the updater
 * window reads. Prefixes are matched case-insensitively, while values keep their original case.
 * Arguments that match no prefix, such as the program path, are ignored. The update file and
 * install directory must exist; when one does not, the error is logged and parsing moves on to the
 * next argument.
 */
using System;
using System.Linq;
using Optimizer.Infrastructure.Contracts.Services;

namespace OptimizerUpdater
{
    class CommandLineArguments
    {
        private readonly ILogger logger;
        /// <summary>
        /// Stays 0 when /pid= is absent or its value is not an integer.
        /// </summary>
        public int PidToWaitFor { get; set; }
        public string UpdateFile { get; set; }
        public string LaunchApp { get; set; }
        public string InstallRootDirectory { get; set; }

        public CommandLineArguments(string[] arguments, ILogger logger)
        {
            this.logger = logger;
            logger.Debug($"Number of Arguments: {arguments.Length}");
            logger.Debug("ArgStr: " + string.Join(" ", arguments.ToArray()));
            foreach (string arg in arguments)
            {
                this.logger.Debug("ARG:" + arg);
            }

            foreach (string arg in arguments)
            {
                try
                {

                    // A separate if, outside the else-if chain below; a /launch= argument still
                    // goes through that chain but matches no branch there.
                    if (arg.ToLower().StartsWith("/launch="))
                    {
                        LaunchApp = arg.Substring("/launch=".Length);
                    }

                    if (arg.ToLower().StartsWith("/pid="))
                    {
                        int pidToWaitFor;
                        // When parsing fails, TryParse sets pidToWaitFor to 0 (e.g. "/pid=abc"
                        // logs 0) and PidToWaitFor keeps its earlier value.
                        if (Int32.TryParse(arg.Substring("/pid=".Length), out pidToWaitFor))
                        {
                            PidToWaitFor = pidToWaitFor;
                        }

                        this.logger.Debug("Parsed Argument {0} for PID. Got {1}", arg, pidToWaitFor);
                    }
                    else if (arg.ToLower().StartsWith("/updatefile="))
                    {
                        // The value is assigned before the existence check, so after the throw
                        // below the property already holds the path that failed.
                        UpdateFile = arg.Substring("/updatefile=".Length);
                        if (!System.IO.File.Exists(UpdateFile))
                        {
                            throw new ArgumentException("UpdateFile");
                        }

                        this.logger.Debug("Parsed Argument {0} for UpdateFile. Got {1}", arg, UpdateFile);
                    }
                    else if (arg.ToLower().StartsWith("/installdir="))
                    {
                        InstallRootDirectory = arg.Substring("/installdir=".Length);
                        if (!System.IO.Directory.Exists(InstallRootDirectory))
                        {
                            throw new ArgumentException(string.Format("{0} must exist.", InstallRootDirectory), "InstallRootDirectory");
                        }

                        this.logger.Debug("Parsed Argument {0} for InstallRootDirectory. Got {1}", arg, InstallRootDirectory);
                    }
                }
                catch (Exception e)
                {
                    // The catch sits inside the loop, so one bad switch does not stop the switches
                    // after it from being parsed.
                    this.logger.Error("Failed to parse command line arguments.", e);
                }
            }
        }
    }
}
