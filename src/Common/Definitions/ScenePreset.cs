namespace Lantedor.VideoSurveillance.Common.Definitions
{
    /// <summary>
    /// The kind of scene that the camera films.
    /// </summary>
    public enum ScenePreset
    {
        /// <summary>
        /// An indoor scene, whose illumination changes between a few states
        /// </summary>
        Indoor,
        /// <summary>
        /// An outdoor scene, whose contrast changes with the daylight
        /// </summary>
        Outdoor,
    }
}
