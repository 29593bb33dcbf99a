using System;

using System.ComponentModel;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>This class represents the Video Manager's Part Of References Table.</p>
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
    /// <td><p>VMG_PTT_SRPT</p></td>
    /// </tr>
    /// <tr>
    /// <td><p>Sectors:</p></td>
    /// <td><p>0</p></td>
    /// </tr>
    /// </table>
    /// </summary>
    public class VMG_PTT_SRPT : DvdDataStructure
    {
        #region class members

        private ushort m_number_of_titles;
        private uint m_address_of_last_byte;
        private VMG_PTT_SRPT_Title_Desc[] m_title_descs;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes an empty part of title search references structure.
        /// </summary>
        public VMG_PTT_SRPT()
        {
        } // VMG_PTT_SRPT()

        /// <summary>
        /// Initializes a populated part of title search references structure.
        /// </summary>
        /// <param name="data">the populated part of title search references data structure</param>
        public VMG_PTT_SRPT(byte[] data)
        {
            // The data must start at the table. The header is a 2-byte title count, 2 reserved
            // bytes and a 4-byte end address; then 12-byte title records follow back to back.
            int offset = 0;
            m_number_of_titles = ExtractUInt2(data, ref offset);
            offset += 2; // reserved[2]
            m_address_of_last_byte = ExtractUInt4(data, ref offset);
            // A count of 0 gives an empty array, and the indexer then throws for any index.
            m_title_descs = new VMG_PTT_SRPT_Title_Desc[m_number_of_titles];
            for (int index = 0; index < m_number_of_titles; index++)
            {
                // Records are read one after another from the shared offset. For example, title 3
                // starts at 8 + 2*12 = 32.
                m_title_descs[index] = new VMG_PTT_SRPT_Title_Desc(data, ref offset);
            } // for (int index = 0; index < m_number_of_titles; index++)
        } // VMG_PTT_SRPT(data)

        #endregion

        #region class properties

        [Description("Number Of Titles in the part of title search list")]
        public ushort NumberOfTitles
        {
            get
            {
                return m_number_of_titles;
            } // get
        } // NumberOfTitles

        [Description("Address of the last byte of this structure")]
        public uint AddressOfLastByte
        {
            get
            {
                return m_address_of_last_byte;
            } // get
        } // AddressOfLastByte

        /// <summary>
        /// Returns a VMG_PTT_SRPT_Title_Desc structure at the given index.
        /// </summary>
        public VMG_PTT_SRPT_Title_Desc this[int index]
        {
            get
            {
                // Throws on an out-of-range index, or when the object came from the empty
                // constructor, because the array is then null.
                return m_title_descs[index];
            } // get
        } // this

        #endregion

    } // class VMG_PTT_SRPT

} // namespace Valvidor.DvdMaster
