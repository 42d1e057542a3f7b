// Stand-in of the CRM's Web API server: the command that starts it.
using System;
using System.Threading;

namespace WebApiServer
{
    public static class Program
    {
        /// <summary>
        /// WebApiServer.exe &lt;url&gt; &lt;database.json&gt;, e.g. http://127.0.0.1:5080/ database.json.
        /// Runs until the process is ended (Ctrl+C or a signal), so it also runs in the background
        /// with no console input.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WebApiServer.exe <url> <database.json>");
                return 2;
            }
            StandInServer server = new StandInServer(args[1]);
            server.Start(args[0]);
            Console.WriteLine("listening on {0} (database {1})", args[0], server.DatabaseName);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
