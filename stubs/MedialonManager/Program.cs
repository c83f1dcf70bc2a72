// Stand-in for Medialon Manager's OpenCap server (not the real product), written for the Alrotec project.
using System;
using System.IO;
using System.Threading;

namespace MedialonManager
{
    public static class Program
    {
        const string Usage = "usage: MedialonManager [groups.xml] [--tcp PORT] [--ws PORT]   (defaults: example.xml, 9255, 8765; 0 = any free port, -1 = off)";

        public static int Main(string[] args)
        {
            string file = null;
            int tcpPort = 9255, wsPort = 8765;
            for (int i = 0; i < args.Length; i++)
            {
                if ((args[i] == "--tcp" || args[i] == "--ws") && i + 1 < args.Length && int.TryParse(args[i + 1], out int port))
                {
                    if (args[i] == "--tcp") tcpPort = port; else wsPort = port;
                    i++;
                }
                else if (!args[i].StartsWith("-") && file == null)
                {
                    file = args[i];
                }
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
            }
            file ??= Path.Combine(AppContext.BaseDirectory, "example.xml");

            ManagerServer server;
            try
            {
                server = new ManagerServer(file);
                server.Start(tcpPort, wsPort);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine($"MedialonManager: {e.Message}");
                Console.Error.WriteLine(Usage);
                return 1;
            }
            Console.WriteLine($"Medialon Manager stand-in (not the real product): {file}");
            Console.WriteLine($"listening on 127.0.0.1 tcp {server.TcpPort}, websocket {server.WebSocketPort}");
            Console.WriteLine("console: set Var value | list | quit");

            var quit = new ManualResetEventSlim();
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; quit.Set(); };
            var console = new Thread(() => ReadConsole(server, quit)) { IsBackground = true };
            console.Start();
            quit.Wait();
            server.Stop();
            Console.WriteLine("stopped");
            return 0;
        }

        static void ReadConsole(ManagerServer server, ManualResetEventSlim quit)
        {
            string line;
            // At end of input (e.g. stdin from /dev/null) the console is no longer read; the server keeps running.
            while ((line = Console.ReadLine()) != null)
            {
                string[] parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                switch (parts[0].ToLowerInvariant())
                {
                    case "set" when parts.Length >= 2:
                        string value = parts.Length == 3 ? parts[2] : "";
                        if (!server.SetVariable(parts[1], value))
                            Console.WriteLine($"unknown variable {parts[1]}");
                        break;
                    case "list":
                        Console.Write(server.Describe());
                        break;
                    case "quit":
                    case "exit":
                        quit.Set();
                        return;
                    default:
                        Console.WriteLine("commands: set Var value | list | quit");
                        break;
                }
            }
        }
    }
}
