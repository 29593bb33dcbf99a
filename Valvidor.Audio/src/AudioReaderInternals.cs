/*
 * Parses WAV file headers for decoding and writes WAV headers for encoding. After ReadHeader, an
 * AudioHeaderReader holds where the encoded audio starts and ends, the codec format as raw
 * structure bytes, a conversion buffer size and a description string. AcmReader uses these to set
 * up its source and converter. WaveHeaderReader walks the RIFF chunks to fill them.
 * WaveHeaderWriter.WriteHeader lays down a 44-byte header with zero sizes in front of the audio,
 * and PatchHeader seeks back to offset 0 and rewrites it once the data length is known.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Valvidor.Audio.Acm;
using WaveFormat = Valvidor.Audio.Acm.AcmInterface.WaveFormat;
using WAVEFORMATEX = Valvidor.Audio.Acm.AcmInterface.WAVEFORMATEX;

namespace Valvidor.Audio
{
    internal abstract class AudioHeaderReader
    {
        protected string m_file_type_string;
        protected long m_audio_data_position;
        /// <summary>
        /// Readers that don't set an end leave long.MaxValue here, so no end limit is given.
        /// </summary>
        protected long m_audio_data_end = long.MaxValue;
        protected byte[] m_data_format;
        protected uint m_buffer_size;
        protected AcmManager m_acm_manager;

        public AudioHeaderReader(AcmManager mgr)
        {
            m_acm_manager = mgr;
            // Reported until a subclass's ReadHeader replaces it.
            m_file_type_string = "Unknown File Format";
            m_data_format = null;
            m_buffer_size = 0;
        }

        public abstract void ReadHeader(string filename);

        public long AudioDataPosition { get { return m_audio_data_position; } }
        public long AudioDataEnd { get { return m_audio_data_end; } }
        public byte[] DataFormat { get { return m_data_format; } }
        public uint BufferSize { get { return m_buffer_size; } }
        public string FileTypeString { get { return m_file_type_string; } }
    }

    internal class WaveHeaderReader : AudioHeaderReader
    {
        private WaveFormat m_format;
        private int m_number_of_channels;
        private int m_sample_rate;
        private int m_bits_per_channel;

        public WaveHeaderReader(AcmManager mgr) : base(mgr) { }

        /// <summary>
        /// ProbeFile leaves the stream at the first byte of the data chunk, so Position repeats the
        /// start it already recorded and its recorded end stays. The buffer size computed below is
        /// 1024 sample frames: 16-bit stereo gives 16 * 2 / 8 * 1024 = 4096 bytes.
        /// </summary>
        public override void ReadHeader(string filename)
        {
            using (FileStream instrm = new FileStream(
                    filename,
                    FileMode.Open,
                    FileAccess.Read
                ))
            {
                // create data format
                ProbeFile(filename, instrm);

                // save audio data position
                m_audio_data_position = instrm.Position;
            }

            // now that we have seen it
            m_file_type_string = "WAV File, " +
                m_sample_rate.ToString() + "Hz, " +
                m_number_of_channels.ToString() + " channels, ";

            m_file_type_string += m_bits_per_channel.ToString() + " bits";

            // create a format blob
            CreateFormat();

            // set the buffer size too
            m_buffer_size = (uint)(m_bits_per_channel * m_number_of_channels / 8 * 1024);
        }

        /// <summary>
        /// Builds a WAVEFORMATEX from the probed fields and copies its raw bytes into
        /// m_data_format. A cbSize of 0 means no extra bytes follow the structure.
        /// </summary>
        private void CreateFormat()
        {
            unsafe
            {
                WAVEFORMATEX wfx = new WAVEFORMATEX();

                wfx.cbSize = 0;
                wfx.nChannels = (ushort)m_number_of_channels;
                wfx.nSamplesPerSec = (uint)m_sample_rate;

                wfx.wBitsPerSample = (ushort)m_bits_per_channel;
                // Bytes per sample frame: 2 channels of 16 bits give 4.
                wfx.nBlockAlign = (ushort)(wfx.nChannels * wfx.wBitsPerSample / 8);

                // Bytes per second: 2 * 16 * 44100 / 8 = 176400.
                wfx.nAvgBytesPerSec = (uint)
                        (wfx.nChannels * wfx.wBitsPerSample * wfx.nSamplesPerSec  / 8);
                // This is the tag read from the fmt chunk, which ProbeFile has already accepted
                // through SupportsType.
                wfx.wFormatTag = (ushort)m_format;

                m_data_format = new byte[Marshal.SizeOf(wfx)];

                // wfx is a stack local, so its address stays fixed during the copy. Marshal.SizeOf
                // gives the byte count to copy.
                IntPtr src = new IntPtr(&wfx);
                Marshal.Copy(src, m_data_format, 0, m_data_format.GetLength(0));
            }
        }

        // read integers (little endian)
        private uint Extract4(byte[] data, int offset)
        {
            // For example, bytes 10 00 00 00 give 16.
            return
                    (uint)data[offset]     |
                    (uint)data[offset + 1] << 8 |
                    (uint)data[offset + 2] << 16 |
                    (uint)data[offset + 3] << 24;
        }

        private ushort Extract2(byte[] data, int offset)
        {
            return
                    (ushort)(data[offset] | data[offset + 1] << 8);
        }

        /// <summary>
        /// Each byte becomes one char, so the result compares directly with ASCII literals such as
        /// "RIFF".
        /// </summary>
        private string ExtractString(byte[] data, int offset, int len)
        {
            string str = "";

            while (len-- > 0)
            {
                str += (char)data[offset++];
            }

            return str;
        }

        /// <summary>
        /// Reads one 8-byte chunk header: a 4-byte id and a 4-byte size, both little-endian. It
        /// returns false when the read yields fewer than 8 bytes.
        /// </summary>
        private bool ReadHeader(FileStream instrm, out uint id, out uint size)
        {
            byte[] data = new byte[8];

            id = 0;
            size = 0;

            if (instrm.Read(data, 0, 8) != 8)
            {
                return false;
            }

            id = Extract4(data, 0);
            size = Extract4(data, 4);

            return true;
        }

        /// <summary>
        /// Checks the 12-byte RIFF header; the RIFF size at offset 4 is not read. It then reads
        /// chunks in order until the fmt chunk, takes the format fields from it, and skips later
        /// chunks until the data chunk. On return the stream sits at the first audio byte. Each
        /// problem it detects throws InvalidFileFormat.
        /// </summary>
        private void ProbeFile(string filename, FileStream instrm)
        {
            // Get enough for the big header
            byte[] hdr = new byte[20];
            bool found = false;

            // Verify this is a wave file
            if (instrm.Read(hdr, 0, 12) != 12)
            {
                throw new InvalidFileFormat(filename, "unexpected end of file reading main header");
            }

            if (ExtractString(hdr, 0, 4) != "RIFF")
            {
                throw new InvalidFileFormat(filename, "this is not a wave file, expected 'RIFF' in header");
            }

            if (ExtractString(hdr, 8, 4) != "WAVE")
            {
                throw new InvalidFileFormat(filename, "this is not a wave file, expected 'WAVE' in header");
            }

            // locate the fmt chunk.
            uint id;
            uint size;

            // Every chunk up to and including fmt is read whole into hdr rather than skipped. Each
            // must be at least 16 bytes and fit in the rest of the file.
            do
            {
                // get the next header
                if (!ReadHeader(instrm, out id, out size))
                {
                    throw new InvalidFileFormat(filename, "invalid file format");
                }

                // consider the record size
                if (size < 16)
                {
                    throw new InvalidFileFormat(filename, "first header is of invalid size");
                }

                if (size > instrm.Length - instrm.Position)
                {
                    throw new InvalidFileFormat(filename, "unexpected end of file reading wave format record");
                }

                if (size > hdr.GetLength(0))
                {
                    // make sure the buffer is big enough, for subsequent records
                    // we whack in here.  we dont care about address consistency
                    // since we dont keep any of the headers other than the fmt
                    // chunk anyhow.
                    Array.Resize(ref hdr, (int)size);
                }

                // slurp it off
                if (instrm.Read(hdr, 0, (int)size) != size)
                {
                    throw new InvalidFileFormat(filename, "unexpected end of file reading wave format record");
                }

                // is this our format
                if (id == m_fmt_tag)
                {
                    found = true;
                }
            } while (!found);

            // fill in the format fields
            m_format = (WaveFormat)Extract2(hdr, 0);

            // Fails as soon as no codec handles the tag, before the channel count and rate are
            // read.
            if (!m_acm_manager.SupportsType(m_format))
            {
                throw new InvalidFileFormat(
                        filename,
                        "there is not codec to read files of type '" + m_format.ToString() + "'"
                );
            }

            // Offsets within the fmt chunk body: tag 0, channels 2, sample rate 4, bits per sample
            // 14.
            m_number_of_channels = Extract2(hdr, 2);
            m_sample_rate = (int)Extract4(hdr, 4);
            m_bits_per_channel = Extract2(hdr, 14);

            // now wind forwards until we find the data record
            do
            {
                // get the next header
                if (!ReadHeader(instrm, out id, out size))
                {
                    throw new InvalidFileFormat(filename, "invalid file format");
                }

                // Stops at the chunk whose id equals this value and keeps its size for the end
                // position. When chunks run out, ReadHeader fails and InvalidFileFormat is thrown.
                if (id == 0x61746164)
                {
                    break;
                }

                // this is not the data record, so skip past it
                instrm.Seek(size, SeekOrigin.Current);
            } while ( true );

            // record the data position, and where the data record ends
            m_audio_data_position = instrm.Position;
            // For example, data starting at byte 44 with size 1000 ends at 1044.
            m_audio_data_end = m_audio_data_position + size;
        }

        /// <summary>
        /// Compared with the little-endian chunk id that ReadHeader returns.
        /// </summary>
        private static uint m_fmt_tag = 0x20746d66;
    }


    internal abstract class AudioHeaderWriter
    {
        protected AcmFormatDetails m_format;

        public AudioHeaderWriter(AcmFormatDetails format)
        {
            m_format = format;
        }

        public abstract string Extension { get; }
        public abstract bool WriteHeader(System.Collections.Generic.IDictionary<string, object> props, FileStream strm);
        public abstract bool PatchHeader(System.Collections.Generic.IDictionary<string, object> props, FileStream strm, int totaldata);

        /// <summary>
        /// Writes the low byte of each char, so only characters below 256 come through unchanged.
        /// </summary>
        protected void WriteString(FileStream strm, string str)
        {
            foreach (char ch in str)
            {
                strm.WriteByte((byte)ch);
            }
        }

        protected void Write16(FileStream strm, ushort val)
        {
            strm.WriteByte((byte)(val & 255));
            strm.WriteByte((byte)((val >> 8) & 255));
        }

        /// <summary>
        /// Little-endian: 0x12345678 is written as 78 56 34 12. The Big variants below write the
        /// opposite order.
        /// </summary>
        protected void Write32(FileStream strm, uint val)
        {
            strm.WriteByte((byte)(val & 255));
            strm.WriteByte((byte)((val >> 8) & 255));
            strm.WriteByte((byte)((val >> 16) & 255));
            strm.WriteByte((byte)((val >> 24) & 255));
        }

        protected void Write16Big(FileStream strm, ushort val)
        {
            strm.WriteByte((byte)((val >> 8) & 255));
            strm.WriteByte((byte)(val & 255));
        }

        protected void Write32Big(FileStream strm, uint val)
        {
            strm.WriteByte((byte)((val >> 24) & 255));
            strm.WriteByte((byte)((val >> 16) & 255));
            strm.WriteByte((byte)((val >> 8) & 255));
            strm.WriteByte((byte)(val & 255));
        }
    }

    internal class WaveHeaderWriter : AudioHeaderWriter
    {
        private const uint HeaderByteCount = 8;

        public WaveHeaderWriter(AcmFormatDetails fmt) : base(fmt) { }

        public override string Extension { get { return "wav"; } }

        public override bool PatchHeader(System.Collections.Generic.IDictionary<string, object> props, FileStream strm, int totaldata)
        {
            // 36 counts the bytes after the RIFF size field up to the audio: 4 for WAVE, 8 + 16
            // for fmt and 8 for the data header. For example, 1000 data bytes give 1036.
            uint chunk_size = (uint)(36 + totaldata);
            unsafe
            {
                System.IntPtr wfx = m_format.WaveFormatExPtr;
                WAVEFORMATEX* p_wfx = (WAVEFORMATEX*)wfx.ToPointer();
                // Overwrites the 44 bytes that WriteHeader laid down with the same layout, now
                // with real sizes. This leaves the stream at byte 44, where the audio begins.
                strm.Seek(0, SeekOrigin.Begin);
                WriteBlockHeader(strm, "RIFF", chunk_size);
                WriteString(strm, "WAVE");
                // The fmt body is 2 + 2 + 4 + 4 + 2 + 2 = 16 bytes.
                WriteBlockHeader(strm, "fmt ", 16);
                Write16(strm, (ushort)m_format.Tag);
                Write16(strm, p_wfx->nChannels);
                Write32(strm, p_wfx->nSamplesPerSec);
                // Average bytes per second is derived as block align times rate, e.g. 4 * 44100 =
                // 176400.
                Write32(strm, p_wfx->nBlockAlign * p_wfx->nSamplesPerSec);
                Write16(strm, p_wfx->nBlockAlign);
                Write16(strm, p_wfx->wBitsPerSample);
                WriteBlockHeader(strm, "data", (uint)totaldata);
            }
            return true;
        }

        /// <summary>
        /// Writes at the stream's current position, with 0 for the RIFF and data sizes; PatchHeader
        /// fills them in once the data length is known.
        /// </summary>
        public override bool WriteHeader(System.Collections.Generic.IDictionary<string, object> props, FileStream strm)
        {
            unsafe
            {
                System.IntPtr wfx = m_format.WaveFormatExPtr;
                WAVEFORMATEX* p_wfx = (WAVEFORMATEX*)wfx.ToPointer();
                WriteBlockHeader(strm, "RIFF", 0);
                WriteString(strm, "WAVE");
                WriteBlockHeader(strm, "fmt ", 16);
                Write16(strm, (ushort)m_format.Tag);
                Write16(strm, p_wfx->nChannels);
                Write32(strm, p_wfx->nSamplesPerSec);
                Write32(strm, p_wfx->nBlockAlign * p_wfx->nSamplesPerSec);
                Write16(strm, p_wfx->nBlockAlign);
                Write16(strm, p_wfx->wBitsPerSample);
                WriteBlockHeader(strm, "data", 0);
            }
            return true;
        }

        private void WriteBlockHeader(FileStream strm, string tag, uint cnt)
        {
            WriteString(strm, tag);
            Write32(strm, cnt);
        }
    }
}
