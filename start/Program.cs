// The start's entry point: boots the game like the Unity player and reads the player's commands, one a line, from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace GameStart
{
    public static class Program
    {
        /// <summary>
        /// Returns 2 if the arguments fail to parse and 0 once the host quits or input ends. In
        /// between it runs each input line through the host and prints any non-empty reply.
        /// </summary>
        public static int Main(string[] args)
        {
            HostOptions options;
            try
            {
                options = HostOptions.Parse(args);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }

            GameHost host = GameHost.Boot(options);
            // With piped input, each command is echoed with "> " so the output shows what ran.
            bool echo = Console.IsInputRedirected;
            Console.WriteLine("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " is up (type help)");

            // Input comes on another thread, so that frames keep running while the player thinks.
            BlockingCollection<string> lines = new BlockingCollection<string>();
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                // Marks the end of input so the main loop can stop once every queued line has been
                // taken.
                lines.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            while (!host.HasQuit)
            {
                string line;
                // In Fast mode the loop waits for a line and never ticks. Otherwise it waits at
                // most 15 ms, then runs one frame.
                if (lines.TryTake(out line, options.Fast ? Timeout.Infinite : 15))
                {
                    if (echo)
                    {
                        Console.WriteLine("> " + line);
                    }
                    string output = host.Execute(line);
                    if (output.Length > 0)
                    {
                        Console.WriteLine(output);
                    }
                }
                else if (lines.IsAddingCompleted)
                {
                    // This is reached only when the queue is empty and input has ended.
                    break;
                }
                else if (!options.Fast)
                {
                    host.Tick();
                }
            }
            return 0;
        }
    }
}
