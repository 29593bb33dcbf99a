using System;
using System.Collections.Generic;
using System.Threading;

namespace Valvidor.Burner
{
    /// <summary>
    /// The buffers between the thread that reads the sources and the thread that writes to the
    /// drive. A source takes a free buffer (waiting while all are full), fills it and sends it;
    /// the writer takes the sent buffers in order and gives them back once written.
    /// </summary>
    public class WriteBufferPool : IDisposable
    {
        private List<WriteBuffer> m_all = new List<WriteBuffer>();
        private Queue<WriteBuffer> m_free = new Queue<WriteBuffer>();
        private Queue<WriteBuffer> m_full = new Queue<WriteBuffer>();
        private int m_align;
        private bool m_finished;
        private bool m_cancelled;
        private long m_next_address;

        /// <summary>
        /// Count buffers of size bytes. With align above 0 a buffer that ends a source's data in
        /// the middle of an align-sector block is sent to the end of that block.
        /// </summary>
        internal WriteBufferPool(int count, int size, int align)
        {
            m_align = align;
            for (int i = 0; i < count; i++)
            {
                WriteBuffer w = new WriteBuffer(size);
                m_all.Add(w);
                m_free.Enqueue(w);
            }
        }

        /// <summary>
        /// Waits for a free buffer. Throws OperationCanceledException once the writer has
        /// stopped, which ends the source.
        /// </summary>
        public WriteBuffer GetFreeBuffer()
        {
            lock (this)
            {
                while (m_free.Count == 0 && !m_cancelled)
                {
                    Monitor.Wait(this);
                }
                if (m_cancelled)
                {
                    throw new OperationCanceledException("the write to the disk has stopped");
                }
                return m_free.Dequeue();
            }
        }

        /// <summary>
        /// Queues a filled buffer for the writer.
        /// </summary>
        public void SendBufferToDevice(WriteBuffer w)
        {
            int rest = (m_align > 0) ? w.DataSize % m_align : 0;
            if (rest != 0 && (w.DataSize + m_align - rest) * w.SectorSize <= w.BufferSize)
            {
                w.DataSize += m_align - rest;
            }
            lock (this)
            {
                m_next_address = w.LogicalBlockAddress + w.DataSize;
                m_full.Enqueue(w);
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// The address after the last sector sent.
        /// </summary>
        internal long NextAddress
        {
            get { lock (this) { return m_next_address; } }
            set { lock (this) { m_next_address = value; } }
        }

        /// <summary>
        /// Waits for the next sent buffer; null once the sources are done and all is written.
        /// </summary>
        internal WriteBuffer GetFullBuffer()
        {
            lock (this)
            {
                while (m_full.Count == 0 && !m_finished)
                {
                    Monitor.Wait(this);
                }
                return (m_full.Count == 0) ? null : m_full.Dequeue();
            }
        }

        internal void ReturnBuffer(WriteBuffer w)
        {
            lock (this)
            {
                m_free.Enqueue(w);
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// The sources have sent all they have.
        /// </summary>
        internal void Finish()
        {
            lock (this)
            {
                m_finished = true;
                Monitor.PulseAll(this);
            }
        }

        /// <summary>
        /// The writer stops: a source waiting for a buffer, or asking for one, gets an exception.
        /// </summary>
        internal void Cancel()
        {
            lock (this)
            {
                m_cancelled = true;
                Monitor.PulseAll(this);
            }
        }

        internal bool IsCancelled
        {
            get { lock (this) { return m_cancelled; } }
        }

        public void Dispose()
        {
            foreach (WriteBuffer w in m_all)
            {
                w.Free();
            }
        }
    }
}
