/*
 * Dialog class with only an empty no-argument constructor and no state.
 */
using Jalromex;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace ProcGenGame
{
    class GameMessageDialog
    {
        public GameMessageDialog()
        {
        }
    }
}
