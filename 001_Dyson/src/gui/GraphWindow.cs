/*
 * Defines the event argument that a graph window sends to its handler: an integer result plus an
 * option flag, which is false unless given.
 */
using Jalromex.Core;

using Jalromex.UI;

namespace Dyson
{
    public class GraphWindowArgs : Jalromex.UI.UiEventArgs
    {
        public int Result;
        public bool Option;

        public GraphWindowArgs(int result)
        {
            Result = result;
        }

        public GraphWindowArgs(int result, bool option)
        {
            Result = result;
            Option = option;
        }
    }
}
