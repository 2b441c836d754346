/*
 * Turns a firmware update zip, optionally password-protected, into a RomContainer. Every file
 * entry is read into a name-to-bytes dictionary and the required entries are checked. The
 * tab-separated "maps" and ".hash" listings are then parsed, and one Rom is built per maps row.
 * Each Rom is paired with its hash row and must pass its own validity check before it is added.
 * Any missing entry, malformed row or failed check aborts with an exception, and no partial
 * container is returned.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PokayokeToolsSettings.Lib.Product.FirmwareUpdate
{
    /// <summary>
    /// 内蔵Flashへのアップデートをサポートする、アップデートファイルの操作に関する機能を提供します。
    /// </summary>
    public static class UpdateUtil
    {

        /// <summary>
        /// アップデートZipファイルのパスを指定して、RomContainerを作成します。
        /// </summary>
        /// <param name="stream">アップデートZipファイルのストリーム</param>
        /// <param name="key">アップデートZipファイルのキー</param>
        /// <returns>作成したRomContainer</returns>
        public static RomContainer ParseToRomContainer(FileStream stream, string key)
        {
            var zipEntryDictionary = DecompressZipFileToDictionary(stream, key);
            // Names must match the dictionary keys exactly, so these entries must sit at the zip
            // root; ".version" is optional.
            var requiredFileList = new List<string> { "product", "version", "maps", ".hash" };

            foreach (var file in requiredFileList)
            {
                if (!zipEntryDictionary.ContainsKey(file))
                {
                    throw new FileFormatException($"The required file {file} was not found.");
                }
            }

            var maps = GetFieldsFromTsvFileBinary(zipEntryDictionary["maps"]);
            // Each maps row must have exactly three fields: field 0 names a zip entry, and fields
            // 2 and 1 go to the Rom constructor in that order.
            if (maps.Any(strings => strings.Length != 3))
            {
                throw new FileFormatException("Invalid maps file format.");
            }

            var hashes = GetFieldsFromTsvFileBinary(zipEntryDictionary[".hash"]);
            // Each .hash row must have exactly two fields: an entry name and its hash string.
            if (hashes.Any(strings => strings.Length != 2))
            {
                throw new FileFormatException("Invalid maps file format.");
            }

            RomContainer romContainer = null;

            var product = Encoding.UTF8.GetString(zipEntryDictionary["product"]).Trim();
            var version = Encoding.UTF8.GetString(zipEntryDictionary["version"]).Trim();
            if(zipEntryDictionary.ContainsKey(".version")) {
                var usedVersion = Encoding.UTF8.GetString(zipEntryDictionary[".version"]).Trim();
                romContainer = new RomContainer(product, version, usedVersion);
            }
            else
            {
                // Without a ".version" entry the third value defaults to "0".
                romContainer = new RomContainer(product, version, "0");
            }
            


            foreach (var mapString in maps)
            {
                // Takes the first .hash row whose name equals the maps name, so a later duplicate
                // row is ignored.
                var hash = (hashes.FirstOrDefault(hashRow => hashRow[0] == mapString[0]) ?? throw new FileFormatException($"{mapString[0]} file hash value was not found."))[1];
                // Indexing the dictionary throws KeyNotFoundException if maps names an entry that
                // is not in the zip.
                var rom = new Rom(mapString[2], mapString[1], zipEntryDictionary[mapString[0]], hash);
                if (!rom.IsValid())
                {
                    throw new FileFormatException($"{mapString[0]} file hash value was not matched.");
                }

                romContainer.Roms.Add(rom);
            }

            return romContainer;
        }

        /// <summary>
        /// zipファイルをバイナリにして、<see cref="Dictionary{TKey,TValue}"/>に入れて返します。
        /// </summary>
        /// <param name="fileStream">zipファイルのストリーム</param>
        /// <param name="zipPass">zipを解凍するためのパスワード</param>
        /// <returns>エントリ名とバイナリの辞書</returns>
        private static Dictionary<string, byte[]> DecompressZipFileToDictionary(FileStream fileStream,
            string zipPass = "")
        {
            var zipDictionary = new Dictionary<string, byte[]>();
            

            using (var zipFile = new ZipFile(fileStream))
            {
                // A null or empty key leaves the archive unlocked; any other key is set as the
                // password before entries are read.
                if (!string.IsNullOrEmpty(zipPass))
                {
                    zipFile.Password = zipPass;
                }

                // Directory entries are skipped. Names keep their folder path, so "sub/a" never
                // matches "a", and a repeated name makes Add throw.
                foreach (ZipEntry entry in zipFile)
                {
                    if (entry.IsFile)
                    {
                        var fileName = entry.Name;

                        using (var inputStream = zipFile.GetInputStream(entry))
                        {
                            using (var outStream = new MemoryStream())
                            {
                                inputStream.CopyTo(outStream);
                                zipDictionary.Add(fileName, outStream.ToArray());
                            }
                        }
                    }
                }
            }

            return zipDictionary;
        }
        /// <summary>
        /// Splits text into rows of tab-separated fields after removing CRs: "a\tb\r\nc\td\n" gives
        /// [["a","b"],["c","d"]]. An empty file yields a single row [""] with one field.
        /// </summary>
        private static List<string[]> GetFieldsFromTsvFileBinary(byte[] binary)
            => Encoding.UTF8.GetString(binary).Trim().Replace("\r", "").Split('\n')
                .Select(str => str.Trim().Split('\t')).ToList();

        internal static string GetSHA256HashString(byte[] binary)
        {
            using (var sha256 = new SHA256CryptoServiceProvider())
            {
                // Hashes the whole buffer and returns lowercase hex.
                return BinaryToString(sha256.ComputeHash(binary));
            }
        }

        private static string BinaryToString(byte[] bytes)
        {
            var result = new StringBuilder();
            foreach (var singleByte in bytes)
            {
                // Each byte becomes two lowercase hex digits (0x0A gives "0a"), so a SHA-256
                // digest becomes 64 characters.
                result.Append(singleByte.ToString("x2"));
            }

            return result.ToString();
        }
    }
}
