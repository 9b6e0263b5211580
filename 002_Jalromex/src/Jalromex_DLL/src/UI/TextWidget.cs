using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

namespace Jalromex.UI
{
  /// <summary>
  /// Init data for initializing a text widget.
  /// </summary>
  public class TextWidgetInitData : WidgetInitData
  {
    public bool FillWindow
    {
      get { return mFillWindow; }
      set { mFillWindow = value; }
    }
    /// <summary>
    /// Defaults to false when the caller never sets FillWindow.
    /// </summary>
    private bool mFillWindow = false;
  }
}
