using System;
using System.IO;
using System.Runtime.InteropServices;
using Valvidor.Audio.Acm;
using WaveFormat = Valvidor.Audio.Acm.AcmInterface.WaveFormat;
using WAVEFORMATEX = Valvidor.Audio.Acm.AcmInterface.WAVEFORMATEX;

namespace Valvidor.Audio
{
    public partial class AcmReader
    {
        /// <summary>
        /// Opens an audio file to be read as CD audio: a file named .mp3 as MP3, any other as a
        /// WAV file. Throws InvalidFileFormat when the header does not fit. ScanInputFile must
        /// run before Read.
        /// </summary>
        public static AcmReader Create(AcmManager mgr, string filename)
        {
            AudioHeaderReader header;

            if (string.Compare(Path.GetExtension(filename), ".mp3", true) == 0)
            {
                header = new Mp3HeaderReader(mgr);
            }
            else
            {
                header = new WaveHeaderReader(mgr);
            }

            return new AcmReader(mgr.Is64Bit, mgr, filename, header);
        }

        /// <summary>
        /// The format every file is converted to, CD audio: 44100 Hz, 2 channels, 16 bits.
        /// </summary>
        private byte[] GetOutputFormat()
        {
            m_sample_rate = 44100;
            m_number_of_channels = 2;
            m_bits_per_channel = 16;

            unsafe
            {
                WAVEFORMATEX wfx = new WAVEFORMATEX();

                wfx.wFormatTag = (ushort)WaveFormat.PCM;
                wfx.nChannels = m_number_of_channels;
                wfx.nSamplesPerSec = (uint)m_sample_rate;
                wfx.wBitsPerSample = m_bits_per_channel;
                wfx.nBlockAlign = (ushort)(wfx.nChannels * wfx.wBitsPerSample / 8);
                wfx.nAvgBytesPerSec = wfx.nSamplesPerSec * wfx.nBlockAlign;
                wfx.cbSize = 0;

                byte[] format = new byte[Marshal.SizeOf(wfx)];
                Marshal.Copy(new IntPtr(&wfx), format, 0, format.GetLength(0));
                return format;
            }
        }
    }
}
