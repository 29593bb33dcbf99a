namespace Valvidor.Burner
{
    /// <summary>
    /// An error the burner itself finds: a disk state, image or request it cannot burn.
    /// </summary>
    public class BurnerError : DiskOperationError
    {
        public BurnerError(string message)
        {
            Message = message;
        }
    }
}
