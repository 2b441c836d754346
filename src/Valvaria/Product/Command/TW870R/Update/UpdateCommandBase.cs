/*
 * Describes an update command frame laid out as start code 0x01, a length byte, a command code, a
 * payload and a two-byte CRC, and both builds and parses such frames. The length byte counts
 * itself, the command code, the payload and the CRC, but not the start code. A parsed instance
 * keeps the raw bytes and checks the CRC once in its constructor. Its field properties read from
 * those bytes and return empty or fallback values when that check failed. GenerateCommandBytes
 * builds the same layout, so its output passes that check.
 */
using System.Collections.Generic;
using System.Linq;
using Valvaria.IO;

namespace Valvaria.Product.Command.TW870R.Update
{
    /// <summary>
    /// Static fields initialize in declaration order, so MinimumCommandLength, 1 + 1 + 1 + 2 = 5,
    /// reads the lengths declared above it; CrcCalculator is one shared instance whose table and
    /// start value are only read after construction.
    /// </summary>
    public class UpdateCommandBase: StreamFormat
    {
        /// <summary>
        /// 開始コード 長さ固定：1byte
        /// </summary>
        public static readonly byte[] StartCodes = new byte[] { 0x01 };
        /// <summary>
        /// データ長さ領域の長さ：1byte
        /// </summary>
        public static readonly int DataLengthAreaLength = 1;
        /// <summary>
        /// コマンドコードの長さ固定：1byte
        /// </summary>
        public static readonly int CommandCodeLength = 1;
        /// <summary>
        /// ステータス=>応答コマンドのみのﾍﾟｲﾛｰﾄﾞ作成用メンバ
        /// <para>ｽﾃｰﾀｽコードの長さ固定：1byte</para>
        /// </summary>
        public static readonly int StatusCodeLength = 1;
        /// <summary>
        /// CRCの長さ固定：2byte
        /// </summary>
        public static readonly int CRCLength = 2;
        /// <summary>
        /// 各コマンドの最小の長さ
        /// </summary>
        public static readonly int MinimumCommandLength = StartCodes.Length + DataLengthAreaLength + CommandCodeLength + CRCLength;
        /// <summary>
        /// ステータスコードが正常であった場合に使用する値 固定：0x00
        /// </summary>
        public static readonly byte ValidStatusCodeValue = 0x00;
        /// <summary>
        /// ステータスコードが正常でない場合に使用する値 固定：0x0FF
        /// </summary>
        public static readonly byte InvalidStatusCodeValue = 0xFF;
        /// <summary>
        /// CRCの計算機
        /// </summary>
        protected static readonly Crc16ccitt CrcCalculator = new Crc16ccitt();
        /// <summary>
        /// 変数からコマンドのデータ長さを取得する
        /// </summary>
        public int DataLength
        {
            get
            {
                // Each field getter checks IsValid first, so an instance built without data, or
                // with a bad CRC, reports 0 or empty values.
                if (IsValid is false) { return 0; }

                var dataLengthAreaBytes
                    = Bytes.Skip(StartCodes.Length).Take(DataLengthAreaLength).ToArray();
                if (dataLengthAreaBytes is null || dataLengthAreaBytes.Length != DataLengthAreaLength) { return 0; }

                // The length byte right after the start code, 0 to 255.
                return dataLengthAreaBytes[0];
            }
        }
        /// <summary>
        /// 変数からコマンドのコマンドコードを取得する
        /// </summary>
        public byte CommandCode
        {
            get
            {
                if (IsValid is false) { return 0x00; }

                // Third byte of the frame, after the start code and the length byte.
                var commandCodeBytes
                    = Bytes.Skip(StartCodes.Length + DataLengthAreaLength).Take(CommandCodeLength).ToArray();
                if (commandCodeBytes is null || commandCodeBytes.Length != CommandCodeLength) { return 0x00; }

                return commandCodeBytes[0];
            }
        }
        /// <summary>
        /// 変数からコマンドのステータスコードを取得する
        /// </summary>
        public byte StatusCode
        {
            get
            {
                var statusCodeBytes = Payload;
                // An empty payload, which includes any invalid instance, reads as the invalid
                // status 0xFF.
                if (statusCodeBytes.Length == 0) { return InvalidStatusCodeValue; }
                return statusCodeBytes[0];
            }
        }
        /// <summary>
        /// コマンドのペイロードを取得する
        /// <para>ペイロードのみを取得されると破損したコマンドだった場合に不正な挙動の可能性があるので、取扱注意</para>
        /// </summary>
        public byte[] Payload
        {
            get
            {
                if (IsValid is false) { return new byte[] { }; }

                var dataLength = DataLength;
                var contentWithoutDataLengthAreaLength
                    = DataLengthAreaLength + CommandCodeLength;
                // The payload size is the length byte minus the length byte itself, the command
                // code and the CRC. Example: length 7 gives 7 - 2 - 2 = 3 bytes, starting at index
                // 3.
                var payloadLength
                    = dataLength - contentWithoutDataLengthAreaLength - CRCLength;
                var payloadBytes
                    = Bytes.Skip(StartCodes.Length + contentWithoutDataLengthAreaLength).Take(dataLength - contentWithoutDataLengthAreaLength - CRCLength).ToArray();
                // A frame shorter than its length byte claims, or a length byte under 4, which
                // gives a negative size, yields an empty payload.
                if (payloadBytes is null || payloadBytes.Length != payloadLength) { return new byte[] { }; }

                return payloadBytes;
            }
        }
        /// <summary>
        /// 変数からコマンドのCRCｺｰﾄﾞを取得する
        /// </summary>
        public byte[] CRC
        {
            get
            {
                if (IsValid is false) { return new byte[] { }; }

                var dataLength = DataLength;
                // Found through the length byte: for length 7 it skips 1 + 7 - 2 = 6 bytes and
                // takes indices 6 and 7. IsValid checks the array's last two bytes instead, so the
                // two agree when the array is exactly 1 + DataLength bytes long.
                var crcBytes
                    = Bytes.Skip(StartCodes.Length + dataLength - CRCLength).Take(CRCLength).ToArray();
                if (crcBytes is null || crcBytes.Length != CRCLength) { return new byte[] { }; }

                return crcBytes;
            }
        }
        /// <summary>
        /// 成り立ちチェック用
        /// <para>true の場合は問題なし、false の場合はプロパティを使うと危険</para>
        /// </summary>
        public bool IsValid { get; }
        /// <summary>
        /// このCommandColumnが本体にはじめて来る可能性がある場合に必要（本体にわたすため）
        /// </summary>
        public byte[] Bytes { get; }

