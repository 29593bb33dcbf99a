/*
 * Feeds ACM from a byte range of a file: Open positions the reader at the data start, Read never
 * hands out bytes past the range end, and Rewind returns to the start.
 */
using System;
using Valvidor.Utils;

namespace Valvidor.Audio.Acm
    {
    public class AcmFileSource : AcmDataSource
        {
        private string m_filename = null;
        private long m_data_position;
        private long m_data_end;
        private OsFileReader m_reader = null;

        public AcmFileSource()
            {
            m_reader = new OsFileReader();
            }

        /// <summary>
        /// The default end leaves reads unlimited by the range; the fields are set even when
        /// opening the file fails.
        /// </summary>
        public bool Open(string name,
            long pos,
            long end = long.MaxValue)
            {
            m_filename = name;
            m_data_end = end;
            m_data_position = pos;
            if (!m_reader.Open(name))
                {
                return false;
                }
            return m_reader.Seek(pos, OsFileReader.SeekType.ST_BEGIN);
            }

        /// <summary>
        /// With the range ending at 1000 and the reader at 900, a request for 256 bytes reads at
        /// most 100; at or past the end it reads 0.
        /// </summary>
        public override bool Read(IntPtr ptr, 
            int requested,
            out int actual)
            {
            // Nothing past the end of the audio data is read.
            requested = (int)Math.Min(requested, Math.Max(0, m_data_end - m_reader.Position));
            return m_reader.ReadData(ptr, requested, out actual);
            }

        public override bool Rewind()
            {
            return m_reader.Seek(m_data_position, OsFileReader.SeekType.ST_BEGIN);
            }

        public long FilePosition
            {
            get { return m_reader.Position; }
            }
        }
    }
