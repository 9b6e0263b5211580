namespace Jalromex.UI
{
  /// <summary>
  /// Base of the init data for building a window.
  /// </summary>
  public class WindowInitData : WidgetInitData
  {
  }
}
