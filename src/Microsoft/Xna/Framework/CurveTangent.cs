using System.Linq;
using BlockEngine;
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Represents tangent types for defining the shape of a Curve generated from a CurveKey.
    /// </summary>
    public enum CurveTangent
    {
        /// <summary>
        /// Flat tangent (horizontal to the curve when passing through the associated control point).
        /// </summary>
        Flat = 0,

        /// <summary>
        /// Linear tangent (each side of the control point will be in a straight line toward the control
        /// point from the neighboring control points).
        /// </summary>
        Linear = 1,

        /// <summary>
        /// Smooth tangent (slope of the curve will be defined by the differences between the previous and
        /// next control points).
        /// </summary>
        Smooth = 2
    }
}
