namespace Valvidor.Isofs
	{
	/// <summary>
	/// Raised after a file has been added to the image; carries the file's local path.
	/// </summary>
	public class AddingFileEventArgs : System.EventArgs
		{
		public readonly string FileName;
		public AddingFileEventArgs(string filename)
			{
			FileName = filename;
			}
		}
	}
