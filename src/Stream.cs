using System;
using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Values are passed as plain integers, so they must match what the native side expects.
    /// </summary>
    internal enum ReadMode
    {
        Forward = 0,
        Backward = 1,
    }
}

namespace DRAVEVIO.Robotics.Dcl.Stream
{
    /// <summary>
    /// Stream class for opening and accessing Dcl-streams
    /// </summary>
    public class Stream : DclBase
    {
        /// <summary>
        /// Open mode flags
        /// </summary>
        [Flags]
        public enum OpenMode
        {
            /// <summary>
            /// Open the file for reading
            /// </summary>
            Read = 0x0000,
            /// <summary>
            /// Open the file for writing 
            /// </summary>
            Write = 0x0001,
            /// <summary>
            /// Open the file for reading and writing
            /// </summary>
            ReadWrite = 0x0002,
            /// <summary>
            /// Create the file
            /// </summary>
            Create = 0x0200,
        }


        /// <summary>
        /// Always passed as the permission mode argument to the native Open.
        /// </summary>
        private const int PMODE = 0;
        private int _clientId;

        /// <summary>
        /// Constructor. Connects to the ControllerUrl
        /// </summary>
        public Stream() :
            base()
        {
            int hResult = 0;
            try
            {
                // -1 marks "not connected"; Dispose checks it to skip Disconnect if Connect never
                // set a handle.
                _clientId = -1;
                // The stream service is addressed by appending /STREAMS to the base controller
                // URL, e.g. "ctrl" becomes "ctrl/STREAMS".
                string controllerUrl = String.Format("{0}/STREAMS", ControllerUrl);
                DclConsole.WriteLine("Url: {0}", controllerUrl);
                DclConsole.WriteLine("ClientID: {0}", ClientID);
                // open connection to controller
                hResult = AdaptStream.Connect(controllerUrl, ClientID, ref _clientId);
            }
            catch (DRAVEVIO.Robotics.GeneralException ex)
            {
                // Library exceptions are rethrown as they are, while any other exception is
                // wrapped below.
                ExceptionHelp.ReThrowException(this, "Stream", ex);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Stream", ex);
            }
            // Checked outside the try so the controller's own message, not a managed exception,
            // describes a connect failure.
            if(hResult < 0)
            {
                // hResult is < 0 which indicates fault. 
                ExceptionHelp.GenerateException(this, "Stream", (ReturnCodeRobAPI)hResult, null,
                        AdaptStream.GetLastErrorGeneral(hResult));
            }
        }

        /// <summary> 
        /// Releases the unmanaged resources used by the Stream and disconnects from the controller 
        /// and optionally releases the managed resources. 
        /// </summary> 
        /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to 
        /// release only unmanaged resources.</param> 
        protected override void
        Dispose(bool disposing)
        {
            try
            {
                // Guards against a second Disconnect on repeated disposal.
                if (!IsDisposed)
                {
                    try
                    {
                        // disconnect from controller
                        if (_clientId != -1)
                        {
                            AdaptStream.Disconnect(_clientId);
                        }
                    }
                    finally
                    {
                        // Runs in finally so the base class is marked disposed even if Disconnect
                        // throws.
                        base.Dispose(disposing);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors from disposal are handed to the helper instead of escaping directly.
                ExceptionHelp.HandleException(this, "Dispose", ex);
            }
        }

        /// <summary>
        /// Opens a stream
        /// </summary>
        /// <param name="name">Name of the stream</param>
        /// <param name="openMode">Open mode flags</param>
        /// <returns>File descriptor</returns>
        public int Open(string name, OpenMode openMode)
        {
            // Returned as is if the native Open reports no error, so 0 is not by itself a failure
            // marker.
            int fileDescriptor = 0;
            int hResult = 0;
            try
            {
                // OpenMode flags are passed as their raw integers; Read is 0, so Read combined
                // with Create is just 0x0200.
                hResult = AdaptStream.Open(_clientId, name, (int)openMode, PMODE, ref fileDescriptor);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Open", ex);
            }
            if (hResult < 0)
            {
                // hResult is < 0 which indicates fault. 
                ExceptionHelp.GenerateException(this, "Open", (ReturnCodeRobAPI)hResult, null,
                        AdaptStream.GetLastError(_clientId, hResult));
            }

            return fileDescriptor;
        }

        /// <summary>
        /// Closes the specified file
        /// </summary>
        /// <param name="fileDescriptor">File descriptor</param>
        public void Close(int fileDescriptor)
        {
            int hResult = 0;
            try
            {
                hResult = AdaptStream.Close(_clientId, fileDescriptor);
            }
            catch (System.Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Close", ex);
            }
            if (hResult < 0)
            {
                // hResult is < 0 which indicates fault. 
                ExceptionHelp.GenerateException(this, "Close", (ReturnCodeRobAPI)hResult, null,
                        AdaptStream.GetLastError(_clientId, hResult));
            }
        }

        /// <summary>
        /// Read bytes from a stream
        /// </summary>
        /// <param name="fileDescriptor">File descriptor</param>
        /// <param name="bytesToRead">Number of bytes to read</param>
        /// <param name="bytesRead">Number of bytes actually read</param>
        /// <param name="data">Data read as bytes</param>
        public void Read(int fileDescriptor, int bytesToRead, out int bytesRead, out byte[] data)
        {
            int hResult = 0;
            try
            {
                // The buffer is sized to the full request; only the first bytesRead entries hold
                // data, e.g. asking for 100 and getting 40 leaves 60 unused zero bytes.
                data = new byte[bytesToRead];
                bytesRead = 0;
                // The native side writes into the managed array, so it must be at least
                // bytesToRead long.
                hResult = AdaptStream.Read(_clientId, fileDescriptor, bytesToRead, ref bytesRead, data);
            }
            catch (System.Exception ex)
            {
                // The out parameters must be assigned on every path before the helper runs.
                data = null;
                bytesRead = 0;
                ExceptionHelp.GenerateException(this, "Read", ex);
            }
            if (hResult < 0)
            {
                // hResult is < 0 which indicates fault. 
                ExceptionHelp.GenerateException(this, "Read", (ReturnCodeRobAPI)hResult, null,
                        AdaptStream.GetLastError(_clientId, hResult));
            }
        }

        /// <summary>
        /// Write bytes to a stream
        /// </summary>
        /// <param name="fileDescriptor">File descriptor</param>
        /// <param name="bytesToWrite">Number of bytes to write</param>
        /// <param name="data">Data to write as bytes</param>
        /// <param name="bytesWritten">Number of bytes actually written</param>
        public void Write(int fileDescriptor, int bytesToWrite, byte[] data, out int bytesWritten)
        {
            int hResult = 0;
            try
            {
                bytesWritten = 0;
                // data must hold at least bytesToWrite bytes, since the native side reads that
                // many from it.
                hResult = AdaptStream.Write(_clientId, fileDescriptor, bytesToWrite, ref bytesWritten, data);
            }
            catch (System.Exception ex)
            {
                bytesWritten = 0;
                ExceptionHelp.GenerateException(this, "Write", ex);
            }
            if (hResult < 0)
            {
                // hResult is < 0 which indicates fault. 
                ExceptionHelp.GenerateException(this, "Write", (ReturnCodeRobAPI)hResult, null,
                        AdaptStream.GetLastError(_clientId, hResult));
            }
        }
    }
}
