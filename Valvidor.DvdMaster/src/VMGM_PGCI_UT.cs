using System;

using System.ComponentModel;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>This class represents the program-chain (PGC) group information table (Video Manager
    /// Menu Program Chain Information Table) for a video manager.</p>
    /// <p>(VIDEO_TS.IFO)</p>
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
    public class VMGM_PGCI_UT : DvdDataStructure
    {
        #region class members

        private ushort m_number_of_language_units;
        private uint m_address_of_last_byte; // of this structure
        private VMGM_PGCI_UT_Language_Unit[] m_language_units;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes an empty VMGM_PGCI_UT structure.
        /// </summary>
        public VMGM_PGCI_UT()
        {
        } // VMGM_PGCI_UT

        /// <summary>
        /// Initializes a VMGM_PGCI_UT structure with the given data.
        /// </summary>
        /// <param name="data">the binary data that holds the structure</param>
        public VMGM_PGCI_UT(byte[] data)
        {
            // The table header is a 2-byte count, 2 skipped bytes and a 4-byte end address, 8
            // bytes in all; the language unit records follow straight after.
            int offset = 0;
            m_number_of_language_units = ExtractUInt2(data, ref offset);
            // Reserved bytes between the count and the end address.
            offset += 2;
            m_address_of_last_byte = ExtractUInt4(data, ref offset);
            // A count of 0 gives an empty array, and the indexer then throws for any index.
            m_language_units = new VMGM_PGCI_UT_Language_Unit[m_number_of_language_units];
            for (int index = 0; index < m_number_of_language_units; index++)
            {
                // Each unit pointer moves the shared offset by 8, so unit records must be parsed
                // in order.
                m_language_units[index] = new VMGM_PGCI_UT_Language_Unit(data, ref offset);
            } // for (int index = 0; index < m_number_of_language_units; index++)
        } // VMGM_PGCI_UT(data)

        #endregion

        #region class properties

        [Description("Number Of Language Units on this disk")]
        public ushort NumberOfLanguageUnits
        {
            get
            {
                return m_number_of_language_units;
            } // get
        } // NumberOfLanguageUnits

        [Description("Address of last byte")]
        public uint AddressOfLastByte
        {
            get
            {
                return m_address_of_last_byte;
            } // get
        } // AddressOfLastByte

        /// <summary>
        /// Returns a VMGM_PGCI_UT_Language_Unit structure at the given index.
        /// </summary>
        public VMGM_PGCI_UT_Language_Unit this[int index]
        {
            get
            {
                // Throws for an index outside 0 to count-1, or when the object came from the empty
                // constructor, because the array is then null.
                return m_language_units[index];
            } // get
        } // this

        #endregion

    } // class VMGM_PGCI_UT

} // namespace Valvidor.DvdMaster
