using System;
using System.IO;
using Ace.Api.Services;
using Plugin.Settings;
using Xunit;

namespace Ace.Tests
{
    // The settings the app keeps (Display OCV, the signed-in pin) through the settings stand-in's file (ACE_SETTINGS).
    public sealed class SettingsServiceTests : IDisposable
    {
        readonly string _path = Path.Combine(Path.GetTempPath(), $"ace-settings-{Guid.NewGuid()}.json");

        public SettingsServiceTests()
        {
            Environment.SetEnvironmentVariable("ACE_SETTINGS", _path);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ACE_SETTINGS", null);
            File.Delete(_path);
        }

        [Fact]
        public void DisplayOcvAndPinCode_HaveDefaults_AndAreKeptInTheFile()
        {
            var settings = new SettingsService(CrossSettings.Current);
            Assert.True(settings.DisplayOCV);
            Assert.Equal("", settings.PinCode);

            settings.DisplayOCV = false;
            settings.PinCode = "1234";

            var again = new SettingsService(CrossSettings.Current);
            Assert.False(again.DisplayOCV);
            Assert.Equal("1234", again.PinCode);
            Assert.Contains("display_ocv", File.ReadAllText(_path));

            settings.PinCode = null; // change customer
            Assert.Equal("", again.PinCode);
        }
    }
}
