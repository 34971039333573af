/*
 * Wraps an IBuffer as a single-plane video frame, exposing the buffer's data array directly and
 * releasing the buffer when the frame is disposed.
 */
using System;
using Lantedor.Memory;
using Lantedor.Sentinel.Common.Config.Enumerations;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    internal class VideoFrame : Disposable, IVideoFrame
    {
        private readonly IBuffer m_buffer;

        public Guid MediaType => StreamingType.Video;
        /// <summary>
        /// One plane starting at offset 0, with a new array returned on each access.
        /// </summary>
        public int[] PlaneOffset => new int[1];
        public VideoFrameFormat FrameFormat { get; }
        public DateTime FrameTime { get; }
        public int Height { get; }
        public int Width { get; }
        public byte[] Buffer { get; }
        public int[] Stride { get; }

        public VideoFrame(VideoFrameFormat frameFormat, DateTime frameTime, int height, int width, int stride,
            IBuffer buffer)
        {
            m_buffer = buffer;

            FrameFormat = frameFormat;
            FrameTime = frameTime;
            Height = height;
            Width = width;
            Stride = new []{stride};

            // Buffer refers to the data array read from the IBuffer at construction.
            Buffer = m_buffer.Data;
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            m_buffer.Release();
        }
    }
}
