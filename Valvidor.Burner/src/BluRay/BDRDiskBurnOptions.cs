namespace Valvidor.Burner.BluRay
{
    /// <summary>
    /// BD-R burn options: the recording mode, multi-session, whether a blank disk is formatted
    /// with spare areas first, and the user blocks that format leaves.
    /// </summary>
    public class BDRDiskBurnOptions : DiskBurnOptions
    {
        public enum BurnType
        {
            SequentialRecordingMode,
            RandomRecordingMode
        }

        private BurnType m_type;
        private bool m_multi_session;
        private bool m_use_spares;
        /// <summary>
        /// Block count given to the format of a blank disk. GetDefaultBurnOptions leaves it 0 when
        /// the size query fails.
        /// </summary>
        private long m_blocks;

        public BDRDiskBurnOptions(SpeedInfo speed, BurnType type, bool multi, bool useSpares, long blocks)
            : base(speed)
        {
            m_type = type;
            m_multi_session = multi;
            m_use_spares = useSpares;
            m_blocks = blocks;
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

        public bool UseSpares
        {
            get { return m_use_spares; }
            set { m_use_spares = value; }
        }

        public long NumberOfBlocks
        {
            get { return m_blocks; }
            set { m_blocks = value; }
        }

        /// <summary>
        /// The copy gets its own fields, so changing its type, session or spare settings leaves
        /// this object as it is.
        /// </summary>
        public override DiskBurnOptions Copy()
        {
            return new BDRDiskBurnOptions(Speed, Type, IsMultiSession, UseSpares, NumberOfBlocks);
        }
    }
}
