using System;

namespace Valvidor.Audio.Acm
    {
    /// <summary>
    /// One format a driver lists: its name, its tag and its WAVEFORMATEX structure, which stays in
    /// the unmanaged buffer it was read into.
    /// </summary>
    public class AcmFormatDetails
        {
        public readonly string Name;
        public readonly AcmInterface.WaveFormat Tag;
        public readonly IntPtr WaveFormatExPtr;

        public AcmFormatDetails(string name,
            AcmInterface.WaveFormat tag,
            IntPtr pwfx)
            {
            this.Name = name;
            this.Tag = tag;
            this.WaveFormatExPtr = pwfx;
            }

        public override string ToString()
            {
            return Name;
            }
        }
    }
