using System;


namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>This class represents a menu for a Program Chain (PGC) for a video manager.</p>
    /// <table>
    /// <tr>
    /// <td><p>Type:</p></td>
    /// <td><p>VMG</p></td>
    /// </tr>
    /// <tr>
    /// <td><p>Header File:</p></td>
    /// <td><p>VIDEO_TS.IFO</p></td>
    /// </tr>
    /// <tr>
    /// <td><p>Structure ID:</p></td>
    /// <td><p>VMGI_PGCI_UT</p></td>
    /// </tr>
    /// <tr>
    /// <td><p>Sectors:</p></td>
    /// <td><p>0</p></td>
    /// </tr>
    /// </table>
    /// </summary>    
    public class VMGM_PGCI_UT_Language_Unit_Menu : DvdDataStructure
    {
        #region class members

        private byte m_menu_type;
        private byte m_menu_category;
        private ushort m_parental_id;
        private uint m_pgc_unit_start_byte;

        #endregion

        #region class constructors

        /// <summary>
        /// Creates a new language unit menu for a video manager.
        /// </summary>
        public VMGM_PGCI_UT_Language_Unit_Menu()
        {
        } // VMGM_PGCI_UT_Language_Unit_Menu()

        /// <summary>
        /// Creates a new language unit menu for a video manager with the data given.
        /// </summary>
        /// <param name="data">the binary data that holds the structure</param>
        /// <param name="offset">the offset from the beginning of the data block</param>
        public VMGM_PGCI_UT_Language_Unit_Menu(byte[] data, ref int offset)
        {
            // Eight bytes in all: type, category, a 2-byte parental id and a 4-byte start. Nothing
            // is validated.
            m_menu_type = data[offset++];
            m_menu_category = data[offset++];
            m_parental_id = ExtractUInt2(data, ref offset);
            // The start byte is stored but not followed; the program chain itself is not read.
            m_pgc_unit_start_byte = ExtractUInt4(data, ref offset);
        } // VMGM_PGCI_UT_Language_Unit_Menu(data)

        #endregion

        #region class properties

        public byte MenuType
        {
            get
            {
                return m_menu_type;
            } // get
        } // MenuType

        public byte MenuCategory
        {
            get
            {
                return m_menu_category;
            } // get
        } // MenuCategory

        public ushort ParentalId
        {
            get
            {
                return m_parental_id;
            } // get
        } // ParentalId

        public uint PgcUnitStartByte
        {
            get
            {
                return m_pgc_unit_start_byte;
            } // get
        } // PgcUnitStartByte

        #endregion

    } // class VMGM_PGCI_UT_Language_Unit_Menu

} // namespace Valvidor.DvdMaster
