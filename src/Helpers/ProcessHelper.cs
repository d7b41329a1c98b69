/*
 * Ends every running process with the given name, waiting up to three seconds for each to exit,
 * and silently ignores any failure in lookup, kill or wait.
 */
using System.Diagnostics;

namespace SelraNor.Helpers
{
    public static class ProcessHelper
    {
        public static void KillProcess(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (var process in processes)
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit(3000);
                    }
                    catch { }
                }
            }
            catch { }
        }
    }
}
