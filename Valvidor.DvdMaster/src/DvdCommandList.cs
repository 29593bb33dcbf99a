using System;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>This is a list of commands, each one being 8 bytes.</p>
    /// </summary>
    /// <remarks>
    /// <p>I'm not entirely sure how to decipher the DVD commands, so I'm not going to handle them for now.</p>
    /// </remarks>
    public class DvdCommandList
    {
        #region class members

        /// <summary>
        /// Raw command bytes, not yet decoded into individual commands.
        /// </summary>
        private byte[] m_commands;

        #endregion

        /// <summary>
        /// Initializes an empty list of DVD commands.
        /// </summary>
        public DvdCommandList()
        {
            // An empty array rather than null, so Count gives 0 and never throws.
            m_commands = new byte[0];
        } // DvdCommandList()

        #region class properties

        /// <summary>
        /// Retrieves the number of commands in this list.
        /// </summary>
        public int Count
        {
            get
            {
                // Each command is 8 bytes, so 24 bytes hold 3 commands.
                return m_commands.GetLength(0) / 8;
            } // get
        } // Count

        #endregion

        #region overridden public methods

        /// <summary>
        /// Converts this list of commands to a string.
        /// </summary>
        /// <returns>the string representation of this DVD command list</returns>
        public override string ToString()
        {
            // Always empty, whatever the list contains.
            return String.Empty;
        } // ToString()

        #endregion

    } // class DvdCommandList

} // namespace Valvidor.DvdMaster
