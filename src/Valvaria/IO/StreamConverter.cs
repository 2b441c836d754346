/*
 * Cuts framed records out of a byte stream that arrives in pieces. Write appends to a pending
 * buffer under a lock. Each GetList or GetRawList call moves those bytes into a work buffer, scans
 * it once per format from that format's saved offset, and adds each complete frame to a result
 * list that grows until FlushList or Flush. After the scan, bytes that every format has passed and
 * that no unfinished frame needs are dropped from the front. A running offset keeps reported
 * positions counted from the first byte written since construction or the last Flush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Valvaria.IO
{
    /// <summary>
    /// バイト配列をStreamFormatオブジェクトに変換する
    /// </summary>
    public class StreamConverter
    {
        /// <summary>
        /// 変換するフォーマットの一覧
        /// </summary>
        public List<StreamFormat> Formats { get; }
        /// <summary>
        /// 書き込まれているバイナリの長さ
        /// </summary>
        public long WritedLength { get; private set; }

        #region Used in Process
        /// <summary>
        /// Write専用
        /// </summary>
        private MemoryStream writeBuffer;
        /// <summary>
        /// Guards writeBuffer, which FindPattern replaces
        /// </summary>
        private readonly object writeLock = new object();
        /// <summary>
        /// Write専用
        /// </summary>
        private MemoryStream workBuffer;
        /// <summary>
        /// 変換結果のリスト
        /// </summary>
        private List<FoundStream> streams;
        /// <summary>
        /// フォーマットごとのバッファの読み取り開始位置
        /// </summary>
        private List<long> offsets;
        /// <summary>
        /// ワークバッファのリセット後の0位置の絶対位置
        /// </summary>
        private long absolutePositionOffset;
        #endregion
        /// <summary>
        /// offsets holds one resume position per format, paired by index with Formats.
        /// </summary>
        public StreamConverter(StreamFormat format)
        {
            Formats = new List<StreamFormat> { format };
            this.offsets = new List<long>() { 0 };

            this.writeBuffer = new MemoryStream();
            this.workBuffer = new MemoryStream();
            this.streams = new List<FoundStream>();
            WritedLength = 0;
            absolutePositionOffset = 0;
        }
        /// <summary>
        /// 解析したいフォーマットをリストで指定
        /// </summary>
        /// <param name="formats"></param>
        public StreamConverter(List<StreamFormat> formats)
        {
            Formats = new List<StreamFormat>();
            this.offsets = new List<long>();
            // Copies the formats into a new list and gives each a start offset of 0, so Formats
            // and offsets stay the same length.
            formats.ForEach(
                format =>
                {
                    Formats.Add(format);
                    this.offsets.Add(0);
                }
            );
            this.writeBuffer = new MemoryStream();
            this.workBuffer = new MemoryStream();
            this.streams = new List<FoundStream>();
            WritedLength = 0;
            absolutePositionOffset = 0;
        }
        /// <summary>
        /// StreamFormatが渡されていない場合にnewするように働きかける<br />
        /// これで動かない場合はnew()ではないコンストラクタを使用する
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="TInstance"></typeparam>
        /// <returns></returns>
        private static Func<T, TInstance> CreateFactory<T, TInstance>()
        {
            // Resolves a public instance constructor of TInstance that takes a single T and
            // compiles it into a delegate that acts like t => new TInstance(t), so the reflection
            // work is done once per factory.
            var types = new Type[] { typeof(T) };
            var ctor = typeof(TInstance).GetConstructor(
                  BindingFlags.Public | BindingFlags.Instance | BindingFlags.Public
                , Type.DefaultBinder, types, null);
            var parameters = types.Select(Expression.Parameter).ToArray();

            return Expression
              .Lambda<Func<T, TInstance>>(Expression.New(ctor, parameters), parameters)
              .Compile();
        }
        /// <summary>
        /// 変換元のバイト配列を流し込む
        /// </summary>
        /// <param name="data"></param>
        public void Write(byte[] data)
        {
            // The hand-off into writeBuffer and the WritedLength update are locked together.
            lock (this.writeLock)
            {
                this.writeBuffer.Write(data, 0, data.Length);
                WritedLength += data.Length;
            }
        }
        /// <summary>
        /// フォーマットに適合しているバイト配列をStreamFormatの派生クラスに変換する
        /// <para>変換後はその部分のデータを削除する</para>
        /// </summary>
        /// <returns>キー：オフセット位置（絶対位置）値：フォーマットに適合した配列データ</returns>
        public List<FoundStream> GetList()
        {
            // Each call adds the frames found in newly written data to the kept list and returns a
            // copy of the whole list, so frames from earlier calls come back again until FlushList
            // or Flush.
            FindPattern().ForEach(
                stream => streams.Add(stream));

            return streams.ToList();
        }
        /// <summary>
        /// フォーマットに適合しているバイト配列
        /// <para>変換後はその部分のデータを削除する</para>
        /// </summary>
        /// <returns>キー：オフセット位置（絶対位置）値：フォーマットに適合した配列データ</returns>
        public List<KeyValuePair<long, byte[]>> GetRawList()
        {
            FindPattern().ForEach(
                stream => streams.Add(stream));
            // Returns the same accumulated list as GetList, reduced to absolute position and frame
            // bytes; entries are ordered by call and, within one call, by position.
            var results = streams.Select(stream => new KeyValuePair<long, byte[]>(stream.Position, stream.Bytes));

            return results.ToList();
        }
        /// <summary>
        /// StreamConverterをリセットする
        /// <para>すべて初期化するため、解析中のデータがある場合は注意</para>
        /// </summary>
        public void Flush()
        {
            // Discards pending and partly scanned bytes and all results, and resets every format's
            // offset and the position base to 0.
            this.writeBuffer.Close();
            this.writeBuffer = new MemoryStream();
            this.workBuffer.Close();
            this.workBuffer = new MemoryStream();
            streams.Clear();
            offsets.Clear();
            Formats.ForEach(
                format =>
                {
                    this.offsets.Add(0);
                }
            );
            WritedLength = 0;
            absolutePositionOffset = 0;
        }
        /// <summary>
        /// 変換結果で得ているリストの内部データを消去する
        /// </summary>
        public void FlushList()
        {
            // Only results are dropped; buffered bytes, offsets and the position base stay, so
            // frames still in progress are found on later calls.
            streams.Clear();
        }
        /// <summary>
        /// 引数に指定したフォーマットの変換処理を開始する
        /// </summary>
        /// <param name="keepWorkBuffer">
        /// 変換する部分のデータをワークバッファから削除しない
        /// <para>開発用</para>
        /// </param>
        /// <returns></returns>
        private List<FoundStream> FindPattern(bool keepWorkBuffer = false)
        {
            // Pending writes move into the work buffer, and the writeBuffer is replaced, under the
            // lock, so a Write racing with this swap lands in the new stream.
            lock (this.writeLock)
            {
                var buffer = this.writeBuffer.ToArray();
                this.workBuffer.Write(buffer, 0, buffer.Length);
                this.writeBuffer.Close();
                this.writeBuffer = new MemoryStream();
            }
            var results = new List<KeyValuePair<long, byte[]>>();
            var changedStreams = new List<FoundStream>();

            // With nothing written so far there is no scan and no trimming.
            if (workBuffer.Length <= 0)
            {
                return changedStreams;
            }
            // 有効なデータのみ処理する
            var minMoveBackCount = workBuffer.Length - 1;
            // minMoveBackCount, the trim point, becomes the smallest position any format still
            // needs; it starts at the last byte's index, so each call drops at most Length - 1
            // bytes and the final byte always stays.
            var formatIndex = 0;

            foreach (var format in this.Formats)
            {
                // Each format rescans from its own saved offset, so the formats progress
                // independently over the same bytes.
                workBuffer.Seek(this.offsets[formatIndex], SeekOrigin.Begin);
                // found counts start bytes matched so far, foundPoint is where the current frame's
                // start bytes begin, and foundSecondPoint is a later position to resume from if
                // the current attempt fails.
                int found = 0;
                long foundPoint = -1;
                var foundSecondPoint = -1L;
                long firstFoundPoint = this.offsets[formatIndex];
                // Set when a variable-length frame has begun but its end bytes are not in the
                // buffer yet.
                bool isWaitingForNextChunk = false;
                var chunk = new MemoryStream();

                // Scanning goes on only while at least format.Length bytes, counting start bytes
                // already matched, remain unread; shorter tails wait for the next call.
                while (workBuffer.Length != workBuffer.Position && format.Length <= workBuffer.Length - workBuffer.Position + found)
                {
                    var data = Convert.ToByte(workBuffer.ReadByte());
                    if (found != format.StartBytes.Length)
                    {
                        if (data == format.StartBytes[found])
                        {
                            // もし先にチャンクに書き込まない場合
                            chunk.Write(
                                new byte[] { data }
                                , 0, 1);
                            // foundPoint plus absolutePositionOffset becomes the frame's reported
                            // Position.
                            if (found == 0) { foundPoint = workBuffer.Position - 1; }
                            // 後で一致するかもしれないので現在位置を記録しておく
                            if (foundSecondPoint == -1 && found != 0 && data == format.StartBytes[0])
                            {
                                // Records the first later byte in a partial match that equals
                                // StartBytes[0]. Example: StartBytes AA AA BB over AA AA AA BB
                                // fails at index 2 and resumes from index 1, so the frame found
                                // starts at 1.
                                foundSecondPoint = workBuffer.Position - 1;
                            }
                            found++;
                        }
                        else
                        {
                            chunk.Close();
                            chunk = new MemoryStream();
                            // 後で一致するかもしれないポジションがあれば戻す
                            if (foundSecondPoint != -1)
                            {
                                workBuffer.Seek(foundSecondPoint, SeekOrigin.Begin);
                            }
                            else if (found != 0)
                            {
                                // Without a saved point, stepping back one byte lets the
                                // mismatching byte be tried again as StartBytes[0]; a mismatch
                                // with found at 0 needs no step back.
                                workBuffer.Seek(-1, SeekOrigin.Current);
                            }
                            found = 0;
                            foundSecondPoint = -1;
                        }
                    }
                    else
                    {
                        // data is now the first byte after the complete start bytes;
                        // writeBytesCount tracks how many frame bytes have been consumed.
                        var writeBytesCount = found;
                        // 後で一致しないかもしれないために現在位置を記録しておく
                        if (foundSecondPoint == -1)
                        {
                            // Default retry point: if the fixed end check fails, the scan resumes
                            // at the byte right after the start bytes.
                            foundSecondPoint = workBuffer.Position - 1;
                        }

                        if (format.IsFixed)
                        {
                            // Fixed frames take exactly PayloadLength bytes, beginning with data,
                            // without inspecting them; with no payload, data is put back so it is
                            // read as the first end byte.
                            if (0 < format.PayloadLength)
                            {
                                chunk.Write(new byte[] { data }, 0, 1);
                                for (var i = 1; i < format.PayloadLength; i++)
                                {
                                    chunk.Write(new byte[] { Convert.ToByte(workBuffer.ReadByte()) }, 0, 1);
                                    writeBytesCount++;
                                }
                            }
                            else
                            {
                                workBuffer.Seek(-1, SeekOrigin.Current);
                            }
                        }
                        else
                        {
                            // Variable frames put data back so the separator, end-byte or body
                            // scans below begin right after the start bytes.
                            workBuffer.Seek(-1, SeekOrigin.Current);
                            var payloadStartPosition = workBuffer.Position;
                            var usedSeparator = false;
                            var payloadFound = false;
                            // Payload部の開始を知らせるセパレータを使用するフォーマットの解析処理
                            if (format.UseSeparatorBetweenStartBytesAndPayload)
                            {
                                // With a separator there are three outcomes: the full separator
                                // follows and the body scan runs after it; EndBytes follow at once
                                // and an empty-payload frame is recorded; or neither, and
                                // start-byte matching resumes right after the start bytes.
                                using (var payloadStart = new MemoryStream())
                                {
                                    var separatorFounded = 0;
                                    while (workBuffer.Position < workBuffer.Length)
                                    {
                                        var separatorByte = Convert.ToByte(workBuffer.ReadByte());
                                        payloadStart.WriteByte(separatorByte);
                                        // Stops at the first byte that breaks the separator;
                                        // payloadStart keeps the bytes read so they can join the
                                        // frame if the whole separator matches.
                                        if (separatorByte != format.SeparatorBetweenStartBytesAndPayload[separatorFounded])
                                        {
                                            break;
                                        }
                                        separatorFounded++;
                                        if (separatorFounded == format.SeparatorBetweenStartBytesAndPayload.Length)
                                        {
                                            usedSeparator = true;
                                            var payloadStartBytes = payloadStart.ToArray();
                                            chunk.Write(payloadStartBytes, 0, payloadStartBytes.Length);
                                            writeBytesCount += separatorFounded;
                                            break;
                                        }
                                    }
                                }
                                // Rewinds so the same bytes are tested against EndBytes instead.
                                if (usedSeparator is false)
                                {
                                    workBuffer.Seek(payloadStartPosition, SeekOrigin.Begin);
                                    using (var endOfPayload = new MemoryStream())
                                    {
                                        var paloadFound = 0;
                                        while (workBuffer.Position < workBuffer.Length)
                                        {
                                            var separatorByte = Convert.ToByte(workBuffer.ReadByte());
                                            endOfPayload.WriteByte(separatorByte);
                                            if (separatorByte != format.EndBytes[paloadFound])
                                            {
                                                break;
                                            }
                                            paloadFound++;
                                            if (paloadFound == format.EndBytes.Length)
                                            {
                                                payloadFound = true;
                                                var payloadStartBytes = endOfPayload.ToArray();
                                                chunk.Write(payloadStartBytes, 0, payloadStartBytes.Length);
                                                // The frame recorded here is the start bytes
                                                // followed directly by the end bytes.
                                                results.Add(new KeyValuePair<long, byte[]>(this.absolutePositionOffset + foundPoint, chunk.ToArray()));
                                                changedStreams.Add(new FoundStream(format, chunk.ToArray(), this.absolutePositionOffset + foundPoint));
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (usedSeparator is false && payloadFound is false)
                                {
                                    // Neither matched, so this start-byte match is dropped and
                                    // scanning continues from the byte after the start bytes.
                                    workBuffer.Seek(payloadStartPosition, SeekOrigin.Begin);
                                    chunk.Close();
                                    chunk = new MemoryStream();
                                    found = 0;
                                    foundSecondPoint = -1;
                                    continue;
                                }
                                // The empty frame is complete, and the stream position is already
                                // past its end bytes.
                                if (payloadFound is true)
                                {
                                    chunk.Close();
                                    chunk = new MemoryStream();
                                    found = 0;
                                    foundSecondPoint = -1;
                                    continue;
                                }
                            }
                            // Points back at the first start byte, the current position minus the
                            // start and separator bytes, so an unfinished frame can be rescanned
                            // whole on the next call.
                            firstFoundPoint = workBuffer.Position - writeBytesCount;
                            // 終了コードが出てくるまで探す ただし先頭バイトが出てきた時点で探索終了
                            var buffer = new MemoryStream();
                            var layOverBytes = new MemoryStream();
                            var endFor = 0;
                            var bufferClosed = false;
                            // The body ends only at a full EndBytes match or at the end of the
                            // data; start bytes appearing inside the body do not end it.
                            while (workBuffer.Position < workBuffer.Length)
                            {
                                var byteData = Convert.ToByte(workBuffer.ReadByte());
                                // layOverBytes holds the bytes of a partial EndBytes match plus
                                // the byte just read.
                                layOverBytes.WriteByte(byteData);
                                // On a mismatch, only the first byte of the pending partial
                                // end-byte match is moved into the body. The scan steps back to the
                                // byte after it, so the rest, the mismatching byte included, is
                                // rechecked as the start of EndBytes.
                                if (byteData != format.EndBytes[endFor])
                                {
                                    endFor = 0;
                                    var layoverBytes = layOverBytes.ToArray();
                                    buffer.Write(layoverBytes, 0, 1);
                                    // Example with EndBytes 0D 0A and body bytes 0D 0D 0A: the
                                    // second 0D breaks the match, the first 0D goes to the body,
                                    // the scan steps back to the second 0D, and 0D 0A then closes
                                    // the frame.
                                    workBuffer.Seek(1 - layoverBytes.Length, SeekOrigin.Current);
                                    layOverBytes.Close();
                                    layOverBytes = new MemoryStream();
                                }
                                else
                                {
                                    endFor++;
                                }
                                if (endFor == format.EndBytes.Length)
                                {
                                    bufferClosed = true;
                                    break;
                                }
                            }
                            if (bufferClosed)
                            {
                                // The recorded frame is start bytes, any separator, body and end
                                // bytes; variable frames read no AfterEndBytesLength bytes.
                                var bytesBuff = buffer.ToArray();
                                chunk.Write(bytesBuff, 0, bytesBuff.Length);
                                var layoverBytes = layOverBytes.ToArray();
                                chunk.Write(layoverBytes, 0, layoverBytes.Length);
                                results.Add(new KeyValuePair<long, byte[]>(this.absolutePositionOffset + foundPoint, chunk.ToArray()));
                                changedStreams.Add(new FoundStream(format, chunk.ToArray(), this.absolutePositionOffset + foundPoint));
                            }
                            else
                            {
                                // The body scan stopped at the end of the data, so the while loop
                                // ends after this iteration and the frame is retried from
                                // firstFoundPoint on the next call.
                                isWaitingForNextChunk = true;
                            }
                            buffer.Close();
                            // すべてそのまま捨てる
                            layOverBytes.Close();
                            chunk.Close();
                            chunk = new MemoryStream();
                            found = 0;
                            foundSecondPoint = -1;
                            continue;
                        }
                        // Fixed frames must be followed by every EndBytes byte in order; the first
                        // mismatch drops the attempt and resumes at foundSecondPoint.
                        var end = false;
                        for (var i = 0; i < format.EndBytes.Length; i++)
                        {
                            var endByte = Convert.ToByte(workBuffer.ReadByte());
                            if (endByte == format.EndBytes[i])
                            {
                                chunk.Write(new byte[] { endByte }, 0, 1);
                                writeBytesCount++;
                            }
                            else
                            {
                                end = true;
                                break;
                            }
                        }
                        if (end)
                        {
                            workBuffer.Seek(foundSecondPoint, SeekOrigin.Begin);
                            chunk.Close();
                            chunk = new MemoryStream();
                            found = 0;
                            foundSecondPoint = -1;
                        }
                        else
                        {
                            // After valid end bytes, AfterEndBytesLength more bytes are added to
                            // the frame without checks.
                            for (var i = 0; i < format.AfterEndBytesLength; i++)
                            {
                                var afterEndByte = Convert.ToByte(workBuffer.ReadByte());
                                chunk.Write(new byte[] { afterEndByte }, 0, 1);
                                writeBytesCount++;
                            }
                            results.Add(new KeyValuePair<long, byte[]>(this.absolutePositionOffset + foundPoint, chunk.ToArray()));
                            changedStreams.Add(new FoundStream(format, chunk.ToArray(), this.absolutePositionOffset + foundPoint));
                            chunk.Close();
                            chunk = new MemoryStream();
                            found = 0;
                            foundSecondPoint = -1;
                        }
                    }
                }
                // Tracks the earliest position reached by any format, so bytes that some format
                // has not scanned yet stay in the buffer.
                if (workBuffer.Position < minMoveBackCount)
                {
                    minMoveBackCount = workBuffer.Position;
                }
                // On the next call this format resumes where the scan stopped.
                this.offsets[formatIndex] = workBuffer.Position;
                if (this.offsets[formatIndex] < 0) { this.offsets[formatIndex] = 0; }

                // An unfinished variable frame overrides that: the format resumes at the frame's
                // first start byte, and those bytes are kept through the trim.
                if (isWaitingForNextChunk)
                {
                    this.offsets[formatIndex] = firstFoundPoint;
                    if (firstFoundPoint < minMoveBackCount)
                    {
                        minMoveBackCount = firstFoundPoint;
                    }
                }
                formatIndex++;
            }
            results.Sort((a, b) => Convert.ToInt32(a.Key - b.Key));
            // The lists are built format by format, so sorting puts frames from all formats into
            // stream order.
            changedStreams.Sort((a, b) => Convert.ToInt32(a.Position - b.Position));

            // The base grows by the number of bytes dropped from the front, so positions stay
            // counted from the first written byte. Example: 100 buffered bytes, one format done at
            // 100 and one waiting at 60, give a trim at 60; 40 bytes remain, offsets become 40 and
            // 0, and the base grows by 60.
            absolutePositionOffset += minMoveBackCount;
            if (false == keepWorkBuffer)
            {
                // The work buffer is rebuilt from the trim point on, and every offset is shifted
                // down by the same count so it stays valid in the new buffer.
                var remainingDataLength = Convert.ToInt32(this.workBuffer.Length - minMoveBackCount);
                if (remainingDataLength < 0) { remainingDataLength = 0; }
                var remainingData = new byte[remainingDataLength];
                workBuffer.Seek(minMoveBackCount, SeekOrigin.Begin);
                workBuffer.Read(remainingData, 0, remainingDataLength);
                this.workBuffer.Close();
                this.workBuffer = new MemoryStream();
                this.workBuffer.Write(remainingData, 0, remainingDataLength);
                for (var i = 0; i < this.offsets.Count; i++)
                {
                    this.offsets[i] -= minMoveBackCount;
                }
            }
            return changedStreams;
        }
        #region メソッド：動作確認用
        public byte[] DumpWriteBuffer()
        {
            // Bytes written since the last scan, not yet moved to the work buffer.
            return this.writeBuffer.ToArray();
        }
        public byte[] DumpWorkBuffer()
        {
            // Bytes kept from earlier scans plus the bytes moved in by the last one.
            return this.workBuffer.ToArray();

        }

        public long GetWriteBufferLength()
        {
            return this.writeBuffer.Length;
        }

        public long GetWorkBufferLength()
        {
            return this.workBuffer.Length;
        }
        #endregion
        /// <summary>
        /// フォーマットを指定したデータストリーム
        /// </summary>
        public class FoundStream
        {
            /// <summary>
            /// このデータストリームのフォーマット
            /// </summary>
            public StreamFormat Format { get; }
            /// <summary>
            /// このデータストリームのバイト配列
            /// </summary>
            public byte[] Bytes { get; }
            /// <summary>
            /// このデータストリームの解析開始位置
            /// </summary>
            public long Position { get; }
            /// <summary>
            /// bytes is the whole matched frame, starting with its start bytes, and position is
            /// absolute since construction or the last Flush.
            /// </summary>
            public FoundStream(StreamFormat format, byte[] bytes, long position)
            {
                Format = format;
                Bytes = bytes;
                Position = position;
            }
            /// <summary>
            /// 指定されたフォーマットの型と一致するか
            /// </summary>
            /// <param name="type"></param>
            /// <returns></returns>
            [Obsolete("このメソッドの使用は非推奨です。Isの使用を検討してください")]
            public bool IsTypeof(Type type)
            {
                // Compares the exact runtime type, so a format of a derived type does not match
                // its base type.
                return Format.GetType() == type;
            }
            /// <summary>
            /// 指定されたフォーマットの型と一致するか
            /// </summary>
            /// <returns></returns>
            public bool Is(StreamFormat format)
            {
                // Leaves the comparison to StreamFormat.Is.
                return Format.Is(format);
            }

        }
    }
}
