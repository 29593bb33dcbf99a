using System.Text;

namespace Valvidor.Isofs
{
    /// <summary>
    /// Writes the ISO 9660 volume descriptor set terminator (type 255) after the volume descriptors.
    /// </summary>
    class VolumeDescriptorSetTerminatorTask : CreatorTask
    {
        public override bool UpdateLayout(DiskImageCreator creator, DiskInfo info)
        {
            info.CurrentBlock += 1;
            return true;
        }

        public override bool Write(DiskImageCreator creator, DiskInfo info, IsoWriteStream strm)
        {
            UpdatePercent(creator, info, strm);
            strm.WriteUint8(255);
            strm.WriteString(Encoding.ASCII, "CD001", 5);
            strm.WriteUint8(1);
            strm.WriteZeros(info.BlockSize - 7);
            return true;
        }
    }
}
