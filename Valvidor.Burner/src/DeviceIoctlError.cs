/*
 * Error for a failed Win32 call; it keeps the call name and code and builds a message with the
 * code and its system error text.
 */
namespace Valvidor.Burner

{
    public class DeviceIoctlError : DiskOperationError

    {

        public uint ErrorCode;

        public string CallName;



        public DeviceIoctlError(string callname, uint code)

        {

            ErrorCode = code;

            CallName = callname;

            Message = "there was an error with a WIN32 call to function '" + CallName + "'";

            Message += " - LastError = " + code;

            Message += " - " + Scsi.WinDev.Win32ErrorToString(code);

        }

    }

}
