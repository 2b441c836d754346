using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using static System.Threading.Thread;

namespace Valvaria.IO.File
{
    /// <summary>
    /// Collects text from any thread and writes it from one long-running background task, on a
    /// fixed polling interval.
    /// </summary>
    public class QueuingWriter : IDisposable
    {
        /// <summary>
        /// デフォルトの書き込み間隔(ミリ秒)
        /// </summary>
        private const int DefaultIntervalTimer = 1 * 1000 * 10;
        /// <summary>
        /// デフォルトの最大キュー貯め込み数(これを超えたら溜め込み数をクリアする)
        /// </summary>
        private const int DefaultMaximumQueuingCount = 10;


        /// <summary>
        /// 実ファイルパスを生成するためのロジック
        /// </summary>
        private Func<string, string, string> realFilepathGenerator;



        /// <summary>
        /// 文字列書き込みキュー
        /// </summary>
        private ConcurrentQueue<string> queue;
        /// <summary>
        /// 処理キャンセル用トークン
        /// </summary>
        private CancellationTokenSource cts;
        /// <summary>
        /// 書き込み処理用タスク
        /// </summary>
        private Task task;




        /// <summary>
        /// 書き込み先ファイルパスを取得します
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// 最終的な書き込み先ファイルパスを取得します
        /// </summary>
        public string RealFilePath { get; }

        /// <summary>
        /// BOMを書き込むかどうかを取得します
        /// </summary>
        public bool IsPutBom { get; }

        /// <summary>
        /// 自動改行オンオフを取得します
        /// </summary>
        public bool AutoLineBreak { get; }

        /// <summary>
        /// ポーリング時間を取得します
        /// </summary>
        public int IntervalTimer { get; }

        /// <summary>
        /// 最大キューイング数を取得します
        /// </summary>
        public int MaximumQueuingCount { get; }

        /// <summary>
        /// 書き込み処理を実行中かどうかを取得します
        /// </summary>
        public bool IsRunning =>
                task != null &&
                task.Status == TaskStatus.Running;

        /// <summary>
        /// 現在、書き込み待ち状態の情報(文字列情報)の数を取得します
        /// </summary>
        public int QueueCount => queue.Count;


        /// <summary>
        /// パスとオプション情報を使ってQueuingWriterのインスタンスを作成し
        /// 書き込み処理を開始する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="putBom">BOM表記の有無</param>
        /// <param name="autoLineBreak">改行の有無</param>
        /// <param name="intervalTimer">ポーリング時間</param>
        /// <param name="maximumQueuingCount">最大の溜め込み数</param>
        public QueuingWriter(
            string filePath,
            bool putBom = false, bool autoLineBreak = false,
            int intervalTimer = DefaultIntervalTimer,
            int maximumQueuingCount = DefaultMaximumQueuingCount)
        {
            FilePath = filePath;
            IsPutBom = putBom;
            AutoLineBreak = autoLineBreak;
            IntervalTimer = intervalTimer;
            MaximumQueuingCount = maximumQueuingCount;

            // With the default generator, all queued text goes to FilePath.
            realFilepathGenerator = (path, content) => FilePath;
            RealFilePath = realFilepathGenerator(FilePath, "");

            queue = new ConcurrentQueue<string>();
            cts = new CancellationTokenSource();
            task = Task.Factory
                    .StartNew(WriteOperation, CancellationToken.None,
                        TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// パスとオプション情報を使ってQueuingWriterのインスタンスを作成し
        /// 書き込み処理を開始する
        /// </summary>
        /// <param name="filePath">ファイルパス</param>
        /// <param name="putBom">BOM表記の有無</param>
        /// <param name="autoLineBreak">改行の有無</param>
        /// <param name="intervalTimer">ポーリング時間</param>
        /// <param name="maximumQueuingCount">最大の溜め込み数</param>
        public QueuingWriter(
            string filePath, Func<string, string, string> filepathGenerator,
            bool putBom = false, bool autoLineBreak = false,
            int intervalTimer = DefaultIntervalTimer,
            int maximumQueuingCount = DefaultMaximumQueuingCount)
        {
            FilePath = filePath;
            IsPutBom = putBom;
            AutoLineBreak = autoLineBreak;
            IntervalTimer = intervalTimer;
            MaximumQueuingCount = maximumQueuingCount;

            realFilepathGenerator = filepathGenerator;
            RealFilePath = realFilepathGenerator(FilePath, "");

            queue = new ConcurrentQueue<string>();
            cts = new CancellationTokenSource();
            task = Task.Factory
                    .StartNew(WriteOperation, CancellationToken.None,
                        TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }



        /// <summary>
        /// 書き込み処理が実行状態になるまで待つ
        /// <para>A worker that has already ended, by Dispose or by a fault, ends the wait too.</para>
        /// </summary>
        public void WaitStatusToRunning()
        {
            while (true)
            {
                if (IsRunning || task.IsCompleted)
                {
                    break;
                }
                // 空振り防止
                Sleep(30);
            }
        }

        /// <summary>
        /// キューに書き込み情報を入れる
        /// </summary>
        /// <param name="writeString"></param>
        public void Enqueue(string writeString)
        {
            queue.Enqueue(writeString);
        }


        /// <summary>
        /// IDisposableのインタフェースの実装。
        /// 書き込み処理をキャンセルして、終了するまで
        /// 想定タイムアウト時間待機する。
        /// </summary>
        public void Dispose()
        {
            try
            {
                cts.Cancel();
                // Waits for one full interval plus 1 s, because the worker may be in
                // Sleep(IntervalTimer) when cancellation arrives. With the default that is 11000
                // ms. Exceptions are swallowed so Dispose does not throw.
                task.Wait(IntervalTimer + (1 * 1000));
            }
            catch { }
        }

        /// <summary>
        /// 書き込み処理
        /// ポーリング間隔に基づき、キュー内の書き込み情報を取り出して実際に書き込む
        /// </summary>
        private void WriteOperation()
        {
            // The writer is created on the worker thread, so the file stays locked only while the
            // task runs; using disposes it also when a write throws.
            UTF8Encoding pragmaEncoding = new UTF8Encoding(IsPutBom);

            using var writer = new ExclusiveFileWriter(FilePath, pragmaEncoding, AutoLineBreak, LineBreakCode.CRLF, realFilepathGenerator);

            var contents = new List<string>();
            while (true)
            {
                string content = string.Empty;
                if (cts.IsCancellationRequested)
                {
                    // On cancellation the queue is drained and flushed before the return disposes
                    // the writer, so text queued before Dispose is still written.
                    while (queue.TryDequeue(out content))
                    {
                        contents.Add(content);
                    }
                    OutputListToFile(writer, contents);
                    return;
                }
                while (queue.TryDequeue(out content))
                {
                    contents.Add(content);
                    // Flushes once the batch exceeds the limit. With the default of 10, batches of
                    // 11 are written, bounding how much is buffered per write.
                    if (MaximumQueuingCount < contents.Count)
                    {
                        OutputListToFile(writer, contents);
                        contents.Clear();
                    }
                }
                if (0 < contents.Count)
                {
                    OutputListToFile(writer, contents);
                    contents.Clear();
                }
                // Cancellation is only seen after this sleep, which is why Dispose waits for one
                // interval.
                Sleep(IntervalTimer);
            }
        }

        /// <summary>
        /// 入力文字列郡をファイルに書き込む
        /// </summary>
        /// <param name="fs"></param>
        /// <param name="strings"></param>
        private void OutputListToFile(ExclusiveFileWriter fs, List<string> strings)
        {
            fs.Write(strings);
        }
    }
}
