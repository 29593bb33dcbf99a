// Part of the stand-in for the optical drive (see WinDev.cs): one disc of a simulated drive's
// tray, its recorded state and its image file.
//
// The image file holds the recorded sectors in address order from block 0: 2048 bytes for each
// sector of a data track, 2352 for each sector of an audio track (a pure audio disc is thus a
// raw CD-DA image, a pure data disc an ISO image). Sectors before block 0 (the pregap and the
// lead-in) are not in the image; the CD-Text packs of the lead-in are kept in the state file.
//
// The state file, <image>.state, is text, one item a line:
//   profile 0013           the current MMC profile (hex), where a format or blank changes it
//   status incomplete      empty, incomplete or complete
//   formatted 2295104      the user capacity set by the last format (0: not formatted)
//   sessions 1             the number of closed sessions
//   track N S START LENGTH PREGAP audio|data open|closed
//                          one line a track: number, session, first block of index 1, blocks
//                          from there, pregap blocks before it
//   cdtext HEX             one 18-byte CD-Text pack of the lead-in a line
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Valvidor.Scsi
{
    internal class SimulatedDisc
    {
        internal class Track
        {
            public int Number;
            public int Session;
            public int Start;
            public int Length;
            public int Pregap;
            public bool Audio;
            public bool Open;

            public int End
            {
                get { return Start + Length; }
            }
        }

        public const int StatusEmpty = 0;
        public const int StatusIncomplete = 1;
        public const int StatusComplete = 2;

        private static readonly string[] s_kinds = { "CD-ROM", "CD-R", "CD-RW", "DVD-RW", "DVD+R", "DVD+RW", "DVD-RAM", "BD-R", "BD-RE" };
        private static readonly int[] s_profiles = { 0x08, 0x09, 0x0a, 0x14, 0x1b, 0x1a, 0x12, 0x41, 0x43 };
        // Nominal capacities in 2048-byte sectors: an 80 minute CD, 4.7 GB DVDs, 25 GB Blu-ray.
        private static readonly int[] s_capacities = { 0, 359849, 359849, 2298496, 2295104, 2295104, 2236704, 12219392, 12219392 };

        private static readonly double[][] s_speeds =
        {
            new double[0], new double[] { 48, 32, 24, 16, 8 }, new double[] { 24, 16, 10, 4 }, new double[] { 6, 4, 2 },
            new double[] { 16, 8, 4, 2.4 }, new double[] { 8, 4, 2.4 }, new double[] { 5, 3, 2 }, new double[] { 12, 6, 4, 2 }, new double[] { 6, 4, 2 }
        };

        private int m_kind;
        private string m_path;
        private int m_capacity;

        public int Profile;
        public int Status;
        public int Formatted;
        public int ClosedSessions;
        public List<Track> Tracks = new List<Track>();
        public List<byte[]> CdText = new List<byte[]>();

        /// <summary>
        /// The disc of kind (one of the media kind names) in path; sectors 0 for the kind's
        /// nominal capacity. Throws ArgumentException for an unknown kind.
        /// </summary>
        public SimulatedDisc(string kind, string path, int sectors)
        {
            m_kind = Array.IndexOf(s_kinds, kind.ToUpperInvariant());
            if (m_kind < 0)
            {
                throw new ArgumentException("unknown media kind '" + kind + "'");
            }
            m_path = path;
            m_capacity = (sectors > 0) ? sectors : s_capacities[m_kind];
            Profile = s_profiles[m_kind];
            if (Profile == 0x08)
            {
                // A pressed disc: one finalized session holding the ISO file as its data track.
                long bytes = File.Exists(path) ? new FileInfo(path).Length : 0;
                m_capacity = (int)((bytes + 2047) / 2048);
                AddTrack(0, 0, m_capacity, false).Open = false;
                ClosedSessions = 1;
                Status = StatusComplete;
            }
            else if (File.Exists(path) && File.Exists(StatePath))
            {
                Load();
            }
            else if (Profile == 0x12)
            {
                // DVD-RAM discs come formatted.
                Format(m_capacity);
            }
        }

        /// <summary>
        /// A CD-ROM needs its ISO file; without it the tray reads as empty.
        /// </summary>
        public bool Present
        {
            get { return Profile != 0x08 || m_capacity > 0; }
        }

        /// <summary>
        /// The media kind as the setting names it, upper case.
        /// </summary>
        public string Kind
        {
            get { return s_kinds[m_kind]; }
        }

        /// <summary>
        /// The write speeds in kB/s, fastest first: 48x to 8x for CD-R, 24x to 4x for CD-RW, and
        /// so on (1x is 176.4 kB/s on CD, 1385 on DVD, 4495.5 on Blu-ray).
        /// </summary>
        public int[] WriteSpeeds
        {
            get
            {
                double[] multiples = s_speeds[m_kind];
                double baseSpeed = IsCD ? 176.4 : IsBD ? 4495.5 : 1385;
                int[] speeds = new int[multiples.Length];
                for (int i = 0; i < multiples.Length; i++)
                {
                    speeds[i] = (int)(multiples[i] * baseSpeed);
                }
                return speeds;
            }
        }

        public int Capacity
        {
            get { return m_capacity; }
        }

        public bool IsCD
        {
            get { return Profile >= 0x08 && Profile <= 0x0a; }
        }

        public bool IsBD
        {
            get { return Profile >= 0x40; }
        }

        /// <summary>
        /// The kinds BLANK works on: CD-RW, DVD-RW.
        /// </summary>
        public bool Blankable
        {
            get { return m_kind == 2 || m_kind == 3; }
        }

        /// <summary>
        /// Media that can be written again: CD-RW, DVD-RW, DVD+RW, DVD-RAM, BD-RE.
        /// </summary>
        public bool Erasable
        {
            get { return Blankable || m_kind == 5 || m_kind == 6 || m_kind == 8; }
        }

        /// <summary>
        /// The kinds FORMAT UNIT works on: DVD-RW, DVD+RW, DVD-RAM, BD-R, BD-RE.
        /// </summary>
        public bool Formattable
        {
            get { return m_kind >= 3 && m_kind != 4; }
        }

        /// <summary>
        /// Written anywhere, once formatted: DVD-RAM, DVD-RW restricted overwrite, DVD+RW, BD-RE.
        /// </summary>
        public bool RandomWritable
        {
            get { return Profile == 0x12 || Profile == 0x13 || Profile == 0x1a || Profile == 0x43; }
        }

        public int Usable
        {
            get { return (Formatted > 0) ? Formatted : m_capacity; }
        }

        public Track LastTrack
        {
            get { return (Tracks.Count == 0) ? null : Tracks[Tracks.Count - 1]; }
        }

        public Track OpenTrack
        {
            get { return (LastTrack != null && LastTrack.Open) ? LastTrack : null; }
        }

        /// <summary>
        /// True when the session not yet closed holds a track.
        /// </summary>
        public bool SessionOpen
        {
            get { return LastTrack != null && LastTrack.Session > ClosedSessions; }
        }

        /// <summary>
        /// Where the next track begins (its index 1): after the last track, or after the
        /// lead-out, lead-in and pregap a new CD session needs (11400 blocks after the first
        /// session, 6900 after later ones).
        /// </summary>
        public int NextWritableAddress
        {
            get
            {
                Track t = LastTrack;
                if (t == null)
                {
                    return 0;
                }
                if (SessionOpen || !IsCD)
                {
                    return t.End;
                }
                return t.End + ((ClosedSessions == 1) ? 6750 : 2250) + 4500 + 150;
            }
        }

        /// <summary>
        /// Where the lead-in of the next CD session begins: before block 0 on a blank disc
        /// (97:26:66), after the last lead-out otherwise.
        /// </summary>
        public int NextLeadIn
        {
            get
            {
                if (LastTrack == null)
                {
                    return 97 * 4500 + 26 * 75 + 66 - 450150;
                }
                return NextWritableAddress - 4500 - 150;
            }
        }

        public Track Find(int number)
        {
            foreach (Track t in Tracks)
            {
                if (t.Number == number)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// The track whose pregap or body holds lba; null for none.
        /// </summary>
        public Track TrackAt(int lba)
        {
            foreach (Track t in Tracks)
            {
                if (lba >= t.Start - t.Pregap && lba < t.End)
                {
                    return t;
                }
            }
            return null;
        }

        public Track AddTrack(int start, int pregap, int length, bool audio)
        {
            Track t = new Track();
            t.Number = (LastTrack == null) ? 1 : LastTrack.Number + 1;
            t.Session = ClosedSessions + 1;
            t.Start = start;
            t.Pregap = pregap;
            t.Length = length;
            t.Audio = audio;
            t.Open = true;
            Tracks.Add(t);
            return t;
        }

        /// <summary>
        /// Makes the disc blank as it was made, with no image data.
        /// </summary>
        public void Clear()
        {
            Profile = s_profiles[m_kind];
            Status = StatusEmpty;
            Formatted = 0;
            ClosedSessions = 0;
            Tracks.Clear();
            CdText.Clear();
            if (File.Exists(m_path))
            {
                using (FileStream fs = new FileStream(m_path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
                {
                    fs.SetLength(0);
                }
            }
        }

        /// <summary>
        /// Makes the disc a formatted random-writable one of size blocks: one closed session
        /// holding one track over all of it.
        /// </summary>
        public void Format(int size)
        {
            Formatted = size;
            AddTrack(0, 0, size, false).Open = false;
            ClosedSessions = 1;
            Status = StatusComplete;
        }

        /// <summary>
        /// The byte offset of lba in the image file: 2048 bytes for each data sector before it,
        /// 2352 for each audio sector.
        /// </summary>
        private long Offset(int lba)
        {
            long offset = (long)lba * 2048;
            foreach (Track t in Tracks)
            {
                if (t.Audio)
                {
                    int from = Math.Max(0, t.Start - t.Pregap);
                    int to = Math.Min(lba, t.End);
                    if (to > from)
                    {
                        offset += (long)(to - from) * 304;
                    }
                }
            }
            return offset;
        }

        /// <summary>
        /// Writes size bytes from buf to the image from lba on: sectors of one kind (all data or
        /// all audio). Sectors before block 0 have no place in it.
        /// </summary>
        public void WriteSectors(int lba, byte[] buf, int offset, int size)
        {
            if (lba < 0)
            {
                return;
            }
            using (FileStream fs = new FileStream(m_path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
                fs.Seek(Offset(lba), SeekOrigin.Begin);
                fs.Write(buf, offset, size);
            }
        }

        /// <summary>
        /// Reads size bytes of sectors from lba on into buf; what the image does not hold reads
        /// as zeros.
        /// </summary>
        public void ReadSectors(int lba, byte[] buf, int offset, int size)
        {
            Array.Clear(buf, offset, size);
            if (lba < 0 || !File.Exists(m_path))
            {
                return;
            }
            using (FileStream fs = new FileStream(m_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fs.Seek(Offset(lba), SeekOrigin.Begin);
                int done = 0;
                int n;
                while (done < size && (n = fs.Read(buf, offset + done, size - done)) > 0)
                {
                    done += n;
                }
            }
        }

        private string StatePath
        {
            get { return m_path + ".state"; }
        }

        private static readonly string[] s_status = { "empty", "incomplete", "complete" };

        /// <summary>
        /// Writes the state file; the image file is created with it, so a later run finds both.
        /// </summary>
        public void Save()
        {
            if (Profile == 0x08)
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("profile ").Append(Profile.ToString("x4")).Append('\n');
            sb.Append("status ").Append(s_status[Status]).Append('\n');
            sb.Append("formatted ").Append(Formatted).Append('\n');
            sb.Append("sessions ").Append(ClosedSessions).Append('\n');
            foreach (Track t in Tracks)
            {
                sb.Append("track ").Append(t.Number).Append(' ').Append(t.Session).Append(' ').Append(t.Start).Append(' ').Append(t.Length)
                    .Append(' ').Append(t.Pregap).Append(t.Audio ? " audio" : " data").Append(t.Open ? " open\n" : " closed\n");
            }
            foreach (byte[] pack in CdText)
            {
                sb.Append("cdtext ").Append(BitConverter.ToString(pack).Replace("-", "")).Append('\n');
            }
            using (new FileStream(m_path, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite))
            {
            }
            File.WriteAllText(StatePath, sb.ToString());
        }

        private void Load()
        {
            foreach (string line in File.ReadAllLines(StatePath))
            {
                string[] f = line.Trim().Split(' ');
                switch (f[0])
                {
                    case "profile":
                        Profile = int.Parse(f[1], NumberStyles.HexNumber);
                        break;
                    case "status":
                        Status = Array.IndexOf(s_status, f[1]);
                        break;
                    case "formatted":
                        Formatted = int.Parse(f[1]);
                        break;
                    case "sessions":
                        ClosedSessions = int.Parse(f[1]);
                        break;
                    case "track":
                        Track t = new Track();
                        t.Number = int.Parse(f[1]);
                        t.Session = int.Parse(f[2]);
                        t.Start = int.Parse(f[3]);
                        t.Length = int.Parse(f[4]);
                        t.Pregap = int.Parse(f[5]);
                        t.Audio = (f[6] == "audio");
                        t.Open = (f[7] == "open");
                        Tracks.Add(t);
                        break;
                    case "cdtext":
                        byte[] pack = new byte[f[1].Length / 2];
                        for (int i = 0; i < pack.Length; i++)
                        {
                            pack[i] = byte.Parse(f[1].Substring(2 * i, 2), NumberStyles.HexNumber);
                        }
                        CdText.Add(pack);
                        break;
                }
            }
        }
    }
}
