// Stand-in for the media-processor interfaces of the Lantedor video-surveillance system (the host),
// which loads the plug-in's modules, builds their cores, sends them frames and shows their configuration controls.
// Only the members that the plug-in uses, written from its calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Lantedor.VideoSurveillance.Common;

namespace Lantedor.Sentinel.Common.Config.Enumerations
{
    /// <summary>
    /// Media types of the streams.
    /// </summary>
    public static class StreamingType
    {
        /// <summary>
        /// A video stream.
        /// </summary>
        public static readonly Guid Video = new Guid("5d1b3a0e-9f0c-4a56-8c47-2f3b9d6a7e01");
    }
}

namespace Lantedor.VideoSurveillance.Interfaces.MediaProcessor
{
    /// <summary>
    /// A media-processor module that the host loads.
    /// </summary>
    public interface IMediaProcessorModule
    {
        /// <summary>Event types that the module's cores raise, by their number.</summary>
        IReadOnlyDictionary<Int32, String> EventTypes { get; }

        /// <summary>Version of the module.</summary>
        Version ModuleVersion { get; }

        /// <summary>Oldest configuration version that the module accepts.</summary>
        Version MinimumConfigurationVersion { get; }

        /// <summary>Media type that the module takes.</summary>
        Guid InputMediaType { get; }

        /// <summary>Media type that the module gives.</summary>
        Guid OutputMediaType { get; }

        /// <summary>Culture of the module.</summary>
        CultureInfo CurrentCulture { get; }

        /// <summary>Frame formats that the module takes, the preferred first.</summary>
        IReadOnlyList<VideoFrameFormat> SupportedInputFrameFormats { get; }

        /// <summary>Largest frame width that the module takes.</summary>
        UInt32 MaxVideoWidthSupported { get; }

        /// <summary>Largest frame height that the module takes.</summary>
        UInt32 MaxVideoHeightSupported { get; }

        /// <summary>Builds the configuration UI of the module.</summary>
        IMediaProcessorConfigurationUI BuildConfigUI();

        /// <summary>Builds a core that processes frames with the given configuration.</summary>
        Task<IMediaProcessorCore> BuildCoreAsync(MediaProcessorConfiguration configuration);
    }

    /// <summary>
    /// Processes the frames of one stream.
    /// </summary>
    public interface IMediaProcessorCore : IDisposable
    {
        /// <summary>Processes a frame.</summary>
        Task<IProcessingResult> ProcessFrameAsync(IMediaFrame frame);

        /// <summary>Applies a new configuration to the frames that follow.</summary>
        void UpdateConfig(MediaProcessorConfiguration configuration);

        /// <summary>Waits for the work under way.</summary>
        void Reset();
    }

    /// <summary>
    /// The configuration UI of a module.
    /// </summary>
    public interface IMediaProcessorConfigurationUI
    {
        /// <summary>Creates the configuration control around the host's preview.</summary>
        UserControl CreateConfigurationControl(FrameworkElement previewControl);

        /// <summary>Tells the size of the video being configured.</summary>
        void UpdateVideoDimensions(Resolution resolution);

        /// <summary>Shows a configuration and gives the one that the control holds.</summary>
        MediaProcessorConfiguration UpdateConfiguration(MediaProcessorConfiguration configuration);

        /// <summary>Resets the control to its defaults and gives their configuration.</summary>
        ConfigurationUpdate ResetConfiguration();

        /// <summary>Raised when the user changes the configuration.</summary>
        event EventHandler<ConfigurationUpdateEventArgs> ConfigurationUpdate;
    }

    /// <summary>
    /// A module's configuration: its version and its module-specific text.
    /// </summary>
    public class MediaProcessorConfiguration
    {
        /// <summary>Initializes a new instance of the <see cref="MediaProcessorConfiguration"/> class.</summary>
        public MediaProcessorConfiguration(Version specificConfigVersion, String specificConfig)
        {
            SpecificConfigVersion = specificConfigVersion;
            SpecificConfig = specificConfig;
        }

        /// <summary>Version of the module-specific configuration.</summary>
        public Version SpecificConfigVersion { get; }

        /// <summary>The module-specific configuration.</summary>
        public String SpecificConfig { get; }
    }

    /// <summary>
    /// A configuration change: the settings to report and those for the service.
    /// </summary>
    public class ConfigurationUpdate
    {
        /// <summary>A change whose reported settings are those for the service.</summary>
        public ConfigurationUpdate(MediaProcessorConfiguration configuration) : this(configuration, configuration)
        {
        }

