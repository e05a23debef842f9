/*
 * Passes the first argument, if any, through rundll32 to dfshim.dll's ShOpenVerbApplication, which
 * opens it as a ClickOnce application.
 */
using System.Diagnostics;

namespace SBChromeStart
{
    class Launcher
    {
        public static void Launch(string[] args)
        {
            if (args.Length != 0)
            {
                string url = args[0];

                Process.Start("rundll32.exe", "dfshim.dll,ShOpenVerbApplication " + url);
            }
        }
    }
}
