/*
 * Wraps one XInput gamepad slot and keeps the last two polled states, so callers can read sticks,
 * triggers and buttons either as levels or as press edges. Update must be called once per frame.
 * It moves the current state into the previous slot and then polls a new one, and every
 * JustPressed check compares those two snapshots. Every reading first checks Available and falls
 * back to a neutral value (zero, false, or in-dead-zone) when it is false. Stick values are
 * normalised without a dead zone, which is applied only through the separate InDeadZone checks.
 */
using SdlDotNet.Input;
using System.Xml.Serialization;
using Tao.OpenGl;

namespace Jalromex.Input
{
    /// <summary>
    /// Allows the usage of 360 controllers
    /// </summary>
    public class Controller360
    {

        private int mIndex = 0;
        private XInputDotNET.GamePad mPad = new XInputDotNET.GamePad();
        /// <summary>
        /// State from the Update before the latest one; ButtonJustPressed compares it with mPad.
        /// </summary>
        private XInputDotNET.GamePad mPadPrev = new XInputDotNET.GamePad();

        /// <summary>
        /// Union of the fourteen button masks used below: 0xF000 for the face buttons, 0x0300 for
        /// the shoulders, 0x00F0 for start, back and the stick clicks, and 0x000F for the D-pad.
        /// With ButtonJustPressed it is true only when something is down now and none of them was
        /// down on the previous poll.
        /// </summary>
        public const int BTN_ANY = 0xF3FF;


        float mDeadZone = 0.0f;
        /// <summary>
        /// Squared threshold in raw stick units, so the dead-zone checks need no square root. For
        /// DeadZone 0.5 it is 0.25 * 32767 * 32767, about 268.4 million, so a raw stick radius
        /// under roughly 16384 counts as inside.
        /// </summary>
        float mDeadZoneSq = 0.0f;
        public float DeadZone
        {
            get { return mDeadZone; }
            set
            {
                mDeadZone = value;
                mDeadZoneSq = mDeadZone * mDeadZone * 32767.0f * 32767.0f;
            }
        }

        public int PlayerIndex
        {
            get { return mIndex; }
            set {
                // Out-of-range values are clamped rather than rejected: 5 becomes 3 and -1 becomes
                // 0.
                mIndex = value;
                if (mIndex > 3)
                    mIndex = 3;
                if (mIndex < 0)
                    mIndex = 0;
            }
        }


        public Controller360(int playerIndex)
        {
            // DeadZone and PlayerIndex are set before polling because Update reads PlayerIndex.
            // The two Update calls fill both mPadPrev and mPad from the same moment, so a button
            // already down at construction does not show as just pressed on the first frame.
            DeadZone = 0.5f;
            PlayerIndex = playerIndex;
            Update();
            Update();
        }

        /// <summary>
        /// Check if the device is plugged in
        /// </summary>
        public bool Available
        {
            get { return (mPad != null); }
        }

        /// <summary>
        /// Update the controller stuff (should be called twice before trying to use the stick values)
        /// </summary>
        public void Update()
        {
            // The current state must become the previous one before the new poll overwrites mPad.
            // Calling Update more than once per frame can hide presses from the JustPressed
            // checks.
            mPadPrev = mPad;
            mPad = XInputDotNET.XInput.GetPadState(PlayerIndex);
        }

        #region ***** STICKS AND TRIGGERS *****//


        /// <summary>
        /// Are the sticks in the deadzone?
        /// </summary>
        public bool LeftStickInDeadZone
        {
            get { 
                if (!Available)
                    return true;

                // Circular dead zone on the raw X/Y pair; the comparison is strictly less-than, so
                // a stick exactly on the boundary counts as outside.
                return ((float)mPad.sThumbLX * (float)mPad.sThumbLX +
                    (float)mPad.sThumbLY * (float)mPad.sThumbLY < mDeadZoneSq);
            }
        }
        public bool RightStickInDeadZone
        {
            get
            {

                if (!Available)
                    return true;

                return ((float)mPad.sThumbRX * (float)mPad.sThumbRX +
                    (float)mPad.sThumbRY * (float)mPad.sThumbRY < mDeadZoneSq);
            }
        }



