/*
 * Tracks mouse position and button state between frames. Update copies the current slice into the
 * previous one and then polls SDL for the position and the three buttons, so the JustPressed and
 * JustReleased properties compare the two latest Update calls. Wheel notches come from SDL
 * button-down events rather than polling. They set flags that stay up until WheelUp or WheelDown
 * reads and clears them. Update should run once per frame, before the properties are read.
 */
using SdlDotNet.Input;
using SdlDotNet.Core;


namespace Jalromex.Input
{
    /// <summary>
    /// Records the current state of the mouse
    /// </summary>
    public class MouseStateRecorder
    {
        public MouseStateSlice GetState()
        {
            return mState;
        }

        MouseStateSlice mState;

        /// <summary>
        /// Polls once and copies the result into Previous, so a button already held at start does
        /// not count as just pressed. The wheel flags start cleared.
        /// </summary>
        public
        MouseStateRecorder()
        {
            UpdateCurrentState();
            mState.Current.WheelDown = false;
            mState.Current.WheelUp = false;
            mState.Previous = mState.Current;

            // Only the down event matters for the wheel, since SDL reports wheel notches as button
            // presses.
            Events.MouseButtonDown += MouseButtonDown;
            Events.MouseButtonUp += MouseButtonUp;
        }

        void UpdateCurrentState()
        {
            // Polls the position and buttons only; the wheel flags are left as they are.
            mState.Current.X = Mouse.MousePosition.X;
            mState.Current.Y = Mouse.MousePosition.Y;
            mState.Current.LButtonDown = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
            mState.Current.MButtonDown = Mouse.IsButtonPressed(MouseButton.MiddleButton);
            mState.Current.RButtonDown = Mouse.IsButtonPressed(MouseButton.SecondaryButton);
        }

        void MouseButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (args.ButtonPressed)
            {
                if (args.Button == MouseButton.WheelDown)
                {
                    mState.Current.WheelDown = true;
                }
                else if (args.Button == MouseButton.WheelUp)
                {
                    mState.Current.WheelUp = true;
                }
            }
        }

        void MouseButtonUp(object sender, MouseButtonEventArgs args)
        {
        }

        public void
        Update()
        {
            // Previous must be copied before polling; otherwise both slices would match and no
            // press or release could be seen.
            mState.Previous = mState.Current;
            UpdateCurrentState();
        }

        public int X
        {
            get
            {
                return mState.Current.X;
            }
            // Overrides the position until the next Update polls again; Movement and Position see
            // the new value.
            set
            {
                mState.Current.X = value;
            }
        }
        public int Y
        {
            get
            {
                return mState.Current.Y;
            }
            set
            {
                mState.Current.Y = value;
            }
        }

        public int XPrev
        {
            get
            {
                return mState.Previous.X;
            }
        }
        public int YPrev
        {
            get
            {
                return mState.Previous.Y;
            }
        }

        /// <summary>
        /// Same value as XPrev.
        /// </summary>
        public int PrevX
        {
            get
            {
                return mState.Previous.X;
            }
        }
        public int PrevY
        {
            get
            {
                return mState.Previous.Y;
            }
        }

        public bool LButtonHeld
        {
            get
            {
                return mState.Current.LButtonDown;
            }
        }
        public bool MButtonHeld
        {
            get
            {
                return mState.Current.MButtonDown;
            }
        }
        public bool RButtonHeld
        {
            get
            {
                return mState.Current.RButtonDown;
            }
        }

        public bool LButtonJustPressed
        {
            get
            {
                // True for exactly one Update cycle: up in the previous poll and down in this one.
                return mState.Current.LButtonDown && mState.Previous.LButtonDown == false;
            }
        }
        public bool MButtonJustPressed
        {
            get
            {
                return mState.Current.MButtonDown && mState.Previous.MButtonDown == false;
            }
        }
        public bool RButtonJustPressed
        {
            get
            {
                return mState.Current.RButtonDown && mState.Previous.RButtonDown == false;
            }
        }

        public bool LButtonJustReleased
        {
            get
            {
                // The reverse case: down in the previous poll and up now.
                return mState.Previous.LButtonDown && mState.Current.LButtonDown == false;
            }
        }
        public bool MButtonJustReleased
        {
            get
            {
                return mState.Previous.MButtonDown && mState.Current.MButtonDown == false;
            }
        }
        public bool RButtonJustReleased
        {
            get
            {
                return mState.Previous.RButtonDown && mState.Current.RButtonDown == false;
            }
        }


        public bool WheelUp
        {
            get
            {
                // Reading clears the flag, so the first reader after a notch gets true and later
                // readers get false. Several notches before one read count as one.
                if (mState.Current.WheelUp)
                {
                    mState.Current.WheelUp = false;
                    return true;
                }
                else
                    return false;
            }
        }
        public bool WheelDown
        {
            get
            {
                if (mState.Current.WheelDown)
                {
                    mState.Current.WheelDown = false;
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// UI.Update compares this value before and after a window's HandleInput. A window that
        /// changes it while the middle button is held is treated as having taken the drag.
        /// </summary>
        public Jalromex.Maths.Vector2i Position
        {
            get    
            {
                return new Jalromex.Maths.Vector2i(X, Y);
            }
            set
            {
                X = value.X;
                Y = value.Y;
            }
        }

        public Jalromex.Maths.Vector2i Movement
        {
            get
            {
                // Worked example: X 105 and XPrev 100 give a movement of 5 across. Setting X
                // between polls changes the result.
                return new Jalromex.Maths.Vector2i(X - XPrev, Y - YPrev);
            }
        }

        /// <summary>
        /// Calling this function will make it look, to MouseStateRecorder, as if all
        /// buttons have been released.
        /// Useful when disabling UI.
        /// </summary>
        public void 
        FlushButtonData()
        {
            // With both slices cleared, nothing reads as held or just released. If a button is
            // still physically down at the next Update, Previous is false and Current is true, so
            // it reads as just pressed again.
            mState.Previous.LButtonDown = false;
            mState.Previous.MButtonDown = false;
            mState.Previous.RButtonDown = false;
            mState.Previous.WheelDown = false;
            mState.Previous.WheelUp = false;

            mState.Current.LButtonDown = false;
            mState.Current.MButtonDown = false;
            mState.Current.RButtonDown = false;
            mState.Current.WheelDown = false;
            mState.Current.WheelUp = false;
        }
    }
}
