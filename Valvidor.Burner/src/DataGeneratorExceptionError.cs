using System;

namespace Valvidor.Burner
{
    /// <summary>
    /// The is a general error that means an otherwise unexpected exception
    /// happened because of a weird or bad request.  Hopefully it can be
    /// used by all kinds of exptions that are either bugs in the software (ie
    /// - null pointer exceptions, bad lists, etc), or user errors (bad file)
    /// that we don't expect.  That way we can handle them just as well as we
    /// can our well defined, expected exceptions.
    /// </summary>
    class DataGeneratorExceptionError : DiskOperationError
    {
        /// <summary>
        /// Keeps the original exception so its type and stack trace are still available after it
        /// has been wrapped as a disk operation error.
        /// </summary>
        public Exception Exception;

        public DataGeneratorExceptionError(Exception ex)
        {
            Exception = ex;
            this.Message = ex.Message;
        }
    }
}
