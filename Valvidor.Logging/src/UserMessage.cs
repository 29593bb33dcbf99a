using System;

namespace Valvidor.Logging
{
    /// <summary>
    /// One message for the log: its category, its detail level (0 is the most important, 9 the
    /// most detailed) and its text.
    /// </summary>
    public class UserMessage
    {
        /// <summary>
        /// The kind of a message; each category has its own sink and level in the Logger.
        /// </summary>
        public enum Category
        {
            Low,
            Source,
            Debug,
            Information,
            Status,
            Error,
            Warning,
            CAT_AUDIO
        }

        public enum MessageCode
        {
            None
        }

        private Category m_category;
        private int m_level;
        private MessageCode m_code;
        private string m_text;
        private DateTime m_time;

        public UserMessage(Category c, int level, string text)
        {
            m_category = c;
            m_level = level;
            m_code = MessageCode.None;
            m_text = text;
            m_time = DateTime.Now;
        }

        /// <summary>
        /// A message with a code has the top level, 0.
        /// </summary>
        public UserMessage(Category c, MessageCode code, string text)
            : this(c, 0, text)
        {
            m_code = code;
        }

        public Category MessageCategory
        {
            get { return m_category; }
        }

        public int Level
        {
            get { return m_level; }
        }

        public MessageCode Code
        {
            get { return m_code; }
        }

        public string Text
        {
            get { return m_text; }
        }

        public DateTime Time
        {
            get { return m_time; }
        }

        public override string ToString()
        {
            return m_time.ToString("HH:mm:ss.fff") + " " + m_category + "(" + m_level + ") " + m_text;
        }
    }
}
