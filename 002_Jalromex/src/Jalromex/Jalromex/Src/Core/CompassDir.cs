namespace Jalromex.Core
{
    /// <summary>
    /// Use when we're talking about 2D cardinal directions.
    /// Don't rely on values
    /// </summary>
    public enum CompassDir
    {
        /// <summary>
        /// NONE is -1, so a default-initialised value is North, not NONE.
        /// </summary>
        NONE = -1,

        North,      // clockwise from north
        East,
        South,
        West,
    }
}
