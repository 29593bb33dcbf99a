// Stand-in for the conversion streams of msacm32.dll (see AcmFunctions.cs): the PCM converter and
// the MPEG layer-3 decoder behind acmStreamConvert. The decoder finds the frames and hands each to
// NLayer's MpegFrameDecoder; both write their samples through PcmStandInWriter, which maps the
// channels, resamples by linear interpolation and writes the destination's sample size.
using System;
using System.IO;
using NLayer;
using WAVEFORMATEX = Valvidor.Audio.Acm.AcmInterface.WAVEFORMATEX;

namespace Valvidor.Audio.Acm
    {
    /// <summary>
    /// An open conversion. Convert takes all of its input once the output held back from the
    /// last call has been handed out, and none before.
    /// </summary>
    internal abstract class StandInStream
        {
        protected PcmStandInWriter m_writer;
        private byte[] m_pending = new byte[0];
        private int m_pending_pos;

        public abstract uint OutputSize(uint input);

        /// <summary>
        /// Decodes length bytes of input into m_writer; end flushes what the decoder keeps.
        /// </summary>
        protected abstract unsafe void Decode(byte* src, int length, bool end);

        public unsafe void Convert(byte* src, int src_length, out int used, byte* dst, int dst_length,
            out int produced, bool end)
            {
            used = 0;
            if (m_pending_pos == m_pending.Length)
                {
                Decode(src, src_length, end);
                used = src_length;
                m_pending = m_writer.TakeOutput();
                m_pending_pos = 0;
                }

            produced = Math.Min(dst_length, m_pending.Length - m_pending_pos);
            for (int i = 0; i < produced; i++)
                {
                dst[i] = m_pending[m_pending_pos++];
                }
            }
        }

    /// <summary>
    /// Receives interleaved samples from -1 to 1 at the source's rate and channel count and keeps
    /// them in the destination's PCM format.
    /// </summary>
    internal class PcmStandInWriter
        {
        private WAVEFORMATEX m_dst;
        private int m_src_channels;
        private double m_step;
        private double[] m_last;
        private double m_time;
        private MemoryStream m_output = new MemoryStream();

        public PcmStandInWriter(WAVEFORMATEX dst)
            {
            m_dst = dst;
            }

        /// <summary>
        /// Sets the source's format; an output sample is taken every rate / dst rate input frames.
        /// </summary>
        public void SetSource(int channels, int rate)
            {
            m_src_channels = channels;
            m_step = (double)rate / m_dst.nSamplesPerSec;
            }

        public byte[] TakeOutput()
            {
            byte[] b = m_output.ToArray();
            m_output.SetLength(0);
            return b;
            }

        /// <summary>
        /// Writes count input frames. An output frame that falls between the last input frame
        /// and the next one waits for the next call, unless end is set.
        /// </summary>
        public void Write(double[] samples, int count, bool end)
            {
            int dc = m_dst.nChannels;
            int first = m_last == null ? 0 : 1;
            int len = count + first;
            double[] f = new double[len * dc];

            if (m_last != null)
                {
                Array.Copy(m_last, f, dc);
                }
            for (int i = 0; i < count; i++)
                {
                for (int c = 0; c < dc; c++)
                    {
                    f[(i + first) * dc + c] = MapChannel(samples, i * m_src_channels, c);
                    }
                }

            while (true)
                {
                int i = (int)m_time;
                double frac = m_time - i;

                if (i >= len || (frac > 0 && i + 1 >= len && !end))
                    {
                    break;
                    }
                for (int c = 0; c < dc; c++)
                    {
                    double v = f[i * dc + c];
                    if (frac > 0 && i + 1 < len)
                        {
                        v += (f[(i + 1) * dc + c] - v) * frac;
                        }
                    WriteSample(v);
                    }
                m_time += m_step;
                }

            if (len > 0)
                {
                m_last = new double[dc];
                Array.Copy(f, (len - 1) * dc, m_last, 0, dc);
                m_time -= len - 1;
                }
            }

        /// <summary>
        /// Same channel count: the channel itself; to mono: the mean of all; else channel c of the
        /// source, repeated when the source has fewer.
        /// </summary>
        private double MapChannel(double[] samples, int offset, int c)
            {
            if (m_dst.nChannels == 1 && m_src_channels > 1)
                {
                double sum = 0;
                for (int i = 0; i < m_src_channels; i++)
                    {
                    sum += samples[offset + i];
                    }
                return sum / m_src_channels;
                }
            return samples[offset + c % m_src_channels];
            }

        /// <summary>
        /// Little-endian, signed; 8-bit samples are unsigned with 128 as zero.
        /// </summary>
        private void WriteSample(double v)
            {
            int bits = m_dst.wBitsPerSample;
            double scale = Math.Pow(2, bits - 1);
            long s = (long)Math.Max(-scale, Math.Min(scale - 1, Math.Floor(v * scale + 0.5)));

            if (bits == 8)
                {
                s += 128;
                }
            for (int b = 0; b < bits; b += 8)
                {
                m_output.WriteByte((byte)(s >> b));
                }
            }
        }

    /// <summary>
    /// PCM to PCM. Input that ends inside a block waits for the rest of the block.
    /// </summary>
    internal class PcmStandInStream : StandInStream
        {
        private WAVEFORMATEX m_src;
        private WAVEFORMATEX m_dst;
        private byte[] m_partial = new byte[0];

        public PcmStandInStream(WAVEFORMATEX src, WAVEFORMATEX dst)
            {
            m_src = src;
            m_dst = dst;
            m_writer = new PcmStandInWriter(dst);
            m_writer.SetSource(src.nChannels, (int)src.nSamplesPerSec);
            }

        public override uint OutputSize(uint input)
            {
            ulong frames = (ulong)input / m_src.nBlockAlign * m_dst.nSamplesPerSec / m_src.nSamplesPerSec + 2;
            return (uint)(frames * m_dst.nBlockAlign);
            }

        protected override unsafe void Decode(byte* src, int length, bool end)
            {
            int bytes = m_src.wBitsPerSample / 8;
            int align = m_src.nChannels * bytes;
            byte[] data = new byte[m_partial.Length + length];
            double scale = Math.Pow(2, m_src.wBitsPerSample - 1);

            Array.Copy(m_partial, data, m_partial.Length);
            for (int i = 0; i < length; i++)
                {
                data[m_partial.Length + i] = src[i];
                }

            int count = data.Length / align;
            double[] samples = new double[count * m_src.nChannels];

            for (int i = 0; i < samples.Length; i++)
                {
                long s = 0;
                for (int b = 0; b < bytes; b++)
                    {
                    s |= (long)data[i * bytes + b] << (8 * b);
                    }
                if (bytes == 1)
                    {
                    s -= 128;
                    }
                else
                    {
                    s = (s << (64 - 8 * bytes)) >> (64 - 8 * bytes);
                    }
                samples[i] = s / scale;
                }

            m_partial = new byte[data.Length - count * align];
            Array.Copy(data, count * align, m_partial, 0, m_partial.Length);
            m_writer.Write(samples, count, end);
            }
        }

    /// <summary>
    /// MPEG layer-3 to PCM. Input is kept until it holds a whole frame; the frame's own header
    /// gives the rate and channels, whatever the source format said.
    /// </summary>
    internal class Mp3StandInStream : StandInStream
        {
        private static readonly int[] s_bitrates_v1 = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] s_bitrates_v2 = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        private static readonly int[] s_rates = { 44100, 48000, 32000 };

        private MpegFrameDecoder m_decoder = new MpegFrameDecoder();
        private byte[] m_input = new byte[0];
        private float[] m_floats = new float[1152 * 2];
        private WAVEFORMATEX m_dst;

        public Mp3StandInStream(WAVEFORMATEX dst)
            {
            m_dst = dst;
            m_writer = new PcmStandInWriter(dst);
            }

        /// <summary>
        /// An estimate: 128 kbit/s stereo grows about elevenfold. What does not fit is kept.
        /// </summary>
        public override uint OutputSize(uint input)
            {
            return (input * 11 + 4608) / m_dst.nBlockAlign * m_dst.nBlockAlign;
            }

        protected override unsafe void Decode(byte* src, int length, bool end)
            {
            int pos = 0;

            Array.Resize(ref m_input, m_input.Length + length);
            for (int i = 0; i < length; i++)
                {
                m_input[m_input.Length - length + i] = src[i];
                }

            while (pos + 4 <= m_input.Length)
                {
                StandInMpegFrame frame = StandInMpegFrame.Parse(m_input, pos);

                if (frame == null)
                    {
                    pos++;
                    continue;
                    }
                if (pos + frame.FrameLength > m_input.Length)
                    {
                    break;
                    }

                frame.Load(m_input, pos);
                int n = m_decoder.DecodeFrame(frame, m_floats, 0);
                int channels = frame.ChannelMode == MpegChannelMode.Mono ? 1 : 2;
                double[] samples = new double[n];

                for (int i = 0; i < n; i++)
                    {
                    samples[i] = m_floats[i];
                    }
                m_writer.SetSource(channels, frame.SampleRate);
                m_writer.Write(samples, n / channels, false);
                pos += frame.FrameLength;
                }

            byte[] rest = new byte[m_input.Length - pos];
            Array.Copy(m_input, pos, rest, 0, rest.Length);
            m_input = rest;
            if (end)
                {
                m_writer.Write(new double[0], 0, true);
                }
            }

        /// <summary>
        /// One layer-3 frame for NLayer: the header fields, and its bits after the header (and
        /// the CRC, when there is one).
        /// </summary>
        private class StandInMpegFrame : IMpegFrame
            {
            private byte[] m_data;
            private int m_bit;

            public int SampleRate { get; private set; }
            public int SampleRateIndex { get; private set; }
            public int FrameLength { get; private set; }
            public int BitRate { get; private set; }
            public MpegVersion Version { get; private set; }
            public MpegLayer Layer { get { return MpegLayer.LayerIII; } }
            public MpegChannelMode ChannelMode { get; private set; }
            public int ChannelModeExtension { get; private set; }
            public int SampleCount { get { return Version == MpegVersion.Version1 ? 1152 : 576; } }
            public int BitRateIndex { get; private set; }
            public bool IsCopyrighted { get; private set; }
            public bool HasCrc { get; private set; }
            public bool IsCorrupted { get { return false; } }

            /// <summary>
            /// The frame whose header starts at pos, or null when no layer-3 header is there.
            /// </summary>
            public static StandInMpegFrame Parse(byte[] d, int pos)
                {
                int version = (d[pos + 1] >> 3) & 3;
                int bitrate = d[pos + 2] >> 4;
                int rate = (d[pos + 2] >> 2) & 3;

                if (d[pos] != 0xff || (d[pos + 1] & 0xe0) != 0xe0 || version == 1 || ((d[pos + 1] >> 1) & 3) != 1 ||
                    bitrate == 0 || bitrate == 15 || rate == 3)
                    {
                    return null;
                    }

                StandInMpegFrame f = new StandInMpegFrame();
                f.Version = version == 3 ? MpegVersion.Version1 : version == 2 ? MpegVersion.Version2 : MpegVersion.Version25;
                f.BitRateIndex = bitrate;
                f.BitRate = (version == 3 ? s_bitrates_v1 : s_bitrates_v2)[bitrate] * 1000;
                f.SampleRateIndex = rate;
                f.SampleRate = s_rates[rate] / (version == 3 ? 1 : version == 2 ? 2 : 4);
                f.HasCrc = (d[pos + 1] & 1) == 0;
                f.ChannelMode = (MpegChannelMode)(d[pos + 3] >> 6);
                f.ChannelModeExtension = (d[pos + 3] >> 4) & 3;
                f.IsCopyrighted = (d[pos + 3] & 8) != 0;
                f.FrameLength = (version == 3 ? 144 : 72) * f.BitRate / f.SampleRate + ((d[pos + 2] >> 1) & 1);
                return f;
                }

            public void Load(byte[] d, int pos)
                {
                m_data = new byte[FrameLength];
                Array.Copy(d, pos, m_data, 0, FrameLength);
                Reset();
                }

            public void Reset()
                {
                m_bit = (HasCrc ? 6 : 4) * 8;
                }

            /// <summary>
            /// The next bit_count bits, most significant first; past the frame's end they are 0.
            /// </summary>
            public int ReadBits(int bit_count)
                {
                int v = 0;

                for (int i = 0; i < bit_count; i++, m_bit++)
                    {
                    int b = m_bit >> 3;
                    v = (v << 1) | (b < m_data.Length ? (m_data[b] >> (7 - (m_bit & 7))) & 1 : 0);
                    }
                return v;
                }
            }
        }
    }
