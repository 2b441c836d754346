/*
 * Specialises the EnGuard signal for one sensor model. The Amount properties read sensor slot 1
 * and the Chin properties read slot 2. IsEnGuardFormat is narrowed to the static Is check.
 */
using System.Linq;

namespace Valvaria.Product.Signal
{
    /// <summary>
    /// ST800THA01(専用センサ)
    /// </summary>
    public class ST800THA01Signal : EnGuardSignalBase
    {

        public int AmountThresholdValue => Sensor1ThresholdValue;

        public int AmountMesurementValue => Sensor1MesurementValue;

        public int ChinThresholdValue => Sensor2ThresholdValue;

        public int ChinMesurementValue => Sensor2MesurementValue;


        private static readonly byte[] ProductCodeBytes = new byte[] { 0x30, 0x38 };

        public ST800THA01Signal()
            : base()
        { }

        public ST800THA01Signal(byte[] signalBytes)
            : base(signalBytes)
        { }

        public override bool IsEnGuardFormat()
        {
            return Is(Bytes);
        }

        public static bool Is(byte[] data)
        {
            // EnGuardかどうか
            var length = FormatStartBytes.Length + FormatPayloadLength + FormatEndBytes.Length + FormatAfterPayloadLength;
            if (data.Length != length)
            {
                return false;
            }
            // Is compares only the frame length and bytes 6-7, the third and fourth serial
            // characters that GetProductCode treats as the product code. The series bytes 4-5 are
            // not checked here.
            var productCode = data.Skip(6).Take(2).ToArray();
            if (productCode[0] != ProductCodeBytes[0] || productCode[1] != ProductCodeBytes[1])
            {
                // ST800THA01製品コードでない。
                return false;
            }

            return true;
        }
    }
}
