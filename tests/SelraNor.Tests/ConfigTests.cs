/*
 * Tests that Config reads typed values from the config.ini that TestConfig writes, and how it
 * behaves when a key is missing.
 */
using System;
using SelraNor.Data;
using Xunit;

namespace SelraNor.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void ReadsTypedValuesFromConfigIniInTheWorkingFolder()
        {
            TestConfig.Write("[Database]\nServer=localhost\n[Connection]\nPort=5000\n");

            Assert.Equal("localhost", Config.GetString("Database", "Server"));
            Assert.Equal(5000, Config.GetInt("Connection", "Port"));
        }

        [Fact]
        public void MissingKeyThrowsForANumber()
        {
            TestConfig.Write("[Connection]\nPort=5000\n");

            Assert.Null(Config.GetString("Connection", "Host"));
            // A missing key gives null as a string, and GetInt turns that null into an
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => Config.GetInt("Connection", "Host"));
        }
    }
}
