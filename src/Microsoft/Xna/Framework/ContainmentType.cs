using BlockEngine;
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Indicates the extent to which bounding volumes intersect or contain one another.
    /// </summary>
    public enum ContainmentType
    {
        /// <summary>
        /// Indicates that there is no overlap between two bounding volumes.
        /// </summary>
        Disjoint = 0,
        /// <summary>
        /// Indicates that one bounding volume completely contains another volume.
        /// </summary>
        Contains = 1,
        /// <summary>
        /// Indicates that bounding volumes partially overlap one another.
        /// </summary>
        Intersects = 2
    }
}
