namespace Valvidor.DvdMaster
{
    /// <summary>
    /// A cell is a segment of a program chain.  A cell can have one or more angles.
    /// </summary>
    public class DvdCell
    {
        #region class members

        /// <summary>
        /// Reference back to the owning chain, which is not copied.
        /// </summary>
        private DvdProgramChain m_chain;
        private int m_number_angles;
        private ushort m_vob_id;
        private byte m_cell_id;
        private DvdCommandList m_cell_command;

        #endregion

        #region class constructors

        /// <summary>
        /// Creates a DVD cell object for the specified program chain that has the cell id and vob id specified.
        /// </summary>
        /// <param name="chain">the program chain this cell is in</param>
        /// <param name="cid">this cell's id, unique within program chain</param>
        /// <param name="vid">the vob id the cell data is in</param>
        public DvdCell(DvdProgramChain chain, byte cid, ushort vid)
        {
            m_chain = chain;
            // The single-angle overload always reports one angle.
            m_number_angles = 1; // there is always one angle in each cell
            m_cell_id = cid;
            m_vob_id = vid;
            m_cell_command = null;
        } // DvdCell(chain,startCell,vobNumber)

        /// <summary>
        /// Creates a DVD cell object for the specified program chain that has the cell id and vob id specified, and has
        /// multiple angles.
        /// </summary>
        /// <param name="chain">the program chain this cell is in</param>
        /// <param name="cid">this cell's id, unique within program chain</param>
        /// <param name="vid">the vob id the cell data is in</param>
        /// <param name="angles">the number of angles in this cell</param>
        public DvdCell(DvdProgramChain chain, byte cid, ushort vid, int angles)
        {
            m_chain = chain;
            // The angle count is taken as given; zero or negative values are not rejected.
            m_number_angles = angles;
            m_cell_id = cid;
            m_vob_id = vid;
            m_cell_command = null;
        } // DvdCell(chain,startCell,vobNumber,angles)

        /// <summary>
        /// Creates a DVD cell for the specified program chain.  The cell is not valid until the values can be
        /// set with the properties in this class.
        /// </summary>
        /// <param name="chain">the program chain this cell is in</param>
        public DvdCell(DvdProgramChain chain)
        {
            // In this overload the angle count stays 0 and the command stays null by default.
            m_chain = chain;

            // Not a valid cell
            m_cell_id = 0;
            // Zero cell and vob ids make IsValid false, so DvdProgramChain.IsValidCell ignores
            // this cell.
            m_vob_id = 0;
        } // DvdCell(chain)

        #endregion

        #region class properties

        /// <summary>
        /// Checks if this DVD cell is valid or not.
        /// </summary>
        /// <remarks>The structure is valid if cell and vob ids are not zero.</remarks>
        public bool IsValid
        {
            get
            {
                // Both ids must be non-zero; a cell with a non-zero id but vob 0 is still invalid.
                return (m_cell_id != 0) && (m_vob_id != 0);
            } // get
        } // IsValid

        /// <summary>
        /// Retrieves or sets the cell id of this DVD cell.
        /// </summary>
        public byte CellId
        {
            get
            {
                return m_cell_id;
            }
            set
            {
                m_cell_id = value;
            } // CellId {set}
        } // CellId

        /// <summary>
        /// Retrieves or sets the vob id of this DVD cell.
        /// </summary>
        public ushort VobId
        {
            get
            {
                return m_vob_id;
            }
            set
            {
                m_vob_id = value;
            } // VobId {set}
        } // VobId

        #endregion

        /// <summary>
        /// Null unless it has been set; every constructor starts it as null.
        /// </summary>
        public DvdCommandList CellCommand
        {
            get
            {
                return m_cell_command;
            }
            set
            {
                m_cell_command = value;
            }
        }

    } // class DvdCell

} // namespace Valvidor.DvdMaster
