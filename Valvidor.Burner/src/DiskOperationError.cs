namespace Valvidor.Burner
{
    /// <summary>
    /// The result of a failed disk operation; the operations return null for success. It is not
    /// an exception, so the burn and copy threads hand it on instead of throwing it.
    /// </summary>
    public class DiskOperationError
    {
        private string m_message;

        public DiskOperationError()
        {
            m_message = string.Empty;
        }

        /// <summary>
        /// The text shown to the user.
        /// </summary>
        public string Message
        {
            get { return m_message; }
            set { m_message = value; }
        }
    }
}
