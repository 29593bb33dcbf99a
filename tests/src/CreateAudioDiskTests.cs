/*
 * Tests the audio CD program. It burns WAV and MP3 tracks with disc CD-Text through the form's own
 * handlers, then reads the TOC, raw sectors and CD-Text packs back from the simulated CD-R. It
 * also checks the cue sheet a two-track image builds, how moving tracks renumbers them, and the
 * messages for an empty track list or a file that is not audio. Call invokes a private handler by
 * reflection and pumps messages until a condition holds. MessageBoxes.Answer closes each box
 * meanwhile and keeps its text in m_messages. The constructor points drive E: at disc.img in a
 * fresh folder, and Dispose clears the variable and deletes that folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Valvidor.Audio;
using Valvidor.Audio.Acm;
using Valvidor.Burner;
using Valvidor.CreateAudioDisk;
using Valvidor.Logging;
using Valvidor.Scsi;
using Xunit;

namespace Valvidor.Tests
{
    /// <summary>
    /// CreateAudioDisk's window driven through its own handlers, on a simulated CD-R set up
    /// through VALVIDOR_DRIVES; its message boxes are closed as they come and their texts kept.
    /// </summary>
    public class CreateAudioDiskTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "audiodisk-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The path runs from the test binaries' folder to the sample MP3 in the test data.
        /// </summary>
        private readonly string m_mp3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../tests/data/audio/tone32k.mp3");
        private readonly List<string> m_messages = new List<string>();

        public CreateAudioDiskTests()
        {
            Directory.CreateDirectory(m_dir);
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", "E=CD-R:" + m_dir + "/disc.img");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("VALVIDOR_DRIVES", null);
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// A WAV file in CD audio format (44100 Hz, 16 bits, stereo) holding pcm.
        /// </summary>
        private string MakeWav(string name, byte[] pcm)
        {
            return AudioTests.MakeWav(m_dir, name, 1, 2, 44100, 16, pcm, null);
        }

        private static byte[] Noise(int bytes, int seed)
        {
            byte[] data = new byte[bytes];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Calls a handler of the form on this (the GUI) thread, then lets the form run until
        /// until holds; every message box shown meanwhile is closed and its text added to
        /// m_messages.
        /// </summary>
        private void Call(CreateAudioDiskForm form, Func<bool> until, string method, params object[] args)
        {
            // The returned timer answers boxes for the whole call, including boxes shown while the
            // handler itself runs. It is stopped at the end so that it does not close boxes from
            // later calls.
            System.Windows.Forms.Timer closer = MessageBoxes.Answer((caption, text) =>
            {
                m_messages.Add(text);
                return DialogResult.OK;
            });
            typeof(CreateAudioDiskForm).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
            // The condition is checked before each pass, for up to 60 seconds. With () => true the
            // loop never pumps, and the call returns as soon as the handler does.
            for (DateTime end = DateTime.Now.AddSeconds(60); !until() && DateTime.Now < end; Thread.Sleep(10))
            {
                Application.DoEvents();
            }
            closer.Stop();
        }

        private static object Field(CreateAudioDiskForm form, string name)
        {
            return typeof(CreateAudioDiskForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>
        /// Sets a property of the grid's object from text, through its converter as the grid does.
        /// </summary>
        private static void SetText(object props, string name, string text)
        {
            PropertyDescriptor pd = TypeDescriptor.GetProperties(props)[name];
            // Values go through the property's converter just as text typed into the grid would,
            // so "Jazz" becomes the genre value and not a plain string.
            pd.SetValue(props, pd.Converter.ConvertFromString(text));
        }

        /// <summary>
        /// The CD audio the program decodes from the file.
        /// </summary>
        private static byte[] Decode(string path)
        {
            // The four format values from ScanInputFile are ignored. ByteCount gives the size of
            // the decoded audio, and the loop reads until Read returns zero or less.
            AcmReader r = AcmReader.Create(new AcmManager(new Logger()), path);
            short a, b, c, d;
            Assert.True(r.ScanInputFile(out a, out b, out c, out d));
            byte[] pcm = new byte[r.ByteCount];
            IntPtr buf = Marshal.AllocHGlobal(pcm.Length);
            int n, done = 0;
            while ((n = r.Read(buf + done, pcm.Length - done)) > 0)
            {
                done += n;
            }
            Marshal.Copy(buf, pcm, 0, pcm.Length);
            Marshal.FreeHGlobal(buf);
            return pcm;
        }

        [Fact]
        public void TracksAndDiskTextAreBurnedSessionAtOnceOnACdR()
        {
            // 211680 bytes is exactly 90 sectors of 2352 bytes. 70000 bytes is about 29.8 sectors,
            // so the second track does not end on a sector boundary.
            byte[] first = Noise(211680, 1);
            byte[] second = Noise(70000, 2);
            string[] files = { MakeWav("first.wav", first), MakeWav("second.wav", second), m_mp3 };
            byte[][] expected = { first, second, Decode(m_mp3) };

            using (CreateAudioDiskForm form = new CreateAudioDiskForm())
            {
                form.Show();
                Call(form, () => true, "AddFiles", new object[] { files });
                Assert.Equal(3, ((ListView)Field(form, "TrackList")).Items.Count);

                object props = ((PropertyGrid)Field(form, "DiskText")).SelectedObject;
                SetText(props, "Title", "Sine Waves");
                SetText(props, "Performer", "The Oscillators");
                SetText(props, "Genre", "Jazz");

                // Record_Click returns before the burn ends, so the test waits for the first
                // message box. The only message must be the success message.
                Call(form, () => m_messages.Count > 0, "Record_Click", null, EventArgs.Empty);
                Assert.Single(m_messages);
                Assert.StartsWith("The burn operation completed successfully", m_messages[0]);
            }

            using (Device dev = new Device(new Logger()))
            {
                Assert.True(dev.Open(@"\\.\E:"));
                IList<TocEntry> toc;
                Assert.Equal(Device.CommandStatus.Success, dev.ReadToc(out toc));
                // The TOC has four entries: the three tracks and the lead-out.
                Assert.Equal(4, toc.Count);

                // Every track is audio, padded to the 300 sectors of the shortest track, and the
                // next one starts after its 150 sector pregap.
                for (int t = 0; t < 3; t++)
                {
                    Assert.Equal(0, toc[t].Control & 4);
                    // Every track is padded to 300 sectors and followed by a 150-sector pregap, so
                    // tracks start at 0, 450 and 900.
                    Assert.Equal(t * 450, toc[t].StartAddress);
                    byte[] back = new byte[300 * 2352];
                    IntPtr buf = Marshal.AllocHGlobal(back.Length);
                    // Raw audio sectors are 2352 bytes each, and the 300 sectors are read in 12
                    // calls of 25 sectors.
                    for (int s = 0; s < 300; s += 25)
                    {
                        Assert.Equal(Device.CommandStatus.Success, dev.ReadCd(t * 450 + s, 25, buf + s * 2352, 25 * 2352));
                    }
                    Marshal.Copy(buf, back, 0, back.Length);
                    Marshal.FreeHGlobal(buf);

                    byte[] track = new byte[back.Length];
                    // The expected track is the source audio padded with zeros to 300 sectors. The
                    // first file fills 90 sectors, and the remaining 210 sectors must read back as
                    // zeros.
                    Array.Copy(expected[t], track, expected[t].Length);
                    Assert.Equal(track, back);
                }

                // The lead-in holds the disk's title, performer and genre (Jazz, 14), and packs only.
                byte[] packs;
                Assert.Equal(Device.CommandStatus.Success, dev.ReadCdText(out packs));
                StringBuilder text = new StringBuilder();
                // Each pack is 18 bytes. Byte 0 is the pack type, and for text packs bytes 4–15
                // hold the text. In the genre pack (0x87), byte 5 is the low byte of the genre
                // code.
                for (int p = 0; p < packs.Length; p += 18)
                {
                    Assert.InRange(packs[p], 0x80, 0x8f);
                    text.Append(packs[p].ToString("x2") + ":");
                    text.Append(packs[p] == 0x87 ? packs[p + 5].ToString() : Encoding.ASCII.GetString(packs, p + 4, 12).TrimEnd('\0'));
                    text.Append(" ");
                }
                // Text packs hold 12 bytes each, so "The Oscillators" is split into "The Oscillat"
                // and "ors" across two performer packs.
                Assert.StartsWith("80:Sine Waves 80: 81:The Oscillat 81:ors 87:14 8f:", text.ToString());
            }
        }

        /// <summary>
        /// An audio track of sectors silent sectors, read from a WAV file through ACM.
        /// </summary>
        private TrackBurnImage AudioTrack(int sectors)
        {
            // The WAV holds sectors × 2352 zero bytes, which is exactly that many silent CD
            // sectors.
            AcmReader reader = AcmReader.Create(new AcmManager(new Logger()), MakeWav(sectors + ".wav", new byte[sectors * 2352]));
            short a, b, c, d;
            Assert.True(reader.ScanInputFile(out a, out b, out c, out d));
            return new TrackBurnImage(TrackBurnImage.TrackType.Audio, new AudioDataSource(reader));
        }

        [Fact]
        public void CueSheetOfATwoTrackDiskHasPregapsMinimumLengthCdTextAndLeadOut()
        {
            DiskBurnImage image = new DiskBurnImage(null);
            image.AddTrack(AudioTrack(100));
            image.AddTrack(AudioTrack(400));
            image.AddCDTextLanguage(CDTextEncoderDecoder.LanguageType.English);
            image.AddCDTextField(new CDTextField(CDTextField.TextFieldType.Title, 0, new CDTextDataString("Two")));
            // Starting at -150 puts track 1's pregap before sector 0, so track 1 itself starts at
            // 0.
            image.StartSector = -150;
            image.TargetMedia = DiskBurnImage.DiskTargetType.CD_SAO;

            // The CD-Text lead-in counts in the data size once the cue sheet has placed it.
            Assert.Equal(1000, image.DataToSend);
            // The last argument, -11634, is where the lead-in starts: 11484 sectors before the
            // pregap at -150. That length is the amount that DataToSend grows by.
            object[] args = { (byte)1, new DataGenerator(null, 4, 65536), -11634L };
            byte[] sheet = (byte[])typeof(DiskBurnImage).GetMethod("CreateCueSheet", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(image, args);
            Assert.Equal(1000 + 11484, image.DataToSend);

            // Each entry is 8 bytes and ends with the minute, second and frame of its address.
            // Those count from 150 sectors before sector 0, at 75 frames a second. For example,
            // sector 0 is 150 frames, or 0:02:00. Sector 450 is 600 frames, or 0:08:00. Sector 850
            // is 1000 frames, or 0:13:25.
            byte[] expected =
            {
                0x01, 0x00, 0x00, 0x41, 0, 0, 0, 0,     // lead-in, CD-Text packs from the host
                0x21, 0x01, 0x00, 0x00, 0, 0, 0, 0,     // track 1 pregap at -150
                0x21, 0x01, 0x01, 0x00, 0, 0, 2, 0,     // track 1 at 0, 100 sectors padded to 300
                0x21, 0x02, 0x00, 0x00, 0, 0, 6, 0,     // track 2 pregap at 300
                0x21, 0x02, 0x01, 0x00, 0, 0, 8, 0,     // track 2 at 450, 400 sectors
                0x01, 0xaa, 0x01, 0x01, 0, 0, 13, 25    // lead-out at 850
            };
            Assert.Equal(expected, sheet);
        }

        [Fact]
        public void MovedTracksTakeTheNumbersAndStartsOfTheirNewPlaces()
        {
            DiskBurnImage image = new DiskBurnImage(null);
            image.StartSector = -150;
            image.StartTrack = 1;
            image.TargetMedia = DiskBurnImage.DiskTargetType.CD_SAO;
            TrackBurnImage first = AudioTrack(400);
            TrackBurnImage second = AudioTrack(300);
            image.AddTrack(first);
            image.AddTrack(second);

            // The first track cannot move up, nor the last down.
            image.MoveTrackUp(first);
            image.MoveTrackDown(second);
            // Moving the first track up and the last track down leaves the order unchanged.
            Assert.Equal(new TrackBurnImage[] { first, second }, image);

            image.MoveTrackUp(second);
            Assert.Equal(new TrackBurnImage[] { second, first }, image);
            Assert.Equal(new int[] { 1, 2 }, new int[] { second.TrackNumber, first.TrackNumber });
            // After the move, the 300-sector track is track 1 at -150. The 400-sector track starts
            // at -150 + 150 + 300 = 300.
            Assert.Equal(new long[] { -150, 300 }, new long[] { second.StartSector, first.StartSector });
        }

        [Fact]
        public void EmptyTrackListAndFilesThatAreNotAudioGiveTheirMessages()
        {
            string text = Path.Combine(m_dir, "notes.wav");
            File.WriteAllText(text, "these are not the samples you are looking for");

            using (CreateAudioDiskForm form = new CreateAudioDiskForm())
            {
                form.Show();
                // Recording with no tracks shows the first message. The file that is not audio
                // then shows the second and is not added to the list.
                Call(form, () => true, "Record_Click", null, EventArgs.Empty);
                Call(form, () => true, "AddFiles", new object[] { new string[] { text } });
                Assert.Empty(((ListView)Field(form, "TrackList")).Items);
            }

            Assert.Equal(2, m_messages.Count);
            Assert.StartsWith("You did not add any audio files.", m_messages[0]);
            Assert.Equal("The file '" + text + "' cannot be added - this is not a wave file, expected 'RIFF' in header", m_messages[1]);
            // No burn ran, so the simulated disc image was never written.
            Assert.False(File.Exists(Path.Combine(m_dir, "disc.img")));
        }
    }
}
