using System;

namespace CalvaTro.Exceptions
{
    /// <summary>
    /// Raised when another instance of the application is already running.
    /// </summary>
    public class InstanceAlreadyRunningException : Exception
    {
    }
}
