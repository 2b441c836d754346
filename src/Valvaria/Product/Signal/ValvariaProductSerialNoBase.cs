/*
 * Holds the two-byte series and product codes that open a serial number, each also kept as a
 * string and as its ASCII bytes. It answers questions about a serial string from its first four
 * characters: characters 0-1 are the series code and 2-3 the product code. IsEnGuardSensorSerialNo
 * combines a series prefix check with a numeric range test on the product code.
 * CanChangeTransmissionCount compares the product code text alone with a list of updated codes.
 * Every derived field is built by an initializer that reads fields declared above it, so their
 * textual order matters.
 */
using System;
using System.Linq;
using System.Text;

namespace Valvaria.Product.Signal
{
    /// <summary>
    /// Series and product codes are kept as raw byte pairs, as strings and as ASCII bytes. Each
    /// string is the two bytes printed and joined: series bytes in decimal, so { 0x00, 0x02 }
    /// becomes "02", and product bytes as one hex digit each, so { 0x04, 0x0A } becomes "4A".
    /// </summary>
    public static class ValvariaProductSerialNoBase
    {
        /// <summary>
        /// 00:テスト用のASCIIコードでの大カテゴリ表現 もしくは 不正値
        /// </summary>
        public static readonly byte[] SeriesCodeTest = new byte[] { 0x00, 0x00 };
        /// <summary>
        /// Series strings use plain decimal, so {0x00, 0x00} gives "00". A series byte of 10 or
        /// more would print two digits and lengthen the code.
        /// </summary>
        public static readonly string SeriesCodeTestString = $"{Convert.ToInt32(SeriesCodeTest[0])}{Convert.ToInt32(SeriesCodeTest[1])}";
        /// <summary>
        /// The ASCII arrays hold one byte per character of the string, the form in which
        /// EnGuardSignalBase compares the code with frame bytes.
        /// </summary>
        public static readonly byte[] SeriesCodeAsciiTest = Encoding.ASCII.GetBytes(SeriesCodeTestString);
        /// <summary>
        /// 01:T800製品のASCIIコードでの大カテゴリ表現
        /// </summary>
        public static readonly byte[] SeriesCode800 = new byte[] { 0x00, 0x01 };

        public static readonly string SeriesCode800String = $"{Convert.ToInt32(SeriesCode800[0])}{Convert.ToInt32(SeriesCode800[1])}";

        public static readonly byte[] SeriesCodeAscii800 = Encoding.ASCII.GetBytes(SeriesCode800String);
        /// <summary>
        /// 02:EnGuard製品のASCIIコードでの大カテゴリ表現
        /// </summary>
        public static readonly byte[] SeriesCodeEnGuard = new byte[] { 0x00, 0x02 };
        /// <summary>
        /// 03:HRFSG01のASCIIコードでの大カテゴリ表現
        /// </summary>
        public static readonly byte[] SeriesCodeHRFSG01 = new byte[] { 0x00, 0x03 };

        /// <summary>
        /// 04:WCPLR16J-TW810-W-20※の大カテゴリ表現
        /// </summary>
        public static readonly byte[] SeriesCodeWCPLR16J = new byte[] { 0x00, 0x04 };

        public static readonly string SeriesCodeEnGuardString = $"{Convert.ToInt32(SeriesCodeEnGuard[0])}{Convert.ToInt32(SeriesCodeEnGuard[1])}";
        
        public static readonly string SeriesCodeHRFSG01String = $"{Convert.ToInt32(SeriesCodeHRFSG01[0])}{Convert.ToInt32(SeriesCodeHRFSG01[1])}";

        public static readonly string SeriesCodeWCPLR16JString = $"{Convert.ToInt32(SeriesCodeWCPLR16J[0])}{Convert.ToInt32(SeriesCodeWCPLR16J[1])}";

        /// <summary>
        /// EnGuardSignalBase.IsEnGuard compares frame bytes 4-5 with these two bytes, "02" as
        /// {0x30, 0x32}. This holds only while both series bytes stay below 10.
        /// </summary>
        public static readonly byte[] SeriesCodeAsciiEnGuard = Encoding.ASCII.GetBytes(SeriesCodeEnGuardString);

        public static readonly byte[] SeriesCodeAsciiHRFSG01 = Encoding.ASCII.GetBytes(SeriesCodeHRFSG01String);

        public static readonly byte[] SeriesCodeAsciiWCPLR16J = Encoding.ASCII.GetBytes(SeriesCodeWCPLR16JString);

        /// <summary>
        /// 01:TW800T のバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeTW800T = new byte[] { 0x00, 0x01 };
        /// <summary>
        /// 41:TW800T（2024年8月以降）のバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeTW800TUpdated2024 = new byte[] { 0x04, 0x01 };

