using System.Collections.Generic;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// A DVD disk consists of a VIDEO_TS DVD video information file and any number of VTS_XX_0
    /// DVD video title set files.
    /// </summary>
    public class DvdDisk
    {
        #region class members

        /// <summary>
        /// Created empty in the constructor; nothing fills or exposes it.
        /// </summary>
        private IList<DvdVideoTitleSet> m_video_title_sets;

        /// <summary>
        /// These three stay null until they are assigned through their properties; the constructor
        /// does not parse anything.
        /// </summary>
        private VMGM_MAT m_vmgm_mat;
        private VMG_PTT_SRPT m_vmg_ptt_srpt;
        private VMGM_PGCI_UT m_vmgm_pgci_ut;

        #endregion

        /// <summary>
        /// Initializes a DvdDisk object.
        /// </summary>
        public DvdDisk()
        {
            // Only the title set list is initialised here. The three table properties start out
            // null, so callers must check them before use.
            m_video_title_sets = new List<DvdVideoTitleSet>();
        } // DvdDisk()

        #region class properties

        /// <summary>
        /// Sets or retrieves the video manager information management structure on this disk.
        /// </summary>
        public VMGM_MAT VideoManagerInformationManagement
        {
            get
            {
                return m_vmgm_mat;
            }
            set
            {
                m_vmgm_mat = value;
            } // VideoManagerInformationManagement {set}
        } // VideoManagerInformationManagement

        /// <summary>
        /// Sets or retrieves the video manager part of title search structure on this disk.
        /// </summary>
        /// <remarks>
        /// The video manager header file contains the part of title search references. This structure
        /// stores the references to the video title sets and indices in those video title sets that
        /// define the beginning of the title.
        /// </remarks>
        public VMG_PTT_SRPT VideoManagerPartOfTitleSearch
        {
            get
            {
                return m_vmg_ptt_srpt;
            }
            set
            {
                m_vmg_ptt_srpt = value;
            } // VideoManagerPartOfTitleSearch {set}
        } // VideoManagerPartOfTitleSearch

        /// <summary>
        /// Retrieves or sets the video manger program chain units of this disk.
        /// </summary>
        public VMGM_PGCI_UT VideoManagerProgramChainUnits
        {
            get
            {
                return m_vmgm_pgci_ut;
            }
            set
            {
                m_vmgm_pgci_ut = value;
            } // VideoManagerProgramChainUnits {set}
        } // VideoManagerProgramChainUnits

        #endregion

    } // class DvdDisk

} // namespace Valvidor.DvdMaster
