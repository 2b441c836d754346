/*
 * Checks the "@" command text built by the TW870R command classes and how a StreamConverter over a
 * command's format frames replies. The cases are a value read after noise, OK or Error= replies to
 * a set, a reply split over two writes, a longer name that must not match, a stray carriage
 * return, and a command without a separator. Frames keeps only matching streams after each write
 * and flushes the list each time.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvaria.IO;
using Valvaria.Product.Command;
using Valvaria.Product.Command.TW870R;
using Xunit;

namespace PokayokeToolsSettings.Tests.ValvariaLibrary
{
    /// <summary>
    /// "@" commands built by the TW870R command classes, and replies framed out of received bytes
    /// by a StreamConverter over the command's format, as the panes do.
    /// </summary>
    public class AtCommandFramingTests
    {
        /// <summary>
        /// Only streams matching the given format are kept, so noise the converter also found is
        /// dropped.
        /// </summary>
        private static List<byte[]> Frames(StreamFormat format, params string[] writes)
        {
            var converter = new StreamConverter(format);
            var frames = new List<byte[]>();
            foreach (var write in writes)
            {
                converter.Write(Encoding.ASCII.GetBytes(write));
                frames.AddRange(converter.GetList().Where(stream => stream.Is(format)).Select(stream => stream.Bytes));
                converter.FlushList();
            }
            return frames;
        }

        private static string Ascii(byte[] bytes) => Encoding.ASCII.GetString(bytes);

        [Fact]
        public void GetAndSetCommandsAreBuilt()
        {
            Assert.Equal("@?Version\r\n", Ascii(VersionCommand.GenerateGetCommandBytes()));
            Assert.Equal("@?ChannelTable\r\n", Ascii(ChannelTableCommand.GenerateGetCommandBytes()));
            // The instance built with true from a text value and the static setter from four
            // channels must give the same set command.
            Assert.Equal("@ChannelTable 20,40,60,76\r\n", Ascii(new ChannelTableCommand(true).GenerateCommandBytes("20,40,60,76")));
            Assert.Equal("@ChannelTable 20,40,60,76\r\n", Ascii(ChannelTableCommand.GenerateSetCommandBytes(20, 40, 60, 76)));
            // Set commands send enum codes: SixtyFour goes out as 1 and Monitor as 3. Reading a
            // reply below maps 2 back to OnehundredTwentyEight.
            Assert.Equal("@MaxTransmissionCount 1\r\n", Ascii(MaxTransmissionCountCommand.GenerateSetCommandBytes(MaxTransmissionCount.SixtyFour)));
            Assert.Equal("@OperationMode 3\r\n", Ascii(OperationModeCommand.GenerateSetCommandBytes(OperationMode.Monitor)));
        }

        [Fact]
        public void ReplyValueIsReadAfterNoise()
        {
            var format = new ChannelTableCommand();
            // A NUL, a stray character and a bare "@?\r\n" come before the reply, and exactly one
            // frame must come out.
            var frame = Assert.Single(Frames(format, "\0x@?\r\n@?ChannelTable 20,40,60,76\r\n"));
            var reply = new ChannelTableCommand(format, frame);

            Assert.Equal(new[] { 20, 40, 60, 76 }, new[] { reply.Channel1, reply.Channel2, reply.Channel3, reply.Channel4 });
            var count = new MaxTransmissionCountCommand();
            Assert.Equal(MaxTransmissionCount.OnehundredTwentyEight,
                new MaxTransmissionCountCommand(count, Assert.Single(Frames(count, "@?MaxTransmissionCount 2\r\n"))).MaxTransmissionCount);
        }

        [Theory]
        [InlineData("@ChannelTable OK\r\n", true, "")]
        [InlineData("@ChannelTable Error=003\r\n", false, "003")]
        public void SetReplyIsOkOrCarriesAnErrorCode(string received, bool ok, string errorCode)
        {
            var format = new ChannelTableCommand(true);
            var reply = new ChannelTableCommand(format, Assert.Single(Frames(format, received)));

            Assert.Equal(ok, reply.IsCommandSuccessfully());
            // GetErrorCode gives the text after "Error=", and an empty string for an OK reply.
            Assert.Equal(errorCode, reply.GetErrorCode());
        }

        [Theory]
        [InlineData(3)]
        [InlineData(12)]
        public void ReplySplitOverTwoWritesComesOutWhole(int split)
        {
            // A split at 3 falls inside "@?Version", and a split at 12 falls inside the value
            // after "1.". So both the name match and the end-code match must resume on the next
            // write.
            const string received = "@?Version 1.02\r\n";
            var format = new VersionCommand();
            var frame = Assert.Single(Frames(format, received.Substring(0, split), received.Substring(split)));

            Assert.Equal("1.02", new VersionCommand(format, frame).Version);
        }

        [Fact]
        public void CommandNameMustBeFollowedByTheSeparator()
        {
            var format = new VersionCommand();
            // "VersionX" is not followed by the space separator, so only the second reply is a
            // Version frame.
            var frame = Assert.Single(Frames(format, "@?VersionX 1\r\n@?Version 2\r\n"));

            Assert.Equal("2", new VersionCommand(format, frame).Version);
        }

        /// <summary>
        /// A byte that breaks a partial end-code match is tried as the start of the end code, so a
        /// stray CR does not swallow the next reply into one frame.
        /// </summary>
        [Fact]
        public void StrayCarriageReturnDoesNotMergeTwoReplies()
        {
            var format = new VersionCommand();
            // In "1\r\r\n" the first CR starts an end-code match and the second restarts it. LF
            // then ends the frame, so the frame keeps both CRs.
            var frames = Frames(format, "@?Version 1\r\r\n@?Version 2\r\n");

            Assert.Equal(new[] { "@?Version 1\r\r\n", "@?Version 2\r\n" }, frames.Select(Ascii));
        }

        /// <summary>
        /// A command with separation code None needs no separator, and its reply is framed.
        /// </summary>
        [Fact]
        public void CommandWithoutSeparatorIsFramed()
        {
            var format = new AtCommandBase("Foo", AtCommandBase.ActionType.Get, AtCommandBase.CommandValueSeparationCode.None);
            // With no separator the value starts right after the name, so "@?Foo12" gives "12".
            var frame = Assert.Single(Frames(format, "@?Foo12\r\n"));

            Assert.Equal("12", new AtCommandBase(format, frame).GetReplyValue());
        }
    }
}
