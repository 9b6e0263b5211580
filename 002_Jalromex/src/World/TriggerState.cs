namespace Jalromex.World
{
    /// <summary>
    /// A default-initialised value of this type is None, the first value.
    /// </summary>
    public enum TriggerActionType
    {
        None,
        Activate,
        Deactivate,
        ToggleActiveState
    }

    /// <summary>
    /// A trigger placed on a GridLayer (layers only keep a list of them)
    /// </summary>
    public class Trigger
    {
    }
}
