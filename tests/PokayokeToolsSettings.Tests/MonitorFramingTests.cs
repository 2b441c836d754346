/*
 * Checks that a StreamConverter over one TW800SignalMonitor format rebuilds monitor frames however
 * the bytes are chunked. The cases are a frame split over three writes, two frames after junk in
 * one write, and frames written byte by byte while another thread drains the found list. Frames
 * are built with GenerateCommand and parsed back with the byte constructor. Each test then
 * compares the serial number, count and channel that went in.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Valvaria.IO;
using Valvaria.Product.Signal;
using Xunit;

namespace PokayokeToolsSettings.Tests
{
    /// <summary>
    /// The monitor tab's input: MainWindow.SetupConnection frames the received bytes with a
    /// StreamConverter over a TW800SignalMonitor format, flushing the found list after each read.
    /// </summary>
    public class MonitorFramingTests
    {
        private static readonly TW800SignalMonitor Format = new TW800SignalMonitor();

        /// <summary>
        /// The two booleans and the empty transmitter information are the same for every frame;
        /// only serial number, count and channel vary.
        /// </summary>
        private static byte[] Frame(string serialNo, int count, int channel)
            => new TW800SignalMonitor().GenerateCommand(serialNo, true, false, count, new TW800TransmitterInformation(), channel);

        /// <summary>
        /// After each chunk the found streams are taken and the list is flushed. This way a
        /// finished frame is counted once, and an unfinished one stays in the converter for the
        /// next chunk.
        /// </summary>
        private static List<TW800SignalMonitor> Receive(params byte[][] chunks)
        {
            var converter = new StreamConverter(new List<StreamFormat>() { Format });
            var signals = new List<TW800SignalMonitor>();
            foreach (var chunk in chunks)
            {
                converter.Write(chunk);
                var found = converter.GetList();
                converter.FlushList();
                signals.AddRange(found.Where(stream => stream.Is(Format)).Select(stream => new TW800SignalMonitor(stream.Bytes)));
            }
            return signals;
        }

        [Fact]
        public void FrameSplitAcrossChunksComesOutWhole()
        {
            var frame = Frame("018890000A", 5, 42);
            // Cutting at offsets 7 and 27 makes the converter carry a partial frame over write
            // boundaries.
            var signals = Receive(frame.Take(7).ToArray(), frame.Skip(7).Take(20).ToArray(), frame.Skip(27).ToArray());

            var signal = Assert.Single(signals);
            Assert.Equal("018890000A", signal.SerialNo);
            Assert.Equal(5, signal.TransmissionCount);
            Assert.Equal(42, signal.TransmissionChannel);
        }

        [Fact]
        public void TwoFramesInOneChunkAfterJunkComeOutInOrder()
        {
            var chunk = Encoding.ASCII.GetBytes("xx@?\r\n").Concat(Frame("0188900001", 1, 3)).Concat(Frame("0188900002", 255, 76)).ToArray();
            var signals = Receive(chunk);

            Assert.Equal(new[] { "0188900001", "0188900002" }, signals.Select(signal => signal.SerialNo));
            Assert.Equal(new[] { 1, 255 }, signals.Select(signal => signal.TransmissionCount));
            Assert.Equal(new[] { 3, 76 }, signals.Select(signal => signal.TransmissionChannel));
        }

        /// <summary>
        /// Frames written on one thread while another reads the converter are all found.
        /// </summary>
        [Fact]
        public void FramesWrittenWhileAnotherThreadReadsAreAllFound()
        {
            var frame = Frame("0188900001", 1, 3);
            var converter = new StreamConverter(new List<StreamFormat>() { Format });
            var writer = System.Threading.Tasks.Task.Run(() =>
            {
                // Writes 20000 frames one byte per call, so each frame's bytes straddle many
                // drains by the reading loop.
                for (var i = 0; i < 20000 * frame.Length; i++) { converter.Write(new[] { frame[i % frame.Length] }); }
            });
            // Waits until the writer has started, so the loop below does not see a completed task
            // before any write.
            System.Threading.SpinWait.SpinUntil(() => converter.WritedLength > 0);
            var found = 0;
            while (!writer.IsCompleted)
            {
                found += converter.GetList().Count;
                converter.FlushList();
            }

            writer.Wait();
            // Frames found after the last drain are still in the list, so they are added before
            // comparing with the 20000 written.
            Assert.Equal(20000, found + converter.GetList().Count);
        }
    }
}
