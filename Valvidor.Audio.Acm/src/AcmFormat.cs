/*
 * Immutable record of one format tag a driver supports: the tag, its name and how many individual
 * formats exist under it; ToString shows the tag.
 */
using System;

namespace Valvidor.Audio.Acm
    {
    public class AcmFormat
        {
        public readonly AcmInterface.WaveFormat Tag;
        public readonly string Name;
        public readonly UInt32 FormatCount;

        public AcmFormat(AcmInterface.WaveFormat tag,
            string name,
            UInt32 count)
            {
            this.Tag = tag;
            this.Name = name;
            this.FormatCount = count;
            }

        public override string ToString()
            {
            return Tag.ToString();
            }
        }
    }
