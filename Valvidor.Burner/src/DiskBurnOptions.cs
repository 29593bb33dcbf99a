namespace Valvidor.Burner
{
    /// <summary>
    /// The settings of a burn; each media type's operations class has its own subclass, which
    /// its BurnDisk casts the options to.
    /// </summary>
    public abstract class DiskBurnOptions
    {
        private SpeedInfo m_speed;

        public DiskBurnOptions(SpeedInfo speed)
        {
            m_speed = speed;
        }

        /// <summary>
        /// The write speed asked of the drive.
        /// </summary>
        public SpeedInfo Speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public abstract DiskBurnOptions Copy();
    }
}
