/*
 * Base for readers that deliver decoded audio into a caller's buffer through Read. Subclasses fill
 * the channel, rate and bit-depth fields, which start at 0, and the byte/sample conversions are
 * derived from them.
 */
using System;
using Valvidor.Logging;
using System.ComponentModel;
using Valvidor.Audio.Acm;

namespace Valvidor.Audio
{
    public abstract class AudioReader
    {
        protected ushort m_number_of_channels;
        protected int m_sample_rate;
        protected ushort m_bits_per_channel;
        /// <summary>
        /// A public delegate field, not an event; AcmReader invokes it during ScanInputFile when it
        /// is set.
        /// </summary>
        public ProgressChangedEventHandler ScanProgressChanged;

        public AudioReader()
        {
            m_number_of_channels = 0;
            m_sample_rate = 0;
            m_bits_per_channel = 0;
        }

        public abstract string Name { get; }

        public abstract int PreferredReadSize { get; }

        public abstract int Read(nint buffer, int count);

        public abstract bool Rewind();

        public abstract bool ScanInputFile(
            out short lmin,
            out short lmax,
            out short rmin,
            out short rmax);

        public ushort NumberOfChannels { get { return m_number_of_channels; } }
        public int SampleRate { get { return m_sample_rate; } }
        public ushort BitsPerChannel { get { return m_bits_per_channel; } }
        public ushort BytesPerSample
        {
            // Bytes per sample frame across all channels: 16 bits and 2 channels give 4.
            get { return (ushort)(m_bits_per_channel * NumberOfChannels / 8); }
        }

        public abstract string FileTypeString { get; }

        public                       int   BytesToSamples(int bytes)
        {
            // The shift multiplies by 8. For example, 4096 bytes at 16-bit stereo give 32768 / 16
            // / 2 = 1024 samples. It divides by zero while either field is still 0.
            return (bytes << 3) / BitsPerChannel / NumberOfChannels;
        }
        public                       int   SamplesToBytes(int samples)
        {
            return BitsPerChannel * NumberOfChannels * samples / 8;
        }

        public abstract long ByteCount { get; }
    }
}
