/*
 * Event data carrying an element's new name and its previous name.
 */
namespace Valvidor.Isofs
	{
	public class NameChangeEventArgs : System.EventArgs
		{
		public readonly string NewName;
		public readonly string OldName;

		public NameChangeEventArgs(string newname,string oldname)
			{
			NewName = newname;
			OldName = oldname;
			}
		}
	}
