using System;
using System.Runtime.ExceptionServices;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Turns failures into GeneralException; every method throws, with a message that names the
    /// source's class and the method, e.g. "Stream.Open: ...".
    /// </summary>
    internal static class ExceptionHelp
    {
        /// <summary>
        /// Throws a library exception again as it is, keeping its stack trace.
        /// </summary>
        internal static void ReThrowException(object source, string method, GeneralException ex)
        {
            ExceptionDispatchInfo.Throw(ex);
        }

        /// <summary>
        /// Wraps any other exception in a GeneralException.
        /// </summary>
        internal static void GenerateException(object source, string method, Exception ex)
        {
            throw new GeneralException(BuildMessage(source, method, ex.Message), ex);
        }

        /// <summary>
        /// Throws for a failed native call: the message is the controller's text and HResult the
        /// return code.
        /// </summary>
        internal static void GenerateException(object source, string method, ReturnCodeRobAPI code,
            Exception inner, string message)
        {
            throw new GeneralException(BuildMessage(source, method, message), inner) { HResult = (int)code };
        }

        /// <summary>
        /// Rethrows a GeneralException as it is and wraps any other exception.
        /// </summary>
        internal static void HandleException(object source, string method, Exception ex)
        {
            if (ex is GeneralException generalException)
            {
                ReThrowException(source, method, generalException);
            }
            GenerateException(source, method, ex);
        }

        private static string BuildMessage(object source, string method, string message)
        {
            return String.Format("{0}.{1}: {2}", source.GetType().Name, method, message);
        }
    }
}
