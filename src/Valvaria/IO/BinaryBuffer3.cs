/*
 * Keeps a bounded byte queue inside one fixed array: writes append after the last byte, and
 * removals from the head mostly just advance a start index. The array holds DataLimit bytes plus a
 * 1% slack. RemoveHead moves the live bytes back to index 0 once the start index would reach that
 * slack, which keeps the start index plus DataLimit inside the array. All positions that Pick,
 * FindFromHead, FindFromTail and RemoveTo take or return are counted from the first live byte, not
 * from the array.
 */
using System;

namespace Valvaria.IO
{
    public class BinaryBuffer3
    {
        public const int DefaultDataLimit = 1000000;
        private const int NotAssigned = -1;
        private int startIndex;
        /// <summary>
        /// Array index of the last live byte, inclusive; with startIndex it gives Length, so an
        /// empty buffer at startIndex 0 has endIndex -1.
        /// </summary>
        private int endIndex;
        /// <summary>
        /// Slack size: while startIndex stays below it, head removals only move startIndex. Integer
        /// division makes it 0 for limits under 100, and then every RemoveHead compacts.
        /// </summary>
        private int dataShiftSize;
        private byte[] internalBuffer;


        /// <summary>
        /// バッファが内部的に確保するサイズ（byte）
        /// </summary>
        public int DataLimit { get; }
        /// <summary>
        /// バッファに格納されているデータの長さ（byte）
        /// </summary>
        public int Length
        {
            get
            {
                return endIndex + 1 - startIndex;
            }
        }
        private Span<byte> BufferSpan
        {
            get
            {
                // Rebuilt on every access from the current indices, so a span taken before a write
                // or removal does not show the later length.
                return new Span<byte>(internalBuffer).Slice(startIndex, Length);
            }
        }

        public BinaryBuffer3(int dataLimit = DefaultDataLimit)
        {
            DataLimit = dataLimit;
            dataShiftSize = dataLimit / 100;
            startIndex = 0;
            endIndex = NotAssigned;
            // The extra dataShiftSize bytes let startIndex sit anywhere below dataShiftSize while
            // up to DataLimit bytes follow it; with the default limit that is 1,000,000 + 10,000
            // bytes.
            internalBuffer = new byte[dataLimit + dataShiftSize];
        }

