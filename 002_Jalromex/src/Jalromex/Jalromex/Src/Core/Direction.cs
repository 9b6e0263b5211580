namespace Jalromex.Core
{
    /// <summary>
    /// Use when we're talking about 2D coords and relationships.
    /// Don't rely on values
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// NONE is -1, so a default-initialised value is UP, not NONE.
        /// </summary>
        NONE = -1,

        UP,
        RIGHT,
        DOWN,
        LEFT
    }
}
