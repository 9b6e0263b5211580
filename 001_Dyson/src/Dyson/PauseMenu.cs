/*
 * Four empty UI message types for the pause-menu choices: resume, options, help and quit. Each
 * carries no data, so its class alone tells the receiver the choice.
 */
using Jalromex.UI;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    public class PauseMenuResume : UiEventArgs
    {
        public PauseMenuResume()
        {
        }
    }

    public class PauseMenuOptions : UiEventArgs
    {
        public PauseMenuOptions()
        {
        }
    }

    public class PauseMenuHelp : UiEventArgs
    {
        public PauseMenuHelp() { }
    }

    public class PauseMenuQuit : UiEventArgs
    {
        public PauseMenuQuit()
        {
        }
    }
}
