using System;

namespace CalvaTro.Exceptions
{
    /// <summary>
    /// Raised when the application framework could not be initialized.
    /// </summary>
    public class FailedToInitializeException : Exception
    {
        public FailedToInitializeException()
            : base("The application failed to initialize; its log tells why.")
        {
        }
    }
}
