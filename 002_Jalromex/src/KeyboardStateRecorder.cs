/*
 * Tracks keyboard keys across two frames so callers can tell a held key from one pressed this
 * frame. Update polls SDL's keyboard state into one row of a two-row buffer and alternates rows on
 * each call, so the other row keeps the previous frame's snapshot.
 */
using SdlDotNet.Input;

namespace Jalromex.Input
{
    public class KeyboardStateRecorder
    {
        KeyboardState mCurrentKeyboardState;
        bool[,] mStates;
        int mCurrentState, mPreviousState;

        public KeyboardStateRecorder()
        {
            mCurrentKeyboardState = new KeyboardState(true);
            mStates = new bool[2, (int)Key.Last];
            mCurrentState = 0;
            mPreviousState = 1;
        }

        /// <summary>
        /// Clears both rows, so any key still held at the next Update reads as just pressed.
        /// </summary>
        public void FlushState()
        {
            for (int i = 0; i < (int)Key.Last; i++)
            {
                mStates[0, i] = false;
                mStates[1, i] = false;
            }
        }

        /*
         * This must be called once per frame
         */
        public void Update()
        {
            mCurrentKeyboardState.Update();
            // Swapping indices instead of copying rows leaves last frame's values intact for
            // KeyJustPressed.
            mCurrentState = (mCurrentState == 0) ? 1 : 0;
            mPreviousState = (mCurrentState == 0) ? 1 : 0;

            for (int i = 0; i < (int)Key.Last; i++)
            {
                mStates[mCurrentState, i] = mCurrentKeyboardState[(Key)i];
            }
        }

        public bool KeyHeld(Key key)
        {
            return mStates[mCurrentState, (int)key];
        }

        public bool KeyJustPressed(Key key)
        {
            // True only on the first Update in which the key reads down.
            return mStates[mCurrentState, (int)key] && !mStates[mPreviousState, (int)key];
        }
    }
}
