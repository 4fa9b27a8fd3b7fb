/*
 * Tests Stream against a temporary controller folder that holds a STREAMS subfolder. The
 * constructor creates the folder and points the static ControllerUrl at it, and Dispose deletes
 * the folder with its contents. The tests cover a byte round trip, Open after Dispose, and the
 * message and HResult of the exceptions thrown on failure.
 */
using System;
using System.IO;
using System.Linq;
using DRAVEVIO.Robotics;
using DRAVEVIO.Robotics.Dcl;
using Xunit;
using Stream = DRAVEVIO.Robotics.Dcl.Stream.Stream;

namespace Tests
{
    /// <summary>
    /// Stream against the stand-in controller in stubs/, each test on a fresh controller folder.
    /// One class, since ControllerUrl is static.
    /// </summary>
    public class StreamTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID gives each instance its own folder, and xUnit builds one instance per test.
        /// </summary>
        private readonly string _controller = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public StreamTests()
        {
            Directory.CreateDirectory(Path.Combine(_controller, "STREAMS"));
            // ControllerUrl is static, so every Stream created after this connects here until the
            // URL is set again.
            DclBase.ControllerUrl = _controller;
        }

        public void Dispose()
        {
            Directory.Delete(_controller, true);
        }

        [Fact]
        public void ConnectsAndDisconnectsOnDispose()
        {
            var stream = new Stream();
            // Creating "s" first means the later read open can fail only because the Stream was
            // disposed.
            stream.Close(stream.Open("s", Stream.OpenMode.Write | Stream.OpenMode.Create));
            stream.Dispose();

            var ex = Assert.Throws<GeneralException>(() => stream.Open("s", Stream.OpenMode.Read));
            // The message starts with the "Class.Method: " prefix that ExceptionHelp builds, and
            // the controller's code sits in HResult.
            Assert.Equal("Stream.Open: RobAPI return code: " + ex.HResult, ex.Message);
        }

        [Fact]
        public void ReadsBackWhatWasWritten()
        {
            // 250 checks that a byte above 127 comes back unchanged.
            byte[] written = { 1, 2, 3, 250 };
            using (var stream = new Stream())
            {
                int fileDescriptor = stream.Open("s", Stream.OpenMode.Write | Stream.OpenMode.Create);
                stream.Write(fileDescriptor, written.Length, written, out int bytesWritten);
                stream.Close(fileDescriptor);
                Assert.Equal(written.Length, bytesWritten);

                fileDescriptor = stream.Open("s", Stream.OpenMode.Read);
                // This asks for 100 bytes, more than were written, so only the first bytesRead
                // bytes of data are compared.
                stream.Read(fileDescriptor, 100, out int bytesRead, out byte[] data);
                stream.Close(fileDescriptor);
                Assert.Equal(written, data.Take(bytesRead));
            }
        }

        [Fact]
        public void ConnectToMissingControllerRaisesItsText()
        {
            // No STREAMS subfolder exists under this path, so connecting in the constructor fails.
            DclBase.ControllerUrl = Path.Combine(_controller, "missing");

            var ex = Assert.Throws<GeneralException>(() => new Stream());
            // A constructor failure names the method after the class, so the prefix is
            // "Stream.Stream".
            Assert.StartsWith("Stream.Stream: ", ex.Message);
            Assert.Contains(Path.Combine(_controller, "missing", "STREAMS"), ex.Message);
        }

        [Fact]
        public void OpenMissingStreamRaisesClientTextAndCode()
        {
            using (var stream = new Stream())
            {
                var ex = Assert.Throws<GeneralException>(() => stream.Open("missing", Stream.OpenMode.Read));
                Assert.Contains("missing", ex.Message);
                // The stand-in returns -errno; ENOENT is 2.
                Assert.Equal(-2, ex.HResult);
            }
        }
    }
}
