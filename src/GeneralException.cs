using System;

namespace DRAVEVIO.Robotics
{
    /// <summary>
    /// Exception thrown by the library; HResult holds the controller's return code when a
    /// native call failed.
    /// </summary>
    public class GeneralException : Exception
    {
        public GeneralException(string message, Exception innerException) :
            base(message, innerException)
        {
        }
    }
}
