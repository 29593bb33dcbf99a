using System;

namespace Valvidor.Audio.Acm
    {
    /// <summary>
    /// Where an AcmConversion reads the audio it converts.
    /// </summary>
    public abstract class AcmDataSource
        {
        /// <summary>
        /// Reads up to requested bytes into ptr; actual is 0 at the end of the audio.
        /// </summary>
        public abstract bool Read(IntPtr ptr,
            int requested,
            out int actual);

        /// <summary>
        /// Goes back to the start of the audio.
        /// </summary>
        public abstract bool Rewind();
        }
    }
