/*
 * Adds a title and a tab width to widget init data, each a property that reads and writes its
 * field directly.
 */
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;

namespace Jalromex.UI
{
  /// <summary>
  /// Tab panel widget init data.
  /// </summary>
  public class TabPaneInitData : WidgetInitData
  {
    public int TabWidth
    {
      get { return mTabWidth; }
      set { mTabWidth = value; }
    }
    public string Title
    {
      get { return mTitle; }
      set { mTitle = value; }
    }
    private string mTitle = null;
    /// <summary>
    /// Title stays null until set; tab width starts at 64, and the setter accepts any int,
    /// including zero or negative.
    /// </summary>
    private int mTabWidth = 64;
  }
}
