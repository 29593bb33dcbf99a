/*
 * Tests Logger and the OS file wrappers. The first two tests give a logger a sink and a level for
 * one category, log messages from one thread or from eight, and check what reached the sink, how
 * often its event fired and how many lines the log file got. The third writes random bytes with
 * OsFileWriter, reads part of them back with OsFileReader after a seek, and checks the error from
 * opening a missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

using Valvidor.Logging;
using Valvidor.Utils;
using Xunit;

namespace Valvidor.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void AMessageReachesItsCategorysSinkUpToTheLevel()
        {
            Logger logger = new Logger();
            MemorySink sink = new MemorySink();
            logger.SetSink(UserMessage.Category.Debug, sink);
            logger.SetLevel(UserMessage.Category.Debug, 2);
            logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 1, "below"));
            logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 2, "at"));
            // Level 3 is above the set level 2, so only "below" and "at" are expected at the sink.
            // The Error message has no sink of its own and must not reach the Debug sink either.
            logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 3, "above"));
            logger.LogMessage(new UserMessage(UserMessage.Category.Error, 0, "no sink"));
            Assert.Equal(new[] { "below", "at" }, ToTexts(sink.Messages));
            Assert.Equal(2, logger.GetLevel(UserMessage.Category.Debug));

            // Once the sink is removed, Debug messages go nowhere, so the sink keeps the two
            // messages it already had.
            logger.RemoveSink(UserMessage.Category.Debug);
            Assert.False(logger.HasSink(UserMessage.Category.Debug));
            logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 0, "removed"));
            Assert.Equal(2, sink.Messages.Count);
        }

        [Fact]
        public void MessagesFromSeveralThreadsAllArrive()
        {
            Logger logger = new Logger();
            MemorySink sink = new MemorySink();
            string path = Path.GetTempFileName();
            // Each message is expected to become one line in this file as well, and the line count
            // is checked after the threads finish.
            logger.LogFile = new FileSink(path);
            int events = 0;
            // The handler can run on several threads at once, so the count uses Interlocked rather
            // than ++.
            sink.MessageAdded += delegate { Interlocked.Increment(ref events); };
            logger.SetSink(UserMessage.Category.Status, sink);
            List<Thread> threads = new List<Thread>();
            for (int t = 0; t < 8; t++)
            {
                Thread th = new Thread(delegate ()
                {
                    for (int i = 0; i < 500; i++)
                    {
                        logger.LogMessage(new UserMessage(UserMessage.Category.Status, 0, "m"));
                    }
                });
                threads.Add(th);
                th.Start();
            }
            threads.ForEach(th => th.Join());
            // The file is closed before it is read back, so all its lines are written out before
            // the count.
            logger.LogFile.Close();
            // 8 threads times 500 messages gives 4000. A lost message under contention would show
            // as a shortfall in any of the three counts.
            Assert.Equal(4000, sink.Messages.Count);
            Assert.Equal(4000, events);
            Assert.Equal(4000, File.ReadAllLines(path).Length);
            File.Delete(path);
        }

        [Fact]
        public void FileWriterAndReaderRoundTripWithSeekAndEnd()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "old contents that CreateNew must truncate");
            byte[] data = new byte[5000];
            new Random(1).NextBytes(data);
            // One 8192-byte unmanaged buffer serves both the 5000-byte write and the 4096-byte
            // reads.
            IntPtr buf = Marshal.AllocHGlobal(8192);
            try
            {
                OsFileWriter w = new OsFileWriter();
                Assert.True(w.Open(path, OsFileWriter.OpenType.CreateNew));
                Marshal.Copy(data, 0, buf, data.Length);
                int written;
                Assert.True(w.WriteData(buf, data.Length, out written));
                Assert.Equal(5000, written);
                w.Close();
                Assert.Equal(data, File.ReadAllBytes(path));

                OsFileReader r = new OsFileReader();
                Assert.True(r.Open(path));
                // Seeking to 4000 leaves 1000 bytes, so a 4096-byte read returns only 1000 and
                // moves Position to 5000. The next read still succeeds but returns 0 bytes, which
                // is how the end is recognised.
                Assert.True(r.Seek(4000, OsFileReader.SeekType.ST_BEGIN));
                int actual;
                Assert.True(r.ReadData(buf, 4096, out actual));
                Assert.Equal(1000, actual);
                Assert.Equal(5000, r.Position);
                byte[] back = new byte[actual];
                Marshal.Copy(buf, back, 0, actual);
                Assert.Equal(data.Skip(4000).ToArray(), back);
                Assert.True(r.ReadData(buf, 4096, out actual));
                Assert.Equal(0, actual);
                r.Close();

                // A failed Open sets LastError, and 2 is the value the test expects for a file
                // that does not exist.
                Assert.False(r.Open(path + ".missing"));
                Assert.Equal(2, r.LastError);
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
                File.Delete(path);
            }
        }

        /// <summary>
        /// Turns the messages into their texts so the whole sequence can be compared with an array
        /// in one assertion.
        /// </summary>
        private static string[] ToTexts(IList<UserMessage> list)
        {
            string[] r = new string[list.Count];
            for (int i = 0; i < r.Length; i++)
            {
                r[i] = list[i].Text;
            }
            return r;
        }
    }
}
