/*
 * Runs each BGR video frame through the algorithm behind KiwiWrap and returns the visualization it
 * produces as a new frame built on a pooled buffer. Settings arrive as PrivacyProtectionSettings,
 * are flattened into name/value pairs for the current resolution, sent to the wrapper and recorded
 * in m_currentSettings. A change of frame size in ProcessFrameImpl resends the resolution-related
 * part of the settings. The latest input frame is kept with its buffer pinned until the next frame
 * or disposal. Wrapper failures are logged with the active settings and rethrown as
 * MediaProcessorCoreException.
 */
using Lantedor.Diagnostics.Logging;
using Lantedor.Memory;
using Lantedor.VideoSurveillance.Common;
using Lantedor.VideoSurveillance.Common.Definitions;
using Lantedor.VideoSurveillance.Common.Diagnostics.Logging;
using Lantedor.VideoSurveillance.Common.Diagnostics.Logging.Extensions;
using Lantedor.VideoSurveillance.Common.Linq;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    /// <summary>
    /// This class processes a video stream through the privacy protection algorithm and outputs
    /// the resulting picture.
    /// </summary>
    public sealed class PrivacyProtectorCore : SynchronousMediaProcessorCore
    {
        /// <summary>
        /// GetDirectoryName can return null, in which case the DLL is looked up under the process's
        /// current directory.
        /// </summary>
        private static readonly String s_assemblyDllPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? Environment.CurrentDirectory, "PrivacyProtector.dll");
        private const int InputVideoFrameBytesPerPixel = 3;
        private readonly ILogger m_logger;

        private readonly MemoryBufferPool m_bufferPool = new MemoryBufferPool(nameof(PrivacyProtectorCore));
        private readonly KiwiWrap m_kiwiWrap;
        private readonly Dictionary<String, Object> m_currentSettings = new Dictionary<String, Object>();
        /// <summary>
        /// This size is used by the constructor's first settings extraction, before any frame is
        /// seen; the first frame of another size triggers a resend.
        /// </summary>
        private Resolution m_lastFrameResolution = new Resolution(640, 480);
        /// <summary>
        /// Together with m_pinnedMemory this holds the latest input frame and the pin on its
        /// buffer, both released when the next frame arrives or on dispose.
        /// </summary>
        private IMediaFrame m_previousFrame;
        private GCHandle? m_pinnedMemory;
        private PrivacyProtectionSettings m_lastSettings;

        private readonly InitialFrameRateHelper m_framerateHelper = new InitialFrameRateHelper();

        internal PrivacyProtectorCore(MediaProcessorConfiguration configuration)
        {
            // UpdateConfig is called last so the wrapper exists when the first settings are pushed
            // to it.
            m_kiwiWrap = new KiwiWrap(s_assemblyDllPath, "<KIWI_LICENSE_KEY>", KiwiLog);
            m_logger = Lantedor.Diagnostics.Logging.GlobalLogManager.CreateInstanceLogger(this);
            UpdateConfig(configuration);
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch blocks below observe corrupted-state
        /// exceptions such as access violations raised in native code.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override IProcessingResult ProcessFrameImpl(IMediaFrame frame)
        {
            Guard.ArgumentNotNull(frame, nameof(frame));
            var videoFrame = Guard.ObjectIsInstanceOf<IVideoFrame>(frame, nameof(frame));
            if (videoFrame.FrameFormat != VideoFrameFormat.BGR)
            {
                throw new ArgumentException($"Invalid frame format: {videoFrame.FrameFormat}", nameof(frame));
            }
            Guard.ArgumentNotNull(videoFrame.Buffer, nameof(videoFrame.Buffer));
            // Only a minimum is enforced: a 640x480 frame needs at least 640*480*3 = 921,600
            // bytes, and larger buffers with padding are accepted.
            if (videoFrame.Buffer.Length < videoFrame.Width * videoFrame.Height * InputVideoFrameBytesPerPixel)
            {
                throw new ArgumentException($"Invalid buffer size: {videoFrame.Buffer.Length} < {videoFrame.Width * videoFrame.Height * InputVideoFrameBytesPerPixel}");
            }

            if (m_lastFrameResolution.Width != videoFrame.Width || m_lastFrameResolution.Height != videoFrame.Height)
            {
                // The resolution is stored before the settings are extracted, so a failure in the
                // update still leaves the new size recorded and the resend is not retried on the
                // next frame.
                m_lastFrameResolution = new Resolution(videoFrame.Width, videoFrame.Height);
                // The Kiwi algorithm wants the config back whenever there's a change of resolution
                UpdateKiwiConfiguration(m_lastSettings.ExtractResolutionRelatedKiwiConfig(videoFrame.Width, videoFrame.Height));
            }

            // Fed before processing so the frame rate passed to the wrapper includes this frame.
            m_framerateHelper.Compute(frame.FrameTime);
            // The previous frame is disposed and its pin freed before the new frame replaces them;
            // the pinned handle stops the garbage collector from moving the new buffer until that
            // next replacement.
            m_previousFrame?.Dispose();
            m_pinnedMemory?.Free();
            m_previousFrame = videoFrame;
            m_pinnedMemory = GCHandle.Alloc(videoFrame.Buffer, GCHandleType.Pinned);

            try
            {
                // Only the first stride entry is passed, as BGR is a single-plane format.
                m_kiwiWrap.Process(videoFrame.Buffer, videoFrame.Width, videoFrame.Height, videoFrame.Stride[0], videoFrame.FrameTime, m_framerateHelper.FrameRate, true);
            }
            catch (Exception ex)
            {
                // The error detail lists every setting for the current resolution, one "name:
                // value" per line, or "null" when no settings were loaded.
                var errorMessage = m_lastSettings != null ? m_lastSettings.ExtractKiwiConfig(m_lastFrameResolution.Width, m_lastFrameResolution.Height).Select(x => $"{x.Key}: {x.Value}").StringJoin("\n") : "null";
                m_logger.Error?.Trace(ex, $"Exception while processing a picture (FrameTime: {frame.FrameTime})")
                    .WithDetailedMessage(errorMessage);
                throw new MediaProcessorCoreException($"Exception while processing a picture (FrameTime: {frame.FrameTime})", ex);
            }

            //-- 
            // compute output
            //--
            VideoFrame outputVideoFrame = null;
            var outputWidth = 0;
            var outputHeight = 0;
            var outputBytesPerPixel = 0;
            var outputDataSize = 0;

            // The four values start at zero, so any of them left unset by the wrapper fails the
            // checks below and no output frame is made.
            m_kiwiWrap.GetVisualizationSize(ref outputWidth, ref outputHeight, ref outputBytesPerPixel, ref outputDataSize);
            // Each dimension is limited to 1 to 4096 pixels.
            if (outputWidth > 0 && outputHeight > 0 && outputHeight <= 4096 && outputWidth <= 4096)
            {
                if (outputBytesPerPixel == 3 || outputBytesPerPixel == 4)
                {
                    // 0x100_0000 is 16,777,216 pixels, that is 4096*4096, times the bytes per
                    // pixel; a 1920x1080 output at 3 bytes needs 6,220,800 bytes and passes.
                    if (outputDataSize > 0 && outputDataSize <= 0x100_0000 * outputBytesPerPixel)
                    {
                        //OK, we have valid results from the visualization

                        //--
                        // Get a memory buffer
                        var outputBuffer = m_bufferPool.GetBuffer(outputDataSize, nameof(PrivacyProtectorCore));

                        //--
                        // ask algorithm for visualization results and set buffer properties
                        m_kiwiWrap.GetVisualization(outputBuffer.Data, outputBuffer.AllocatedSize);

                        outputBuffer.DataSize = outputDataSize;
                        outputBuffer.DataOffset = 0;
                        outputBuffer.FrameTime = videoFrame.FrameTime;

                        //--
                        // build output frame
                        outputVideoFrame = new VideoFrame(VideoFrameFormatHelper.BGRFormatFromBytesPerPixel(outputBytesPerPixel),
                                                         videoFrame.FrameTime,
                                                         outputHeight,
                                                         outputWidth,
                                                         outputWidth * outputBytesPerPixel,
                                                         outputBuffer);
                    }
                    else
                    {
                        m_logger.TraceWarning($"The output datasize is invalid.");
                    }
                }
                else
                {
                    m_logger.TraceWarning($"The output bytes per pixel value is invalid.");
                }
            }
            else
            {
                m_logger.TraceWarning($"The output resolution is invalid.");
            }

            // No events are produced, so the result always carries an empty list; when a check
            // above fails, its frame is null.
            var events = new List<MediaEvent>();

            //--
            // return output
            return new ProcessingResult(outputVideoFrame, events);
        }

        protected override void UpdateConfigImpl(MediaProcessorConfiguration configuration)
        {
            // A null configuration or a null SpecificConfig falls back to default settings instead
            // of failing.
            var specificConfig = configuration?.SpecificConfig;
            m_lastSettings = specificConfig != null ? PrivacyProtectionSettings.Deserialize(specificConfig) : new PrivacyProtectionSettings();
            // The flattened settings use the last seen frame size, or 640x480 before the first
            // frame.
            UpdateKiwiConfiguration(m_lastSettings.ExtractKiwiConfig(m_lastFrameResolution.Width, m_lastFrameResolution.Height));
        }

        [HandleProcessCorruptedStateExceptions]
        private void UpdateKiwiConfiguration(IList<KeyValuePair<String, Object>> settings)
        {
            try
            {
                foreach (var setting in settings)
                {
                    var settingName = setting.Key;
                    var settingValue = setting.Value;
                    // A setting is sent when its name is not yet cached or when the cached object
                    // and the new one compare unequal under the != operator on Object.
                    if (!m_currentSettings.ContainsKey(settingName) || m_currentSettings[settingName] != settingValue)
                    {
                        // Only String, Double and Int32 values are accepted; any other type throws
                        // InvalidCastException, and a null value fails at GetType; both are
                        // wrapped by the catch below.
                        if (settingValue is String)
                        {
                            m_kiwiWrap.SetSetting(settingName, (String)settingValue);
                        }
                        else if (settingValue is Double)
                        {
                            m_kiwiWrap.SetSetting(settingName, (Double)settingValue);
                        }
                        else if (settingValue is Int32)
                        {
                            m_kiwiWrap.SetSetting(settingName, (Int32)settingValue);
                        }
                        else
                        {
                            throw new InvalidCastException($"Cannot cast type {settingValue.GetType()} to a suitable Kiwi configuration type");
                        }

                        // The cache is written only after SetSetting returns, so a setting that
                        // fails is sent again on the next update; settings sent earlier in the
                        // batch stay applied.
                        m_currentSettings[settingName] = settingValue;
                    }
                }
            }
            catch (Exception ex)
            {
                // The detailed message lists the whole batch, not just the setting that failed.
                m_logger.Error?.Trace(new TraceEntry(ex, "Exception while updating the config")
                {
                    DetailedMessage = settings.Select(kvp => $"{kvp.Key}={kvp.Value}").StringJoin(Environment.NewLine)
                });
                throw new MediaProcessorCoreException("Exception while updating the config", ex);
            }
        }

        [HandleProcessCorruptedStateExceptions]
        protected override void OnDispose()
        {
            // Wrapper disposal errors are logged rather than thrown so the frame, the pin, the
            // buffer pool and the logger are still released afterwards.
            base.OnDispose();

            try
            {
                m_kiwiWrap.Dispose();
            }
            catch (Exception ex)
            {
                m_logger.Error?.Trace(ex, "Exception during dispose");
            }

            m_previousFrame?.Dispose();
            m_previousFrame = null;
            m_pinnedMemory?.Free();
            m_pinnedMemory = null;

            m_bufferPool.Dispose();
            m_logger.Dispose();
        }

        private void KiwiLog(String level, String message)
        {
            // FINE and FINER go to Debug and INFO to Info; every other level, known or not, is
            // logged as a warning with the level name prefixed.
            switch (level)
            {
                case "FINE":
                case "FINER":
                    m_logger.Debug?.Trace(message);
                    break;
                case "INFO":
                    m_logger.Info?.Trace(message);
                    break;
                default:
                    m_logger.Warning?.Trace($"Level={level}: {message}");
                    break;
            }
        }

        /// <summary>
        /// This method only exists for testing purposes when AVP debug mode is on. It will schedule an access violation once when this
        /// module class is called after [callId] calls to ProcessFrameImpl.
        /// </summary>
        [Conditional("DEBUG")]
        [DebugMethod(DisplayName = "Privacy Protection Access Violate", IsHidden = true)]
        public void ScheduleAccessViolation(Int32 callId)
        {
            // Conditional("DEBUG") removes calls to this method from builds that do not define
            // DEBUG.
            m_kiwiWrap.ScheduleAccessViolation(callId);
        }

        #region InitialFrameRateHelper

        /// <summary>
        /// Reports 30 frames per second until more than one second of frame time has passed since
        /// the first frame, then settles once on a measured rate. For frames every 40 ms, the 27th
        /// frame lands at 1.04 s, giving 27 / 1.04 ≈ 25.96; the first frame is counted, so the
        /// value sits slightly above the spacing rate of 25.
        /// </summary>
        private class InitialFrameRateHelper
        {
            private DateTime m_firstFrameTime = DateTime.MinValue;
            private int m_frameCount = 0;
            private bool m_isInitialFrameRateCorrected = false;

            public double FrameRate { get; private set; } = 30;

            public void Compute(DateTime frameTime)
            {
                if (!m_isInitialFrameRateCorrected)
                {
                    m_frameCount++;

                    // DateTime.MinValue marks that no first frame has been recorded yet.
                    if (m_firstFrameTime == DateTime.MinValue)
                    {
                        m_firstFrameTime = frameTime;
                    }
                    else if (frameTime - m_firstFrameTime > TimeSpan.FromSeconds(1))
                    {
                        FrameRate = m_frameCount / (frameTime - m_firstFrameTime).TotalSeconds;
                        m_isInitialFrameRateCorrected = true;
                    }
                }
            }
        }

        #endregion

        #region ProcessingResult

        private class ProcessingResult : IProcessingResult
        {
            /// <summary>
            /// FrameWasUsed is true even when Frame is null because the output checks failed.
            /// </summary>
            public bool FrameWasUsed => true;
            public IMediaFrame Frame { get; }
            public IReadOnlyList<MediaEvent> Events { get; }

            public ProcessingResult(IMediaFrame frameResult, IReadOnlyList<MediaEvent> listEvents = null)
            {
                Frame = frameResult;
                // A null event list is replaced by an empty one so callers can enumerate Events
                // without a null check.
                Events = listEvents ?? new List<MediaEvent>();
            }
        }

        #endregion
    }
}