        /// <summary>
        /// Without data, Bytes stays empty and IsValid stays false, so the instance only carries
        /// the start code and command code given to the base format.
        /// </summary>
        public UpdateCommandBase(byte commandCode, int afterCommandCodesLength) : base(StartCodes, new byte[] { commandCode }, DataLengthAreaLength, afterCommandCodesLength)
        {
            Bytes = new byte[] { };
            IsValid = false;
        }
        public UpdateCommandBase(byte commandCode, int afterCommandCodesLength, byte[] datas) : this(commandCode, afterCommandCodesLength)
        {
            // Bytes keeps the caller's array itself, while IsValid is computed only here; later
            // changes to that array show in the getters but are not rechecked.
            Bytes = datas;
            IsValid = CheckDataIsValid(Bytes);
        }
        /// <summary>
        /// このインスタンスが有効なコマンドかチェックする
        /// </summary>
        /// <param name="validateData"></param>
        /// <returns></returns>
        private bool CheckDataIsValid(byte[] validateData)
        {
            // Frames shorter than the 5-byte minimum are rejected before the CRC is read.
            if (validateData.Length < MinimumCommandLength) { return false; }
            var readDataCrcBytes = validateData.Skip(validateData.Length - CRCLength).Take(CRCLength).ToArray();
            if (readDataCrcBytes is null || readDataCrcBytes.Length != CRCLength) { return false; }
            // The CRC covers every byte before the last two: start code, length byte, command code
            // and payload.
            var calcrateDataCrcBytes = CrcCalculator.ComputeChecksumBytes(validateData.Take(validateData.Length - CRCLength).ToArray());
            // The stored CRC is compared with the computed bytes reversed from BitConverter's
            // order, which on little-endian machines means high byte first.
            if (
                readDataCrcBytes.SequenceEqual(
                    calcrateDataCrcBytes.Reverse()
                  ) is false
            ) { return false; }
            return true;
        }
        /// <summary>
        /// コマンド(byte)を組み立てる
        /// </summary>
        /// <param name="commandCodeByte"></param>
        /// <param name="payload"></param>
        /// <returns></returns>
        public static byte[] GenerateCommandBytes(byte commandCodeByte, byte[] payload)
        {
            // The length is cast to byte, so it only fits when payload.Length + 4 is at most 255.
            // Example: command 0x10 with payload AA gives 1 + 1 + 1 + 2 = 5 and the bytes 01 05 10
            // AA, followed by their CRC.
            var writeDataLength
                = (byte)((DataLengthAreaLength + CommandCodeLength) + payload.Length + CRCLength);
            List<byte> writeData = new List<byte>();
            writeData.AddRange(StartCodes);
            writeData.Add(writeDataLength);
            writeData.Add(commandCodeByte);
            writeData.AddRange(payload);
            var writeCode = writeData.ToArray();
            // Reversed into the same byte order that CheckDataIsValid expects, so generated frames
            // validate.
            var writeDataCrc16cCode = CrcCalculator.ComputeChecksumBytes(writeCode).Reverse();
            return writeCode.Concat(writeDataCrc16cCode).ToArray();
        }
    }
}
