using System.Collections.Generic;

namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>A video title is the title of the video, such as The Dukes of Hazzard or Gravity's Rainbow.</p>
    /// <p>A video title consists of one or more program chains and provides metadata about the video.</p>
    /// </summary>
    public class DvdVideoTitle
    {
        #region class members

        /// <summary>
        /// Keeps a reference back to the owning disk; it is not copied.
        /// </summary>
        private DvdDisk m_disk;
        private IList<DvdProgramChain> m_chains;

        #endregion

        /// <summary>
        /// Creates a new video title on a DVD disk.
        /// </summary>
        /// <param name="disk">the disk the video title will be stored on</param>
        public DvdVideoTitle(DvdDisk disk)
        {
            m_disk = disk;
            // Starts out empty. Nothing adds chains to it.
            m_chains = new List<DvdProgramChain>();
        } // DvdVideoTitle(disk)

    } // class DvdVideoTitle

} // namespace Valvidor.DvdMaster
