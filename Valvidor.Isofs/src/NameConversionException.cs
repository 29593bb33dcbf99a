namespace Valvidor.Isofs
	{
	/// <summary>
	/// Thrown when no valid name of the given type can be made for an element.
	/// </summary>
	public class NameConversionException : System.Exception
		{
		public readonly string Name;
		public readonly DiskImageElement.NameType Type;
		public NameConversionException(string name,DiskImageElement.NameType type) : base("cannot map the name '" + name + "' to a valid " + type + " name")
			{
			Name = name;
			Type = type;
			}
		}
	}