        /// <summary>
        /// byteを末尾に書き込む
        /// </summary>
        /// <param name="data"></param>
        /// <exception cref="Exception"></exception>
        public void Write(byte data)
        {
            // The new length may not exceed DataLimit; the byte lands at array index startIndex +
            // Length, which is endIndex + 1.
            if (DataLimit.CompareTo(Length + 1) < 0)
            {
                throw new Exception(string.Format("The capacity of the buffer has been exceeded: {0} / {1}", Length + 1, DataLimit));
            }
            var writableSpan = internalBuffer.AsSpan().Slice(Length + startIndex, 1);
            writableSpan[0] = data;
            endIndex++;
        }
        /// <summary>
        /// byteの配列を末尾に書き込む
        /// </summary>
        /// <param name="data"></param>
        /// <exception cref="Exception"></exception>
        public void Write(byte[] data)
        {
            var writeLength = data.Length;
            var catchedLength = this.Length + data.Length;
            // The whole array is checked against the limit before any byte is copied, so a
            // rejected write leaves the buffer unchanged.
            if (DataLimit.CompareTo(catchedLength) < 0)
            {
                throw new Exception(string.Format("The capacity of the buffer has been exceeded: {0} / {1}", catchedLength, DataLimit));
            }
            Span<byte> writableSpan = internalBuffer.AsSpan().Slice(Length + startIndex, writeLength);
            for (var i = 0; i < writeLength; i++)
            {
                writableSpan[i] = data[i];
            }
            endIndex += writeLength;
        }
        /// <summary>
        /// 現在のバッファのデータを取得する
        /// </summary>
        /// <returns></returns>
        public byte[] Dump()
        {
            return BufferSpan.ToArray();
        }
        /// <summary>
        /// バッファ内の指定の区間データを取り出す
        /// </summary>
        /// <param name="startIndex"></param>
        /// <param name="endIndex"></param>
        /// <returns></returns>
        public byte[] Pick(int startIndex = 0, int endIndex = NotAssigned)
        {
            // Both bounds are inclusive and counted from the first live byte; the default -1 means
            // the last byte, so Pick(2, 4) returns three bytes and Pick() returns the same bytes
            // as Dump.
            if (endIndex == NotAssigned) { endIndex = Length - 1; }
            return BufferSpan.Slice(startIndex, endIndex - startIndex + 1).ToArray();
        }
        /// <summary>
        /// バッファを初期化する
        /// </summary>
        public void Clear()
        {
            // The array is not cleared; later writes simply overwrite the old bytes.
            startIndex = 0;
            endIndex = NotAssigned;
        }
        /// <summary>
        /// バッファの先頭からパターンを探す
        /// </summary>
        /// <param name="findData"></param>
        /// <returns>見つかった位置 見つからなかった場合は-1</returns>
        public int FindFromHead(byte[] findData, int startPosition = 0, int endPosition = 0)
        {
            // Naive matcher: after a mismatch the scan restarts one byte past where the partial
            // match began, so overlapping partial matches are not missed.
            var findPosition = 0;
            // startPosition is counted from the first live byte; FindFromTail passes its candidate
            // index here to test for a match that starts exactly there.
            int i = startPosition;
            var bufferSpan = BufferSpan;
            // endPosition is the last index a match may end on, inclusive; the default 0 means the
            // whole buffer, so a search cannot be limited to index 0 alone.
            var roopEndIndex = bufferSpan.Length - 1;
            if (endPosition != 0)
            {
                roopEndIndex = endPosition;
            }
            for (; i <= roopEndIndex; i++)
            {
                if (bufferSpan[i] == findData[findPosition])
                {
                    findPosition++;
                    if (findPosition == findData.Length)
                    {
                        return i - (findData.Length - 1);
                    }
                    else
                    {
                        continue;
                    }
                }
                // Example: searching 01 02 in 01 01 02 matches at 0, fails at 1 with findPosition
                // 1, steps i back to 0, and the loop increment retries from 1, where the match
                // completes and 2 - 1 = 1 is returned.
                i -= findPosition;
                findPosition = 0;
            }
            return -1;
        }
        /// <summary>
        /// バッファの末尾からパターンを探す
        /// </summary>
        /// <param name="findData"></param>
        /// <param name="startPosition"></param>
        /// <returns>見つかった位置 見つからなかった場合は-1</returns>
        public int FindFromTail(byte[] findData, int startPosition = NotAssigned)
        {
            var bufferSpan = BufferSpan;
            // By default the scan starts at the last byte and walks left; the forward search runs
            // only where the first pattern byte occurs. No match gives -1.
            for (var i = (startPosition == NotAssigned) ? Length - 1 : startPosition; 0 <= i; i--)
            {
                if (bufferSpan[i] == findData[0])
                {
                    // A forward search from i that stops at i is a match starting at i, so the
                    // result is the last match starting at or before the start position.
                    if (FindFromHead(findData, i) == i)
                    {
                        return i;
                    }
                }
            }
            return NotAssigned;
        }
        /// <summary>
        /// バッファの先頭から指定のバイト数を削除する
        /// </summary>
        /// <param name="removeByteCount"></param>
        public void RemoveHead(int removeByteCount)
        {
            // Example with dataShiftSize 10000: startIndex 9990 plus 20 removed bytes gives 10010,
            // so the bytes are compacted instead of only moving the start.
            if (dataShiftSize > (startIndex + removeByteCount))
            {
                startIndex += removeByteCount;
            }
            else
            {
                var remainingSpanFromHead = BufferSpan.Slice(removeByteCount, Length - removeByteCount);
                for (var i = 0; i < remainingSpanFromHead.Length; i++)
                {
                    // Copying forward works here because each source index is at least as large as
                    // its destination.
                    internalBuffer[i] = remainingSpanFromHead[i];
                }
                // Subtracts the removed bytes plus the old start offset. Example: startIndex 9990,
                // endIndex 10099 (110 bytes), removing 20 leaves 90 bytes and endIndex 10099 -
                // 10010 = 89.
                endIndex -= removeByteCount + startIndex;
                startIndex = 0;
            }
        }
        /// <summary>
        /// バッファの末尾から指定のバイト数を削除する
        /// </summary>
        /// <param name="removeByteCount"></param>
        public void RemoveTail(int removeByteCount)
        {
            // Only the end index moves; the dropped bytes stay in the array until later writes
            // overwrite them.
            endIndex -= removeByteCount;
        }
        /// <summary>
        /// バッファの先頭から指定のセル番までのデータを削除する
        /// </summary>
        /// <param name="removeToTargetIndex"></param>
        public void RemoveTo(int removeToTargetIndex)
        {
            // The target index is inclusive and counted from the first live byte, so RemoveTo(4)
            // drops five bytes; this lines up with positions returned by FindFromHead.
            RemoveHead(removeToTargetIndex + 1);
        }
    }
}
