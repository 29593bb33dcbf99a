/*
 * Declares the abstract writer and the ID3v2 frame ids used as property names, and handles MP3
 * headers. Mp3HeaderReader finds where the MPEG audio begins, either after an ID3v2 tag or, when
 * no tag header parses, at the first layer 3 frame sync in the file. It then builds an
 * MPEGLAYER3WAVEFORMAT blob from that first frame's header. Mp3HeaderWriter writes a version 3 ID3
 * tag of fixed size holding title, artist, album and track, padded with zeros so the audio starts
 * at byte 8192. Its PatchHeader has nothing to rewrite.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using WaveFormat = Valvidor.Audio.Acm.AcmInterface.WaveFormat;
using MPEGLAYER3WAVEFORMAT = Valvidor.Audio.Acm.AcmInterface.MPEGLAYER3WAVEFORMAT;

namespace Valvidor.Audio
{
    public abstract class AudioWriter
    {
        /// <summary>
        /// The values are ID3v2 frame ids. PropNameSongArtist and PropNameArtist share "TPE1", so
        /// they are the same dictionary key.
        /// </summary>
        public const string PropNameSongTitle = "TIT2";
        public const string PropNameSongArtist = "TPE1";
        public const string PropNameTrackNumber = "TRCK";
        public const string PropNameYear = "TYER";
        public const string PropNamePublisher = "TPUB";
        public const string PropNameArtist = "TPE1";
        public const string PropNameContentType = "TCON";
        public const string PropNameAlbum = "TALB";

        public AudioWriter()
        {
        }

        public abstract bool Write(string filename);
        public abstract bool Close();
        public abstract string FileTypeString { get; }
    }

    internal class Mp3HeaderReader : AudioHeaderReader
    {
        private byte m_major_version;
        private byte m_minor_version;
        private byte m_flags;
        private uint m_size;

        public Mp3HeaderReader(Valvidor.Audio.Acm.AcmManager mgr) : base(mgr)
        {
            // The same conversion buffer size is used for every MP3, whatever its bitrate.
            m_buffer_size = 417;
        }

        /// <summary>
        /// ProbeFile leaves the stream at the first audio byte, which is recorded as the data
        /// position, and the next four bytes are taken as the first frame's header. No data end is
        /// set, so AudioDataEnd stays long.MaxValue.
        /// </summary>
        public override void ReadHeader(string filename)
        {
            byte[] frame = new byte[4];

            using (FileStream instrm = new FileStream(
                    filename,
                    FileMode.Open,
                    FileAccess.Read
                ))
            {
                // create data format
                if (!ProbeFile(filename, instrm))
                {
                    throw new InvalidFileFormat(filename, "invalid MP3 file, no MPEG layer 3 frame found");
                }

                // save audio data position
                m_audio_data_position = instrm.Position;

                // the first frame's header describes the audio
                instrm.Read(frame, 0, 4);
            }

            // create a format blob
            CreateFormat(frame);

            // now that we have seen it
            m_file_type_string = "Mpeg Layer 3 File (mp3)";
        }

        // kbit/s by bitrate index (MPEG-1, then MPEG-2 and 2.5) and Hz by sample rate index
        // (MPEG-1) of layer 3; an index no frame may hold gives 0
        private static readonly int[] s_kbits_v1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        private static readonly int[] s_kbits_v2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };
        private static readonly int[] s_rates = { 44100, 48000, 32000, 0 };

        /// <summary>
        /// Describes the audio as the first frame's header gives it: version (3 is MPEG-1, 2 MPEG-2,
        /// 0 MPEG-2.5 at half and a quarter of the rate), bitrate, sample rate and channels (3 is mono).
        /// </summary>
        private void CreateFormat(byte[] frame)
        {
            // Example header FF FB 90 64: the version is (0xFB >> 3) & 3 = 3, bitrate index 9
            // gives 128 kbit/s, sample rate index 0 gives 44100, and channel bits 1 give 2
            // channels.
            int version = (frame[1] >> 3) & 3;
            int kbits = (version == 3 ? s_kbits_v1 : s_kbits_v2)[frame[2] >> 4];
            // Only version 3 keeps the table rate. Version 2 halves it and any other version, 0 or
            // 1, quarters it, so index 0 gives 22050 or 11025.
            int rate = s_rates[(frame[2] >> 2) & 3] >> (version == 3 ? 0 : version == 2 ? 1 : 2);

            unsafe
            {
                MPEGLAYER3WAVEFORMAT mp3wfx = new MPEGLAYER3WAVEFORMAT();

                mp3wfx.wfx.cbSize = 12; // sizeof(MPEGLAYER3WAVEFORMAT) - sizeof(WAVEFORMATEX);
                mp3wfx.wfx.wFormatTag = (ushort)WaveFormat.MPEGLAYER3;
                // 128 kbit/s gives 128 * 1000 / 8 = 16000 bytes per second.
                mp3wfx.wfx.nAvgBytesPerSec = (uint)(kbits * 1000 / 8); // dwBitRate
                // Channel mode 3 is mono; the other three modes give 2 channels.
                mp3wfx.wfx.nChannels = (ushort)((frame[3] >> 6) == 3 ? 1 : 2);
                mp3wfx.wfx.nSamplesPerSec = (uint)rate;
                mp3wfx.wfx.wBitsPerSample = 0;
                mp3wfx.wfx.nBlockAlign = 1;

                mp3wfx.wID = 1; // dwID
                // The block size below is one unpadded frame: 144 * 128 * 1000 / 44100 = 417 after
                // integer division, with 72 in place of 144 for the other versions. A rate of 0
                // gives 0 rather than dividing by zero.
                mp3wfx.fdwFlags = 2;
                // a frame without padding
                mp3wfx.nBlockSize = (ushort)(rate == 0 ? 0 : (version == 3 ? 144 : 72) * kbits * 1000 / rate);
                mp3wfx.nFramesPerBlock = 1;
                mp3wfx.nCodecDelay = 1393;

                m_data_format = new byte[Marshal.SizeOf(mp3wfx)];

                IntPtr srcPtr = new IntPtr(&mp3wfx);
                Marshal.Copy(srcPtr, m_data_format, 0, m_data_format.GetLength(0));
            }
        }

        /// <summary>
        /// Reads one char per byte and throws InvalidFileFormat at end of file, which ProbeFile
        /// catches.
        /// </summary>
        private string ReadString(string filename, FileStream strm, int length)
        {
            string str = "";

            while (length-- > 0)
            {
                int ch = strm.ReadByte();
                if (ch == -1)
                {
                    throw new InvalidFileFormat(filename, "unexpected end of file reading string");
                }
                str += (char)ch;
            }

            return str;
        }

        private byte Read8(string filename, FileStream strm)
        {
            int ch = strm.ReadByte();

            if (ch == -1)
            {
                throw new InvalidFileFormat(filename, "unexpected end of file");
            }

            return (byte)ch;
        }

        private ushort Read16(string filename, FileStream strm)
        {
            byte d0 = Read8(filename, strm);
            byte d1 = Read8(filename, strm);

            // Big-endian: bytes 01 02 give 0x0102.
            return (ushort)((d0 << 8) | d1);
        }

        private uint Read32(string filename, FileStream strm)
        {
            byte d0 = Read8(filename, strm);
            byte d1 = Read8(filename, strm);
            byte d2 = Read8(filename, strm);
            byte d3 = Read8(filename, strm);

            return (uint)(d0 << 24) | (uint)(d1 << 16) | (uint)(d2 << 8) | (uint)d3;
        }

        /// <summary>
        /// ID3v2 sizes carry 7 bits per byte: bytes 00 00 02 01 give 2 &lt;&lt; 7 | 1 = 257.
        /// </summary>
        private uint ReadSync32(string filename, FileStream strm)
        {
            byte d0 = Read8(filename, strm);
            byte d1 = Read8(filename, strm);
            byte d2 = Read8(filename, strm);
            byte d3 = Read8(filename, strm);

            return  ((uint)d0 << 21) |
                    ((uint)d1 << 14) |
                    ((uint)d2 << 7) |
                    ((uint)d3);
        }

        /// <summary>
        /// Bits of the tag header's flags byte; only ExtendedHeader and FooterPresent are acted on.
        /// </summary>
        private enum Id3Flags : byte
        {
            Unsynchronisation =         1 << 7,
            ExtendedHeader =            1 << 6,
            ExperimentalIndicator =     1 << 5,
            FooterPresent =             1 << 4
        }

        /// <summary>
        /// Reads the 10-byte tag header: the three letters, major version, revision, flags and
        /// size. A missing "ID3" or a major version above 4 throws, which sends ProbeFile to its
        /// frame search.
        /// </summary>
        private void ReadHeader(string filename, FileStream strm)
        {
            // slurp the 'ID3'
            string id3 = ReadString(filename, strm, 3);

            if (id3 != "ID3")
            {
                throw new InvalidFileFormat(filename, "invalid MP3 file, expected header 'ID3'");
            }

            m_major_version = Read8(filename, strm);
            if (m_major_version > 4)
            {
                throw new InvalidFileFormat(filename, "invalid (or unsupported) version number '" + m_major_version + "'");
            }

            m_minor_version = Read8(filename, strm);
            m_flags = Read8(filename, strm);
            m_size = ReadSync32(filename, strm);
        }

        private void ReadExtendedHeader(string filename, FileStream strm)
        {
            // The size is treated as counting its own 4 bytes, so size - 4 more bytes are
            // consumed. Reaching end of file throws.
            uint size = ReadSync32(filename, strm);

            for (uint i = 0; i < (size - 4); i++)
            {
                int ch = strm.ReadByte();
                if (ch == -1)
                {
                    throw new InvalidFileFormat(filename, "unexpected end of file reading extended header");
                }
            }
        }

        /// <summary>
        /// Returns true with the stream at the first audio byte, or false if no frame sync is
        /// found.
        /// </summary>
        private bool ProbeFile(string filename, FileStream strm)
        {
            // skip past the header too
            try
            {
                ReadHeader(filename, strm);

                if ((m_flags & (byte)Id3Flags.ExtendedHeader) != 0)
                {
                    ReadExtendedHeader(filename, strm);
                }

                // now skip to the end of the id3v2 tag
                long pos = m_size + 10;

                if ((m_flags & (byte)Id3Flags.FooterPresent) != 0)
                {
                    pos += 10;
                }

                // The tag size excludes the 10-byte header and any 10-byte footer, so an m_size of
                // 4086 seeks to 4096, or 4106 with a footer. The seek is absolute, and the
                // position after the tag is returned as the audio start without looking for a
                // frame sync.
                strm.Seek(pos, SeekOrigin.Begin);
            }
            catch (InvalidFileFormat)
            {
                // No mp3 header, we have to search for the first good marker
                strm.Seek(0, SeekOrigin.Begin);

                // Scans for 0xFF followed by a byte with its top three bits set, bit 2 clear and
                // bit 1 set, which is a layer 3 sync. On a mismatch it steps back one byte, so in
                // FF FF FB the second FF is tried as the start. Every tag parse failure lands
                // here, including a file with no tag.
                while (true)
                {
                    int ch = strm.ReadByte();
                    if (ch == -1)
                    {
                        return false;
                    }

                    if (ch == 0xff)
                    {
                        ch = strm.ReadByte();
                        if (ch == -1)
                        {
                            return false;
                        }

                        if ((ch & 0xe6) == 0xe2)
                        {
                            // second byte of mpeg header, backup to the first
                            strm.Seek(-2, SeekOrigin.Current);
                            // Stepping back two bytes puts the stream on the 0xFF, so the header
                            // read next begins there.
                            return true;
                        }
                        else
                        {
                            // no match, skip 1
                            strm.Seek(-1, SeekOrigin.Current);
                        }
                    }
                }
            }
            return true;
        }
    }

    internal class Mp3HeaderWriter : AudioHeaderWriter
    {
        private long m_data_pos;

        public Mp3HeaderWriter(Valvidor.Audio.Acm.AcmFormatDetails fmt) : base(fmt) { }

        public override string Extension { get { return "mp3"; } }

        /// <summary>
        /// Writes the tag header and frames at the current position, then zero-pads from the end of
        /// the stream up to m_data_pos. For example, a 60-byte tag gets 8132 zeros in writes of
        /// 2048, 2048, 2048 and 1988. If the tag already reaches 8192, nothing is padded.
        /// </summary>
        public override bool WriteHeader(IDictionary<string, object> props, FileStream strm)
        {
            // lay out the mp3 header
            if (!LayoutMp3File())
            {
                return false;
            }

            if (!WriteMp3Header(strm))
            {
                return false;
            }

            if (!WriteRecords(props, strm))
            {
                return false;
            }

            // make sure we are at the data position, padding if necessary
            const int BUFFERLEN = 2048;

            byte[] buffer = new byte[BUFFERLEN];

            strm.Seek(0, SeekOrigin.End);
            while (strm.Position < m_data_pos)
            {
                long len = m_data_pos - strm.Position;
                if (len > buffer.GetLength(0))
                {
                    len = buffer.GetLength(0);
                }
                strm.Write(buffer, 0, (int)len);
            }

            return true;
        }

        /// <summary>
        /// Returns true without writing, since no length field in the tag depends on the audio.
        /// </summary>
        public override bool PatchHeader(IDictionary<string, object> props, FileStream strm, int totaldata)
        {
            return true;
        }

        private bool LayoutMp3File()
        {
            // reserve a few k
            m_data_pos = 8192;
            return true;
        }

        /// <summary>
        /// Writes version 3, revision 0 and no flags. The size excludes the 10-byte header, so 8182
        /// is written as 00 00 3F 76.
        /// </summary>
        private bool WriteMp3Header(FileStream strm)
        {
            WriteString(strm, "ID3");
            strm.WriteByte(3);
            strm.WriteByte(0);
            strm.WriteByte(0);

            Write32Sync(strm, (uint)(m_data_pos - 10));

            return true;
        }

        /// <summary>
        /// Writes title, artist, album and track frames in that order, each only when its value is
        /// a string; other keys and non-string values are ignored. WriteStringRecord always returns
        /// true, so this returns true unless a write throws.
        /// </summary>
        private bool WriteRecords(IDictionary<string, object> props, FileStream strm)
        {
            if (props.ContainsKey(AudioWriter.PropNameSongTitle) &&
                props[AudioWriter.PropNameSongTitle] is string)
            {
                if (!WriteStringRecord(strm, AudioWriter.PropNameSongTitle, (string)props[AudioWriter.PropNameSongTitle]))
                {
                    return false;
                }
            }

            if (props.ContainsKey(AudioWriter.PropNameSongArtist) &&
                props[AudioWriter.PropNameSongArtist] is string)
            {
                if (!WriteStringRecord(strm, AudioWriter.PropNameSongArtist, (string)props[AudioWriter.PropNameSongArtist]))
                {
                    return false;
                }
            }

            if (props.ContainsKey(AudioWriter.PropNameAlbum) &&
                props[AudioWriter.PropNameAlbum] is string)
            {
                if (!WriteStringRecord(strm, AudioWriter.PropNameAlbum, (string)props[AudioWriter.PropNameAlbum]))
                {
                    return false;
                }
            }

            if (props.ContainsKey(AudioWriter.PropNameTrackNumber) &&
                props[AudioWriter.PropNameTrackNumber] is string)
            {
                if (!WriteStringRecord(strm, AudioWriter.PropNameTrackNumber, (string)props[AudioWriter.PropNameTrackNumber]))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Frame layout: a 4-byte id, a big-endian size, two zero flag bytes, a zero encoding byte,
        /// then one byte per char with no terminator. The size counts the encoding byte plus the
        /// chars, so "Hi" gives size 3 and 13 bytes in all.
        /// </summary>
        private bool WriteStringRecord(FileStream strm, string tag, string value)
        {
            WriteString(strm, tag);
            Write32Big(strm, (uint)value.Length + 1);
            Write16Big(strm, 0);
            strm.WriteByte(0);
            WriteString(strm, value);

            return true;
        }

        private bool WriteIntegerRecord(FileStream strm, string tag, int value)
        {
            return true;
        }

        /// <summary>
        /// The inverse of ReadSync32: 7 bits per byte, high byte first, with bits above the 28th
        /// dropped. For example, 257 becomes 00 00 02 01.
        /// </summary>
        private void Write32Sync(FileStream strm, uint value)
        {
            byte val =  (byte)((value >> 21) & 0x7f);

            // write in network order
            strm.WriteByte(val);

            val = (byte)((value >> 14) & 0x7f);
            strm.WriteByte(val);

            val = (byte)((value >> 7) & 0x7f);
            strm.WriteByte(val);

            val = (byte)(value & 0x7f);
            strm.WriteByte(val);
        }
    }
}
