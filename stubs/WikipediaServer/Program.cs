// Part of the stand-in for Wikipedia's servers used when the real ones can't be reached.
using System;
using System.Globalization;
using System.Net.Sockets;

namespace WikipediaServer
{
    /// <summary>
    /// Runs the proxy until standard input closes or reads the line "quit".
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Starts the proxy on the port given as the first argument (0 or none picks a free port)
        /// and prints "listening on 127.0.0.1:PORT".
        /// </summary>
        /// <param name="args">The optional port.</param>
        /// <returns>0 after a normal stop, 1 if the port cannot be used, 2 for a bad argument.</returns>
        static int Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0 && (!int.TryParse(args[0], NumberStyles.None, CultureInfo.InvariantCulture, out port) || port > 65535))
            {
                Console.Error.WriteLine("usage: WikipediaServer [port]");
                return 2;
            }

            ProxyServer server = new ProxyServer(ProxyServer.DefaultStoreDirectory);
            try
            {
                server.Start(port);
            }
            catch (SocketException ex)
            {
                Console.Error.WriteLine("cannot listen on 127.0.0.1:" + port + ": " + ex.Message);
                return 1;
            }

            Console.WriteLine("listening on 127.0.0.1:" + server.Port);
            Console.Out.Flush();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                {
                    break;
                }
            }

            server.Stop();
            return 0;
        }
    }
}
