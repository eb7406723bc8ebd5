// Stand-in for the game's server: the console program (settings --port / GAME_SERVER_PORT and --seed / GAME_SERVER_SEED).
using System;
using System.Threading;

public static class Program
{
    public static int Main(string[] args)
    {
        int port = GameServer.DefaultPort;
        string seedPath = null;

        string portSetting = Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
        string seedSetting = Environment.GetEnvironmentVariable("GAME_SERVER_SEED");
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == "--port")
            {
                portSetting = args[i + 1];
            }
            else if (args[i] == "--seed")
            {
                seedSetting = args[i + 1];
            }
        }
        if (!string.IsNullOrEmpty(portSetting) && !int.TryParse(portSetting, out port))
        {
            Console.Error.WriteLine("Bad port: " + portSetting);
            return 2;
        }
        if (!string.IsNullOrEmpty(seedSetting))
        {
            seedPath = seedSetting;
        }

        using (GameServer server = GameServer.Start(port, seedPath))
        {
            server.Log = Console.Out;
            Console.WriteLine("Game server stand-in listening on " + server.BaseUrl + " (127.0.0.1:" + port + "), seed " + (seedPath ?? GameServer.DefaultSeedPath()));
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.Wait();
        }
        return 0;
    }
}
