/*
 * Reads settings from config.ini in the process's current working directory using the IniParser
 * library. Every static getter constructs a new Config, which parses the whole file again, so
 * nothing is cached and edits on disk show up on the next call. The typed getters parse the raw
 * string and throw when the value is absent or not in the expected format.
 */
using System;
using System.IO;
using IniParser;
using IniParser.Model;

namespace SelraNor.Data
{
    class Config
    {
        private string filePath;
        private string fileName = "config.ini";
        private FileIniDataParser parser;
        private IniData data;
        public IniData Data { get => data;}

        public Config()
        {
            // Environment.CurrentDirectory is the working directory, which need not be the
            // executable's folder, so launching from elsewhere changes which file is read.
            filePath = Path.Combine(Environment.CurrentDirectory, fileName);
            parser = new FileIniDataParser();
            data = parser.ReadFile(filePath);
        }

        public static string GetString(string category, string key)
        {
            var config = new Config();
            return config.Data[category][key];
        }

        public static int GetInt(string category, string key)
        {
            var config = new Config();
            string value = config.Data[category][key];
            // int.Parse throws ArgumentNullException for a missing value and FormatException for
            // text such as "12a".
            return int.Parse(value);
        }

        public static bool GetBool(string category, string key)
        {
            var config = new Config();
            string value = config.Data[category][key];
            return bool.Parse(value);
        }

        public static double GetDouble(string category, string key)
        {
            var config = new Config();
            string value = config.Data[category][key];
            // Parsing uses the current culture, so where the comma is the decimal separator "1.5"
            // can fail or be read as 15.
            return double.Parse(value);
        }

        public static decimal GetDecimal(string category, string key)
        {
            var config = new Config();
            string value = config.Data[category][key];
            return decimal.Parse(value);
        }

        public static ushort GetUshort(string category, string key)
        {
            var config = new Config();
            string value = config.Data[category][key];
            // Values outside 0 to 65535 throw OverflowException.
            return ushort.Parse(value);
        }
    }
}
