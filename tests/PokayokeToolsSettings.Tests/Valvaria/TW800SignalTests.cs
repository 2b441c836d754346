/*
 * Tests TW800 signal frames by building each kind with GenerateCommand and parsing it back through
 * the byte-array constructor, then checking the frame length, checksum and decoded fields. It also
 * round-trips the tighten-information byte through ToBytes, checks the XOR checksum helper
 * directly, and checks the serial-number rules for transmission-count changes and EnGuard sensors.
 */
using System.Linq;
using System.Text;
using Valvaria.Product.Signal;
using Xunit;

namespace PokayokeToolsSettings.Tests.ValvariaLibrary
{
    /// <summary>
    /// TW800 radio frames: FF FF FF 02, serial, tighten information, the format's own fields,
    /// 03, then an XOR checksum of everything after the start bytes as two hex characters.
    /// </summary>
    public class TW800SignalTests
    {
        /// <summary>
        /// The checksum covers everything after the four start bytes except the last two bytes,
        /// which hold it. In the 19-byte short frame, bytes 4 to 16 are summed and compared with
        /// bytes 17 and 18.
        /// </summary>
        private static void AssertChecksum(byte[] frame)
            => Assert.Equal(TW800SignalBase.CalculateCheckSum(frame.Skip(4).Take(frame.Length - 6).ToArray()), frame.Skip(frame.Length - 2));

        [Fact]
        public void MonitorFrameReadsBack()
        {
            // The values read back show that true sets the limit-switch flag, 200 the transmission
            // count and 76 the channel.
            var frame = new TW800SignalMonitor().GenerateCommand("0141000001", true, false, 200, new TW800TransmitterInformation(), 76);
            var signal = new TW800SignalMonitor(frame);

            // A parameterless instance gives the expected frame length to compare against.
            Assert.Equal(new TW800SignalMonitor().Length, frame.Length);
            AssertChecksum(frame);
            Assert.Equal("0141000001", signal.SerialNo);
            Assert.Equal(200, signal.TransmissionCount);
            Assert.Equal(76, signal.TransmissionChannel);
            Assert.True(signal.IsFiredFromLimitSwitch());
            Assert.True(signal.IsValidTightenData());
        }

        [Fact]
        public void LongFrameReadsBack()
        {
            var information = new TW800TransmitterInformation { IsLowBatteryConstant = true };
            // With both switch flags false, the parsed frame still reports a test-switch trigger,
            // and the low battery comes from IsLowBatteryConstant on the information.
            var frame = new TW800SignalLong().GenerateCommand("0109000002", false, false, 8, information);
            var signal = new TW800SignalLong(frame);

            AssertChecksum(frame);
            Assert.Equal("0109000002", signal.SerialNo);
            Assert.Equal(8, signal.TransmissionCount);
            Assert.False(signal.IsLowSignal());
            Assert.True(signal.IsFiredFromTestSwitch());
            Assert.True(signal.IsLowBattery());
        }

        [Fact]
        public void ShortFrameReadsBack()
        {
            // With both flags set, the frame reads back as a limit-switch trigger with low
            // battery, which is the one combination that test 284 treats as invalid.
            var frame = new TW800SignalShort().GenerateCommand("0104000003", true, true);
            var signal = new TW800SignalShort(frame);

            Assert.Equal(19, frame.Length);
            AssertChecksum(frame);
            Assert.Equal("0104000003", signal.SerialNo);
            Assert.True(signal.IsFiredFromLimitSwitch());
            Assert.True(signal.IsLowBattery());
            Assert.False(signal.IsValidTightenData());
        }

        [Fact]
        public void FrameOfTheWrongLengthIsNotGenerated()
        {
            // The serial has nine characters, one fewer than the ten used elsewhere, so
            // GenerateCommand returns an empty array.
            Assert.Empty(new TW800SignalLong().GenerateCommand("014100001", true, false, 1, new TW800TransmitterInformation()));
        }

        [Theory]
        [InlineData(true, false, false, MaxTransmissionCount.SixtyFour)]
        [InlineData(false, true, true, MaxTransmissionCount.TwoHundredFiftyFive)]
        [InlineData(true, false, true, MaxTransmissionCount.Sixteen)]
        public void TightenInformationReadsBack(bool limitSwitch, bool testSwitch, bool lowBattery, MaxTransmissionCount count)
        {
            // The information is built from its flags, turned into bytes and parsed again, so
            // every property must survive the round trip.
            var read = new TW800TightenInformation(new TW800TightenInformation(limitSwitch, testSwitch, lowBattery, count).ToBytes());

            Assert.Equal(new object[] { limitSwitch, testSwitch, lowBattery, count },
                new object[] { read.IsLimitSwitchTrigger, read.IsTestSwitchTrigger, read.IsLowBattery, read.MaxTransmissionCount });
            // Only a limit-switch trigger together with low battery is invalid. For example,
            // (true, false, true) gives false.
            Assert.Equal(!(limitSwitch && lowBattery), read.IsValid());
        }

        [Theory]
        [InlineData(new byte[] { 0x0A }, "0A")]
        [InlineData(new byte[] { 0xF0, 0x0F }, "FF")]
        public void ChecksumIsXorAsTwoHexCharacters(byte[] data, string checksum)
        {
            Assert.Equal(checksum, Encoding.ASCII.GetString(TW800SignalBase.CalculateCheckSum(data)));
        }
    }

    /// <summary>
    /// Series and product codes read from serial numbers (characters 0-1 and 2-3).
    /// </summary>
    public class ProductSerialNoTests
    {
        /// <summary>
        /// Product codes are compared as hex digits, so a "4A" transmitter may change its
        /// transmission count and a "0A" one may not.
        /// </summary>
        [Theory]
        [InlineData("0141000001", true)]
        [InlineData("014A000001", true)]
        [InlineData("010A000001", false)]
        public void TransmissionCountChangeFollowsTheProductCode(string serialNo, bool allowed)
        {
            Assert.Equal(allowed, ValvariaProductSerialNoBase.CanChangeTransmissionCount(serialNo));
        }

        [Theory]
        [InlineData("0201000001", true)]
        [InlineData("027F000001", true)]
        [InlineData("0200000001", false)]
        [InlineData("0280000001", false)]
        [InlineData("0101000001", false)]
        public void EnGuardSensorIsSeries02WithProductCode01To7F(string serialNo, bool sensor)
        {
            // "0101000001" fails on its series "01" even though its product code 01 is in range.
            Assert.Equal(sensor, ValvariaProductSerialNoBase.IsEnGuardSensorSerialNo(serialNo));
        }
    }
}
