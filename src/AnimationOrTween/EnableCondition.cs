namespace AnimationOrTween 
{
    /// <summary>
    /// Explicit values 0 to 2. Keep them fixed wherever they are stored or compared as numbers.
    /// </summary>
    public enum EnableCondition
    {
        /// <summary>
        /// Do nothing.
        /// </summary>
        DoNothing = 0,

        /// <summary>
        /// Enable the object then play the animation.
        /// </summary>
        EnableThenPlay = 1,

        /// <summary>
        /// Play the animation without enabling the object first.
        /// The object may not be visible if it's alpha is zero.
        /// </summary>
        IgnoreDisabledState = 2,
    }
}
