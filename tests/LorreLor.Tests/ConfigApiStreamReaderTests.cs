/*
 * Checks how ConfigApiStreamReader combines a config call's result code with the file that call
 * wrote. On success the file is read line by line. On failure nothing is offered to read. In both
 * cases disposing the reader removes the file. A success code with no file behind it is reported
 * as FileAccessError.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace LorreLor.Tests
{
    public class ConfigApiStreamReaderTests
    {
        [Fact]
        public void ReadsTheWrittenFileLineByLineAndDeletesIt()
        {
            string file = Path.GetTempFileName();
            // Two lines ending in CRLF, the second with nothing after its number; the expected
            // list shows each line returned without its line end.
            File.WriteAllText(file, "2024-03-01 10:00:00.000000 0042 Supply low\r\n2024-03-01 10:05:00.000000 0007\r\n");
            var lines = new List<string>();
            using (var reader = new ConfigApiStreamReader(ConfigApiResult.Success, file))
            {
                Assert.Equal(ConfigApiResult.Success, reader.Result);
                while (!reader.EndOfStream)
                {
                    lines.Add(reader.ReadLine());
                }
            }
            Assert.Equal(new[] { "2024-03-01 10:00:00.000000 0042 Supply low", "2024-03-01 10:05:00.000000 0007" }, lines);
            // The file is gone only after the using block, so the reader removes it when it is
            // disposed.
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void FailedCallGivesNothingToRead()
        {
            // A file the library left behind on failure is neither read nor kept.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "partial");
            using (var reader = new ConfigApiStreamReader(ConfigApiResult.CERT_DATA_NOT_READABLE, file))
            {
                Assert.Equal(ConfigApiResult.CERT_DATA_NOT_READABLE, reader.Result);
                Assert.True(reader.EndOfStream);
                // On a failed result ReadToEnd gives an empty string rather than the leftover
                // "partial" text.
                Assert.Equal(string.Empty, reader.ReadToEnd());
            }
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void SuccessWithoutFileIsAFileAccessError()
        {
            // A random name in the temp folder that is never created, so the Ok result has no file
            // behind it.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            using (var reader = new ConfigApiStreamReader(ConfigApiResult.Ok, file))
            {
                Assert.Equal(ConfigApiResult.FileAccessError, reader.Result);
                // With the file missing, ReadLine returns null instead of throwing.
                Assert.Null(reader.ReadLine());
            }
        }
    }
}
