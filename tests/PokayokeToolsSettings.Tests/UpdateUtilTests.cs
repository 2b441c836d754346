/*
 * Writes .hrom zip archives from an entry dictionary to temporary files and parses them with
 * UpdateUtil.ParseToRomContainer. A well-formed archive yields product, version and ROMs in map
 * order. A bad hash, a missing version or a short map line is refused with FileFormatException. An
 * encrypted archive fails in the zip reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using PokayokeToolsSettings.Lib.Product.FirmwareUpdate;
using Xunit;

namespace PokayokeToolsSettings.Tests
{
    /// <summary>
    /// The firmware tab's input: UpdatePane reads the chosen .hrom with UpdateUtil.ParseToRomContainer
    /// and the key Util finds for "num.lib" (none is shipped).
    /// </summary>
    public class UpdateUtilTests
    {
        /// <summary>
        /// 300 bytes counting 0 to 255 and wrapping back to 0, giving a binary image rather than
        /// text.
        /// </summary>
        private static readonly byte[] Slave = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
        private static readonly byte[] Master = Encoding.ASCII.GetBytes("master image");

        private static string Sha256(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

        /// <summary>
        /// Each map line holds file, description and identifier separated by tabs. Each hash line
        /// pairs a file name with the lowercase hex SHA-256 of its bytes, so the unaltered entries
        /// pass IsValid.
        /// </summary>
        private static Dictionary<string, byte[]> Entries() => new Dictionary<string, byte[]>
        {
            ["product"] = Encoding.UTF8.GetBytes("TW-870R\n"),
            ["version"] = Encoding.UTF8.GetBytes("1.10\n"),
            ["maps"] = Encoding.UTF8.GetBytes("slave.bin\tslave image\tslave\r\nmaster.bin\tmaster image\tmaster\r\n"),
            [".hash"] = Encoding.UTF8.GetBytes($"slave.bin\t{Sha256(Slave)}\nmaster.bin\t{Sha256(Master)}\n"),
            ["slave.bin"] = Slave,
            ["master.bin"] = Master,
        };

        private static RomContainer Parse(Dictionary<string, byte[]> entries, string password = null)
        {
            // A random name keeps archives apart, and the finally deletes the file whether parsing
            // returns or throws.
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".hrom");
            try
            {
                using (var zip = new ZipOutputStream(File.Create(path)) { Password = password })
                {
                    foreach (var entry in entries)
                    {
                        zip.PutNextEntry(new ZipEntry(entry.Key));
                        zip.Write(entry.Value, 0, entry.Value.Length);
                    }
                }
                // The archive is reopened only after the zip writer is disposed, so the file is
                // complete when it is read.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return UpdateUtil.ParseToRomContainer(fs, Util.GetEmbeddedResourceStringByName("num.lib"));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HromWithoutPasswordBecomesContainer()
        {
            var container = Parse(Entries());

            Assert.Equal("TW-870R", container.Product);
            Assert.Equal("1.10", container.Version);
            Assert.Equal(new[] { "slave", "master" }, container.Roms.Select(rom => rom.Identifier));
            Assert.Equal(Slave, container.Roms[0].Source);
            Assert.Equal(Master, container.Roms[1].Source);
            Assert.All(container.Roms, rom => Assert.True(rom.IsValid()));
        }

        /// <summary>
        /// The three cases are hashes that match neither image, no version entry, and a slave map
        /// line with only two fields.
        /// </summary>
        [Theory]
        [InlineData(".hash", "slave.bin\t0000\nmaster.bin\t0000\n")]
        [InlineData("version", null)]
        [InlineData("maps", "slave.bin\tslave\nmaster.bin\tmaster image\tmaster\n")]
        public void BrokenHromIsRefused(string entry, string content)
        {
            var entries = Entries();
            if (content == null)
            {
                entries.Remove(entry);
            }
            else
            {
                entries[entry] = Encoding.UTF8.GetBytes(content);
            }

            Assert.Throws<FileFormatException>(() => Parse(entries));
        }

        [Fact]
        public void EncryptedHromThrowsWithoutKey()
        {
            // UpdatePane turns any exception from the parse into S_FirmwareFileCorrupted.
            Assert.Throws<ZipException>(() => Parse(Entries(), "secret"));
        }
    }
}
