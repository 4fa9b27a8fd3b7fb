/*
 * Writes the third argument as UTF-8 to the controller stream named by the second argument, with
 * the first argument as the controller URL. It then closes the stream, reopens it for reading,
 * reads at most 4096 bytes and prints them. Returns 0 on success; on a GeneralException it prints
 * the message and returns 1.
 */
using System;
using System.Text;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Stream = DRAVEVIO.Robotics.Dcl.Stream.Stream;

namespace Example
{
    /// <summary>
    /// Writes a text to a stream of the controller and reads it back.
    /// Arguments: controller URL, stream name, text.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Set before the Stream is created, because its constructor connects to this URL.
            DclBase.ControllerUrl = args[0];
            try
            {
                using (var stream = new Stream())
                {
                    byte[] text = Encoding.UTF8.GetBytes(args[2]);
                    int fileDescriptor = stream.Open(args[1], Stream.OpenMode.Write | Stream.OpenMode.Create);
                    stream.Write(fileDescriptor, text.Length, text, out _);
                    stream.Close(fileDescriptor);

                    fileDescriptor = stream.Open(args[1], Stream.OpenMode.Read);
                    stream.Read(fileDescriptor, 4096, out int bytesRead, out byte[] data);
                    stream.Close(fileDescriptor);
                    Console.WriteLine(Encoding.UTF8.GetString(data, 0, bytesRead));
                }
                return 0;
            }
            catch (GeneralException ex)
            {
                Console.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
