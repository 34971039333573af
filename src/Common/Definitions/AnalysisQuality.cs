namespace Lantedor.VideoSurveillance.Common.Definitions
{
    /// <summary>
    /// How finely the picture is analysed: each step down halves the analysed width and height.
    /// </summary>
    public enum AnalysisQuality
    {
        /// <summary>
        /// A quarter of the frame's width and height
        /// </summary>
        Low,
        /// <summary>
        /// Half of the frame's width and height
        /// </summary>
        Medium,
        /// <summary>
        /// The frame's own width and height
        /// </summary>
        High,
    }
}
