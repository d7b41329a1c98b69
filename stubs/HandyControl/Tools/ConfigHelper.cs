// Stand-in for the HandyControl library, written for this project (not the library itself).
using System.Globalization;

namespace HandyControl.Tools
{
    /// <summary>Holds the language the controls use for formatting.</summary>
    public sealed class ConfigHelper
    {
        public static ConfigHelper Instance { get; } = new ConfigHelper();

        private ConfigHelper() { }

        /// <summary>Culture for the controls' text; the current culture until SetLang is called.</summary>
        internal CultureInfo Culture { get; private set; }

        /// <summary>Sets the controls' language, for example "en". An unknown name is ignored.</summary>
        public void SetLang(string lang)
        {
            try { Culture = CultureInfo.GetCultureInfo(lang); }
            catch (CultureNotFoundException) { }
        }
    }
}
