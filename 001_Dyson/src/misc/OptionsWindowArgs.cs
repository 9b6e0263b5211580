namespace Dyson
{
    public class OptionsWindowArgs : Jalromex.UI.UiEventArgs
    {
        public int Result;
        public bool Option;

        public OptionsWindowArgs(int result)
        {
            Result = result;
        }

        public OptionsWindowArgs(int result, bool option)
        {
            Result = result;
            Option = option;
        }
    }
}
