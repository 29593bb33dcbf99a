/*
 * Parses the fixed header at the start of the video manager file from a big-endian byte array into
 * read-only fields, using the cursor helpers inherited from DvdDataStructure. The data constructor
 * walks one shared offset from byte 0 forward, reading each field in file order and skipping
 * reserved gaps by hand, so every read depends on the widths of all the reads before it. It
 * rejects data whose first 12 bytes are not the expected identifier. The properties only return
 * the parsed values and never re-read the array.
 */
using System;

using System.ComponentModel;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// This structure holds the video manager information management table on a video manager disk.
    ///        (VIDEO_TS.IFO)
    /// Type:  VMG
    /// Header File:  VIDEO_TS.IFO
    /// Structure ID: VMGI_MAT
    /// Sectors 0
    /// </summary>
    // Disassembled from VIDEO_TS.IFO information...
    // VIDEO_TS.IFO starts with the first sector being zero, the same as the binary file.
    // all numbers are stored in BIG-ENDIAN format
    // MAT = Management Table
    public class VMGM_MAT : DvdDataStructure
    {
        #region class constants

        /// <summary>
        /// Compared with the first 12 bytes decoded as ASCII, so a match needs all 12 bytes to
        /// agree, including case and any padding.
        /// </summary>
        private const string VIDEO_MGR_ID = "DVDVIDEO-VMG";

        #endregion

        #region class members

        private string m_video_manager_id;
        private uint m_last_sector_vmg;
        private uint m_last_sector_vmgi;
        private ushort m_dvd_version;
        private uint m_category_and_mask;
        private ushort m_number_volumes;
        private ushort m_current_volume;
        private byte m_current_side;
        private ushort m_number_video_title_sets;
        private string m_provider_id;
        private ulong m_vmg_pos_code;
        private uint m_end_byte_address_vmgi_mat;
        private uint m_first_play_pgc_addr;
        private uint m_start_sector_vmgm_vobs;
        private uint m_start_sector_vmg_ptt_srpt;
        private uint m_start_sector_vmgm_pgci_ut;
        private uint m_start_sector_vmg_ptl_mait;
        private uint m_start_sector_vmg_vts_atrt;
        private uint m_start_sector_vmg_txtdt_mg;
        private uint m_start_sector_vmgm_c_adt;
        private uint m_start_sector_vmgm_vobu_admap;
        private ushort m_video_attributes;
        private byte m_number_of_audio_streams;
        /// <summary>
        /// Always sized to 8 by the data constructor, whatever the stream count says, so the eight
        /// AudioStreamNAttributes getters below index within range after a parse.
        /// </summary>
        private ulong[] m_audio_stream_attributes;
        private byte m_number_of_subpicture_streams;
        /// <summary>
        /// Sized to 32, but only the first NumberOfSubPictureStreams slots are filled; the rest
        /// stay zero.
        /// </summary>
        private byte[] m_subpicture_stream_attributes;

        #endregion

        #region class constructors

        /// <summary>
        /// Initializes a new video manager for DVD disks.
        /// </summary>
        public VMGM_MAT()
        {
            // Only the identifier is set here; the numeric fields stay zero and both arrays stay
            // null, so the audio stream getters need an object built from data.
            m_video_manager_id = VIDEO_MGR_ID;
        } // VMGM_MAT()

        /// <summary>
        /// Initializes a video manager and populates the object with binary data.
        /// </summary>
        /// <param name="data">the binary data that holds the structure</param>
        public VMGM_MAT(byte[] data)
        {
            // The cursor that every Extract call advances by the width it reads; the reads below
            // must keep this exact order.
            int offset = 0;
            m_video_manager_id = ExtractString(data, ref offset, 12);
            // ExtractString does no trimming, so a header with trailing spaces or nulls in these
            // 12 bytes fails the check and throws.
            if (m_video_manager_id != VIDEO_MGR_ID)
            {
                // The reported offset is 0 because the identifier is the first field in the array.
                throw new BadDataStructureException("Video Manager Identifier", 0, "expected value 'DVDVIDEO-VMG'");
            } // if (m_video_manager_id != VIDEO_MGR_ID)
            // Bytes 12 to 15; the cursor moves to 16.
            m_last_sector_vmg = ExtractUInt4(data, ref offset);
            // Skips to byte 28, where the information-section end sector begins.
            offset += 12; // reserved1[12];
            m_last_sector_vmgi = ExtractUInt4(data, ref offset);
            m_dvd_version = ExtractUInt2(data, ref offset);
            m_category_and_mask = ExtractUInt4(data, ref offset);
            m_number_volumes = ExtractUInt2(data, ref offset);
            m_current_volume = ExtractUInt2(data, ref offset);
            // A single raw byte, read by direct indexing rather than a helper; the cursor moves
            // from 42 to 43.
            m_current_side = data[offset++];
            // 43 + 19 = 62, the start of the two-byte title set count.
            offset += 19; // reserved2[19]
            m_number_video_title_sets = ExtractUInt2(data, ref offset);
            // Bytes 64 to 95, decoded as ASCII with no trimming, so any padding bytes stay in the
            // string.
            m_provider_id = ExtractString(data, ref offset, 32);
            // Bytes 96 to 103; the first byte becomes the top 8 bits of the result.
            m_vmg_pos_code = ExtractUInt8(data, ref offset);
            offset += 24; // reserved3[24]
            m_end_byte_address_vmgi_mat = ExtractUInt4(data, ref offset);
            m_first_play_pgc_addr = ExtractUInt4(data, ref offset);
            // 136 + 56 = 192, where the table of eight four-byte start sectors begins.
            offset += 56; // reserved4[56]
            // These eight reads cover bytes 192 to 223, in this order; swapping two of them would
            // swap the values the properties report.
            m_start_sector_vmgm_vobs = ExtractUInt4(data, ref offset);
            m_start_sector_vmg_ptt_srpt = ExtractUInt4(data, ref offset);
            m_start_sector_vmgm_pgci_ut = ExtractUInt4(data, ref offset);
            m_start_sector_vmg_ptl_mait = ExtractUInt4(data, ref offset);
            m_start_sector_vmg_vts_atrt = ExtractUInt4(data, ref offset);
            m_start_sector_vmg_txtdt_mg = ExtractUInt4(data, ref offset);
            m_start_sector_vmgm_c_adt = ExtractUInt4(data, ref offset);
            m_start_sector_vmgm_vobu_admap = ExtractUInt4(data, ref offset);
            // Skips 224 to 256, the start of the video attributes word.
            offset += 32;
            m_video_attributes = ExtractUInt2(data, ref offset);
            // After the two attribute bytes at 256 and 257, this skips byte 258 so the stream
            // count comes from byte 259.
            offset++; // reserved6, zero
            m_number_of_audio_streams = data[offset++];
            // Eight 8-byte entries are read even when the count at byte 259 is smaller, so the
            // block always spans bytes 260 to 323.
            m_audio_stream_attributes = new ulong[8];
            for (int j = 0; j < 8; j++)
            {
                m_audio_stream_attributes[j] = ExtractUInt8(data, ref offset);
            } // for (int j = 0; ...
            // 324 + 17 = 341, the byte holding the sub-picture stream count.
            offset += 17; // reserved7[17];
            m_number_of_subpicture_streams = data[offset++];
            // A count above 32 would index past this array and throw IndexOutOfRangeException.
            m_subpicture_stream_attributes = new byte[32];
            // Reads one byte per stream, so with a count of 0 the parse ends at byte 342, and with
            // a count of 4 it ends at 346. Any shorter input throws IndexOutOfRangeException from
            // an indexed read, or ArgumentOutOfRangeException from an ASCII decode.
            for (int k = 0; k < m_number_of_subpicture_streams; k++)
            {
                m_subpicture_stream_attributes[k] = data[offset++];
            } // for (int k = 0; k < m_number_of_subpicture_streams; k++)
        } // VMGM_MAT(data)

        #endregion

        #region class properties

        [Description("The ID string that identifies this data structure as the video manager")]
        public string VideoManagerId
        {
            // Returns the constant after the default constructor, or the verified 12 decoded bytes
            // after a parse.
            get
            {
                return m_video_manager_id;
            } // get
        } // VideoManagerId

        /// <summary>
        /// Parsed from bytes 12 to 15 of the header.
        /// </summary>
        [Description("The last sector of the video manager (VIDEO_TS.IFO + VIDEO_TS.VOB + VIDEO_TS.BUP)")]
        public uint LastSectorVmg
        {
            get
            {
                return m_last_sector_vmg;
            } // get
        } // LastSectorVmg

        [Description("The last sector of the video manager information section (VIDEO_TS.IFO)")]
        public uint LastSectorVmgi
        {
            get
            {
                return m_last_sector_vmgi;
            } // get
        } // LastSectorVmgi

        [Description("The version number of the DVD specification that this disk follows")]
        public ushort DvdVersion
        {
            get
            {
                return m_dvd_version;
            } // get
        } // DvdVersion

        /// <summary>
        /// Parsed from bytes 34 to 37 as a single 32-bit value; no bit fields are split out here.
        /// </summary>
        [Description("The category and region mask for this disk")]
        public uint CategoryAndRegionMask
        {
            get
            {
                return m_category_and_mask;
            } // get
        } // CategoryAndRegionMask

        [Description("The number of volumes in this DVD set")]
        public ushort NumberOfVolumes
        {
            get
            {
                return m_number_volumes;
            } // get
        } // NumberOfVolumes

        [Description("The number of the current volume in this DVD set")]
        public ushort CurrentVolume
        {
            get
            {
                return m_current_volume;
            } // get
        } // CurrentVolume

        [Description("The side of the current disk")]
        public byte CurrentSide
        {
            get
            {
                return m_current_side;
            } // get
        } // CurrentSide

        /// <summary>
        /// Parsed from bytes 62 and 63; nothing in this class checks it against the title sets.
        /// </summary>
        [Description("The number of video title sets stored on this DVD")]
        public ushort NumberOfVideoTitleSets
        {
            get
            {
                return m_number_video_title_sets;
            } // get
        } // NumberOfVideoTitleSets

        [Description("The provider of the content on this DVD")]
        public string ProviderID
        {
            get
            {
                return m_provider_id;
            } // get
        } // ProviderID

        /// <summary>
        /// Parsed from bytes 96 to 103; for example, bytes 00 00 00 00 00 00 01 02 give 0x102.
        /// </summary>
        [Description("The VMG Position code ???")]
        public ulong VmgPositionCode
        {
            get
            {
                return m_vmg_pos_code;
            } // get
        } // VmgPositionCode

        [Description("The end byte address of the VMGI_MAT structure")]
        public uint EndByteAddressOfVmgiMat
        {
            get
            {
                return m_end_byte_address_vmgi_mat;
            } // get
        } // EndByteAddressOfVmgiMat

        /// <summary>
        /// Parsed from bytes 132 to 135 and returned as stored, without conversion.
        /// </summary>
        [Description("The byte address of the first play program chain (PGC)")]
        public uint FirstPlayPGCByteAddress
        {
            get
            {
                return m_first_play_pgc_addr;
            } // get
        } // FirstPlayPGCByteAddress

        /// <summary>
        /// First of the eight start-sector values, parsed from bytes 192 to 195.
        /// </summary>
        [Description("Start sector for the VMGM_VOBS structure")]
        public uint VmgmVobsStartSector
        {
            get
            {
                return m_start_sector_vmgm_vobs;
            } // get
        } // VmgmVobsStartSector

        [Description("Start sector for the VMG_PTT_SRPT structure")]
        public uint VmgPttSrptStartSector
        {
            get
            {
                return m_start_sector_vmg_ptt_srpt;
            } // get
        } // VmgPttSrptStartSector

        [Description("Start sector for the VMGM_PCGI_UT structure")]
        public uint VmgmPgciUtStartSector
        {
            get
            {
                return m_start_sector_vmgm_pgci_ut;
            } // get
        } // VmgmPgciUtStartSector

        [Description("Start sector for the VMG_PTL_MAIT structure")]
        public uint VmgPtlMaitStartSector
        {
            get
            {
                return m_start_sector_vmg_ptl_mait;
            } // get
        } // VmgPtlMaitStartSector

        [Description("Start sector for the VMG_VTS_ATRT structure")]
        public uint VmgVtsAtrtStartSector
        {
            get
            {
                return m_start_sector_vmg_vts_atrt;
            } // get
        } // VmgVtsAtrtStartSector

        [Description("Start sector for the VMG_TXTDT_MG structure")]
        public uint VmgTxtdtMgStartSector
        {
            get
            {
                return m_start_sector_vmg_txtdt_mg;
            } // get
        } // VmgTxtdtMgStartSector

        [Description("Start sector for the VMGM_C_ADT structure")]
        public uint VmgmCAdtStartSector
        {
            get
            {
                return m_start_sector_vmgm_c_adt;
            } // get
        } // VmgmCAdtStartSector

        /// <summary>
        /// Last of the eight start-sector values, parsed from bytes 220 to 223.
        /// </summary>
        [Description("Start sector for the VMGM_VOBU_ADMAP structure")]
        public uint VmgmVobuAdmapStartSector
        {
            get
            {
                return m_start_sector_vmgm_vobu_admap;
            } // get
        } // VmgmVobuAdmapStartSector

        /// <summary>
        /// Parsed from bytes 256 and 257 as one big-endian word.
        /// </summary>
        [Description("Video Attributes")]
        public ushort VideoAttributes
        {
            get
            {
                return m_video_attributes;
            } // get
        } // VideoAttributes

        /// <summary>
        /// Parsed from byte 259; it does not limit which of the eight audio attribute getters
        /// return data.
        /// </summary>
        [Description("Number Of Audio Streams")]
        public byte NumberOfAudioStreams
        {
            get
            {
                return m_number_of_audio_streams;
            } // get
        } // NumberOfAudioStreams

        /// <summary>
        /// Entry 0 of the audio block, parsed from bytes 260 to 267; each later entry starts 8
        /// bytes further on, so stream 8 comes from bytes 316 to 323.
        /// </summary>
        [Description("Audio Stream Attributes For Stream 1")]
        public ulong AudioStream1Attributes
        {
            get
            {
                return m_audio_stream_attributes[0];
            } // get
        } // AudioStream1Attributes

        [Description("Audio Stream Attributes For Stream 2")]
        public ulong AudioStream2Attributes
        {
            get
            {
                return m_audio_stream_attributes[1];
            } // get
        } // AudioStream2Attributes

        [Description("Audio Stream Attributes For Stream 3")]
        public ulong AudioStream3Attributes
        {
            get
            {
                return m_audio_stream_attributes[2];
            } // get
        } // AudioStream3Attributes

        [Description("Audio Stream Attributes For Stream 4")]
        public ulong AudioStream4Attributes
        {
            get
            {
                return m_audio_stream_attributes[3];
            } // get
        } // AudioStream4Attributes

        [Description("Audio Stream Attributes For Stream 5")]
        public ulong AudioStream5Attributes
        {
            get
            {
                return m_audio_stream_attributes[4];
            } // get
        } // AudioStream5Attributes

        [Description("Audio Stream Attributes For Stream 6")]
        public ulong AudioStream6Attributes
        {
            get
            {
                return m_audio_stream_attributes[5];
            } // get
        } // AudioStream6Attributes

        [Description("Audio Stream Attributes For Stream 7")]
        public ulong AudioStream7Attributes
        {
            get
            {
                return m_audio_stream_attributes[6];
            } // get
        } // AudioStream7Attributes

        [Description("Audio Stream Attributes For Stream 8")]
        public ulong AudioStream8Attributes
        {
            get
            {
                return m_audio_stream_attributes[7];
            } // get
        } // AudioStream8Attributes

        /// <summary>
        /// Parsed from byte 341; this count decides how many attribute bytes the constructor reads
        /// after it.
        /// </summary>
        [Description("Number Of Sub-Picture Streams")]
        public byte NumberOfSubPictureStreams
        {
            get
            {
                return m_number_of_subpicture_streams;
            } // get
        } // NumberOfSubPictureStreams

        #endregion

    } // class VMGM_MAT

} // namespace Valvidor.DvdMaster
