// Stand-in for the game's backend server and CDN (not the real one): the command line.
//   dotnet run --project stubs/GameServer -- [--port 5080] [--root <repo>] [--cdn <dir>] [--api-key <key>] [--deprecated-key <key>]... [--quiet]
// Prints the URL it listens on, then runs until killed.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            Server server = new Server();
            int port = 0;
            string root = null, apiKey = null;
            bool quiet = false;
            for (int i = 0; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--port": port = int.Parse(value); i++; break;
                    case "--root": root = value; i++; break;
                    case "--cdn": server.CdnRoot = value; i++; break;
                    case "--api-key": apiKey = value; i++; break;
                    case "--deprecated-key": server.DeprecatedApiKeys.Add(value); i++; break;
                    case "--quiet": quiet = true; break;
                    default:
                        Console.Error.WriteLine("unknown argument " + args[i] + "; use --port N --root DIR --cdn DIR --api-key KEY --deprecated-key KEY --quiet");
                        return 2;
                }
            }
            if (root != null) server.Configure(root);
            if (apiKey != null) server.ApiKey = apiKey;
            if (!quiet) server.Log = line => Console.WriteLine(line);
            server.Start(port);
            Console.WriteLine("GameServer listening on " + server.Url + " (CDN " + (server.CdnRoot ?? "none") + ", "
                + server.Manifests.Count + " manifests)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
