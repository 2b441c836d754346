using System.Collections.Generic;

namespace PokayokeToolsSettings.Lib.Product.FirmwareUpdate
{
    /// <summary>
    /// アップデートファイル1つ分の製品名、バージョンとROMイメージを保持します。
    /// </summary>
    public class RomContainer
    {
        /// <summary>
        /// 対象製品名（product エントリ）
        /// </summary>
        public string Product { get; }

        /// <summary>
        /// ファームウェアのバージョン（version エントリ）
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// 書き込むROMイメージ（maps の行順）
        /// </summary>
        public List<Rom> Roms { get; }

        /// <summary>
        /// RomContainerを作成します。
        /// </summary>
        /// <param name="product">対象製品名</param>
        /// <param name="version">ファームウェアのバージョン</param>
        /// <param name="usedVersion">.version エントリの値（無い場合は "0"）。このツールは参照しません。</param>
        public RomContainer(string product, string version, string usedVersion)
        {
            Product = product;
            Version = version;
            Roms = new List<Rom>();
        }
    }
}
