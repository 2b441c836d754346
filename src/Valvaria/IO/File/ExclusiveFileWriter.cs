/*
 * Writes text to one or more files, holding each one open for writing from first use until it is
 * released or the writer is disposed. A path generator maps each string to the file it belongs in;
 * the default one returns the base path for everything. Streams are cached per generated path, and
 * each write wraps the cached stream in a short-lived StreamWriter that flushes on dispose but
 * leaves the stream open. The constructor already opens, and truncates, the file chosen for an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Valvaria.IO.File
{
    public class ExclusiveFileWriter : IDisposable
    {
        /// <summary>
        /// Ioバッファサイズ
        /// </summary>
        private const int BufferSize = 1000 * 1000;  // 1MByte



        /// <summary>
        /// ファイルパスなどを使ってカスタムファイルパスを生成するための関数
        /// </summary>
        private Func<string, string, string> realFilepathGenerator;
        /// <summary>
        /// 最後に生成したファイルパス
        /// </summary>
        private string lastGeneratedFilepath;

        //================================================================
        // * プロパティ
        //================================================================
        /// <summary>
        /// 指定したファイルパスを取得します
        /// </summary>
        public string Filepath
        {
            get;
        }

        /// <summary>
        /// 書き込みに利用するエンコードを取得します
        /// </summary>
        public Encoding Encoding
        {
            get;
        }

        /// <summary>
        /// 自動改行がオンかどうかを取得します
        /// </summary>
        public bool AutoLineBreak
        {
            get;
        }

        /// <summary>
        /// 自動改行をオンにしたとき、指定する改行コードを取得します。
        /// </summary>
        public LineBreakCode LineBreak
        {
            get;
        }

        /// <summary>
        /// ファイルアクセスしたファイルパスを取得します
        /// </summary>
        public string RealFilepath
        {
            // Updated by the constructors and the single-string Write; the batch Write leaves it
            // unchanged.
            get => lastGeneratedFilepath;
            private set => lastGeneratedFilepath = value;
        }



        /// <summary>
        /// Keyed by the exact path string the generator returns.
        /// </summary>
        private Dictionary<string, FileStream> streams;
        /// <summary>
        /// Empty unless AutoLineBreak is set; appended after every written string.
        /// </summary>
        private string linebreakCode;



        /// <summary>
        /// 指定したfilepathがstreamsに存在しない場合、作成してstreamsに格納して取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private FileStream GetFileStream(string path)
        {
            if (!streams.ContainsKey(path))
            {
                // FileMode.Create truncates an existing file; FileShare.Read lets other processes
                // read it but not write it while it is open.
                streams[path] = new FileStream(
                                    path,
                                    FileMode.Create,
                                    FileAccess.Write,
                                    FileShare.Read);
            }
            return streams[path];
        }

        /// <summary>
        /// 指定したファイルパスのファイルへの独占書き込みのインスタンスの作成
        /// </summary>
        /// <param name="baseFilepath">書き込み対象のファイルパス</param>
        /// <param name="encoding">書き込みに使用するエンコード</param>
        /// <param name="autoLinebreak">自動改行の有無</param>
        /// <param name="linebreak">自動改行の場合の改行コードの種類</param>
        public ExclusiveFileWriter(string baseFilepath, Encoding encoding, bool autoLinebreak, LineBreakCode linebreak = LineBreakCode.CRLF)
        {
            Filepath = baseFilepath;

            Encoding = encoding;

            AutoLineBreak = autoLinebreak;
            LineBreak = linebreak;
            // e.g. autoLinebreak true with LF appends a line feed after each string, while false
            // leaves strings unchanged.
            linebreakCode = "";
            if (AutoLineBreak)
            {
                linebreakCode = linebreak.GetCode();
            }

            // The default generator ignores both inputs, so every write goes to the base path.
            realFilepathGenerator = (path, content) => Filepath;
            RealFilepath = realFilepathGenerator(Filepath, "");

            streams = new Dictionary<string, FileStream>();
            // Opens the initial file at once, so an existing file is emptied even if nothing is
            // ever written.
            GetFileStream(RealFilepath);
        }

        /// <summary>
        /// 指定したファイルパスのファイルへの独占書き込みのインスタンスを、
        /// カスタムファイルパス生成ロジック付きで作成します。
        /// </summary>
        /// <param name="baseFilepath">書き込み対象のファイルパス</param>
        /// <param name="encoding">書き込みに使用するエンコード</param>
        /// <param name="autoLinebreak">自動改行の有無</param>
        /// <param name="linebreak">自動改行の場合の改行コードの種類</param>
        /// <param name="filepathGenerator">カスタムファイルパス生成ロジック
        /// 入力1は、基準とするファイルパス情報, 入力2は何か書き込み値
        /// </param>
        public ExclusiveFileWriter(string baseFilepath, Encoding encoding, bool autoLinebreak, LineBreakCode linebreak, Func<string, string, string> filepathGenerator)
        {
            Filepath = baseFilepath;


            Encoding = encoding;


            AutoLineBreak = autoLinebreak;
            LineBreak = linebreak;
            linebreakCode = "";
            if (AutoLineBreak)
            {
                linebreakCode = linebreak.GetCode();
            }

            realFilepathGenerator = filepathGenerator;
            // The custom generator is called once with empty content to pick the initial file.
            RealFilepath = realFilepathGenerator(Filepath, "");

            streams = new Dictionary<string, FileStream>();
            GetFileStream(RealFilepath);
        }




        /// <summary>
        /// IDisposableのインタフェース実装
        /// 全てのストリームを閉じる
        /// </summary>
        public void Dispose()
        {
            // Only the cached streams need closing, since each StreamWriter was disposed, and so
            // flushed, right after its write.
            foreach (var stream in streams)
            {
                stream.Value.Close();
            }
        }

        /// <summary>
        /// 指定した文字列の書き込み処理を実施する
        /// </summary>
        /// <param name="content">書き込み対象の文字列</param>
        public void Write(string content)
        {
            // The generator chooses the file for this content, and RealFilepath records it.
            RealFilepath = realFilepathGenerator(Filepath, content);

            using (var writer = new StreamWriter(
                                    GetFileStream(RealFilepath),
                                    Encoding,
                                    BufferSize,
                                    true))
            {
                // leaveOpen true keeps the cached FileStream alive. A BOM from the encoding is
                // written only while the stream is at position 0, so at most once per opened file.
                writer.Write(content + linebreakCode);
            }
        }

        public void Write(IEnumerable<string> contents)
        {
            // Groups strings per target file so each file gets one writer; within a file the input
            // order is kept.
            var filepaths2contents = new Dictionary<string, List<string>>();
            foreach (var content in contents)
            {
                var filepath = realFilepathGenerator(Filepath, content);
                // Opens every target before any data is written, so a file that cannot be opened
                // ends the call before anything from it is written.
                GetFileStream(filepath);
                if (!filepaths2contents.ContainsKey(filepath))
                {
                    filepaths2contents[filepath] = new List<string>();
                }
                filepaths2contents[filepath].Add(content);
            }

            foreach (var filepath2content in filepaths2contents)
            {
                using (var writer = new StreamWriter(
                                        GetFileStream(filepath2content.Key),
                                        Encoding,
                                        BufferSize,
                                        true))
                {
                    foreach (var content in filepath2content.Value)
                    {
                        // e.g. "a" and "b" with CRLF become a, CR, LF, b, CR, LF.
                        writer.Write(content + linebreakCode);
                    }
                }
            }
        }

        /// <summary>
        /// 指定したファイルパスのファイルストリームを閉じる処理を実施する
        /// </summary>
        /// <param name="filepath"></param>
        public bool ReleaseLock(string filepath)
        {
            if (streams.ContainsKey(filepath))
            {
                var stream = streams[filepath];
                // Removed before closing so the next write to this path reopens it, truncating the
                // file again through FileMode.Create.
                streams.Remove(filepath);
                stream.Close();
                return true;
            }
            return false;
        }

        /// <summary>
        /// 現在保持しているファイルストリームの文字列一覧情報を取得する
        /// </summary>
        /// <returns></returns>
        public List<string> GetLockedFilepathList()
        {
            // Returns a new list, so later opens or releases do not change it.
            return streams.Select((stream) => stream.Key).ToList();
        }
    }
}
