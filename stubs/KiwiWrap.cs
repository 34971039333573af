// Stand-in for the vendor's Kiwi privacy-protection library (its .NET wrapper around PrivacyProtector.dll).
// The library checks the licence key that it is given; no valid key exists here, so this stand-in refuses every key
// and no instance of it is ever made. The other members are those that the plug-in calls, and are never reached.
using System;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    /// <summary>
    /// The Kiwi privacy-protection library.
    /// </summary>
    public sealed class KiwiWrap : IDisposable
    {
        /// <summary>
        /// Loads the library and checks the licence key: this stand-in refuses every key.
        /// </summary>
        /// <param name="libraryPath">Path of the library.</param>
        /// <param name="licenseKey">The licence key.</param>
        /// <param name="log">Receives the library's log entries: level, message.</param>
        public KiwiWrap(String libraryPath, String licenseKey, Action<String, String> log)
        {
            throw new UnauthorizedAccessException("Kiwi: the licence key is not valid");
        }

        /// <summary>Processes a BGR picture.</summary>
        public void Process(Byte[] buffer, Int32 width, Int32 height, Int32 stride, DateTime frameTime, Double frameRate, Boolean visualize)
        {
            throw Unlicensed();
        }

        /// <summary>Gives the size of the visualization of the last picture.</summary>
        public void GetVisualizationSize(ref Int32 width, ref Int32 height, ref Int32 bytesPerPixel, ref Int32 dataSize)
        {
            throw Unlicensed();
        }

        /// <summary>Copies the visualization of the last picture.</summary>
        public void GetVisualization(Byte[] buffer, Int32 size)
        {
            throw Unlicensed();
        }

        /// <summary>Sets a text setting.</summary>
        public void SetSetting(String name, String value)
        {
            throw Unlicensed();
        }

        /// <summary>Sets a number setting.</summary>
        public void SetSetting(String name, Double value)
        {
            throw Unlicensed();
        }

        /// <summary>Sets a whole-number setting.</summary>
        public void SetSetting(String name, Int32 value)
        {
            throw Unlicensed();
        }

        /// <summary>Schedules an access violation after the given number of calls (debug only).</summary>
        public void ScheduleAccessViolation(Int32 callId)
        {
            throw Unlicensed();
        }

        /// <inheritdoc />
        public void Dispose()
        {
        }

        private static Exception Unlicensed()
        {
            return new InvalidOperationException("Kiwi: no licensed library");
        }
    }
}
