// Stand-in for the InAppBrowser plug-in (in-app web view): OpenURL hands the address to the host, or to Application.OpenURL when no host handler is set.
using System;
using UnityEngine;

public static class InAppBrowser
{
    public class EdgeInsets
    {
        public int top;
        public int bottom;
        public int left;
        public int right;

        public EdgeInsets(int top, int bottom, int left, int right)
        {
            this.top = top;
            this.bottom = bottom;
            this.left = left;
            this.right = right;
        }
    }

    public class DisplayOptions
    {
        public EdgeInsets insets;
        public bool setLoadWithOverviewMode;
        public bool shouldStickToLandscape;
    }

    // Not part of the plug-in: the host's receiver for the addresses the game opens in the in-app browser.
    public static Action<string> OpenURLHandler;

    public static void OpenURL(string url, DisplayOptions displayOptions)
    {
        if (OpenURLHandler != null)
        {
            OpenURLHandler(url);
            return;
        }
        Application.OpenURL(url);
    }

    public static void ClearCache()
    {
    }

    public static void CloseBrowser()
    {
    }
}
