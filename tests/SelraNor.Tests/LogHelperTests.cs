using System;
using System.IO;
using System.Threading;
using SelraNor.Helpers;
using Xunit;

namespace SelraNor.Tests
{
    public class LogHelperTests
    {
        // A folder standing where today's log file goes makes the write fail; once it is gone, the
        // next message and the one the failed write kept reach the file.
        [Fact]
        public void LoggingGoesOnAfterAFailedWrite()
        {
            string file = Path.Combine(Environment.CurrentDirectory, "Log", $"log_{DateTime.Now:yyyy-MM-dd}.txt");
            if (File.Exists(file)) File.Delete(file);
            Directory.CreateDirectory(file);

            LogHelper.WriteLine("first");
            Thread.Sleep(1000);
            Directory.Delete(file);
            LogHelper.WriteLine("second");

            string text = "";
            for (int i = 0; i < 50 && !text.Contains("second"); i++)
            {
                Thread.Sleep(100);
                try { text = File.Exists(file) ? File.ReadAllText(file) : ""; } catch (IOException) { }
            }
            Assert.Contains("first", text);
            Assert.Contains("second", text);
        }
    }
}
