using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SelraNor.Models;
using SelraNor.Properties;

namespace SelraNor.Helpers
{
    /// <summary>
    /// Reads and writes AppConfig as appconfig.json in the current directory, beside config.ini.
    /// Each Load reads the file again, so callers always see the last Save.
    /// </summary>
    public static class ConfigHelper
    {
        private const string FileName = "appconfig.json";
        private static readonly object fileLock = new object();

        private static string FilePath => Path.Combine(Environment.CurrentDirectory, FileName);

        /// <summary>
        /// A missing or unreadable file gives the defaults: no printers, backup off. Shop name and
        /// address left blank in the file are taken from what the cloud registration saved.
        /// </summary>
        public static AppConfig Load()
        {
            AppConfig config = null;
            try
            {
                lock (fileLock)
                {
                    if (File.Exists(FilePath))
                        config = JsonConvert.DeserializeObject<AppConfig>(File.ReadAllText(FilePath));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception($"ConfigHelper.Load: {ex.Message}");
            }

            config = config ?? new AppConfig();
            config.Printers = config.Printers ?? new List<PrinterModel>();
            config.UserInput = config.UserInput ?? new UserInput();
            config.info = config.info ?? new ShopInfo();
            if (string.IsNullOrWhiteSpace(config.info.CyberName))
                config.info.CyberName = Settings.Default.CyberName;
            if (string.IsNullOrWhiteSpace(config.info.Address))
                config.info.Address = Settings.Default.Address;
            return config;
        }

        /// <summary>
        /// Overwrites the whole file; a failed write throws to the caller.
        /// </summary>
        public static void Save(AppConfig config)
        {
            var json = JsonConvert.SerializeObject(config, Formatting.Indented);
            lock (fileLock)
            {
                File.WriteAllText(FilePath, json);
            }
        }
    }
}
