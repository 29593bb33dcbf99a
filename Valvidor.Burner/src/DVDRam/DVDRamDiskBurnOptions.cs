namespace Valvidor.Burner.DVDRam
{
    /// <summary>
    /// DVD-RAM burns carry only a speed.
    /// </summary>
    public class DVDRamDiskBurnOptions : DiskBurnOptions
    {
        public DVDRamDiskBurnOptions(SpeedInfo speed)
            : base(speed)
        {
        }

        public override DiskBurnOptions Copy()
        {
            return new DVDRamDiskBurnOptions(Speed);
        }
    }
}
