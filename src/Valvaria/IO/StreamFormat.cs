/*
 * Describes a byte framing: start bytes, end bytes, a payload length, a count of trailing bytes
 * after the end, and an optional separator between start and payload. Fixed-length constructors
 * set IsFixed and count the payload in Length; the others make variable formats with a 1000-byte
 * payload cap, with or without a separator. String overloads convert through ASCII, so non-ASCII
 * characters become '?'. Is compares two formats by content, and ToString renders start plus end
 * bytes with control characters shown by name.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Valvaria.IO
{
    /// <summary>
    /// Immutable after construction except through the obsolete separator setter.
    /// </summary>
    public class StreamFormat : IStreamFormat
    {
        /// <summary>
        /// Names of ASCII codes 0 to 31, indexed by code; ToString looks control characters up
        /// here.
        /// </summary>
        private static readonly string[] AsciiControlWords = {
                "NUL",
                "SOH",
                "STX",
                "ETX",
                "EOT",
                "ENQ",
                "ACK",
                "BEL",
                "BS",
                "HT",
                "LF",
                "VT",
                "NP",
                "CR",
                "SO",
                "SI",
                "DLE",
                "DC1",
                "DC2",
                "DC3",
                "DC4",
                "NAK",
                "SYN",
                "ETB",
                "CAN",
                "EM",
                "SUB",
                "ESC",
                "FS",
                "GS",
                "RS",
                "US",
            };

        /// <summary>
        /// Matches one control character at a time, covering codes 0 to 31 and 127 to 159.
        /// </summary>
        private static Regex ControlWordsReplacePattern = new Regex(@"\p{Cc}", RegexOptions.Compiled);

        /// <summary>
        /// 既定値の最大ペイロード長です。
        /// </summary>
        /// <remarks>
        /// StartByte, EndByteを静的に固定して使うには、
        /// ペイロードの文字列数も静的に固定しださい。
        /// ペイロードが不定長だった場合は、
        /// ファイル名やYYYYMMDD_HHmmssなどに付与するようにしてください。
        /// </remarks>
        public const int DefaultMaxPayloadLength = 1000;

        /// <summary>
        /// 開始文字列としてのバイト配列を取得します
        /// </summary>
        public byte[] StartBytes { get; }
        /// <summary>
        /// 終了文字列としてのバイト配列を取得します
        /// </summary>
        public byte[] EndBytes { get; }
        /// <summary>
        /// ペイロードのバイト数を取得します
        /// </summary>
        public int PayloadLength { get; }
        /// <summary>
        /// 終了文字列の終端スペース文字数(ゼロ文字...'\0'含む)を取得します
        /// </summary>
        public int AfterEndBytesLength { get; }

        /// <summary>
        /// フォーマットのトータルバイト長を取得します
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// 固定長指定かどうかを取得します
        /// </summary>
        public bool IsFixed { get; }

        /// <summary>
        /// 開始文字列とペイロードの区切り文字を利用するかどうかを取得します
        /// </summary>
        public bool UseSeparatorBetweenStartBytesAndPayload { get; private set; }
        /// <summary>
        /// 開始文字列とペイロードの区切り文字のバイト列を取得します
        /// </summary>
        public byte[] SeparatorBetweenStartBytesAndPayload { get; private set; }

        /// <summary>
        /// <paramref name="startBytes"/>と<paramref name="endBytes"/>を使って
        /// TLV形式のStreamFormatを作成します。
        /// </summary>
        /// <param name="startBytes">フォーマットの開始文字列</param>
        /// <param name="endBytes">フォーマットの終了文字列</param>
        /// <param name="payloadLength">ペイロード長</param>
        /// <param name="afterEndBytesLength">終了文字列の終端スペース文字長(ゼロ文字...'\0'含む)</param>
        /// <param name="isFixed">固定値かどうか</param>
        /// <param name="useSeparatorBetweenStartBytesAndPayload">開始文字列とペイロードの間で区切り文字を利用するかどうか</param>
        /// <param name="separatorBetweenStartBytesAndPayload">開始文字列とペイロードの間で利用する区切り文字</param>
        private StreamFormat(byte[] startBytes, byte[] endBytes, int payloadLength, int afterEndBytesLength, bool isFixed, bool useSeparatorBetweenStartBytesAndPayload, byte[] separatorBetweenStartBytesAndPayload)
        {
            // Every public constructor ends here: the fixed ones pass isFixed true with an empty
            // separator, the others pass isFixed false with a payload length of 1000; the
            // two-string overload passes 0 as the trailing count.
            StartBytes = startBytes;
            EndBytes = endBytes;
            PayloadLength = payloadLength;
            AfterEndBytesLength = afterEndBytesLength;
            IsFixed = isFixed;
            // Payload counts only for fixed formats: start 1 byte, end 2, payload 10 and trailing
            // 1 give 14 when fixed and 4 when not.
            Length = StartBytes.Length + EndBytes.Length + (IsFixed ? PayloadLength : 0) + AfterEndBytesLength;
            UseSeparatorBetweenStartBytesAndPayload = useSeparatorBetweenStartBytesAndPayload;
            // Separator bytes are not part of Length.
            SeparatorBetweenStartBytesAndPayload = separatorBetweenStartBytesAndPayload;
        }

        /// <summary>
        /// <paramref name="startBytes"/>と<paramref name="endBytes"/>を使って
        /// TLV固定長形式のStreamFormatを作成します。
        /// </summary>
        /// <param name="startBytes">フォーマットの開始文字列</param>
        /// <param name="endBytes">フォーマットの終了文字列</param>
        /// <param name="payloadLength">ペイロード長</param>
        /// <param name="afterEndBytesLength">終了文字列の終端スペース文字長(ゼロ文字...'\0'含む)</param>
        public StreamFormat(byte[] startBytes, byte[] endBytes, int payloadLength, int afterEndBytesLength)
            : this(startBytes, endBytes,payloadLength, afterEndBytesLength, true,
                  false, new byte[0])
        { }
        ///<inheritdoc cref="StreamFormat(byte[], byte[], int, int)"/>
        public StreamFormat(string startBytes, string endBytes, int payloadLength, int afterEndBytesLength)
            : this(Encoding.ASCII.GetBytes(startBytes), Encoding.ASCII.GetBytes(endBytes), payloadLength, afterEndBytesLength)
        { }
        ///<inheritdoc cref="StreamFormat(byte[], byte[], int, int)"/>
        public StreamFormat(string startBytes, byte[] endBytes, int payloadLength, int afterEndBytesLength)
            : this(Encoding.ASCII.GetBytes(startBytes), endBytes, payloadLength, afterEndBytesLength)
        { }
        /// <summary>
        /// <paramref name="startBytes"/>と<paramref name="endBytes"/>を使って
        /// TLV形式のStreamFormatを作成します。
        /// </summary>
        /// <param name="startBytes">フォーマットの開始文字列</param>
        /// <param name="endBytes">フォーマットの終了文字列</param>
        /// <param name="useSeparatorBetweenStartBytesAndPayload">開始文字列とペイロードの間で区切り文字を利用するかどうか</param>
        /// <param name="separatorBetweenStartBytesAndPayload">開始文字列とペイロードの間で利用する区切り文字</param>
        private StreamFormat(byte[] startBytes, byte[] endBytes, int maxPayloadLength, int afterEndBytesLength, bool useSeparatorBetweenStartBytesAndPayload, byte[] separatorBetweenStartBytesAndPayload)
            : this(startBytes, endBytes, maxPayloadLength, afterEndBytesLength, false, useSeparatorBetweenStartBytesAndPayload, separatorBetweenStartBytesAndPayload)
        { }


        /// <summary>
        /// <paramref name="startBytes"/>と<paramref name="endBytes"/>を使って
        /// OneShot形式のStreamFormatを作成します。
        /// </summary>
        /// <param name="startBytes">フォーマットの開始文字列</param>
        /// <param name="endBytes">フォーマットの終了文字列</param>
        /// <param name="afterEndBytesLength">終了文字列の終端スペース文字長(ゼロ文字...'\0'含む)</param>
        public StreamFormat(byte[] startBytes, byte[] endBytes, int afterEndBytesLength = 0)
            : this(startBytes, endBytes, DefaultMaxPayloadLength, afterEndBytesLength,
                  false, new byte[0])
        { }
        /// <summary>
        /// <paramref name="startBytes"/>と<paramref name="endBytes"/>を使って
        /// OneShot形式のStreamFormatを作成します。
        /// </summary>
        /// <param name="startBytes">フォーマットの開始文字列</param>
        /// <param name="endBytes">フォーマットの終了文字列</param>
        public StreamFormat(string startBytes, string endBytes)
            : this(Encoding.ASCII.GetBytes(startBytes), Encoding.ASCII.GetBytes(endBytes), 0)
        { }

        ///<inheritdoc cref="StreamFormat(byte[], byte[], int)"/>
        public StreamFormat(string startBytes, byte[] endBytes)
            : this(Encoding.ASCII.GetBytes(startBytes), endBytes, 0)
        { }

        ///<inheritdoc cref="StreamFormat(byte[], byte[], int, int)"/>
        public StreamFormat(string startBytes, string endBytes, int afterEndBytesLength)
            : this(Encoding.ASCII.GetBytes(startBytes), Encoding.ASCII.GetBytes(endBytes), afterEndBytesLength)
        { }

        /// <summary>
        /// <paramref name="startBytes"/>と<paramref name="endBytes"/>を使って
        /// TLV形式のStreamFormatを作成します。
        /// </summary>
        /// <param name="startBytes">フォーマットの開始文字列</param>
        /// <param name="endBytes">フォーマットの終了文字列</param>
        /// <param name="separatorBytes">開始文字列とペイロードの間で利用する区切り文字</param>
        /// <param name="afterEndBytesLength">終了文字列の終端スペース文字長(ゼロ文字...'\0'含む)</param>
        public StreamFormat(byte[] startBytes, byte[] endBytes, byte[] separatorBytes, int afterEndBytesLength = 0)
            : this(startBytes, endBytes, DefaultMaxPayloadLength, afterEndBytesLength,
                  true, separatorBytes)
        { }
        ///<inheritdoc cref="StreamFormat(byte[], byte[], byte[], int)"/>
        public StreamFormat(string startBytes, string endBytes, string separatorBytes, int afterEndBytesLength = 0)
            : this(Encoding.ASCII.GetBytes(startBytes), Encoding.ASCII.GetBytes(endBytes), Encoding.ASCII.GetBytes(separatorBytes), afterEndBytesLength)
        { }


        /// <summary>
        /// StreamFormatインスタンスが等価かどうか比較する
        /// </summary>
        /// <param name="diffFormat">比較対象のインスタンス</param>
        /// <returns>等価な場合はTrue, 異なる場合はFalse</returns>
        public bool Is(StreamFormat diffFormat)
        {
            // The same instance is equal at once; otherwise every field is compared, and
            // diffFormat must not be null.
            if (this == diffFormat)
            {
                return true;
            }
            else if (
                IsFixed == diffFormat.IsFixed &&
                UseSeparatorBetweenStartBytesAndPayload == diffFormat.UseSeparatorBetweenStartBytesAndPayload &&
                PayloadLength == diffFormat.PayloadLength &&
                AfterEndBytesLength == diffFormat.AfterEndBytesLength &&
                StartBytes.SequenceEqual(diffFormat.StartBytes) &&
                EndBytes.SequenceEqual(diffFormat.EndBytes) &&
                SeparatorBetweenStartBytesAndPayload.SequenceEqual(diffFormat.SeparatorBetweenStartBytesAndPayload)
                )
            {
                // Arrays compare by content, so two formats built from the same strings are equal
                // even though their arrays differ.
                return true;
            }
            return false;
        }



        /// <summary>
        /// The only member that changes an instance after construction; choosing the constructor is
        /// the intended way to set a separator.
        /// </summary>
        [Obsolete("このメソッドの使用は非推奨です。コンストラクタによる分岐の使用を検討してください")]
        public bool SetUseSeparatorBetweenStartBytesAndPayload(bool newFlagValue, byte[] separatorValue)
        {
            // Fixed formats keep their separator settings; the call is refused and reports false.
            if (IsFixed)
            {
                return false;
            }
            // Turning the separator on needs bytes; null is refused with false and nothing
            // changes.
            if (newFlagValue && separatorValue == null)
            {
                return false;
            }

            // Length is not recomputed, and the caller's array is stored as is.
            UseSeparatorBetweenStartBytesAndPayload = newFlagValue;
            if (newFlagValue)
            {
                SeparatorBetweenStartBytesAndPayload = separatorValue;
            }
            else
            {
                // Turning it off stores an empty array, never null, so Is can still compare
                // separators with SequenceEqual.
                SeparatorBetweenStartBytesAndPayload = new byte[0];
            }
            return true;
        }

        /// <summary>
        /// StreamFormatを文字列化した値を取得します。
        /// </summary>
        /// <returns>StreamFormatを文字列化した値</returns>
        public override string ToString()
        {
            // Only start and end bytes are rendered; payload length, trailing count and separator
            // are left out.
            return ControlWordsReplacePattern.Replace(
                    Encoding.ASCII.GetString(StartBytes) + Encoding.ASCII.GetString(EndBytes),
                    (str) => {
                        // e.g. start 0x02 and end 0x03 render as <STX><ETX>, and a 0x7F byte, past
                        // the 32 names, renders as <7F>.
                        int ascii = str.Value[0];
                        // The bound check keeps the lookup within codes 0 to 31.
                        if (AsciiControlWords.Length > ascii)
                        {
                            return $"<{AsciiControlWords[ascii]}>";
                        }
                        // Reached only for code 127, since ASCII decoding turns bytes above 127
                        // into '?' before matching.
                        return $"<{(byte)str.Value[0]:X2}>";
                    });
        }
    }
}
