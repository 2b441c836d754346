/*
 * Base for TW800 signal frames: it keeps the raw frame in Bytes and derives every field from fixed
 * offsets on each read. The serial sits at bytes 4-13 and the tighten information at 14-15.
 * Subclasses supply the frame format through the constructors and implement the format tests and
 * GenerateCommand. The protected helpers CreatePayloadBytes and CreateDummyBytes, and the static
 * CalculateCheckSum, are what they build commands from.
 */
using System;
using System.Text;
using System.Linq;
using Valvaria.IO;

namespace Valvaria.Product.Signal
{
    public abstract class TW800SignalBase : StreamFormat, ITW800Signal
    {
        public const byte NotAssigned = (byte)'0';

        public const int Base16 = 16;

        public byte[] Bytes { get; protected set; }

        public string SerialNo => Encoding.ASCII.GetString(Bytes.Skip(4).Take(10).ToArray());

        [Obsolete("互換性維持の為に残されているプロパティです。TightenInformationを使用することをお勧めします")]
        public string TightenData
        {
            get
            {
                if (Bytes.Length < 1) { return string.Empty; }

                return this.TightenInformation.ToString();
            }
        }

        public TW800TightenInformation TightenInformation
            => new TW800TightenInformation(Bytes.Skip(14).Take(2).ToArray());

        public string Payload => Encoding.ASCII.GetString(Bytes.Skip(4).Take(PayloadLength).ToArray());

        public abstract int TransmissionCount { get; }

        protected TW800SignalBase(byte[] formatStartBytes, byte[] formatEndBytes, int formatPayloadLength, int formatAfterPayloadLength)
            : base(formatStartBytes, formatEndBytes, formatPayloadLength, formatAfterPayloadLength)
        {
            // Starts as an empty array rather than null, so length checks and Skip/Take calls run
            // without a NullReferenceException before data is set.
            Bytes = new byte[0];
        }

        protected TW800SignalBase(byte[] signalBytes, byte[] formatStartBytes, byte[] formatEndBytes, int formatPayloadLength, int formatAfterPayloadLength)
            : base(formatStartBytes, formatEndBytes, formatPayloadLength, formatAfterPayloadLength)
        {
            // The caller's array is stored by reference, so later changes to it show through every
            // getter.
            Bytes = signalBytes;
        }

        public abstract bool IsEnGuardFormat();

        public abstract bool IsLongDataFormat();

        public abstract bool IsLowSignal();

        public abstract byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow);

        public abstract byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow,
            int transmissionCount, TW800TransmitterInformation information);

        public static byte[] CalculateCheckSum(byte[] dataBytes)
        {
            // The checksum is the XOR of all bytes, printed as two uppercase hex characters; an
            // empty array throws at index 0. For example, {0x03, 0x30} gives 0x33, the text "33"
            // and the bytes {0x33, 0x33}. A sum of 0x0A prints "A" and is padded to "0A".
            byte sum = dataBytes[0];

            for (int i = 1; i < dataBytes.Length; i++)
            {
                sum ^= dataBytes[i];
            }

            var checkAsciiCode = Convert.ToInt32(sum).ToString("X").PadLeft(2, '0');
            return Encoding.ASCII.GetBytes(checkAsciiCode);
        }

        public bool IsFiredFromLimitSwitch()
            => TightenInformation.IsLimitSwitchTrigger;

        public bool IsFiredFromTestSwitch()
            => TightenInformation.IsTestSwitchTrigger;


        public virtual bool IsLowBattery()
        {
            return TightenInformation.IsLowBattery;
        }

        public bool IsValidTightenData()
        {
            return TightenInformation.IsValid();
        }

        protected byte[] CreatePayloadBytes(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow
            , MaxTransmissionCount maxTransmissionCount = MaxTransmissionCount.Sixteen)
        {
            // The limit-switch and test-switch flags are always opposite, so each generated
            // payload marks exactly one trigger.
            var tightenInformation
                = new TW800TightenInformation(isFiredFromLimitSwitch, (!isFiredFromLimitSwitch), batteryIsLow, maxTransmissionCount);

            return Encoding.ASCII.GetBytes(serialNo).Concat(tightenInformation.ToBytes()).ToArray();
        }

        protected byte[] CreateDummyBytes(int length)
        {
            // NotAssigned ('0') is also the unset marker that TransmissionCount in TW800SignalLong
            // checks for.
            return Enumerable.Repeat(NotAssigned, length).ToArray();
        }
    }
}
