/*
 * Carries BD-RE burn settings that are fixed at construction: the speed passed to the base
 * options, a block count, and a write-protect mode derived from which constructor was used and
 * from the password given.
 */
namespace Valvidor.Burner
{
    public class BDREDiskBurnOptions : DiskBurnOptions
    {
        private long m_blocks;
        private WriteProtectType m_write_protected;
        private string m_password;

        public BDREDiskBurnOptions(SpeedInfo speed, long blocks) : base(speed)
        {
            m_blocks = blocks;
            m_write_protected = WriteProtectType.None;
        }

        public BDREDiskBurnOptions(SpeedInfo speed, long blocks, string password)
            : base(speed)
        {
            m_blocks = blocks;
            m_password = password;
            // A password equal to string.Empty selects NoPassword; any other value, null included,
            // selects Password.
            if (m_password == string.Empty)
                m_write_protected = WriteProtectType.NoPassword;
            else
                m_write_protected = WriteProtectType.Password;
        }

        public long NumberOfBlocks
        {
            get { return m_blocks; }
        }

        public enum WriteProtectType
        {
            None,
            Password,
            NoPassword
        }

        public WriteProtectType WriteProtType
        {
            get { return m_write_protected; }
        }

        public string Password
        {
            get { return m_password; }
        }

        public override DiskBurnOptions Copy()
        {
            // Picks the constructor that matches the stored mode, so the copy keeps the same
            // write-protect type and password.
            if (m_write_protected == WriteProtectType.None)
                return new BDREDiskBurnOptions(Speed, NumberOfBlocks);
            return new BDREDiskBurnOptions(Speed, NumberOfBlocks, m_password);
        }
    }
}
