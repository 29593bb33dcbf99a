namespace Valvidor.DvdMaster
{
    /// <summary>
    /// Programs are made up of a single Program chain, a start cell and optional a stop cell.
    /// </summary>
    public class DvdProgram
    {
        #region class members

        private DvdProgramChain m_chain;
        private byte m_start_cell, m_end_cell;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes a program.
        /// </summary>
        /// <param name="chain">the program chain the program is from</param>
        /// <param name="start">the starting cell in the program chain</param>
        /// <param name="end">the ending cell in the program chain</param>
        public DvdProgram(DvdProgramChain chain, byte start, byte end)
        {
            m_chain = chain;
            m_start_cell = start;
            m_end_cell = end;
        } // DvdProgram(chain,start,end)

        /// <summary>
        /// Initializes a program.
        /// </summary>
        /// <param name="chain">the program chain this program is in</param>
        /// <remarks>the starting and ending cell identifiers are set to zero</remarks>
        public DvdProgram(DvdProgramChain chain)
        {
            // Cell ids of 0 mark the program as not valid until both are set.
            m_chain = chain;
            m_start_cell = 0;
            m_end_cell = 0;
        } // DvdProgram(chain)

        #endregion

        #region class properties

        /// <summary>
        /// True only when both the start cell and the end cell are non-zero, because 0 stands for
        /// "unset".
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Does not check that the start cell comes before the end cell, or that either one
                // exists in the chain.
                return (m_start_cell != 0) && (m_end_cell != 0);
            } // get
        } // IsValid

        /// <summary>
        /// Sets or retrieves the start cell of this program.
        /// </summary>
        public byte StartCell
        {
            get
            {
                return m_start_cell;
            }
            set
            {
                m_start_cell = value;
            } // StartCell {set}
        } // StartCell

        /// <summary>
        /// Sets or retrieves the end cell of this program.
        /// </summary>
        public byte EndCell
        {
            get
            {
                return m_end_cell;
            }
            set
            {
                m_end_cell = value;
            } // EndCell {set}
        } // EndCell

        #endregion

    } // class DvdProgram

} // namespace Valvidor.DvdMaster
