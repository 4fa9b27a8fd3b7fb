using System;

namespace DRAVEVIO.Robotics.Dcl
{
    /// <summary>
    /// Console output of the library.
    /// </summary>
    internal static class DclConsole
    {
        internal static void WriteLine(string format, object arg)
        {
            Console.WriteLine(format, arg);
        }
    }
}
