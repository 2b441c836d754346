/*
 * Tests TW870R firmware-update frames built by UpdateCommandBase.GenerateCommandBytes and parsed
 * by the UpdateCommandBase constructor, checking the header bytes, CRC, command code, payload and
 * status, as well as the Crc16ccitt helper on its own.
 */
using System.Linq;
using System.Text;
using Valvaria.IO;
using Valvaria.Product.Command.TW870R.Update;
using Xunit;

namespace PokayokeToolsSettings.Tests.ValvariaLibrary
{
    /// <summary>
    /// Firmware-update frames: 0x01, length, command code, payload, CRC-16 high byte first.
    /// </summary>
    public class UpdateFrameTests
    {
        /// <summary>
        /// Parsing takes byte 2 as the command code and the frame length minus 3 as the length
        /// argument.
        /// </summary>
        private static UpdateCommandBase Read(byte[] frame) => new UpdateCommandBase(frame[2], frame.Length - 3, frame);

        [Fact]
        public void CrcIsCcittWithZeroStart()
        {
            var crc = new Crc16ccitt();
            var data = Encoding.ASCII.GetBytes("123456789");

            // "123456789" is the usual CRC check input. The hex string form is four upper-case
            // digits.
            Assert.Equal(0x31C3, crc.ComputeChecksum(data));
            Assert.Equal("31C3", crc.ComputeChecksumHexString(data));
        }

        [Fact]
        public void BuiltFrameReadsBack()
        {
            const int payloadLength = 128;
            var payload = Enumerable.Range(0, payloadLength).Select(i => (byte)(i * 7)).ToArray();
            var frame = UpdateCommandBase.GenerateCommandBytes(0x20, payload);
            var crc = new Crc16ccitt().ComputeChecksum(frame.Take(frame.Length - 2).ToArray());
            var command = Read(frame);

            // For a 128-byte payload, the length byte is 128 + 4 = 132.
            Assert.Equal(new byte[] { 0x01, (byte)(payloadLength + 4), 0x20 }, frame.Take(3));
            Assert.Equal(new[] { (byte)(crc >> 8), (byte)crc }, command.CRC);
            Assert.True(command.IsValid);
            Assert.Equal(0x20, command.CommandCode);
            Assert.Equal(payload, command.Payload);
        }

        [Fact]
        public void OneFlippedBitMakesTheFrameInvalid()
        {
            var frame = UpdateCommandBase.GenerateCommandBytes(0x31, new byte[] { 0x00, 0x5A });
            // Flipping a bit in the 0x01 start byte makes the frame invalid, and an invalid frame
            // exposes an empty payload.
            frame[0] ^= 1;
            var command = Read(frame);

            Assert.False(command.IsValid);
            Assert.Empty(command.Payload);
        }

        [Theory]
        [InlineData(new byte[] { 0x00 }, 0x00)]
        [InlineData(new byte[] { }, 0xFF)]
        public void StatusIsTheFirstPayloadByte(byte[] payload, byte status)
        {
            Assert.Equal(status, Read(UpdateCommandBase.GenerateCommandBytes(0x30, payload)).StatusCode);
        }
    }
}
