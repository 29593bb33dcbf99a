using System;
using System.Collections.Generic;

using Valvidor.Logging;

namespace Valvidor.Burner
{
    /// <summary>
    /// Produces the sectors of a burn: for each source added, in order, the zeros of the track's
    /// pregap, the data of the track's DataSource and zeros up to the number of sectors the
    /// source was added with. Drive.SendData runs it on a thread of its own and writes what it
    /// produces.
    /// </summary>
    public class DataGenerator
    {
        /// <summary>
        /// One stretch of the burn: a track written from a disk address over a number of sectors.
        /// </summary>
        private class Source
        {
            public string Name;
            public TrackBurnImage Track;
            public long Address;
            public long Sectors;
        }

        private Logger m_logger;
        private int m_buffers;
        private int m_buffer_size;
        private int m_align;
        private int m_sector_size;
        private List<Source> m_sources = new List<Source>();
        private DiskOperationError m_error;

        /// <summary>
        /// buffers buffers of bufferSize bytes; each track's own sector size.
        /// </summary>
        public DataGenerator(Logger l, int buffers, int bufferSize)
            : this(l, buffers, bufferSize, 0, 0, 0)
        {
        }

        /// <summary>
        /// With align above 0 (16, one DVD ECC block) every source ends on a multiple of align
        /// sectors, zero padded, and the buffers hold whole blocks. A sectorSize of 0 takes each
        /// track's own. reserved is 0 at every call and not used.
        /// </summary>
        public DataGenerator(Logger l, int buffers, int bufferSize, int align, int reserved, int sectorSize)
        {
            m_logger = l;
            m_buffers = buffers;
            m_buffer_size = bufferSize;
            m_align = align;
            m_sector_size = sectorSize;
            if (align > 0 && sectorSize > 0)
            {
                m_buffer_size -= m_buffer_size % (align * sectorSize);
            }
        }

        /// <summary>
        /// Adds a track written from address lba over sectors sectors: its pregap, its data and
        /// zeros after the data.
        /// </summary>
        public void AddSource(string name, TrackBurnImage t, long lba, long sectors)
        {
            Source s = new Source();
            s.Name = name;
            s.Track = t;
            s.Address = lba;
            s.Sectors = sectors;
            m_sources.Add(s);
        }

        /// <summary>
        /// The error that ended the sources, once Generate has returned; null when none did.
        /// </summary>
        internal DiskOperationError Error
        {
            get { return m_error; }
        }

        internal WriteBufferPool CreatePool()
        {
            return new WriteBufferPool(m_buffers, m_buffer_size, m_align);
        }

        /// <summary>
        /// Sends every source's sectors into the pool, then tells the pool it is finished. It
        /// throws nothing: an exception of a source becomes Error, unless the writer stopped
        /// first.
        /// </summary>
        internal void Generate(WriteBufferPool pool)
        {
            try
            {
                foreach (Source s in m_sources)
                {
                    int size = (m_sector_size != 0) ? m_sector_size : s.Track.SectorSize;
                    long end = s.Address + s.Sectors;
                    if (m_align > 0 && s.Sectors % m_align != 0)
                    {
                        end += m_align - s.Sectors % m_align;
                    }
                    Log("sending '" + s.Name + "', " + s.Sectors.ToString() + " sectors from " + s.Address.ToString());
                    pool.NextAddress = s.Address;
                    SendZeros(pool, s.Address + s.Track.PreTrackGap, size, s.Name + " pregap");
                    s.Track.Source.SendData(pool, 0, size, pool.NextAddress);
                    SendZeros(pool, end, size, s.Name + " padding");
                }
            }
            catch (Exception ex)
            {
                if (!pool.IsCancelled)
                {
                    Log("the data source failed: " + ex.Message);
                    m_error = new DataGeneratorExceptionError(ex);
                }
            }
            finally
            {
                pool.Finish();
            }
        }

        /// <summary>
        /// Sends zero sectors from the pool's next address up to end.
        /// </summary>
        private void SendZeros(WriteBufferPool pool, long end, int size, string name)
        {
            long lba = pool.NextAddress;
            while (lba < end)
            {
                WriteBuffer w = pool.GetFreeBuffer();
                int n = (int)Math.Min(end - lba, w.BufferSize / size);
                w.Zero();
                w.DataSize = n;
                w.SectorSize = size;
                w.LogicalBlockAddress = lba;
                w.SourceString = name;
                pool.SendBufferToDevice(w);
                lba += n;
            }
        }

        private void Log(string text)
        {
            if (m_logger != null)
            {
                m_logger.LogMessage(new UserMessage(UserMessage.Category.Debug, 2, text));
            }
        }
    }
}
