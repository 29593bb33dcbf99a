using System.Collections.Generic;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>A program chain is made up of one or more cells that are zero or more angles for each cell.</p>
    /// </summary>
    public class DvdProgramChain
    {
        #region class members

        /// <summary>
        /// IsValidCell scans this list linearly, so its cost grows with the number of cells.
        /// </summary>
        private IList<DvdCell> m_cells;
        /// <summary>
        /// Both start out null and are not created by the constructor. Callers must check for null
        /// before reading Count.
        /// </summary>
        private DvdCommandList m_pre_commands, m_post_commands;

        #endregion

        /// <summary>
        /// Initializes a new DVD program chain.
        /// </summary>
        public DvdProgramChain()
        {
            m_cells = new List<DvdCell>();
        } // DvdProgramChain()

        #region class properties

        /// <summary>
        /// Retrieves the number of cells in this program chain.
        /// </summary>
        public int Count
        {
            get
            {
                return m_cells.Count;
            } // get

        } // Count

        /// <summary>
        /// Sets or retrieves the pre-commands for this program chain.
        /// </summary>
        public DvdCommandList PreCommands
        {
            get
            {
                return m_pre_commands;
            }
            set
            {
                m_pre_commands = value;
            } // PreCommands {set}
        } // PreCommands

        /// <summary>
        /// Sets or retrieves the post-commands for this program chain.
        /// </summary>
        public DvdCommandList PostCommands
        {
            get
            {
                return m_post_commands;
            }
            set
            {
                m_post_commands = value;
            } // PostCommands {set}
        } // PostCommands

        #endregion

        /// <summary>
        /// Checks if a cell id is in the program chain.
        /// </summary>
        /// <param name="cellid">the cell id</param>
        /// <returns>true if this cell id is valid in this program chain, false otherwise</returns>
        public bool IsValidCell(byte cellid)
        {
            // Cells that fail IsValid (a zero cell id or zero vob id) are skipped, so an id of 0
            // can never match.
            foreach (DvdCell cell in m_cells)
            {
                if ((cell.IsValid) && (cell.CellId == cellid))
                {
                    return true;
                } // if ((cell.IsValid) && (cell.CellId == cellid))
            } // foreach (DvdCell cell in m_cells)
            // Also the result when the chain has no cells.
            return false; // we didn't find it
        } // IsValidCell(cellid)

    } // class DvdProgramChain

} // namespace Valvidor.DvdMaster
