/*
 * Pairs two MouseState snapshots so callers can read position, held buttons, and press or release
 * edges from one value. The caller fills Previous and Current. Every edge property compares the
 * same button in both snapshots, while the held, wheel and position properties read Current only.
 */
namespace Jalromex.Input
{
    /// <summary>
    /// A snapshot of the mouse state at the current and previous frame
    /// </summary>
    public struct MouseStateSlice
    {
        public MouseState Previous;
        public MouseState Current;

        /// <summary>
        /// Because this is a struct, setting X or Y on a copy changes only that copy's Current.
        /// </summary>
        public int X
        {
            get
            {
                return Current.X;
            }
            set
            {
                Current.X = value;
            }
        }
        public int Y
        {
            get
            {
                return Current.Y;
            }

            set
            {
                Current.Y = value;
            }
        }
        /// <summary>
        /// XPrev and PrevX (and YPrev and PrevY) return the same value; subtracting them from X and
        /// Y gives the movement between the two snapshots.
        /// </summary>
        public int XPrev
        {
            get
            {
                return Previous.X;
            }
        }
        public int YPrev
        {
            get
            {
                return Previous.Y;
            }
        }
        public int PrevX
        {
            get
            {
                return Previous.X;
            }
        }
        public int PrevY
        {
            get
            {
                return Previous.Y;
            }
        }


        public bool LButtonHeld
        {
            get
            {
                return Current.LButtonDown;
            }
        }
        public bool MButtonHeld
        {
            get
            {
                return Current.MButtonDown;
            }
        }
        public bool RButtonHeld
        {
            get
            {
                return Current.RButtonDown;
            }
        }

        /// <summary>
        /// True only for the snapshot in which the button goes from up to down; a button held in
        /// both snapshots gives false.
        /// </summary>
        public bool LButtonJustPressed
        {
            get
            {
                return (Current.LButtonDown && !Previous.LButtonDown);
            }
        }

        public bool MButtonJustPressed
        {
            get
            {
                return (Current.MButtonDown && !Previous.MButtonDown);
            }
        }
        public bool RButtonJustPressed
        {
            get
            {
                return (Current.RButtonDown && !Previous.RButtonDown);
            }
        }

        /// <summary>
        /// Falling edge: down in Previous and up in Current.
        /// </summary>
        public bool LButtonJustReleased
        {
            get
            {
                return (Previous.LButtonDown && !Current.LButtonDown);
            }
        }

        public bool MButtonJustReleased
        {
            get
            {
                return (Previous.MButtonDown && !Current.MButtonDown);
            }
        }
        public bool RButtonJustReleased
        {
            get
            {
                return (Previous.RButtonDown && !Current.RButtonDown);
            }
        }

        /// <summary>
        /// The wheel flags come from Current alone, with no comparison against Previous.
        /// </summary>
        public bool WheelUp
        {
            get
            {
                return (Current.WheelUp);
            }
        }

        public bool WheelDown
        {
            get
            {
                return Current.WheelDown;
            }
        }
    }
}
