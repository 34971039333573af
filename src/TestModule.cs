/*
 * Describes the test media processor module: Rgb24 video in and out up to 1920x1080, no event
 * types, and factories for its configuration UI and its edge-detection core. BuildCoreAsync checks
 * the configuration's version against the module before building the core.
 */
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;
using Lantedor.VideoSurveillance.Common;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Lantedor.Sentinel.Common.Config.Enumerations;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    internal class TestModule : IMediaProcessorModule
    {
        public Version ModuleVersion { get; } = new Version(1, 0);
        public Version MinimumConfigurationVersion { get; } = new Version(1, 0);
        public Guid InputMediaType { get; } = StreamingType.Video;
        public Guid OutputMediaType { get; } = StreamingType.Video;
        public CultureInfo CurrentCulture { get; } = new CultureInfo("en-US");
        public IReadOnlyList<VideoFrameFormat> SupportedInputFrameFormats { get; } = new List<VideoFrameFormat>() { VideoFrameFormat.Rgb24};

        public IReadOnlyDictionary<int, string> EventTypes { get; }

        public uint MaxVideoWidthSupported { get; } = 1920;
        public uint MaxVideoHeightSupported { get; } = 1080;


        public TestModule(CultureInfo currentCulture)
        {
            EventTypes = new Dictionary<int, string>();
        }

        public IMediaProcessorConfigurationUI BuildConfigUI()
        {
            return new TestModuleConfigurationUI();
        }

        public Task<IMediaProcessorCore> BuildCoreAsync(MediaProcessorConfiguration configuration)
        {
            Guard.ArgumentNotNull(configuration, nameof(configuration));

            var configVersion = configuration.SpecificConfigVersion;
            // Only major and minor are compared here, so with module version 1.0 a config of 1.1
            // or 2.0 is rejected while 1.0.5 passes.
            if (configVersion.Major > ModuleVersion.Major ||
                (configVersion.Major == ModuleVersion.Major && configVersion.Minor > ModuleVersion.Minor))
            {
                throw new InvalidOperationException($"Config version is too high ({configVersion} vs {ModuleVersion})");
            }
            // With a minimum of 1.0, a config of 0.9 is rejected here.
            if (configVersion < MinimumConfigurationVersion)
            {
                throw new InvalidOperationException($"Config version is too low ({configVersion} vs {ModuleVersion})");
            }

            // The core is created synchronously and wrapped in a completed task.
            return Task.FromResult<IMediaProcessorCore>(new TestEdgeDetectionCore(configuration));
        }
    }
}
