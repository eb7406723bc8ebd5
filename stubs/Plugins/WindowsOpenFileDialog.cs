// Stand-in for the Windows open-file dialog (comdlg32 GetOpenFileName): returns the file named by the UNITY_QR_FILE setting.
using System;

public class OpenFileName
{
    public string filter;
    public string title;
    public string file;
}

public static class Comdlg32
{
    public static bool GetOpenFileName(OpenFileName ofn)
    {
        string path = Environment.GetEnvironmentVariable("UNITY_QR_FILE");
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }

        ofn.file = path;
        return true;
    }
}
