using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;

internal class AngelTransformType
{
    public AngelTransformType()
    {
    }
}



#region Singleton.cs

/// <summary>
/// Singleton interface is used to for automation of unit tests
/// </summary>
internal interface ISingletonMonoBehaviour
{
    /// <summary>
    /// A read-only flag. Nothing in this interface sets it.
    /// </summary>
    bool isSingletonObject { get; }
}



#endregion

#region ComponentMeasureUnit.cs

/// <summary>
/// Specifies unit of measure for time calculation.
/// </summary>
public enum MeasureUnit
{
    /// <summary>
    /// Timer unit of measure is 1 tick
    /// </summary>
    Ticks,
    /// <summary>
    /// Timer unit of measure is 1 millisecond
    /// </summary>
    Milliseconds,
    /// <summary>
    /// Timer unit of measure is 1 second
    /// </summary>
    Seconds
}

#endregion
