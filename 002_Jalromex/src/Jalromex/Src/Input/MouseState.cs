/*
 * A mouse snapshot: position, which of three buttons are down, and whether the wheel moved down or
 * up.
 */
namespace Jalromex.Input
{
    public struct MouseState
    {
        public int X;
        public int Y;

        public bool LButtonDown;
        public bool MButtonDown;
        public bool RButtonDown;

        public bool WheelDown;
        public bool WheelUp;
    }
}
