namespace Valvidor.Burner.DVDminus
{
    /// <summary>
    /// DVD-RW burn options: the writing method, multi-session and whether the disk is erased
    /// before the burn.
    /// </summary>
    public class DVDMinusRWDiskBurnOptions : DiskBurnOptions
    {
        /// <summary>
        /// RestrictedOverwrite quick formats the disk and writes it in place; Sequential writes
        /// an incremental track.
        /// </summary>
        public enum BurnType
        {
            RestrictedOverwrite,
            Sequential
        }

        private BurnType m_type;
        private bool m_multi_session;
        private bool m_erase_first;

        public DVDMinusRWDiskBurnOptions(SpeedInfo speed, BurnType type, bool multi, bool eraseFirst)
            : base(speed)
        {
            m_type = type;
            m_multi_session = multi;
            m_erase_first = eraseFirst;
        }

        public BurnType Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public bool IsMultiSession
        {
            get { return m_multi_session; }
            set { m_multi_session = value; }
        }

        public bool EraseFirst
        {
            get { return m_erase_first; }
            set { m_erase_first = value; }
        }

        public override DiskBurnOptions Copy()
        {
            return new DVDMinusRWDiskBurnOptions(Speed, Type, IsMultiSession, EraseFirst);
        }
    }
}
