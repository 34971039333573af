namespace Lantedor.VideoSurveillance.Common.Definitions
{
    /// <summary>
    /// How the privacy protection hides the people in the picture.
    /// </summary>
    public enum PrivacyMethod
    {
        /// <summary>
        /// The people are blurred
        /// </summary>
        Blur,
        /// <summary>
        /// The people are pixelated
        /// </summary>
        Pixelate,
        /// <summary>
        /// The people are covered with the privacy color
        /// </summary>
        Colorize,
    }
}
