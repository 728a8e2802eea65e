using System.Linq;
using BlockEngine;
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Represents the method of continuity between keys of a Curve.
    /// </summary>
    public enum CurveContinuity
    {
        /// <summary>
        /// Interpolate the value.
        /// </summary>
        Smooth = 0,

        /// <summary>
        /// Move instantly from a value to the next value.
        /// </summary>
        Step = 1
    }
}
