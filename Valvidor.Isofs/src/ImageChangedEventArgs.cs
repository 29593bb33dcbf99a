namespace Valvidor.Isofs
	{
	/// <summary>
	/// Raised by the image contents when an element has been removed from the image or renamed.
	/// </summary>
	public class ImageChangedEventArgs : System.EventArgs
		{
		public enum ChangeType
			{
			Removed,
			Renamed
			}
		public readonly DiskImageElement Element;
		public readonly ChangeType Change;
		public ImageChangedEventArgs(DiskImageElement elem,ChangeType change)
			{
			Element = elem;
			Change = change;
			}
		}
	}
