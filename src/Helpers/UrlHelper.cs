/*
 * Hands a URL or path to the operating system shell and silently ignores any exception from
 * Process.Start.
 */
using System;
using System.Diagnostics;

namespace SelraNor.Helpers
{
    public static class UrlHelper
    {
        public static void OpenUrl(string Url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(Url) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }
    }
}
