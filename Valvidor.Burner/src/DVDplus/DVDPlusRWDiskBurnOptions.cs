/*
 * DVD+RW burn options carry only the base speed; Copy builds a new instance with the same speed.
 */
using Valvidor.Scsi;



namespace Valvidor.Burner.DVDplus

{
    public class DVDPlusRWDiskBurnOptions : DiskBurnOptions

    {

        public DVDPlusRWDiskBurnOptions(SpeedInfo speed)

            : base(speed)

        {

        }



        public override DiskBurnOptions Copy()

        {

            return new DVDPlusRWDiskBurnOptions(Speed);

        }

    }

}
