/*
 * Test processor that takes RGB24 video frames and runs each one through a GrayEdgeDetector into a
 * pooled buffer. It returns the result as a new RGB24 frame with one "FrameProcessed" event. The
 * base class runs ProcessFrameImpl and UpdateConfigImpl one at a time, so replacing m_edgeDetector
 * never races with a frame in progress. The detector's four flags come from the deserialized
 * configuration, or from fixed values when none is given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lantedor.Diagnostics.Logging;
using Lantedor.Media.Processor.PrivacyProtector.Test;
using Lantedor.Memory;
using Lantedor.Utils;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    public sealed class TestEdgeDetectionCore : SynchronousMediaProcessorCore
    {
        /// <summary>
        /// Processing result.
        /// </summary>
        private class ProcessingResult : IProcessingResult
        {
            public ProcessingResult(IMediaFrame frameResult, IReadOnlyList<MediaEvent> listEvents = null)
            {
                this.Frame = frameResult;
                // A null event list becomes an empty one, so Events is never null.
                this.Events = listEvents ?? new List<MediaEvent>();
            }

            public bool FrameWasUsed => true;

            public IMediaFrame Frame { get; }

            public IReadOnlyList<MediaEvent> Events { get; }
        }

        private readonly ILogger m_logger;

        private readonly MemoryBufferPool m_bufferPool = new MemoryBufferPool("PrivacyProtectorCore");

        /// <summary>
        /// This instance stays in use only if the constructor's configuration fails to deserialize,
        /// because UpdateConfigImpl then keeps the current detector.
        /// </summary>
        private GrayEdgeDetector m_edgeDetector = new GrayEdgeDetector(true, false, true, false);

        internal TestEdgeDetectionCore(MediaProcessorConfiguration configuration)
        {
            this.m_logger = GlobalLogManager.CreateInstanceLogger(this);
            // The update is chained on the base task, so it runs asynchronously but before any
            // frame submitted later.
            this.UpdateConfig(configuration);
        }

        protected override IProcessingResult ProcessFrameImpl(IMediaFrame frame)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();

            // Any other frame type or format throws, and the exception reaches the awaiting
            // caller.
            if (!(frame is IVideoFrame videoFrame) || videoFrame.FrameFormat != VideoFrameFormat.Rgb24)
            {
                throw new ArgumentException(@"Invalid frame format", nameof(frame));
            }

            // The output has three bytes per pixel with no row padding, matching the stride of
            // width * 3 given to the output frame.
            IBuffer bufferOut = this.m_bufferPool.GetBuffer(videoFrame.Width * videoFrame.Height * 3, "TestEdgeDetectionCore");
            bufferOut.FrameTime = frame.FrameTime;
            bufferOut.DataSize = videoFrame.Width * videoFrame.Height * 3;
            bufferOut.DataOffset = 0;

            this.m_edgeDetector.Detect(videoFrame.Buffer, videoFrame.Width, videoFrame.Height, bufferOut.Data);

            var outVideoFrame = new VideoFrame(VideoFrameFormat.Rgb24,
                videoFrame.FrameTime,
                videoFrame.Height,
                videoFrame.Width,
                videoFrame.Width * 3,
                bufferOut);

            // The input frame is disposed once the output frame is built; the output frame holds
            // the pooled buffer.
            frame.Dispose();

            var events = new List<MediaEvent> { new MediaEvent(videoFrame.FrameTime, 1, 0, "FrameProcessed") };

            this.m_logger.Performance?.Trace($"Processing {videoFrame.FrameTime.ToLogTime()} took {stopwatch.Elapsed.ToLogSpan()}");

            return new ProcessingResult(outVideoFrame, events);
        }

        protected override void UpdateConfigImpl(MediaProcessorConfiguration configuration)
        {
            if (string.IsNullOrEmpty(configuration.SpecificConfig))
            {
                // With no configuration, the first three flags are true and the last is false.
                m_edgeDetector = new GrayEdgeDetector(true, true, true, false);
                return;
            }

            try
            {
                var cfg = EdgeDetectionConfig.Deserialize(configuration.SpecificConfig);
                m_edgeDetector = new GrayEdgeDetector(cfg.R, cfg.G, cfg.B, cfg.Reverse);
            }
            catch (Exception e)
            {
                // On an invalid configuration the previous detector is kept and only a warning is
                // logged.
                this.m_logger.TraceWarning(e, "Failed to deserialize edge detector configuration");
            }
        }

        protected override void OnDispose()
        {
            // Base disposal runs first and waits up to its timeout for queued work before the pool
            // and logger are released.
            base.OnDispose();

            this.m_bufferPool.Dispose();
            this.m_logger.Dispose();
        }
    }
}
