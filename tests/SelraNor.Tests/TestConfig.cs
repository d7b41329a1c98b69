using System;
using System.IO;
using Xunit;

// Every test that reads config.ini shares the one in the working folder, so none run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelraNor.Tests
{
    /// <summary>Writes the config.ini that Data/Config.cs reads from the working folder.</summary>
    static class TestConfig
    {
        public static void Write(string text) =>
            File.WriteAllText(Path.Combine(Environment.CurrentDirectory, "config.ini"), text);
    }

    /// <summary>EF's configuration, named in App.config.</summary>
    public class TestDbConfiguration : System.Data.Entity.DbConfiguration
    {
    }
}
