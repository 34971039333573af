/*
 * Runs a subclass's frame processing and configuration updates one at a time by chaining each
 * piece of work onto a single task with ContinueWith. As a result, ProcessFrameImpl and
 * UpdateConfigImpl never overlap. A frame that arrives while another is still in flight gets an
 * immediate dropped-frame result instead of waiting. Disposal swaps the chain for null and waits
 * on it, after which every public method throws ObjectDisposedException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lantedor.VideoSurveillance.Interfaces.MediaProcessor;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    public abstract class SynchronousMediaProcessorCore : Disposable, IMediaProcessorCore
    {
        /// <summary>
        /// With a limit of 1, at most one frame is queued or running at a time. Configuration
        /// updates are not counted, so they can still be queued alongside that frame.
        /// </summary>
        private const int MaxNumFrameProcessing = 1;
        /// <summary>
        /// Caps the waits in Reset and disposal; once it elapses they return even if work is still
        /// running.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private static readonly IProcessingResult DroppedFrame = new DroppedFrameResult();

        private readonly object m_lock = new object();
        private Task m_lastTask = Task.FromResult(true);
        private int m_nbFramesProcessing;

        sealed class DroppedFrameResult : IProcessingResult
        {
            public bool FrameWasUsed => false;
            public IMediaFrame Frame => null;
            /// <summary>
            /// Each read returns a new empty list.
            /// </summary>
            public System.Collections.Generic.IReadOnlyList<MediaEvent> Events => new System.Collections.Generic.List<MediaEvent>();
        }

        /// <summary>
        /// Process the frame.
        /// Guaranteed to never be called twice at the same time.
        /// </summary>
        /// <param name="frame">Media frame.</param>
        /// <returns>IProcessingResult</returns>
        protected abstract IProcessingResult ProcessFrameImpl(IMediaFrame frame);

        /// <summary>Updates the media processor configuration.</summary>
        /// <param name="configuration">Configuration.</param>
        protected abstract void UpdateConfigImpl(MediaProcessorConfiguration configuration);

        public void Reset()
        {
            Task previousTask;
            lock (this.m_lock)
            {
                if (this.m_lastTask == null)
                {
                    throw new ObjectDisposedException(nameof(SynchronousMediaProcessorCore));
                }

                previousTask = this.m_lastTask;
            }
            // The wait happens outside the lock so other callers can keep queueing work meanwhile.
            previousTask.Wait(Timeout);
        }

        /// <summary>
        /// Process the frame.
        /// Guaranteed to never be called twice at the same time.
        /// </summary>
        /// <param name="frame">Media frame.</param>
        /// <returns>The processing result.</returns>
        public async Task<IProcessingResult> ProcessFrameAsync(IMediaFrame frame)
        {
            IProcessingResult result = null;
            lock (this.m_lock)
            {
                if (this.m_lastTask == null)
                {
                    throw new ObjectDisposedException(nameof(SynchronousMediaProcessorCore));
                }

                if (this.m_nbFramesProcessing >= MaxNumFrameProcessing)
                {
                    return DroppedFrame;
                }

                Interlocked.Increment(ref this.m_nbFramesProcessing);
                // The continuation ignores how the previous task ended, so a frame still runs
                // after an earlier one threw. The closure fills in result before this task
                // completes.
                this.m_lastTask = this.m_lastTask.ContinueWith(b => result = this.ProcessFrameImpl(frame));
            }
            try
            {
                await this.m_lastTask;
            }
            finally
            {
                // Decrementing in finally frees the slot even when ProcessFrameImpl throws; that
                // exception then reaches the caller through the await.
                Interlocked.Decrement(ref this.m_nbFramesProcessing);
            }

            return result;
        }

        public void UpdateConfig(MediaProcessorConfiguration configuration)
        {
            lock (this.m_lock)
            {
                if (this.m_lastTask == null)
                {
                    throw new ObjectDisposedException(nameof(SynchronousMediaProcessorCore));
                }

                // This is queued behind any pending frame, so the new configuration applies only
                // to frames submitted after this call.
                this.m_lastTask = this.m_lastTask.ContinueWith(t => { this.UpdateConfigImpl(configuration); });
            }
        }

        protected override void OnDispose()
        {
            // After the Exchange, later calls see null and throw. Only the task that was current
            // at that moment is awaited.
            Interlocked.Exchange(ref this.m_lastTask, null)?.Wait(Timeout);

            base.OnDispose();
        }
    }
}
