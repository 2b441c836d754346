/*
 * Round-trips ApplicationSetting and ConnectionSetting through JSON files in a fresh temporary
 * folder. It also checks that a truncated or null document makes Load throw while keeping the
 * language the object already held. Dispose deletes the folder and everything in it.
 */
using System;
using System.IO;
using System.IO.Ports;
using PokayokeToolsSettings.Connection.Enum;
using PokayokeToolsSettings.Setting;
using Xunit;

namespace PokayokeToolsSettings.Tests
{
    /// <summary>
    /// The settings files: MainWindow reads the language from general_setting.json at start and
    /// writes it back on close.
    /// </summary>
    public sealed class SettingTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own folder.
        /// </summary>
        private readonly DirectoryInfo folder = Directory.CreateTempSubdirectory("pokayoke");

        public void Dispose() => folder.Delete(true);

        [Fact]
        public void LanguageSurvivesSaveAndLoad()
        {
            var path = Path.Combine(folder.FullName, "general_setting.json");
            new ApplicationSetting { LanguageCode = "ja-JP" }.Save(path);

            var loaded = new ApplicationSetting();
            loaded.Load(path);

            Assert.Equal("ja-JP", loaded.LanguageCode);
        }

        /// <summary>
        /// The first content stops mid-object. The second is valid JSON that holds no object. Both
        /// must fail without resetting LanguageCode.
        /// </summary>
        [Theory]
        [InlineData("{ \"language\": ")]
        [InlineData("null")]
        public void BrokenFileThrowsAndKeepsLanguage(string content)
        {
            var path = Path.Combine(folder.FullName, "general_setting.json");
            File.WriteAllText(path, content);
            var setting = new ApplicationSetting { LanguageCode = "ja-JP" };

            Assert.ThrowsAny<Exception>(() => setting.Load(path));
            Assert.Equal("ja-JP", setting.LanguageCode);
        }

        [Fact]
        public void ConnectionSettingSurvivesSaveAndLoad()
        {
            var path = Path.Combine(folder.FullName, "connection_setting.json");
            var saved = new ConnectionSetting
            {
                Enabled = true,
                ConnectionType = ConnectionType.Ethernet,
                SerialPortName = "COM7",
                BaudRate = 19200,
                DataBits = 7,
                Parity = Parity.Even,
                StopBits = StopBits.Two,
                Handshake = Handshake.RequestToSend,
                IPAddress = "127.0.0.1",
                PortNumber = 10001,
            };
            saved.Save(path);

            var loaded = new ConnectionSetting();
            loaded.Load(path);

            // Comparing ToJson output covers every saved field at once. For an Ethernet setting,
            // ToString is expected as address:port.
            Assert.Equal(saved.ToJson(), loaded.ToJson());
            Assert.Equal("127.0.0.1:10001", loaded.ToString());
        }
    }
}