        public float LeftStickX
        {
            get {
                if (!Available)
                    return 0.0f;

                // Divides the raw signed value by 32767, giving about -1..1; the raw minimum
                // -32768 gives slightly below -1. No dead zone is applied here.
                float ret = (float)mPad.sThumbLX / 32767.0f;
                return ret;
            }
        }

        public float LeftStickY
        {
            get {
                if (!Available)
                    return 0.0f;


                float ret = (float)mPad.sThumbLY / 32767.0f;
                return ret;
            }
        }

        public float RightStickX
        {
            get {
                if (!Available)
                    return 0.0f;


                float ret = (float)mPad.sThumbRX / 32767.0f;
                return ret;
            }
        }

        public float RightStickY
        {
            get {
                if (!Available)
                    return 0.0f;


                float ret = (float)mPad.sThumbRY / 32767.0f;
                return ret;
            }
        }

       

        #endregion

        #region ***** BUTTONS *****//


        public bool ButtonHeld(int button)
        {
            if (!Available)
                return false;

            // True if any bit of the mask is set, so a mask combining several buttons means any of
            // them is held.
            return (((int)mPad.wButtons & button) != 0);
        }

        public bool ButtonJustPressed(int button)
        {
            if (!Available)
                return false;

            // Rising edge: a bit of the mask is set now and no bit of the mask was set on the
            // previous poll.
            return (((int)mPad.wButtons & button) != 0) && (((int)mPadPrev.wButtons & button) == 0);
        }

        public bool ButtonAJustPressed { get { return ButtonJustPressed(0x1000); } }
        public bool ButtonBJustPressed { get { return ButtonJustPressed(0x2000); } }
        public bool ButtonXJustPressed { get { return ButtonJustPressed(0x4000); } }
        public bool ButtonYJustPressed { get { return ButtonJustPressed(0x8000); } }
        public bool ButtonStartJustPressed { get { return ButtonJustPressed(0x0010); } }
        public bool ButtonBackJustPressed { get { return ButtonJustPressed(0x0020); } }
        public bool ButtonLeftShoulderJustPressed { get { return ButtonJustPressed(0x0100); } }
        public bool ButtonRightShoulderJustPressed { get { return ButtonJustPressed(0x0200); } }
        public bool ButtonLeftStickJustPressed { get { return ButtonJustPressed(0x0040); } }
        public bool ButtonRightStickJustPressed { get { return ButtonJustPressed(0x0080); } }
        public bool DPadUpJustPressed { get { return ButtonJustPressed(0x0001); } }
        public bool DPadDownJustPressed { get { return ButtonJustPressed(0x0002); } }
        public bool DPadLeftJustPressed { get { return ButtonJustPressed(0x0004); } }
        public bool DPadRightJustPressed { get { return ButtonJustPressed(0x0008); } }


        public bool ButtonAHeld { get { return ButtonHeld(0x1000); } }
        public bool ButtonBHeld { get { return ButtonHeld(0x2000); } }
        public bool ButtonXHeld { get { return ButtonHeld(0x4000); } }
        public bool ButtonYHeld { get { return ButtonHeld(0x8000); } }
        public bool ButtonStartHeld { get { return ButtonHeld(0x0010); } }
        public bool ButtonBackHeld { get { return ButtonHeld(0x0020); } }
        public bool ButtonLeftShoulderHeld { get { return ButtonHeld(0x0100); } }
        public bool ButtonRightShoulderHeld { get { return ButtonHeld(0x0200); } }
        public bool ButtonLeftStickHeld { get { return ButtonHeld(0x0040); } }
        public bool ButtonRightStickHeld { get { return ButtonHeld(0x0080); } }
        public bool DPadUp { get { return ButtonHeld(0x0001); } }
        public bool DPadDown { get { return ButtonHeld(0x0002); } }
        public bool DPadLeft { get { return ButtonHeld(0x0004); } }
        public bool DPadRight { get { return ButtonHeld(0x0008); } }

        #endregion


        public float LeftTrigger
        {
            get {
                if (!Available)
                    return 0.0f;


                // Raw trigger byte 0..255 scaled to 0..1, so 128 gives about 0.5.
                return (float)mPad.bLeftTrigger / 255.0f;
            }
        }

        public float RightTrigger
        {
            get {
                if (!Available)
                    return 0.0f;


                return (float)mPad.bRightTrigger / 255.0f;
            }
        }
    }
}
