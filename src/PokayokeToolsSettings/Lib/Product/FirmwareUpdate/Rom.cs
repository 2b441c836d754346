namespace PokayokeToolsSettings.Lib.Product.FirmwareUpdate
{
    /// <summary>
    /// アップデートファイル内のROMイメージ1つと、その期待されるハッシュ値を保持します。
    /// </summary>
    public class Rom
    {
        private readonly string hash;

        /// <summary>
        /// 書き込み先の識別子（maps の3列目: "slave" または "master"）
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// ROMイメージのバイナリ
        /// </summary>
        public byte[] Source { get; }

        /// <summary>
        /// Romを作成します。
        /// </summary>
        /// <param name="identifier">書き込み先の識別子（maps の3列目）</param>
        /// <param name="description">maps の2列目。このツールは参照しません。</param>
        /// <param name="source">ROMイメージのバイナリ</param>
        /// <param name="hash">.hash に記載されたSHA-256（小文字16進）</param>
        public Rom(string identifier, string description, byte[] source, string hash)
        {
            Identifier = identifier;
            Source = source;
            this.hash = hash;
        }

        /// <summary>
        /// ROMイメージのSHA-256が.hashの値と一致するか確認します。
        /// </summary>
        /// <returns>一致する場合はtrue</returns>
        public bool IsValid() => UpdateUtil.GetSHA256HashString(Source) == hash;
    }
}
