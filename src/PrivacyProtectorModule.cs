/*
 * Describes the processor to the host, with video in and out, BGR input only, up to 1920x1080 and
 * version 1.0, and builds its configuration UI and processing core. BuildCoreAsync checks the
 * configuration's version against the module and then constructs a PrivacyProtectorCore on the
 * calling thread. Version and construction failures are returned as faulted tasks instead of being
 * thrown.
 */
using Lantedor.Sentinel.Common.Config.Enumerations;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;
using Lantedor.VideoSurveillance.Common;
using Lantedor.VideoSurveillance.Common.Diagnostics.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    /// <summary>
    /// Media processor module interface
    /// </summary>
    public class PrivacyProtectorModule : IMediaProcessorModule
    {
        #region VariablesAndProperties

        /// <summary>
        /// Module version.
        /// </summary>
        public static readonly Version CurrentVersion = new Version(1, 0);

        /// <inheritdoc />
        public IReadOnlyDictionary<Int32, String> EventTypes { get; }

        /// <inheritdoc />
        public Version ModuleVersion { get; } = PrivacyProtectorModule.CurrentVersion;

        /// <inheritdoc />
        public Version MinimumConfigurationVersion { get; } = PrivacyProtectorModule.CurrentVersion;

        /// <inheritdoc />
        public Guid InputMediaType { get; } = StreamingType.Video;

        /// <inheritdoc />
        public Guid OutputMediaType { get; } = StreamingType.Video;

        /// <inheritdoc />
        public CultureInfo CurrentCulture { get; } = new CultureInfo("en-US");

        /// <inheritdoc />
        public IReadOnlyList<VideoFrameFormat> SupportedInputFrameFormats { get; } = new List<VideoFrameFormat> { VideoFrameFormat.BGR };

        /// <inheritdoc />
        public UInt32 MaxVideoWidthSupported { get; } = 1920;

        /// <inheritdoc />
        public UInt32 MaxVideoHeightSupported { get; } = 1080;

        #endregion

        #region IMediaProcessorModule implementation


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="currentCulture">Culture to use for locale</param>
        public PrivacyProtectorModule(CultureInfo currentCulture)
        {
            // Maps event type numbers to display names for the host.
            EventTypes = new Dictionary<Int32, String>
                         {
                             {1, "Frame received"},
                             {2, "Red frame detected"}
                         };
        }

        /// <summary>
        /// BuildConfigUI to get the configuration UI for the privacy protector
        /// </summary>
        public IMediaProcessorConfigurationUI BuildConfigUI()
        {
            // Each call returns a new UI object with its own lazily created control.
            return new ConfigurationUI();
        }

        /// <summary>
        /// BuildCoreAsync
        /// </summary>
        /// <param name="configuration"></param>
        public Task<IMediaProcessorCore> BuildCoreAsync(MediaProcessorConfiguration configuration)
        {
            Guard.ArgumentNotNull(configuration, nameof(configuration));

            Version specificConfigVersion = configuration.SpecificConfigVersion;

            // Only Major and Minor are compared here: 1.1 or 2.0 is rejected, while 1.0.5 passes
            // because Build and Revision are ignored.
            if (specificConfigVersion.Major > this.ModuleVersion.Major ||
                (specificConfigVersion.Major == this.ModuleVersion.Major && specificConfigVersion.Minor > this.ModuleVersion.Minor))
            {
                return Task.FromException<IMediaProcessorCore>(new InvalidOperationException($"Config version is too high ({specificConfigVersion} vs {ModuleVersion})"));
            }

            // MinimumConfigurationVersion equals ModuleVersion, so together with the check above
            // only configurations whose Major and Minor are 1.0 reach the core; 0.9, for example,
            // is rejected here.
            if (specificConfigVersion < this.MinimumConfigurationVersion)
            {
                return Task.FromException<IMediaProcessorCore>(new InvalidOperationException($"Config version is too low ({specificConfigVersion} vs {ModuleVersion})"));
            }

            IMediaProcessorCore result;
            try
            {
                // The constructor loads the wrapper and pushes the initial settings, so a
                // MediaProcessorCoreException raised there becomes a faulted task.
                result = new PrivacyProtectorCore(configuration);
            }
            catch (Exception ex)
            {
                return Task.FromException<IMediaProcessorCore>(ex);
            }

            // The core is already built at this point, so the task is returned completed.
            return Task.FromResult(result);
        }

        #endregion
    }
}
