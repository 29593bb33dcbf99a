using System;
using System.Runtime.InteropServices;

namespace Valvidor.Audio.Acm
    {
    /// <summary>
    /// Converts the audio of a data source from one format to another through an ACM stream. The
    /// source is read in blocks of the source buffer size; what a conversion leaves unused stays
    /// at the front of the buffer for the next one.
    /// </summary>
    public class AcmConversion
        {
        private bool m_x64;
        private AcmDataSource m_source;
        private AcmDriver m_driver;
        private byte[] m_src_format;
        private byte[] m_dst_format;
        private uint m_src_size;
        private uint m_dst_size;
        private uint m_dst_length;

        private IntPtr m_stream;
        private IntPtr m_header;
        private IntPtr m_src_buffer;
        private IntPtr m_dst_buffer;
        private int m_src_used;
        private int m_dst_used;
        private int m_dst_pos;
        private bool m_source_end;

        public AcmConversion(bool x64,
            AcmDataSource source)
            {
            m_x64 = x64;
            m_source = source;
            m_stream = IntPtr.Zero;
            }

        /// <summary>
        /// A destination size of 0 lets the driver size the destination for a full source buffer.
        /// </summary>
        public void SetBufferSizes(uint source,
            uint destination)
            {
            m_src_size = source;
            m_dst_size = destination;
            }

        /// <summary>
        /// Both formats are WAVEFORMATEX structures, with their extra bytes.
        /// </summary>
        public void SetFormats(byte[] source,
            byte[] destination)
            {
            m_src_format = source;
            m_dst_format = destination;
            }

        /// <summary>
        /// Opens the stream through the given driver, or through any driver that can convert
        /// when it is null. Returns false when no driver can.
        /// </summary>
        public unsafe bool OpenAcmConverter(AcmDriver driver)
            {
            uint res;

            m_driver = driver;
            fixed (byte* src = m_src_format, dst = m_dst_format)
                {
                res = AcmInterface.acmStreamOpen(out m_stream, driver == null ? IntPtr.Zero : driver.Handle,
                    (AcmInterface.WAVEFORMATEX*)src, (AcmInterface.WAVEFORMATEX*)dst,
                    IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0);
                }
            if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                {
                return false;
                }

            m_dst_length = m_dst_size;
            if (m_dst_length == 0)
                {
                res = AcmInterface.acmStreamSize(m_stream, m_src_size, out m_dst_length,
                    AcmInterface.ACM_STREAMSIZEF_SOURCE);
                if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                    {
                    throw new AcmConversionException("acmStreamSize", res);
                    }
                }

            // The header is prepared once and reused, so it lives in unmanaged memory.
            int header_size = Marshal.SizeOf(m_x64 ? typeof(AcmInterface.ACMSTREAMHEADER64) :
                typeof(AcmInterface.ACMSTREAMHEADER32));
            m_header = Marshal.AllocHGlobal(header_size);
            m_src_buffer = Marshal.AllocHGlobal((int)m_src_size);
            m_dst_buffer = Marshal.AllocHGlobal((int)m_dst_length);
            Marshal.Copy(new byte[header_size], 0, m_header, header_size);

            // The fields used here lie at the same offsets in both layouts.
            AcmInterface.ACMSTREAMHEADER32* h = (AcmInterface.ACMSTREAMHEADER32*)m_header;
            h->cbStruct = (uint)header_size;
            h->pbSrc = (byte*)m_src_buffer;
            h->cbSrcLength = m_src_size;
            h->pbDst = (byte*)m_dst_buffer;
            h->cbDstLength = m_dst_length;

            res = AcmInterface.acmStreamPrepareHeader(m_stream, h, 0);
            if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                {
                throw new AcmConversionException("acmStreamPrepareHeader", res);
                }

            m_src_used = 0;
            m_dst_used = 0;
            m_dst_pos = 0;
            m_source_end = false;
            return true;
            }

        /// <summary>
        /// Fills buffer with up to count converted bytes and returns how many; 0 at the end.
        /// </summary>
        public int ConvertData32(IntPtr buffer,
            int count)
            {
            return ConvertData(buffer, count);
            }

        public int ConvertData64(IntPtr buffer,
            int count)
            {
            return ConvertData(buffer, count);
            }

        /// <summary>
        /// Starts again from the start of the source with a new stream, so nothing the driver
        /// held of the old position is carried over.
        /// </summary>
        public bool Rewind()
            {
            CloseAcmConverter();
            return m_source.Rewind() && OpenAcmConverter(m_driver);
            }

        public override string ToString()
            {
            return FormatString(m_src_format) + " to " + FormatString(m_dst_format);
            }

        private unsafe int ConvertData(IntPtr buffer,
            int count)
            {
            int written = 0;

            while (written < count)
                {
                if (m_dst_pos == m_dst_used && !Convert())
                    {
                    break;
                    }

                int n = Math.Min(count - written, m_dst_used - m_dst_pos);
                Buffer.MemoryCopy((byte*)m_dst_buffer + m_dst_pos, (byte*)buffer + written, n, n);
                m_dst_pos += n;
                written += n;
                }
            return written;
            }

        /// <summary>
        /// Tops up the source buffer and converts it, until some output comes; false when the
        /// source is at its end and the driver has nothing more.
        /// </summary>
        private unsafe bool Convert()
            {
            AcmInterface.ACMSTREAMHEADER32* h = (AcmInterface.ACMSTREAMHEADER32*)m_header;

            while (true)
                {
                if (!m_source_end && m_src_used < m_src_size)
                    {
                    int read;
                    if (!m_source.Read(m_src_buffer + m_src_used, (int)m_src_size - m_src_used, out read) || read == 0)
                        {
                        m_source_end = true;
                        }
                    m_src_used += read;
                    }

                h->cbSrcLength = (uint)m_src_used;
                h->cbDstLength = m_dst_length;
                uint res = AcmInterface.acmStreamConvert(m_stream, h, m_source_end ?
                    AcmInterface.ACM_STREAMCONVERTF_END : AcmInterface.ACM_STREAMCONVERTF_BLOCKALIGN);
                if (res != (uint)AcmInterface.MMRESULT.SUCCESS)
                    {
                    throw new AcmConversionException("acmStreamConvert", res);
                    }

                int used = (int)h->cbSrcLengthUsed;
                m_src_used -= used;
                Buffer.MemoryCopy((byte*)m_src_buffer + used, (byte*)m_src_buffer, m_src_size, m_src_used);
                m_dst_used = (int)h->cbDstLengthUsed;
                m_dst_pos = 0;

                if (m_dst_used > 0)
                    {
                    return true;
                    }
                if (m_source_end)
                    {
                    return false;
                    }
                }
            }

        private unsafe void CloseAcmConverter()
            {
            if (m_stream == IntPtr.Zero)
                {
                return;
                }

            AcmInterface.acmStreamUnprepareHeader(m_stream, (AcmInterface.ACMSTREAMHEADER32*)m_header, 0);
            AcmInterface.acmStreamClose(m_stream, 0);
            Marshal.FreeHGlobal(m_header);
            Marshal.FreeHGlobal(m_src_buffer);
            Marshal.FreeHGlobal(m_dst_buffer);
            m_stream = IntPtr.Zero;
            }

        /// <summary>
        /// Tag, rate, channels and bits of a WAVEFORMATEX, e.g. "PCM 44100 Hz 2 ch 16 bit".
        /// </summary>
        private static string FormatString(byte[] wfx)
            {
            return ((AcmInterface.WaveFormat)BitConverter.ToUInt16(wfx, 0)).ToString() + " " +
                BitConverter.ToUInt32(wfx, 4) + " Hz " + BitConverter.ToUInt16(wfx, 2) + " ch " +
                BitConverter.ToUInt16(wfx, 14) + " bit";
            }
        }
    }
