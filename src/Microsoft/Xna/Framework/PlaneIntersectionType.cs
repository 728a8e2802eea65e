using BlockEngine;
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Defines how the a Plane intersects other geometric shapes.
    /// </summary>
    public enum PlaneIntersectionType
    {
        /// <summary>
        /// The plane in front of the shape.
        /// </summary>
        Front = 0,

        /// <summary>
        /// The plane is in the back of the shape.
        /// </summary>
        Back = 1,

        /// <summary>
        /// The plane intersects the shape.
        /// </summary>
        Intersecting = 2
    }
}
