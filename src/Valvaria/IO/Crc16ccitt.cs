/*
 * Computes a table-driven CRC-16 with the polynomial 0x1021, taking each byte most significant bit
 * first. The constructor fills a 256-entry table once. ComputeChecksum then does one table lookup
 * per input byte, and the byte-array and hex-string methods both wrap that result.
 */
using System;
using System.Linq;
using System.Text;

namespace Valvaria.IO
{
    public class Crc16ccitt
    {
        /// <summary>
        /// 多項式（x16+x12+x5+1）
        /// </summary>
        const ushort poly = 4129;
        /// <summary>
        /// 初期値
        /// </summary>
        ushort initialValue;
        /// <summary>
        /// テーブル
        /// </summary>
        ushort[] table = new ushort[256];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Crc16ccitt()
        {
            // The start value comes from InitialCrcValue.Zeros; the table itself does not depend
            // on it.
            CreateTable(InitialCrcValue.Zeros);
        }
        /// <summary>
        /// 計算を実行する（バイナリ）
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public ushort ComputeChecksum(byte[] bytes)
        {
            var crc = initialValue;
            for (int i = 0; i < bytes.Length; i++)
            {
                // crc >> 8 is the high byte, so the index stays within 0..255, and the ushort cast
                // drops the bits shifted out of crc << 8. Empty input returns the start value.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }
        /// <summary>
        /// 計算を実行する（バイト配列）
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            // BitConverter uses the machine byte order, which puts the low byte first on
            // little-endian machines.
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }
        /// <summary>
        /// 計算を実行する（文字列）
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public string ComputeChecksumHexString(byte[] bytes)
        {
            var checksumBytes = new byte[4];
            var crc1Checksum = ComputeChecksumBytes(bytes);
            // Takes nibbles from element 1 and then element 0, so on little-endian hardware the
            // text reads high byte first. CRC 0x1A2B gives "1A2B": always four uppercase digits,
            // with leading zeros kept.
            checksumBytes[0] = (byte)((crc1Checksum[1] >> 4) & 0x0f);
            checksumBytes[1] = (byte)(crc1Checksum[1] & 0x0f);
            checksumBytes[2] = (byte)((crc1Checksum[0] >> 4) & 0x0f);
            checksumBytes[3] = (byte)(crc1Checksum[0] & 0x0f);
            return string.Join("", checksumBytes.Select(checksumByte => Convert.ToInt32(checksumByte).ToString("X")));
        }
        /// <summary>
        /// テーブルの作成
        /// </summary>
        /// <param name="initialValue"></param>
        void CreateTable(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            var table = this.table;
            ushort temp, a;
            for (var i = 0; i < table.Length; ++i)
            {
                temp = 0;
                // Each entry is the remainder for byte i placed in the top eight bits; eight shift
                // steps apply the polynomial whenever the top bit is set.
                a = (ushort)(i << 8);
                for (var j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                    {
                        temp = (ushort)((temp << 1) ^ poly);
                    }
                    else
                    {
                        temp <<= 1;
                    }
                    a <<= 1;
                }
                table[i] = temp;
            }
        }
    }
}
