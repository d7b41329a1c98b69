// Stand-in for the HandyControl library, written for this project (not the library itself).
using System;
using System.Globalization;

namespace HandyControl.Tools.Extension
{
    /// <summary>Parsing of the text typed into the controls.</summary>
    internal static class TextParse
    {
        internal static CultureInfo Culture => ConfigHelper.Instance.Culture ?? CultureInfo.CurrentCulture;

        private static readonly string[] TimeFormats = { "H:mm", "H:mm:ss", "h:mm tt", "h:mm:ss tt" };

        /// <summary>Reads a time of day such as "8:30", "08:30:15" or "8:30 PM".</summary>
        internal static bool TryParseTime(string text, out TimeSpan time)
        {
            bool ok = DateTime.TryParseExact(text?.Trim(), TimeFormats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out DateTime parsed);
            time = ok ? parsed.TimeOfDay : TimeSpan.Zero;
            return ok;
        }
    }
}
