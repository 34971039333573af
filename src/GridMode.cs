namespace Lantedor.Media.Processor.PrivacyProtector
{
    /// <summary>
    /// Each mode describes a way the grid can be changed
    /// </summary>
    public enum GridMode
    {
        /// <summary>
        /// The grid takes the whole surface
        /// </summary>
        Fixed,
        /// <summary>
        /// The grid has been squished to accomodate a perspective effect
        /// </summary>
        Perspective,
        /// <summary>
        /// The grid is not fixed: its cells are laid at random
        /// </summary>
        Random,
    }
}
