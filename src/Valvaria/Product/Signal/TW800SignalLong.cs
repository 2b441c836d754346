/*
 * Defines the long frame: four start bytes, a 36-byte payload at bytes 4-39, one end byte and a
 * two-character checksum, 43 bytes in all. Readers slice the payload at fixed offsets, with the
 * transmission count at 36-37 and the transmitter information at 38-39. GenerateCommand builds the
 * same layout in order and returns an empty array when the result's length differs from Length.
 */
using System;
using System.Linq;

namespace Valvaria.Product.Signal
{
    public class TW800SignalLong : TW800SignalBase
    {
        protected static readonly byte[] FormatStartBytes = { 255, 255, 255, 2 };
        protected static readonly byte[] FormatEndBytes = { 3 };
        protected static readonly int FormatPayloadLength = 36;
        protected static readonly int FormatAfterPayloadLength = 2;
        protected const int MinTransmissionCount = 1;
        /// <summary>
        /// 255 is the largest count that two hex characters (FF) at bytes 36-37 can hold.
        /// </summary>
        protected const int MaxTransmissionCount = 255;

        public override int TransmissionCount
        {
            get
            {
                var bytes = Bytes.Skip(36).Take(2).ToArray();
                // A short frame or the unset pair "00" both give 0. Otherwise the two characters
                // are read as hex, so "0A" gives 10, and non-hex text throws FormatException.
                if (bytes.Length != 2 || (bytes[0] == NotAssigned && bytes[1] == NotAssigned))
                {
                    return 0;
                }

                return Convert.ToInt32(System.Text.Encoding.ASCII.GetString(bytes), Base16);
            }
        }

        public override bool IsLowBattery()
        {
            // T800以前のSignalTypeの場合はレガシー電池残量チェック方式で対応。
            if (base.IsLowBattery())
            {
                return true;
            }
            // Falls back to the transmitter-information bytes 38-39 only when the
            // tighten-information flag is clear.
            return IsLowBatteryConstant;
        }
        #region 一定の状況下でしか変化しない情報
        public bool IsLowBatteryConstant
        {
            get
            {
                var bytes = Bytes.Skip(38).Take(2).ToArray();
                var information = new TW800TransmitterInformation(bytes);

                return information.IsLowBatteryConstant;
            }
        }
        #endregion

        #region プロダクト特有の情報
        public byte[] LongDataArea => Bytes.Skip(16).Take(24).ToArray();
        #endregion

        public TW800SignalLong()
            : base(FormatStartBytes, FormatEndBytes, FormatPayloadLength, FormatAfterPayloadLength)
        { }

        public TW800SignalLong(byte[] signalBytes)
            : base(signalBytes, FormatStartBytes, FormatEndBytes, FormatPayloadLength, FormatAfterPayloadLength)
        { }

        protected TW800SignalLong(int payloadLength)
            : base(FormatStartBytes, FormatEndBytes, payloadLength, FormatAfterPayloadLength)
        { }

        protected TW800SignalLong(int payloadLength, byte[] signalBytes)
            : base(signalBytes, FormatStartBytes, FormatEndBytes, payloadLength, FormatAfterPayloadLength)
        { }

        public override bool IsLongDataFormat() => true;

        public override bool IsEnGuardFormat()
            => EnGuardSignalBase.IsEnGuard(this.Bytes) || ST800THA01Signal.Is(Bytes);

        /// <summary>
        /// A count of 9 or more counts as a low signal; 8 does not.
        /// </summary>
        public override bool IsLowSignal() => 8 < TransmissionCount;

        public override byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow)
        {
            return GenerateCommand(serialNo, isFiredFromLimitSwitch, batteryIsLow, 0, new TW800TransmitterInformation());
        }

        public override byte[] GenerateCommand(string serialNo, bool isFiredFromLimitSwitch, bool batteryIsLow, int transmissionCount, TW800TransmitterInformation information)
        {
            // The enum is named in full because this class's MaxTransmissionCount constant hides
            // the type name here. The checksum below covers this payload including the end byte
            // but not the start bytes.
            var payload = CreatePayloadBytes(serialNo, isFiredFromLimitSwitch, batteryIsLow
                , Valvaria.Product.Signal.MaxTransmissionCount.Sixteen).Concat(
                CreateDummyBytes(20)).Concat(
                    System.Text.Encoding.ASCII.GetBytes(transmissionCount.ToString("X2"))).Concat(
                    information.ToBytes()).Concat(
                        FormatEndBytes).ToArray();

            var generatedBytes = FormatStartBytes.Concat(payload).Concat(CalculateCheckSum(payload)).ToArray();

            // A serial of another length, or a count above 255 that prints three hex digits,
            // changes the frame's length, so the comparison with Length returns an empty array
            // instead of a malformed frame.
            if (generatedBytes.Length != Length) { return new byte[0]; }

            return generatedBytes;
        }
    }
}
