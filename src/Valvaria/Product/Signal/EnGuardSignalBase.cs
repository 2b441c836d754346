/*
 * Reads EnGuard sensor fields from a long-format frame held in Bytes: the attach state at byte 17,
 * a one-digit error code at byte 19, and four masked values at bytes 20-35. Each masked value is
 * four characters, and DecryptMaskedData turns it into an integer. IsEnGuard recognises such a
 * frame by two checks. The first is its total length, 4 + 36 + 1 + 2 = 43 bytes in the long
 * format. The second is the EnGuard series code in bytes 4-5, the first two serial characters.
 */
using System;
using System.Linq;
using System.Text;

namespace Valvaria.Product.Signal
{
    public class EnGuardSignalBase : TW800SignalLong, IEnGuardSignal
    {
        /// <summary>
        /// IsEquipped compares byte 17 only with EquippedByte, so any byte other than '1', not just
        /// UnEquippedByte, reads as not equipped.
        /// </summary>
        public static readonly byte EquippedByte = (byte)'1';
        public static readonly byte UnEquippedByte = (byte)'0';

        public static readonly byte NonErrorByte = (byte)'0';
        public static readonly byte JudgeErrorByte = (byte)'1';

        /// <summary>
        /// SENSOR 暗号化ビットとの排他的論理和で使用する。常にASCIIコードでは'\n'コードにて使用
        /// </summary>
        private static readonly byte EncryptMaskByte = (byte)'\n';


        /// <summary>
        /// The four values sit in consecutive four-byte slots, 20-23, 24-27, 28-31 and 32-35,
        /// ending just before the transmission count at 36-37.
        /// </summary>
        public int Sensor1ThresholdValue
        {
            get
            {
                // 一旦ベタ書きで対応。21-24
                var maskedData = Bytes.Skip(20).Take(4).ToArray();
                return DecryptMaskedData(maskedData);
            }
        }
        public int Sensor1MesurementValue
        {
            get
            {
                var maskedData = Bytes.Skip(24).Take(4).ToArray();
                return DecryptMaskedData(maskedData);
            }
        }
        public int Sensor2ThresholdValue
        {
            get
            {
                var maskedData = Bytes.Skip(28).Take(4).ToArray();
                return DecryptMaskedData(maskedData);
            }
        }

        public int Sensor2MesurementValue
        {
            get
            {
                var maskedData = Bytes.Skip(32).Take(4).ToArray();
                return DecryptMaskedData(maskedData);
            }
        }

        /// <summary>
        /// 整数型の数字を暗号化マスクしたものを復号する。
        /// </summary>
        /// <remarks>
        /// 用途としてはEnGuardの閾値・自動判定値の取得に使用している。
        /// </remarks>
        /// <param name="maskedData">不正な値が入力された場合は破綻する。</param>
        /// <returns>復号された整数を返す</returns>
        protected int DecryptMaskedData(byte[] maskedData)
        {
            // データが不正な場合はないものとする
            var unmaskedDataString = Encoding.ASCII.GetString(maskedData);

            var value3String = unmaskedDataString.Substring(0, 1);
            var value2String = unmaskedDataString.Substring(1, 1);
            var value1String = unmaskedDataString.Substring(2, 1);
            var value0String = unmaskedDataString.Substring(3, 1);
            // Each character is parsed as one hex digit and XORed with the mask before being
            // weighted by a power of 16. Since 0x0A flips only bits within the low four, each
            // digit stays in 0-15 and the result in 0-65535. For "BAAA", B is 11, 11 ^ 10 = 1,
            // times 4096, and each A gives 10 ^ 10 = 0, so the total is 4096. A non-hex character
            // makes Convert.ToInt32 throw FormatException.
            var value3 = (Convert.ToInt32(value3String, Base16) ^ EncryptMaskByte) * Convert.ToInt32(Math.Pow(Base16, 3));
            var value2 = (Convert.ToInt32(value2String, Base16) ^ EncryptMaskByte) * Convert.ToInt32(Math.Pow(Base16, 2));
            var value1 = (Convert.ToInt32(value1String, Base16) ^ EncryptMaskByte) * Convert.ToInt32(Math.Pow(Base16, 1));
            var value0 = (Convert.ToInt32(value0String, Base16) ^ EncryptMaskByte) * Convert.ToInt32(Math.Pow(Base16, 0));

            // 最下位にはビットシフトをしない
            return value3 + value2 + value1 + value0;
        }

        /// <summary>
        /// EnGuardデータを扱えるようにするコンストラクタ
        /// </summary>
        public EnGuardSignalBase()
            : base()
        { }

        public EnGuardSignalBase(byte[] signalBytes)
            : base(signalBytes)
        { }


        /// <summary>
        /// 着脱状態バイトを取得することで「転送モード」をEnGuard対応センサー側は自立判壇する。
        /// </summary>
        public bool IsEquipped()
            => Bytes.Skip(17).Take(1).First() == EquippedByte;

        /// <summary>
        /// Byte 19 is read as a decimal digit, so only '0' means no error. A non-digit byte, or a
        /// frame too short to reach it, makes Convert.ToInt32 throw FormatException.
        /// </summary>
        public bool IsError()
            => Convert.ToInt32(Encoding.ASCII.GetString(Bytes.Skip(19).Take(1).ToArray())) != 0;

        public EnGuardError GetError()
        {
            var errorCode = Convert.ToInt32(Encoding.ASCII.GetString(Bytes.Skip(19).Take(1).ToArray()));
            // Enum.ToObject accepts any integer, so a digit with no EnGuardError member gives an
            // unnamed value rather than an exception.
            return (EnGuardError)Enum.ToObject(typeof(EnGuardError), errorCode);
        }

        public static bool IsEnGuard(byte[] data)
        {
            // EnGuardかどうか
            var length = FormatStartBytes.Length + FormatPayloadLength + FormatEndBytes.Length + FormatAfterPayloadLength;
            if (data.Length != length)
            {
                return false;
            }
            var productCode = data.Skip(4).Take(2).ToArray();
            if (productCode[0] != ValvariaProductSerialNoBase.SeriesCodeAsciiEnGuard[0] || productCode[1] != ValvariaProductSerialNoBase.SeriesCodeAsciiEnGuard[1])
            {
                // EnGuard製品コードでない。
                return false;
            }

            return true;
        }
    }

}
