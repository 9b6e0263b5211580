/*
 * Declares a class with only an empty constructor and no state.
 */
namespace Dyson
{
    class HelpMode
    {
        public HelpMode()
        {
        }
    }
}