        /// <summary>A change with the settings to report and those for the service.</summary>
        public ConfigurationUpdate(MediaProcessorConfiguration reportedConfiguration, MediaProcessorConfiguration serviceConfiguration)
        {
            ReportedConfiguration = reportedConfiguration;
            ServiceConfiguration = serviceConfiguration;
        }

        /// <summary>The settings to report.</summary>
        public MediaProcessorConfiguration ReportedConfiguration { get; }

        /// <summary>The settings for the service.</summary>
        public MediaProcessorConfiguration ServiceConfiguration { get; }
    }

    /// <summary>
    /// Arguments of a configuration change.
    /// </summary>
    public class ConfigurationUpdateEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="ConfigurationUpdateEventArgs"/> class.</summary>
        public ConfigurationUpdateEventArgs(ConfigurationUpdate update)
        {
            Update = update;
        }

        /// <summary>The change.</summary>
        public ConfigurationUpdate Update { get; }
    }

    /// <summary>
    /// A frame of a stream.
    /// </summary>
    public interface IMediaFrame : IDisposable
    {
        /// <summary>Media type of the frame.</summary>
        Guid MediaType { get; }

        /// <summary>Time of the frame.</summary>
        DateTime FrameTime { get; }
    }

    /// <summary>
    /// A video frame.
    /// </summary>
    public interface IVideoFrame : IMediaFrame
    {
        /// <summary>Pixel format.</summary>
        VideoFrameFormat FrameFormat { get; }

        /// <summary>Width in pixels.</summary>
        Int32 Width { get; }

        /// <summary>Height in pixels.</summary>
        Int32 Height { get; }

        /// <summary>The pixels.</summary>
        Byte[] Buffer { get; }

        /// <summary>Bytes of a row, for each plane.</summary>
        Int32[] Stride { get; }

        /// <summary>Offset of each plane in <see cref="Buffer"/>.</summary>
        Int32[] PlaneOffset { get; }
    }

    /// <summary>
    /// What a core gives for a frame.
    /// </summary>
    public interface IProcessingResult
    {
        /// <summary>Whether the core used the frame.</summary>
        Boolean FrameWasUsed { get; }

        /// <summary>The output frame, if any.</summary>
        IMediaFrame Frame { get; }

        /// <summary>The events raised by the frame.</summary>
        IReadOnlyList<MediaEvent> Events { get; }
    }

    /// <summary>
    /// An event raised by a core.
    /// </summary>
    public class MediaEvent
    {
        /// <summary>Initializes a new instance of the <see cref="MediaEvent"/> class.</summary>
        public MediaEvent(DateTime time, Int32 eventType, Int32 value, String description)
        {
            Time = time;
            EventType = eventType;
            Value = value;
            Description = description;
        }

        /// <summary>Time of the event.</summary>
        public DateTime Time { get; }

        /// <summary>Type of the event, a key of the module's event types.</summary>
        public Int32 EventType { get; }

        /// <summary>Value of the event.</summary>
        public Int32 Value { get; }

        /// <summary>Description of the event.</summary>
        public String Description { get; }
    }

    /// <summary>
    /// Pixel formats of video frames.
    /// </summary>
    public enum VideoFrameFormat
    {
        /// <summary>3 bytes a pixel: blue, green, red.</summary>
        BGR,
        /// <summary>4 bytes a pixel: blue, green, red, alpha.</summary>
        BGR32,
        /// <summary>3 bytes a pixel: red, green, blue.</summary>
        Rgb24,
    }

    /// <summary>
    /// Helpers on <see cref="VideoFrameFormat"/>.
    /// </summary>
    public static class VideoFrameFormatHelper
    {
        /// <summary>The BGR format with the given bytes a pixel (3 or 4).</summary>
        public static VideoFrameFormat BGRFormatFromBytesPerPixel(Int32 bytesPerPixel)
        {
            switch (bytesPerPixel)
            {
                case 3:
                    return VideoFrameFormat.BGR;
                case 4:
                    return VideoFrameFormat.BGR32;
                default:
                    throw new ArgumentOutOfRangeException(nameof(bytesPerPixel), bytesPerPixel, "No BGR format has this many bytes a pixel");
            }
        }
    }

    /// <summary>
    /// Base of the disposable objects: <see cref="OnDispose"/> runs once, at the first <see cref="Dispose"/>.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        private Int32 m_isDisposed;

        /// <inheritdoc />
        public void Dispose()
        {
            if (Interlocked.Exchange(ref m_isDisposed, 1) == 0)
            {
                OnDispose();
            }
        }

        /// <summary>Frees what the object holds.</summary>
        protected virtual void OnDispose()
        {
        }
    }
}
