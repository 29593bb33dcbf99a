using System;
using System.Collections.Generic;

namespace Valvidor.Logging
{
    /// <summary>
    /// Hands each message to the sink set for its category when the message's level is at or
    /// below that category's level. Burner and worker threads log too, so every member locks.
    /// </summary>
    public class Logger
    {
        /// <summary>
        /// A category's level when none was set: every message passes.
        /// </summary>
        public const int MaximumLevel = 9;

        private object m_lock = new object();
        private Dictionary<UserMessage.Category, LoggerSink> m_sinks = new Dictionary<UserMessage.Category, LoggerSink>();
        private Dictionary<UserMessage.Category, int> m_levels = new Dictionary<UserMessage.Category, int>();
        private FileSink m_log_file;

        public Logger()
        {
        }

        /// <summary>
        /// The file that records every message passing its category's level, whatever sink the
        /// category has; null for none.
        /// </summary>
        public FileSink LogFile
        {
            get { lock (m_lock) { return m_log_file; } }
            set { lock (m_lock) { m_log_file = value; } }
        }

        public void LogMessage(UserMessage m)
        {
            LoggerSink sink;
            FileSink file;
            lock (m_lock)
            {
                if (m.Level > GetLevel(m.MessageCategory))
                {
                    return;
                }
                m_sinks.TryGetValue(m.MessageCategory, out sink);
                file = m_log_file;
            }
            if (file != null)
            {
                file.LogMessage(m);
            }
            if (sink != null)
            {
                sink.LogMessage(m);
            }
        }

        public bool HasSink(UserMessage.Category c)
        {
            lock (m_lock)
            {
                return m_sinks.ContainsKey(c);
            }
        }

        public LoggerSink GetSink(UserMessage.Category c)
        {
            lock (m_lock)
            {
                LoggerSink sink;
                m_sinks.TryGetValue(c, out sink);
                return sink;
            }
        }

        public void SetSink(UserMessage.Category c, LoggerSink sink)
        {
            lock (m_lock)
            {
                m_sinks[c] = sink;
            }
        }

        public void RemoveSink(UserMessage.Category c)
        {
            lock (m_lock)
            {
                m_sinks.Remove(c);
            }
        }

        /// <summary>
        /// Returns the category's level, 0 to 9.
        /// </summary>
        public int GetLevel(UserMessage.Category c)
        {
            lock (m_lock)
            {
                int level;
                if (!m_levels.TryGetValue(c, out level))
                {
                    level = MaximumLevel;
                }
                return level;
            }
        }

        /// <summary>
        /// Sets the category's level; values outside 0 to 9 are brought to the nearest end.
        /// </summary>
        public void SetLevel(UserMessage.Category c, int level)
        {
            lock (m_lock)
            {
                m_levels[c] = Math.Max(0, Math.Min(MaximumLevel, level));
            }
        }
    }
}
