using System.Text;
using Valvaria.IO;
using Xunit;

namespace PokayokeToolsSettings.Tests.ValvariaLibrary
{
    public class BinaryBufferTests
    {
        private static BinaryBuffer3 Buffer(string data, int dataLimit = BinaryBuffer3.DefaultDataLimit)
        {
            var buffer = new BinaryBuffer3(dataLimit);
            buffer.Write(Encoding.ASCII.GetBytes(data));
            return buffer;
        }

        private static byte[] Bytes(string data) => Encoding.ASCII.GetBytes(data);

        /// <summary>
        /// Small limits leave no slack, so RemoveHead moves the data to the front; large ones only
        /// advance the start.
        /// </summary>
        [Theory]
        [InlineData(100)]
        [InlineData(BinaryBuffer3.DefaultDataLimit)]
        public void FrameIsFoundPickedAndRemoved(int dataLimit)
        {
            var buffer = Buffer("xx\u0001\u0005ABCDyy", dataLimit);
            var start = buffer.FindFromHead(new byte[] { 0x01 });

            Assert.Equal(2, start);
            Assert.Equal(Bytes("\u0001\u0005ABCD"), buffer.Pick(start, start + 5));
            buffer.RemoveHead(start + 6);
            buffer.Write(Bytes("zz"));
            Assert.Equal(Bytes("yyzz"), buffer.Dump());
            buffer.RemoveTo(0);
            buffer.RemoveTail(1);
            Assert.Equal(Bytes("yz"), buffer.Dump());
        }

        /// <summary>
        /// After a mismatch the search goes on from one past where the partial match began, not
        /// from the failing byte.
        /// </summary>
        [Theory]
        [InlineData("AAAB", "AAB", 1)]
        [InlineData("ABAB", "ABC", -1)]
        public void FindFromHeadRestartsAfterAPartialMatch(string data, string pattern, int found)
        {
            Assert.Equal(found, Buffer(data).FindFromHead(Bytes(pattern)));
        }

        /// <summary>
        /// From a start position the search takes only a match that begins at or before it.
        /// </summary>
        [Theory]
        [InlineData("ACAB", "AB", 1, -1)]
        [InlineData("ABAB", "AB", 1, 0)]
        [InlineData("ABxABx", "AB", -1, 3)]
        public void FindFromTailFindsAMatchBeginningAtOrBeforeTheStart(string data, string pattern, int startPosition, int found)
        {
            Assert.Equal(found, Buffer(data).FindFromTail(Bytes(pattern), startPosition));
        }
    }
}
