/*
 * Tests the library's file writers against real files in a temporary directory that each test
 * class instance creates and Dispose deletes recursively. Because xUnit builds a new instance for
 * every test, no two tests share files. The ExclusiveFileWriter tests check that written lines
 * replace earlier content, that each line ends with the chosen line break, and that a generator
 * callback picks the target file line by line. The QueuingWriter tests check that queued text is
 * in the file once Dispose returns, that the running-status wait returns after disposal, and which
 * path RealFilePath reports.
 */
using System;
using System.IO;
using System.Text;
using Valvaria.IO.File;
using Xunit;

namespace PokayokeToolsSettings.Tests.ValvariaLibrary
{
    public class FileWriterTests : IDisposable
    {
        private readonly string directory = Directory.CreateTempSubdirectory("valvaria-").FullName;

        private string PathOf(string name) => Path.Combine(directory, name);

        public void Dispose() => Directory.Delete(directory, true);

        [Fact]
        public void ExclusiveWriterReplacesTheFileWithItsLines()
        {
            var path = PathOf("log.txt");
            // Seeding the file means the final assertion, which has no "old content", shows the
            // writer replaced the file instead of appending to it.
            System.IO.File.WriteAllText(path, "old content");
            using (var writer = new ExclusiveFileWriter(path, new UTF8Encoding(false), true, LineBreakCode.LF))
            {
                writer.Write("one");
                // The array overload writes each element as its own line, so the file gets three
                // lines, each ending in LF.
                writer.Write(new[] { "two", "three" });
            }

            Assert.Equal("one\ntwo\nthree\n", System.IO.File.ReadAllText(path));
        }

        [Fact]
        public void ExclusiveWriterRoutesEachLineByItsGenerator()
        {
            var path = PathOf("log.txt");
            var errors = PathOf("errors.txt");
            // The generator gets the base path and the line's text, so "E 2" and "E 4" go to
            // errors.txt and the "ok" lines stay in log.txt.
            using (var writer = new ExclusiveFileWriter(path, new UTF8Encoding(false), true, LineBreakCode.CRLF,
                (basePath, content) => content.StartsWith("E") ? errors : basePath))
            {
                writer.Write(new[] { "ok 1", "E 2", "ok 3" });
                writer.Write("E 4");
                // The last line written was "E 4", so RealFilepath names the errors file here.
                Assert.Equal(errors, writer.RealFilepath);
            }

            Assert.Equal("ok 1\r\nok 3\r\n", System.IO.File.ReadAllText(path));
            Assert.Equal("E 2\r\nE 4\r\n", System.IO.File.ReadAllText(errors));
        }

        /// <summary>
        /// Text queued before Dispose is written, even when Dispose comes before the worker has started.
        /// </summary>
        [Fact]
        public void QueuingWriterWritesQueuedLinesByDispose()
        {
            // Whether Dispose comes before the worker starts depends on timing, so the check runs
            // 50 times to make a lucky pass less likely.
            for (var i = 0; i < 50; i++)
            {
                var path = PathOf($"queued{i}.txt");
                using (var writer = new QueuingWriter(path, autoLineBreak: true, intervalTimer: 20))
                {
                    writer.Enqueue("first");
                    writer.Enqueue("second");
                }

                Assert.Equal("first\r\nsecond\r\n", System.IO.File.ReadAllText(path));
            }
        }

        /// <summary>
        /// The wait for the worker to run ends once the worker has ended.
        /// </summary>
        [Fact]
        public void QueuingWriterWaitEndsOnceTheWorkerHasEnded()
        {
            var writer = new QueuingWriter(PathOf("queued.txt"), intervalTimer: 20);
            writer.Dispose();

            // Running the wait on another task bounded by 5 s makes a wait that never returns fail
            // the test instead of hanging the run.
            Assert.True(System.Threading.Tasks.Task.Run(writer.WaitStatusToRunning).Wait(5000));
        }

        /// <summary>
        /// RealFilePath names the file that both constructors write to.
        /// </summary>
        [Fact]
        public void QueuingWriterReportsTheFileItWritesTo()
        {
            var path = PathOf("queued.txt");
            using (var plain = new QueuingWriter(path, intervalTimer: 20))
            {
                Assert.Equal(path, plain.RealFilePath);
            }
            // RealFilePath reports the generated name, path plus ".1", even though nothing has
            // been queued.
            using (var generated = new QueuingWriter(path, (basePath, content) => basePath + ".1", intervalTimer: 20))
            {
                Assert.Equal(path + ".1", generated.RealFilePath);
            }
        }
    }
}
