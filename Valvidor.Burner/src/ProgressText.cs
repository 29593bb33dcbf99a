namespace Valvidor.Burner
{
    /// <summary>
    /// The name of the operation in progress, sent as the UserState of Drive.ProgressChanged: a
    /// long one for the progress bar and a short one for the window title.
    /// </summary>
    public class ProgressText
    {
        private string m_long_name;
        private string m_short_name;

        public ProgressText(string longName, string shortName)
        {
            m_long_name = longName;
            m_short_name = shortName;
        }

        public string LongName
        {
            get { return m_long_name; }
        }

        public string ShortName
        {
            get { return m_short_name; }
        }

        public override string ToString()
        {
            return m_long_name;
        }
    }
}
