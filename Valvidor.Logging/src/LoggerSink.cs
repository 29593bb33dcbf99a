using System;
using System.Collections.Generic;
using System.IO;

namespace Valvidor.Logging
{
    /// <summary>
    /// Where the Logger delivers the messages of a category.
    /// </summary>
    public abstract class LoggerSink
    {
        public abstract void LogMessage(UserMessage m);
    }

    /// <summary>
    /// Keeps the messages it receives and tells its reader (the LoggerWindow) when one arrives;
    /// the event is raised on the thread that logged the message.
    /// </summary>
    public class MemorySink : LoggerSink
    {
        private object m_lock = new object();
        private List<UserMessage> m_messages = new List<UserMessage>();

        public event EventHandler<MessageAddedEventArgs> MessageAdded;

        public override void LogMessage(UserMessage m)
        {
            lock (m_lock)
            {
                m_messages.Add(m);
            }
            EventHandler<MessageAddedEventArgs> handler = MessageAdded;
            if (handler != null)
            {
                handler(this, new MessageAddedEventArgs(m));
            }
        }

        /// <summary>
        /// A copy of the messages kept so far, oldest first.
        /// </summary>
        public IList<UserMessage> Messages
        {
            get
            {
                lock (m_lock)
                {
                    return m_messages.ToArray();
                }
            }
        }
    }

    public class MessageAddedEventArgs : EventArgs
    {
        private UserMessage m_message;

        public MessageAddedEventArgs(UserMessage m)
        {
            m_message = m;
        }

        public UserMessage Message
        {
            get { return m_message; }
        }
    }

    /// <summary>
    /// Appends each message as one line to a text file, flushed at once so the file is complete
    /// even when the program ends abruptly.
    /// </summary>
    public class FileSink : LoggerSink
    {
        private object m_lock = new object();
        private string m_filename;
        private StreamWriter m_writer;

        /// <summary>
        /// Creates the file anew; a file that cannot be written leaves the sink silent.
        /// </summary>
        public FileSink(string filename)
        {
            m_filename = filename;
            try
            {
                m_writer = new StreamWriter(filename, false);
                m_writer.AutoFlush = true;
            }
            catch (Exception)
            {
                m_writer = null;
            }
        }

        public string FileName
        {
            get { return m_filename; }
        }

        public override void LogMessage(UserMessage m)
        {
            lock (m_lock)
            {
                if (m_writer != null)
                {
                    m_writer.WriteLine(m.ToString());
                }
            }
        }

        public void Close()
        {
            lock (m_lock)
            {
                if (m_writer != null)
                {
                    m_writer.Close();
                    m_writer = null;
                }
            }
        }
    }
}
