using System;
using System.Windows.Forms;
using Valvidor.Logging;

namespace Valvidor.Controls
{
    /// <summary>
    /// Shows the messages of a MemorySink, one line each, newest last. Messages logged on worker
    /// threads are handed to the UI thread.
    /// </summary>
    public class LoggerWindow : ListView
    {
        #region Private Members

        private MemorySink m_sink;
        private int m_maximum_lines;

        #endregion

        #region Constructor

        public LoggerWindow()
        {
            m_maximum_lines = 1000;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The sink whose messages are shown; the ones it already holds are shown at once.
        /// </summary>
        public MemorySink Sink
        {
            get { return m_sink; }
            set
            {
                if (m_sink != null)
                    m_sink.MessageAdded -= Sink_MessageAdded;
                m_sink = value;
                if (m_sink != null)
                {
                    foreach (UserMessage m in m_sink.Messages)
                        AddMessage(m);
                    m_sink.MessageAdded += Sink_MessageAdded;
                }
            }
        }

        /// <summary>
        /// The oldest lines are dropped past this count.
        /// </summary>
        public int MaximumLineCount
        {
            get { return m_maximum_lines; }
            set { m_maximum_lines = value; }
        }

        #endregion

        #region Public Methods

        public void SetupColumns()
        {
            View = View.Details;
            Columns.Clear();
            Columns.Add("Time", 90);
            Columns.Add("Category", 90);
            Columns.Add("Message", 600);
        }

        #endregion

        #region Private Methods

        private void Sink_MessageAdded(object sender, MessageAddedEventArgs args)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<UserMessage>(AddMessage), args.Message);
            else
                AddMessage(args.Message);
        }

        private void AddMessage(UserMessage m)
        {
            if (IsDisposed)
                return;
            ListViewItem item = new ListViewItem(m.Time.ToString("HH:mm:ss"));
            item.SubItems.Add(m.MessageCategory.ToString());
            item.SubItems.Add(m.Text);
            Items.Add(item);
            while (Items.Count > m_maximum_lines)
                Items.RemoveAt(0);
            item.EnsureVisible();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Sink = null;
            base.Dispose(disposing);
        }

        #endregion
    }
}
