/*
 * Carries which options window control was used, as one of the ResultCode constants, plus a
 * boolean Option. The single-argument constructor leaves Option false.
 */
namespace Dyson
{
    public class OptionsWindowArgs : Jalromex.UI.UiEventArgs
    {
        public const int ResultCode_Music = 0;
        public const int ResultCode_Done = 1;
        public const int ResultCode_AutoHide = 2;
        public const int ResultCode_FullScreen = 3;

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
