// Stand-in for the publisher's backend service: command-line entry that serves it on 127.0.0.1.
using System;
using System.Threading;

namespace Backend
{
    public static class Program
    {
        /// <summary>
        /// Usage: Backend [port] [--data file.json]. The port falls back to the
        /// PRILALIO_BACKEND_PORT environment variable, then to 8642. The data file holds the
        /// legal documents, achievements, loyalty campaigns, inventory grants, telemetry
        /// whitelist, mod tags and seed accounts the server has (the public members of BackendState).
        /// </summary>
        public static int Main(string[] args)
        {
            int port = BackendServer.DefaultPort;
            string dataFile = null;
            string envPort = Environment.GetEnvironmentVariable("PRILALIO_BACKEND_PORT");
            if (!string.IsNullOrEmpty(envPort) && !int.TryParse(envPort, out port))
            {
                Console.Error.WriteLine("PRILALIO_BACKEND_PORT is not a number: " + envPort);
                return 2;
            }

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                {
                    dataFile = args[++i];
                }
                else if (!int.TryParse(args[i], out port))
                {
                    Console.Error.WriteLine("Usage: Backend [port] [--data file.json]");
                    return 2;
                }
            }

            BackendState state = dataFile == null ? new BackendState() : BackendState.Load(dataFile);
            var server = new BackendServer(state);
            server.Start(port);
            Console.WriteLine("Backend listening on " + server.BaseUrl + " (Ctrl+C to stop)");

            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            server.Stop();
            return 0;
        }
    }
}
