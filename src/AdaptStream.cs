/*
 * Binds a native stream library through P/Invoke and turns its negative return codes into message
 * text. Connect writes a client handle that Open, Read, Write, Close and GetLastError then take,
 * and Open writes a file descriptor used by Read, Write and Close. Each error helper starts from a
 * generic code message and replaces it with native text only when the lookup succeeds.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.Dcl
{
    abstract class AdaptStream
    {
        /// <summary>
        /// CharSet.Unicode marshals Url as UTF-16, and the native side writes the new handle into
        /// client.
        /// </summary>
        [DllImport("AdaptStream.dll", CharSet = CharSet.Unicode)]
        internal static extern int Connect(string Url, UInt32 clientID, ref Int32 client);

        [DllImport("AdaptStream.dll")]
        internal static extern void Disconnect(int client);

        [DllImport("AdaptStream.dll", CharSet = CharSet.Unicode)]
        internal static extern int Open(int client, string name, int openMode, int pMode, ref int fileDescriptor);

        [DllImport("AdaptStream.dll")]
        internal static extern int Close(int client, int fileDescriptor);

        /// <summary>
        /// The byte array is passed as the buffer the native side fills, and bytesRead receives the
        /// count it reports.
        /// </summary>
        [DllImport("AdaptStream.dll")]
        internal static extern int Read(int client, int fileDescriptor, int bytesToRead, ref int bytesRead, byte[] data);

        [DllImport("AdaptStream.dll")]
        internal static extern int Write(int client, int fileDescriptor, int bytesToWrite, ref int bytesWritten, byte[] data);

        [DllImport("AdaptStream.dll")]
        internal static extern void FreeString(System.IntPtr str);
        
        /// <summary>
        /// Returns a native string through refErrorMsg that the caller must release with FreeString.
        /// </summary>
        [DllImport("AdaptStream.dll")]
        internal static extern int GetLastErrorInfo(int client, ref System.IntPtr refErrorMsg);

        [DllImport("AdaptStream.dll")]
        internal static extern int GetLastErrorInfoGeneral(ref System.IntPtr refErrorMsg);

        /// <summary>
        /// For hRes -5 the text starts as "RobAPI return code: -5". The native string is copied
        /// before FreeString, because freeing first would leave nothing valid to read, and any
        /// exception is swallowed so a string is always returned.
        /// </summary>
        internal static string GetLastError(int client, int hRes)
        {
            string lastError = String.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                System.IntPtr pstrErrorMsg = System.IntPtr.Zero;
                if (GetLastErrorInfo(client, ref pstrErrorMsg) >= 0)
                {
                    lastError = System.Runtime.InteropServices.Marshal.PtrToStringUni(pstrErrorMsg);
                    FreeString(pstrErrorMsg);
                }
            }
            catch (System.Exception)
            {
            }
            return lastError;

        }

        /// <summary>
        /// Same as GetLastError but takes no client handle, so it fits a failed Connect.
        /// </summary>
        internal static string GetLastErrorGeneral(int hRes)
        {
            string lastError = String.Format("RobAPI return code: {0}", hRes.ToString());
            try
            {
                System.IntPtr pstrErrorMsg = System.IntPtr.Zero;
                if (GetLastErrorInfoGeneral(ref pstrErrorMsg) >= 0)
                {
                    lastError = System.Runtime.InteropServices.Marshal.PtrToStringUni(pstrErrorMsg);
                    FreeString(pstrErrorMsg);
                }
            }
            catch (System.Exception)
            {
            }
            return lastError;

        }
    }
}
