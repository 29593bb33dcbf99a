namespace Valvidor.Isofs
	{
	/// <summary>
	/// Raised by a directory when an element is added to it or removed from it; the element is
	/// null when all of them are removed.
	/// </summary>
	public class DiskImageDirectoryChangedArgs : System.EventArgs
		{
		public enum ChangeType
			{
			AddElement,
			RemoveElement,
			RemoveAllElements
			}
		public readonly ChangeType Change;
		public readonly DiskImageElement Element;
		public DiskImageDirectoryChangedArgs(ChangeType change,DiskImageElement elem)
			{
			Change = change;
			Element = elem;
			}
		}
	}
