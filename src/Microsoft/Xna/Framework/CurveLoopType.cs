using BlockEngine;
namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Represents the behavior of a Curve at the start or end points, for use in defining how Curves handle
    /// input values that are outside of the defined range.
    /// </summary>
    public enum CurveLoopType
    {
        /// <summary>
        /// For Curve input outside the defined Curve range, output is a fixed value.
        /// </summary>
        Constant = 0,

        /// <summary>
        /// For Curve input outside the defined Curve range, the Curve repeats its curve.
        /// </summary>
        Cycle = 1,

        /// <summary>
        /// For Curve input outside the defined Curve range, values loop with a positive offset.
        /// </summary>
        CycleOffset = 2,

        /// <summary>
        /// For Curve input outside the defined Curve range, values oscillate between high and low.
        /// </summary>
        Oscillate = 3,

        /// <summary>
        /// For Curve input outside the defined Curve range, values reflect the slope at the 
        /// input point relative to constant.
        /// </summary>
        Linear = 4
    }
}
