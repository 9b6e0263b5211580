using System.Collections.Generic;
using SdlDotNet.Input;

namespace Dyson
{
    /// <summary>
    /// Provides key values for game input
    /// </summary>
    class KeyConfig
    {
        // These are the commands that can be bound
        public enum Keys
        {
            /// <summary>
            /// Numbered pairs let an action bind two keys; Pan has one.
            /// </summary>
            Left1,
            Left2,
            Right1,
            Right2,
            Up1,
            Up2,
            Down1,
            Down2,
            ZoomIn1,
            ZoomIn2,
            ZoomOut1,
            ZoomOut2,
            Overlay1,
            Overlay2,
            Pan
        }

        // a map of commands -> key values
        static private Dictionary<Keys, Key> mKeyMap = new Dictionary<Keys, Key>();

        /// <summary>
        /// Create a binding between a command and a key
        /// </summary>
        /// <param name="command"></param>
        /// <param name="key"></param>
        static public void SetKey(Keys command, Key key)
        {
            // remove old setting for this command,
            // replacing with the new

            if (mKeyMap.ContainsKey(command))
            {
                // Dictionary.Add throws on an existing key, so the old binding is removed first.
                mKeyMap.Remove(command);
            }

            // Nothing stops two commands sharing one key.
            mKeyMap.Add(command, key);
        }

        /// <summary>
        /// Get the key value associated with the given command
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        static public Key GetKey(Keys command)
        {
            if (mKeyMap.ContainsKey(command))
            {
                return mKeyMap[command];
            }

            // Unbound commands throw, so Init must run before any lookup.
            throw new System.Exception("Key not mapped");
        }

        /// <summary>
        /// Initialise the default key configuration
        /// </summary>
        static public void Init()
        {
            // Movement

            SetKey(Keys.Left1, Key.LeftArrow);
            SetKey(Keys.Right1, Key.RightArrow);
            SetKey(Keys.Up1, Key.UpArrow);
            SetKey(Keys.Down1, Key.DownArrow);

            // Second slot per direction, so both arrows and WASD move.
            SetKey(Keys.Left2, Key.A);
            SetKey(Keys.Right2, Key.D);
            SetKey(Keys.Up2, Key.W);
            SetKey(Keys.Down2, Key.S);

            SetKey(Keys.ZoomIn1, Key.PageUp);
            SetKey(Keys.ZoomIn2, Key.R);

            SetKey(Keys.ZoomOut1, Key.PageDown);
            SetKey(Keys.ZoomOut2, Key.F);

            SetKey(Keys.Overlay1, Key.Tab);
            SetKey(Keys.Overlay2, Key.RightShift);

            SetKey(Keys.Pan, Key.Space);
        }
    }
}
