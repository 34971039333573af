using System;

namespace Lantedor.Media.Processor.PrivacyProtector
{
    /// <summary>
    /// Exception for privacy protector core
    /// </summary>
    public sealed class MediaProcessorCoreException : Exception
    {
        /// <summary>Initialices a new instance of the <see cref="MediaProcessorCoreException"/> class with a given message and a given inner exception
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        public MediaProcessorCoreException(string message, Exception ex) : base(message, ex)
        {

        }
    }
}
