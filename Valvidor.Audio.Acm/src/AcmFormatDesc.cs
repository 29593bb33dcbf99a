using System;

namespace Valvidor.Audio.Acm
    {
    /// <summary>
    /// Names a format to look up among a driver's formats: its tag and its channel count.
    /// </summary>
    public class AcmFormatDesc
        {
        public readonly AcmInterface.WaveFormat Format;
        public readonly int Channels;

        public AcmFormatDesc(AcmInterface.WaveFormat format,
            int channels)
            {
            this.Format = format;
            this.Channels = channels;
            }
        }
    }