        /// <summary>
        /// 04:HCP2402Tのバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeHCP2402T = new byte[] { 0x00, 0x04 };
        /// <summary>
        /// 44:HCP2402T（2024年8月以降）のバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeHCP2402TUpdated2024 = new byte[] { 0x04, 0x04 };

        /// <summary>
        /// 09:TW850Tのバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeTW850T = new byte[] { 0x00, 0x09 };
        /// <summary>
        /// 49:TW850T（2024年8月以降）のバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeTW850TUpdated2024 = new byte[] { 0x04, 0x09 };

        /// <summary>
        /// 0A:TW810T
        /// </summary>
        public static readonly byte[] ProductCodeTW810T = new byte[] { 0x00, 0x0A };
        /// <summary>
        /// 4A:TW810-W-20※（2024年8月以降）のバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeTW810TUpdated2024 = new byte[] { 0x04, 0x0A };
        /// <summary>
        /// 0B:TW820Tのバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeTW820T = new byte[] { 0x00, 0x0B };
        /// <summary>
        /// 4B:TW820T（2024年8月以降）のバイナリを返す
        /// </summary>
        public static readonly byte[] ProductCodeTW820TUpdated2024 = new byte[] { 0x04, 0x0B };

        /// <summary>
        /// Product strings use hex without padding, so 0x00 prints "0" and {0x00, 0x01} gives "01".
        /// Each byte must stay at or below 0x0F to keep the code two characters long.
        /// </summary>
        public static readonly string ProductCodeTW800TString = $"{Convert.ToInt32(ProductCodeTW800T[0]):X}{Convert.ToInt32(ProductCodeTW800T[1]):X}";
        public static readonly string ProductCodeTW800TUpdated2024String = $"{Convert.ToInt32(ProductCodeTW800TUpdated2024[0]):X}{Convert.ToInt32(ProductCodeTW800TUpdated2024[1]):X}";
        public static readonly string ProductCodeHCP2402TString = $"{Convert.ToInt32(ProductCodeHCP2402T[0]):X}{Convert.ToInt32(ProductCodeHCP2402T[1]):X}";
        public static readonly string ProductCodeHCP2402TUpdated2024String = $"{Convert.ToInt32(ProductCodeHCP2402TUpdated2024[0]):X}{Convert.ToInt32(ProductCodeHCP2402TUpdated2024[1]):X}";
        public static readonly string ProductCodeTW850TString = $"{Convert.ToInt32(ProductCodeTW850T[0]):X}{Convert.ToInt32(ProductCodeTW850T[1]):X}";
        public static readonly string ProductCodeTW850TUpdated2024String = $"{Convert.ToInt32(ProductCodeTW850TUpdated2024[0]):X}{Convert.ToInt32(ProductCodeTW850TUpdated2024[1]):X}";
        public static readonly string ProductCodeTW810TString = $"{Convert.ToInt32(ProductCodeTW810T[0]):X}{Convert.ToInt32(ProductCodeTW810T[1]):X}";
        public static readonly string ProductCodeTW810TUpdated2024String = $"{Convert.ToInt32(ProductCodeTW810TUpdated2024[0]):X}{Convert.ToInt32(ProductCodeTW810TUpdated2024[1]):X}";
        public static readonly string ProductCodeTW820TString = $"{Convert.ToInt32(ProductCodeTW820T[0]):X}{Convert.ToInt32(ProductCodeTW820T[1]):X}";
        public static readonly string ProductCodeTW820TUpdated2024String = $"{Convert.ToInt32(ProductCodeTW820TUpdated2024[0]):X}{Convert.ToInt32(ProductCodeTW820TUpdated2024[1]):X}";

        /// <summary>
        /// Each array here has two bytes, one per hex digit, so "4A" becomes {0x34, 0x41}.
        /// </summary>
        public static readonly byte[] ProductCodeTW800TAscii = Encoding.ASCII.GetBytes(ProductCodeTW800TString);
        public static readonly byte[] ProductCodeTW800TUpdated2024Ascii = Encoding.ASCII.GetBytes(ProductCodeTW800TUpdated2024String);
        public static readonly byte[] ProductCodeHCP2402TAscii = Encoding.ASCII.GetBytes(ProductCodeHCP2402TString);
        public static readonly byte[] ProductCodeHCP2402TUpdated2024Ascii = Encoding.ASCII.GetBytes(ProductCodeHCP2402TUpdated2024String);
        public static readonly byte[] ProductCodeTW850TAscii = Encoding.ASCII.GetBytes(ProductCodeTW850TString);
        public static readonly byte[] ProductCodeTW850TUpdated2024Ascii = Encoding.ASCII.GetBytes(ProductCodeTW850TUpdated2024String);
        public static readonly byte[] ProductCodeTW810TAscii = Encoding.ASCII.GetBytes(ProductCodeTW810TString);
        public static readonly byte[] ProductCodeTW810TUpdated2024Ascii = Encoding.ASCII.GetBytes(ProductCodeTW810TUpdated2024String);
        public static readonly byte[] ProductCodeTW820TAscii = Encoding.ASCII.GetBytes(ProductCodeTW820TString);
        public static readonly byte[] ProductCodeTW820TUpdated2024Ascii = Encoding.ASCII.GetBytes(ProductCodeTW820TUpdated2024String);

