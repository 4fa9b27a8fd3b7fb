using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Base class of the Dcl classes: the controller they connect to, and the dispose pattern.
    /// </summary>
    public abstract class DclBase : IDisposable
    {
        /// <summary>
        /// URL of the controller; set it before creating an instance, since the constructor
        /// connects to it.
        /// </summary>
        public static string ControllerUrl { get; set; }

        /// <summary>
        /// Client ID passed to the controller on connect.
        /// </summary>
        public static UInt32 ClientID { get; set; }

        /// <summary>
        /// True once Dispose(bool) has run.
        /// </summary>
        protected bool IsDisposed { get; private set; }

        ~DclBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the resources of the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overridden to release the resources of a derived class, which then calls this base.
        /// </summary>
        /// <param name="disposing"><b>true</b> when called from Dispose, <b>false</b> from the finalizer.</param>
        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }
    }
}
