// A player at the keyboard: the server stand-in on this machine, and the start driven by the same commands a player types.
using System;
using System.IO;
using GameStart;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each Play owns a fresh prefs file. The assembly runs tests one at a time because they share the
/// server port, PlayerPrefs and the UNITY_QR_FILE variable.
/// </summary>
public sealed class Play : IDisposable
{
    public readonly GameServer Server;
    public readonly GameHost Host;
    /// <summary>
    /// A unique name per Play keeps one test's kept token out of the next.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");

    public Play(params string[] args)
    {
        Server = GameServer.Start();
        HostOptions options = HostOptions.Parse(args);
        options.PlayerPrefsPath = prefs;
        options.Fast = true;
        Host = GameHost.Boot(options);
        Do("pref LOCALHOST 1");
    }

    public string Do(string command)
    {
        return Host.Execute(command);
    }

    // The store login, as the player goes through it: the button, the browser, back in the game.
    public string SignIn()
    {
        Do("press LoginController.SignInSSO");
        Do("wait");
        Do("follow");
        return Do("wait");
    }

    public void Dispose()
    {
        Server.Dispose();
        File.Delete(prefs);
    }
}
