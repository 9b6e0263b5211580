/*
 * Outcomes a title menu can report: quit, help, five play choices, options and version check.
 */
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.Input;
using Jalromex.UI;
using Jalromex.Filing;

namespace ProcGenGame
{
    internal enum TitleMenuResult
    {
        Nothing,
        Quit,
        ShowHelp,
        Play,
        Play2,
        Play3,
        Play4,
        Play5,
        Options,
        VersionCheck
    }
}
