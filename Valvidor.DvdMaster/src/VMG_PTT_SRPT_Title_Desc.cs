using System;

using System.ComponentModel;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>This class represents the Video Manager's Part Of Title_ A reference to a video title set
    ///    and the index in that video title set where the title begins.</p>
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
    public class VMG_PTT_SRPT_Title_Desc : DvdDataStructure
    {
        #region class members

        private byte m_playback_type;
        private byte m_number_of_angles;
        private ushort m_number_of_chapters;
        private ushort m_parental_management_mask;
        private byte m_video_title_set;
        private byte m_title_number;
        private uint m_video_title_set_sector_address;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes the VMG part of title desc from binary data.
        /// </summary>
        /// <param name="data">the binary data that makes up this structure</param>
        /// <param name="offset">the offset from the beginning of this structure</param>
        public VMG_PTT_SRPT_Title_Desc(byte[] data, ref int offset)
        {
            // Reads a fixed 12-byte record: 1+1+2+2+1+1+4. The order must match the layout,
            // because each read advances the offset.
            m_playback_type = data[offset++];
            m_number_of_angles = data[offset++];
            m_number_of_chapters = ExtractUInt2(data, ref offset);
            m_parental_management_mask = ExtractUInt2(data, ref offset);
            m_video_title_set = data[offset++];
            m_title_number = data[offset++];
            // This is the last field, so the offset ends 12 bytes past where it started.
            m_video_title_set_sector_address = ExtractUInt4(data, ref offset);
        } // VMG_PTT_SRPT_Title_Desc(data,offset)

        #endregion

        #region class properties

        /// <summary>
        /// Retrieves the playback type.
        /// </summary>
        /// <remarks>
        /// <p>This is defined as an unsigned 8-bit integer where:</p>
        /// <p>Bits 0-2 are the number of sequence levels PTT</p>
        /// <p>Bits 3-6 are not used</p>
        /// <table>
        /// <tr>
        /// <td>Bit 7</td>
        /// <td>0</td>
        /// <td>multi chapter</td>
        /// </tr>
        /// <tr>
        /// <td>Bit 7</td>
        /// <td>1</td>
        /// <td>single chapter</td>
        /// </tr>
        /// </table>
        /// </remarks>
        [Description("Type of playback")]
        public byte PlaybackType
        {
            get
            {
                return m_playback_type;
            } // get
        } // PlaybackType

        /// <summary>
        /// Retrieves the number of angles in this video.
        /// </summary>
        /// <remarks>
        /// <p>This is defined as an unsigned 6-bit integer with bits 0-1 being reserved
        /// to zero.</p>
        /// </remarks>
        public byte NumberOfAngles
        {
            // The whole byte is returned without masking, so any reserved bits are included in the
            // value.
            get
            {
                return m_number_of_angles;
            } // get
        } // NumberOfAngles

        public ushort NumberOfChapters
        {
            get
            {
                return m_number_of_chapters;
            } // get
        } // NumberOfChapters

        public ushort ParentalManagementMask
        {
            get
            {
                return m_parental_management_mask;
            } // get
        } // ParentalManagementMask

        public byte VideoTitleSet
        {
            get
            {
                return m_video_title_set;
            } // get
        } // VideoTitleSet

        public byte TitleNumber
        {
            get
            {
                return m_title_number;
            } // get
        } // TitleNumber

        /// <summary>
        /// Kept as read; no sector arithmetic is done on it.
        /// </summary>
        public uint VideoTitleSectorAddress
        {
            get
            {
                return m_video_title_set_sector_address;
            } // get
        } // VideoTitleSectorAddress

        #endregion

    } // class VMG_PTT_SRPT_Title_Desc

} // namespace Valvidor.DvdMaster
