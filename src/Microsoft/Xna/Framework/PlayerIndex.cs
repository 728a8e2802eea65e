using BlockEngine;
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Identifies a controller.
    /// </summary>
    public enum PlayerIndex
    {
        /// <summary>
        /// First controller.
        /// </summary>
        One = 0,
        /// <summary>
        /// Second controller.
        /// </summary>
        Two = 1,
        /// <summary>
        /// Third controller.
        /// </summary>
        Three = 2,
        /// <summary>
        /// Fourth controller.
        /// </summary>
        Four = 3
    }
}
