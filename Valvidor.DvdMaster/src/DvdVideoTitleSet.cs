namespace Valvidor.DvdMaster
{
    /// <summary>
    /// <p>A video title set is the set of the video title, all the chapters, and all the menus.</p>
    /// <p>Each video title set is stored in a file called &quot;VTS_XX_Y.IFO&quot;, where XX is the 
    ///    set number and Y is a value from 0 to 9 depending on the type of file.
    /// </p>
    /// </summary>
    public class DvdVideoTitleSet
    {
        #region class constructors

        /// <summary>
        /// Creates a new video title set file on a DVD
        /// </summary>
        public DvdVideoTitleSet()
        {
        } // DvdVideoTitleSet()

        #endregion

    } // class DvdVideoTitleSet

} // namespace Valvidor.DvdMaster
