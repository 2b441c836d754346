using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PokayokeToolsSettings.Properties;
using Xunit;

namespace PokayokeToolsSettings.Tests
{
    public class ResourcesTests
    {
        private static readonly CultureInfo[] Cultures = { new CultureInfo("en-US"), new CultureInfo("ja-JP") };

        /// <summary>
        /// Every key the program asks for has a Designer property, which reads that key for
        /// Resources.Culture.
        /// </summary>
        private static Dictionary<string, string> Texts(CultureInfo culture)
        {
            Resources.Culture = culture;
            try
            {
                return typeof(Resources).GetProperties(BindingFlags.Public | BindingFlags.Static)
                    .Where(p => p.PropertyType == typeof(string))
                    .ToDictionary(p => p.Name, p => (string)p.GetValue(null));
            }
            finally
            {
                Resources.Culture = null;
            }
        }

        private static int[] Placeholders(string text) =>
            Regex.Matches(text, @"\{(\d+)\}").Select(m => int.Parse(m.Groups[1].Value)).Distinct().OrderBy(i => i).ToArray();

        [Fact]
        public void EveryTextIsTranslatedWithTheSamePlaceholders()
        {
            var en = Texts(Cultures[0]);
            var ja = Texts(Cultures[1]);

            Assert.Equal(71, en.Count);
            foreach (var name in en.Keys)
            {
                Assert.False(string.IsNullOrEmpty(en[name]), name);
                Assert.False(string.IsNullOrEmpty(ja[name]), name);
                Assert.NotEqual(en[name], ja[name]);
                Assert.Equal(Placeholders(en[name]), Placeholders(ja[name]));
            }
        }

        /// <summary>
        /// The callers' string.Format arguments: a missing placeholder drops a value the user needs,
        /// and a placeholder in a text formatted without arguments throws.
        /// </summary>
        [Theory]
        [InlineData("S_WaitingReconnect", 2)]
        [InlineData("S_FirmwareUpdateConfirm", 2)]
        [InlineData("S_OperationModeIsNotCompatible", 2)]
        [InlineData("S_FirmwareUpdateError", 1)]
        [InlineData("S_FirmwareFileCorrupted", 0)]
        public void FormattedTextsCarryTheCallersPlaceholders(string key, int count)
        {
            foreach (var culture in Cultures)
            {
                Assert.Equal(Enumerable.Range(0, count).ToArray(), Placeholders(Resources.ResourceManager.GetString(key, culture)));
            }
        }

        /// <summary>
        /// What the version tab reads at start: the product name, version and copyright (a missing
        /// copyright crashes the window), and the licence list, where a line without a tab
        /// crashes the tab.
        /// </summary>
        [Fact]
        public void VersionTabFindsProductCopyrightAndLicences()
        {
            var assembly = typeof(Resources).Assembly;
            var info = FileVersionInfo.GetVersionInfo(assembly.Location);

            Assert.False(string.IsNullOrEmpty(info.ProductName));
            Assert.False(string.IsNullOrEmpty(info.ProductVersion));
            Assert.False(string.IsNullOrEmpty(assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright));
            using var reader = new StreamReader(assembly.GetManifestResourceStream("PokayokeToolsSettings.3rdparty_licenses.tsv"));
            var names = new List<string>();
            while (reader.Peek() > -1)
            {
                var cols = reader.ReadLine().Split('\t');
                Assert.True(cols.Length > 1 && cols[0].Trim() != "" && cols[1].Trim() != "", cols[0]);
                names.Add(cols[0].Trim());
            }
            Assert.Contains("Newtonsoft.Json", names);
        }

        /// <summary>
        /// The start's assembly resolver: a short name with no embedded copy falls through to normal
        /// probing.
        /// </summary>
        [Fact]
        public void AssemblyResolveOfAShortNameWithoutEmbeddedCopyFallsThrough()
        {
            var resolve = typeof(Program).GetMethod("OnResolveAssembly", BindingFlags.NonPublic | BindingFlags.Static);

            Assert.Null(resolve.Invoke(null, new object[] { null, new System.ResolveEventArgs("NoSuchAssembly") }));
        }
    }
}
