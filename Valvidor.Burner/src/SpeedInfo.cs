using System;

namespace Valvidor.Burner
{
    /// <summary>
    /// A write speed in kB/s (1000 bytes a second), as the drive reports and takes it, shown as a
    /// multiple of the medium's 1x speed. A speed of 0 stands for the drive's fastest.
    /// </summary>
    public class SpeedInfo
    {
        /// <summary>
        /// The medium whose 1x speed the multiple is counted in.
        /// </summary>
        public enum SpeedMediaType
        {
            CD,
            DVD,
            BD
        }

        private static readonly double[] s_one_x = { 176.4, 1385, 4495.5 };

        private SpeedMediaType m_type;
        private int m_kbps;

        public SpeedInfo(SpeedMediaType type, int kbps)
        {
            m_type = type;
            m_kbps = kbps;
        }

        public SpeedMediaType MediaType
        {
            get { return m_type; }
        }

        /// <summary>
        /// The speed in kB/s; 0 for the fastest the drive can do.
        /// </summary>
        public int KBytesPerSecond
        {
            get { return m_kbps; }
        }

        /// <summary>
        /// The speed as a multiple of the medium's 1x speed, e.g. 16 for 2822 kB/s on CD.
        /// </summary>
        public double Multiple
        {
            get { return m_kbps / s_one_x[(int)m_type]; }
        }

        public override string ToString()
        {
            if (m_kbps == 0)
            {
                return "Maximum";
            }
            return Multiple.ToString("0.#") + "x (" + m_kbps.ToString() + " kB/s)";
        }

        public override bool Equals(object obj)
        {
            SpeedInfo other = obj as SpeedInfo;
            return other != null && other.m_type == m_type && other.m_kbps == m_kbps;
        }

        public override int GetHashCode()
        {
            return m_kbps ^ ((int)m_type << 24);
        }
    }
}
