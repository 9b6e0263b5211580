using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.Maths;

namespace Jalromex.UI
{
    public enum AnchorH
    {
        Free,
        Fill,
        Left,
        Right,
        Centre,
    }

    public enum AnchorV
    {
        Free,
        Fill,
        Top,
        Bottom,
        Centre,
    }

    public enum MessageType
    {
        None,
        WindowDragStart,
        WindowDragEnd,
        Close,
        Hide,
        User,
        OnResize,
        OpenFile,
        SaveFile,
    }
}
