/*
 * Checks that audio files are read as CD audio (44100 Hz, 2 channels, 16 bit) through AcmReader
 * and AcmManager. Each test gets a fresh temp folder and a manager whose audio messages go to an
 * in-memory sink. MakeWav writes the WAV inputs, and ReadAll creates a reader, checks that the
 * file is not held open, scans it and drains it into one byte array. The tests cover a CD-format
 * WAV, a WAV in another format, an MP3, unreadable files and the driver and format lists.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using Valvidor.Audio;
using Valvidor.Audio.Acm;
using Valvidor.Logging;
using Xunit;

namespace Valvidor.Tests
{
    public class AudioTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance keeps tests apart; Dispose deletes it with all its
        /// contents.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "audiotest-" + Guid.NewGuid().ToString("N"));
        private readonly MemorySink m_log = new MemorySink();
        private readonly AcmManager m_mgr;

        public AudioTests()
        {
            Directory.CreateDirectory(m_dir);
            Logger logger = new Logger();
            // Audio messages go to m_log so that Mp3IsDecodedToCdAudio can find the line naming
            // the conversion.
            logger.SetSink(UserMessage.Category.CAT_AUDIO, m_log);
            m_mgr = new AcmManager(logger);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// A RIFF WAVE file in dir: a 16-byte fmt chunk, the data chunk, then the extra chunk if any.
        /// </summary>
        internal static string MakeWav(string dir, string name, ushort tag, int channels, int rate, int bits, byte[] data, string extra)
        {
            string path = Path.Combine(dir, name);
            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                // The RIFF size is written as 0 and not filled in after the chunks are written.
                w.Write(0);
                w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16);
                w.Write(tag);
                w.Write((ushort)channels);
                w.Write(rate);
                // Average bytes per second; for CD audio it is 44100 * 2 * 16 / 8 = 176400.
                w.Write(rate * channels * bits / 8);
                // Block align, the bytes in one frame: 2 channels of 16 bits give 4.
                w.Write((ushort)(channels * bits / 8));
                w.Write((ushort)bits);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(data.Length);
                w.Write(data);
                // The extra chunk follows the data chunk, so a reader that ran past the data's
                // stated length would return its bytes as samples.
                if (extra != null)
                {
                    w.Write(Encoding.ASCII.GetBytes("LIST"));
                    // The length is extra.Length, which equals the byte count only because the
                    // text is ASCII.
                    w.Write(extra.Length);
                    w.Write(Encoding.ASCII.GetBytes(extra));
                }
            }
            return path;
        }

        /// <summary>
        /// Opens the file as the program does, scans it and reads all of its CD audio. Reading
        /// the header leaves the file free.
        /// </summary>
        private byte[] ReadAll(string path)
        {
            AcmReader r = AcmReader.Create(m_mgr, path);
            // Opening with FileShare.None throws if the reader still holds the file, so this
            // proves that Create let it go.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            short a, b, c, d;
            Assert.True(r.ScanInputFile(out a, out b, out c, out d));

            MemoryStream ms = new MemoryStream();
            // Read fills the unmanaged buffer and returns the number of bytes, which are then
            // copied through chunk into ms; a return of 0 ends the loop.
            IntPtr buf = Marshal.AllocHGlobal(r.PreferredReadSize);
            byte[] chunk = new byte[r.PreferredReadSize];
            int n;
            while ((n = r.Read(buf, chunk.Length)) > 0)
            {
                Marshal.Copy(buf, chunk, 0, n);
                ms.Write(chunk, 0, n);
            }
            Marshal.FreeHGlobal(buf);

            // ByteCount must match what was actually read, and every output must be stereo.
            Assert.Equal(r.ByteCount, ms.Length);
            Assert.Equal(2, r.NumberOfChannels);
            return ms.ToArray();
        }

        private static short Sample(byte[] pcm, int index)
        {
            // index counts 16-bit samples, so in stereo frame f the left sample is 2f and the
            // right is 2f + 1.
            return BitConverter.ToInt16(pcm, index * 2);
        }

        [Fact]
        public void CdFormatWavIsReadByteForByteAndStopsAtTheDataChunksEnd()
        {
            byte[] data = new byte[10000];
            new Random(7).NextBytes(data);
            // Tag 1 is PCM with 2 channels at 44100 Hz and 16 bits, which is already CD audio, so
            // the bytes must come back unchanged and without the trailing LIST chunk.
            string path = MakeWav(m_dir, "cd.wav", 1, 2, 44100, 16, data, "INFOISFT\u0004\0\0\0noise");

            Assert.Equal(data, ReadAll(path));
        }

        [Fact]
        public void WavOfAnotherRateChannelsAndBitsIsConvertedToCdAudio()
        {
            // 8-bit mono at 11025 Hz, alternating +0.5 and -0.5: each input frame becomes four
            // stereo frames, interpolated between its neighbours.
            byte[] data = new byte[1500];
            for (int i = 0; i < data.Length; i++)
            {
                // 8-bit samples are unsigned around 128, so 192 and 64 are +0.5 and -0.5, which
                // become +16384 and -16384 at 16 bits.
                data[i] = (byte)(i % 2 == 0 ? 192 : 64);
            }
            byte[] pcm = ReadAll(MakeWav(m_dir, "low.wav", 1, 1, 11025, 8, data, null));

            // 11025 to 44100 Hz is four times the frames, mono to stereo doubles them and 8 to 16
            // bits doubles the bytes: 1500 bytes give 1500 * 16 = 24000.
            Assert.Equal(data.Length * 16, pcm.Length);
            // Going from +16384 to -16384 over four output frames gives steps of 8192, and the
            // pattern repeats every two input frames.
            short[] expected = { 16384, 8192, 0, -8192, -16384, -8192, 0, 8192, 16384 };
            for (int i = 0; i < expected.Length; i++)
            {
                // Both channels of each frame hold the same value because the input is mono.
                Assert.Equal(expected[i], Sample(pcm, 2 * i));
                Assert.Equal(expected[i], Sample(pcm, 2 * i + 1));
            }
            // the last input frame is held for the rest of its four output frames
            Assert.Equal(-16384, Sample(pcm, pcm.Length / 2 - 2));
        }

        [Fact]
        public void Mp3IsDecodedToCdAudio()
        {
            // Half a second of a 1 kHz sine at half scale: MPEG-1 layer 3, 32000 Hz mono, with CRC
            // and no ID3 tag.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../tests/data/audio/tone32k.mp3");
            byte[] pcm = ReadAll(path);
            // Each stereo 16-bit frame takes 4 bytes.
            int frames = pcm.Length / 4;

            Assert.Contains(m_log.Messages, m => m.Text.EndsWith("MPEGLAYER3 32000 Hz 1 ch 0 bit to PCM 44100 Hz 2 ch 16 bit"));

            // Half a second at 44100 Hz is 22050 frames; the range allows up to a quarter more
            // (27562).
            Assert.InRange(frames, 22050, 22050 * 5 / 4);

            int crossings = 0;
            double sum = 0;
            // Frames 4410 to 17639 cover 0.1 s to 0.4 s, which is 13230 frames, and leave out both
            // ends of the tone.
            for (int i = 4410; i < 17640; i++)
            {
                Assert.Equal(Sample(pcm, 2 * i), Sample(pcm, 2 * i + 1));
                // Sample 2i + 2 is the next frame's left sample, so this counts sign changes
                // between neighbouring frames.
                if ((Sample(pcm, 2 * i) < 0) != (Sample(pcm, 2 * i + 2) < 0))
                {
                    crossings++;
                }
                sum += (double)Sample(pcm, 2 * i) * Sample(pcm, 2 * i);
            }
            // 0.3 s of 1 kHz crosses zero 600 times; a half-scale sine's RMS is 11585
            Assert.InRange(crossings, 590, 610);
            // The RMS over the 13230 frames must be near 32768 / 2 / sqrt(2), which is about
            // 11585.
            Assert.InRange(Math.Sqrt(sum / 13230), 10000, 13000);
        }

        [Fact]
        public void FilesThatAreNotReadableAudioThrowInvalidFileFormat()
        {
            string text = Path.Combine(m_dir, "notes.wav");
            File.WriteAllText(text, "these are not the samples you are looking for");
            File.Copy(text, Path.Combine(m_dir, "notes.mp3"));
            // Tag 2 with 4-bit samples is a WAV the manager has no driver for, so Create is
            // expected to name the codec.
            string adpcm = MakeWav(m_dir, "adpcm.wav", 2, 2, 44100, 4, new byte[512], null);

            // Plain text has no RIFF header, and the message says so.
            Assert.Contains("RIFF", Assert.Throws<InvalidFileFormat>(() => AcmReader.Create(m_mgr, text)).Message);
            Assert.Throws<InvalidFileFormat>(() => AcmReader.Create(m_mgr, Path.Combine(m_dir, "notes.mp3")));
            Assert.Contains("codec", Assert.Throws<InvalidFileFormat>(() => AcmReader.Create(m_mgr, adpcm)).Message);
            // Each failed Create must also leave its file free to open exclusively.
            foreach (string file in new[] { text, Path.Combine(m_dir, "notes.mp3"), adpcm })
            {
                File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
            }
        }

        [Fact]
        public void DriversListTheirFormatTagsAndFormats()
        {
            Assert.True(m_mgr.SupportsType(AcmInterface.WaveFormat.PCM));
            Assert.True(m_mgr.SupportsType(AcmInterface.WaveFormat.MPEGLAYER3));
            // Tag 2 is the unsupported format used by adpcm.wav above.
            Assert.False(m_mgr.SupportsType((AcmInterface.WaveFormat)2));

            AcmDriver mp3 = null;
            foreach (AcmDriver d in m_mgr.Drivers)
            {
                // Listing the drivers does not open any of them.
                Assert.False(d.IsOpen);
                if (d.SupportsFormatTag(AcmInterface.WaveFormat.MPEGLAYER3))
                {
                    mp3 = d;
                }
            }
            Assert.NotNull(mp3);
            // Formats holds one entry for each format tag.
            Assert.Equal(mp3.Formats.Length, (int)mp3.FormatTagCount);

            int count = 0;
            foreach (AcmFormat f in mp3.Formats)
            {
                count += (int)f.FormatCount;
            }
            // FormatDescriptors is the flat list of all formats, so its length is the sum of each
            // tag's FormatCount.
            Assert.Equal(count, mp3.FormatDescriptors.Length);

            byte[] wfx = mp3.GetFormat(new AcmFormatDesc(AcmInterface.WaveFormat.MPEGLAYER3, 2));
            // 0x55 is the MPEG layer 3 wave format tag; the 30 bytes are an 18-byte WAVEFORMATEX
            // whose cbSize at offset 16 counts the 12 extra bytes.
            Assert.Equal(30, wfx.Length);
            Assert.Equal(0x55, BitConverter.ToUInt16(wfx, 0));
            Assert.Equal(12, BitConverter.ToUInt16(wfx, 16));
        }
    }
}
