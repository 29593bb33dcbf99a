using System;

namespace Valvidor.Audio
{
    /// <summary>
    /// Thrown by the audio header readers when a file is not audio they can read; the message
    /// says what was wrong with it.
    /// </summary>
    public class InvalidFileFormat : Exception
    {
        private string m_filename;

        public InvalidFileFormat(string filename, string msg) : base(msg)
        {
            m_filename = filename;
        }

        public string FileName { get { return m_filename; } }
    }
}