        /// <summary>
        /// Only the updated product codes are listed, so "41" allows a change and "01" does not.
        /// CanChangeTransmissionCount relies on these strings being uppercase because its
        /// comparison is ordinal.
        /// </summary>
        public static readonly string[] ChangeTransmissionCountAllowedProductCodeStrings = new string[]
        {
            ProductCodeTW800TUpdated2024String, ProductCodeHCP2402TUpdated2024String, ProductCodeTW850TUpdated2024String, ProductCodeTW810TUpdated2024String, ProductCodeTW820TUpdated2024String
        };

        /// <summary>
        /// EnGuard製品対応センサーの製品コードレンジ
        /// </summary>
        /// <remarks>
        /// 小さいほうの値：下限値（包含）
        /// 大きいほうの値：上限値（包含）
        /// </remarks>
        public static readonly (byte[], byte[]) ProductCodeEnGuardSensorRange = (new byte[] { 0x00, 0x01 }, new byte[] { 0x07, 0x0F });

        /// <summary>
        /// Each code is read as a two-digit hex number, high byte times 16 plus low byte. This
        /// gives the inclusive range 1 (0x00, 0x01) to 127 (0x07, 0x0F). The initializer reads
        /// ProductCodeEnGuardSensorRange, so that field must stay declared above this one, or it
        /// would still be null here.
        /// </summary>
        public static readonly (int, int) ProductCodeEnGuardSensorRangeInt
             = new Func<(int, int)>(() =>
             {
                 return
                 (
                     Convert.ToInt32(ProductCodeEnGuardSensorRange.Item1[0]) * TW800SignalBase.Base16 +
                     Convert.ToInt32(ProductCodeEnGuardSensorRange.Item1[1]),
                     Convert.ToInt32(ProductCodeEnGuardSensorRange.Item2[0]) * TW800SignalBase.Base16 +
                     Convert.ToInt32(ProductCodeEnGuardSensorRange.Item2[1])
                 );
             })();

        /// <summary>
        /// EnGuard製品対応センサーかどうか
        /// </summary>
        public static bool IsEnGuardSensorSerialNo(string serialNo)
        {
            // The series check runs first, so a serial outside the EnGuard series returns false
            // before its product characters are parsed.
            if (!IsEnGuardSeriesSerialNo(serialNo)) { return false; }

            var productCode = GetProductCodeInt(serialNo);

            // For example, "027F…" gives 127 and passes, while "0280…" gives 128 and "0200…" gives
            // 0, both outside the range.
            return ProductCodeEnGuardSensorRangeInt.Item1 <= productCode
                && productCode <= ProductCodeEnGuardSensorRangeInt.Item2;
        }

        /// <summary>
        /// A prefix test on the decimal series string "02": a serial starting with "02" is in the
        /// EnGuard series whatever follows.
        /// </summary>
        public static bool IsEnGuardSeriesSerialNo(string serialNo) => SeriesCodeIs(serialNo, SeriesCodeEnGuardString);

        /// <summary>
        /// This is a culture-sensitive prefix check: StartsWith uses the current culture.
        /// A null serial throws.
        /// </summary>
        private static bool SeriesCodeIs(string serialNo, string seriesCode) => serialNo.StartsWith(seriesCode);

        /// <summary>
        /// Characters 2-3 of the serial; a serial shorter than four characters makes Substring
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        private static string GetProductCode(string serialNo) => serialNo.Substring(2, 2);
        private static int GetProductCodeInt(string serialNo)
        {
            var productCode = GetProductCode(serialNo);
            // Each character is parsed separately as a hex digit, so "4A" gives 4 × 16 + 10 = 74.
            // A non-hex character throws FormatException.
            return Convert.ToInt32(productCode[0].ToString(), TW800SignalBase.Base16) * TW800SignalBase.Base16 + Convert.ToInt32(productCode[1].ToString(), TW800SignalBase.Base16);
        }

        /// <summary>
        /// 送信機設定コマンド変更可能センサーかどうか
        /// </summary>
        public static bool CanChangeTransmissionCount(string serialNo)
        {
            // Only the product characters are compared, not the series code, so any serial whose
            // characters 2-3 match a listed code passes. For example, "0141…" gives "41" and
            // returns true.
            var productCode = GetProductCode(serialNo);

            // String == is ordinal and case-sensitive, so a lowercase "4a" does not match "4A".
            return ChangeTransmissionCountAllowedProductCodeStrings.Any(code => productCode == code);
        }
    }

}
