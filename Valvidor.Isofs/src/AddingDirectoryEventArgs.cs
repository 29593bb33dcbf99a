/*
 * Event data for the AddingDirectory event, carrying the parent directory and the directory just
 * added under it.
 */
namespace Valvidor.Isofs
	{
	public class AddingDirectoryEventArgs : System.EventArgs
		{
		public readonly DiskImageDirectory Root;
		public readonly DiskImageDirectory Dir;
		public AddingDirectoryEventArgs(DiskImageDirectory root,DiskImageDirectory dir)
			{
			Root = root;
			Dir = dir;
			}
		}
	}
