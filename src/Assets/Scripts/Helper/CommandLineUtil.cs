using System;

public static class CommandLineUtil
{
    // Value that follows the named argument on the command line (e.g. "-token X"), or null.
    public static string GetArg(string name)
    {
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i] == name)
            {
                return args[i + 1];
            }
        }

        return null;
    }
}
