using Valvidor.Scsi;

namespace Valvidor.Burner
{
    /// <summary>
    /// A command the drive ended in CHECK CONDITION, with the sense key and the additional sense
    /// code and qualifier it reported.
    /// </summary>
    public class ScsiDeviceError : DiskOperationError
    {
        public byte SenseKey;
        public byte ASC;
        public byte ASCQ;

        public ScsiDeviceError(Device dev)
        {
            SenseKey = dev.GetSenseKey();
            ASC = dev.GetSenseAsc();
            ASCQ = dev.GetSenseAscq();
            Message = "the drive reported an error, sense key " + SenseKey.ToString("X")
                + ", ASC/ASCQ " + ASC.ToString("X2") + "/" + ASCQ.ToString("X2");
        }
    }
}
