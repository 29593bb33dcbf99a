using System;


namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>This class represents a Program Chain (PGC) for a video manager's menu language data.</p>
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
    /// <td><p>LU</p></td>
    /// </tr>
    /// <tr>
    /// <td><p>Sectors:</p></td>
    /// <td><p>0</p></td>
    /// </tr>
    /// </table>
    /// </summary>
    public class VMGM_PGCI_UT_Language_Unit : DvdDataStructure
    {
        #region class members

        private ushort m_language_code;
        private byte m_language_code_ext; // zero
        private byte m_menu_existence_flag;
        private uint m_language_unit_start; // from the start of VMGI_PGCI_UT
        private ushort m_number_of_menus;
        private uint m_address_of_last_byte; // to the end of last program chain
        private VMGM_PGCI_UT_Language_Unit_Menu[] m_menus;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes a language unit for a video manager's menus.
        /// </summary>
        public VMGM_PGCI_UT_Language_Unit()
        {
        } // VMGM_PGCI_UT_Language_Unit()

        /// <summary>
        /// Initializes a language unit for a video manager's menus based on binary data.
        /// </summary>
        /// <param name="data">the binary data that holds the structure</param>
        /// <param name="offset">the offset</param>
        public VMGM_PGCI_UT_Language_Unit(byte[] data, ref int offset)
        {
            m_language_code = ExtractUInt2(data, ref offset);
            // Kept as read and not checked to be zero.
            m_language_code_ext = data[offset++]; // zero
            m_menu_existence_flag = data[offset++];
            m_language_unit_start = ExtractUInt4(data, ref offset);
            // Menus are parsed only when the unit's 8-byte header falls inside data. Otherwise
            // m_menus stays null and the indexer throws.
            if (m_language_unit_start + 8 <= data.GetLength(0))
            {
                // The unit start is an index into this same data array. The unit is read through
                // its own offset, so the caller's shared offset stays at the next 8-byte pointer.
                int unitOffset = (int)m_language_unit_start;
                m_number_of_menus = ExtractUInt2(data, ref unitOffset);
                unitOffset += 2; // reserved[2]
                m_address_of_last_byte = ExtractUInt4(data, ref unitOffset);
                m_menus = new VMGM_PGCI_UT_Language_Unit_Menu[m_number_of_menus];
                for (int index = 0; index < m_number_of_menus; index++)
                {
                    // Each menu record is 8 bytes, so n menus move the offset by 8*n. A count that
                    // reaches past the array throws.
                    m_menus[index] = new VMGM_PGCI_UT_Language_Unit_Menu(data, ref unitOffset);
                } // for (int index = 0; index < m_number_of_menus; index++)
            } // if (m_language_unit_start + 8 <= data.GetLength(0))
        } // VMGM_PGCI_UT_Language_Unit()

        #endregion

        #region class properties

        public ushort LanguageCode
        {
            get
            {
                return m_language_code;
            } // get
        } // LanguageCode

        public byte LanguageCodeExt
        {
            get
            {
                return m_language_code_ext;
            } // get
        } // LanguageCodeExt

        public byte MenuExistenceFlag
        {
            get
            {
                return m_menu_existence_flag;
            } // get
        } // MenuExistenceFlag

        public uint LanguageUnitStart
        {
            get
            {
                return m_language_unit_start;
            } // get
        } // LanguageUnitStart

        public ushort NumberOfMenus
        {
            get
            {
                return m_number_of_menus;
            } // get
        } // NumberOfMenus

        public uint AddressOfLastByte
        {
            get
            {
                return m_address_of_last_byte;
            } // get
        } // AddressOfLastByte

        /// <summary>
        /// Returns a VMGM_PGCI_UT_Language_Unit_Menu structure at the given index.
        /// </summary>
        public VMGM_PGCI_UT_Language_Unit_Menu this[int index]
        {
            // Throws when the menus were not parsed (start outside data) or the index is out of
            // range.
            get
            {
                return m_menus[index];
            } // get
        } // this

        #endregion

    } // class VMGM_PGCI_UT_Language_Unit

} // namespace Valvidor.DvdMaster
