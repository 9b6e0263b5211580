namespace Jalromex.World
{
    public enum TriggerActionType
    {
        None,
        Activate,
        Deactivate,
        ToggleActiveState
    }
}
