namespace Jalromex.UI
{
  /// <summary>
  /// Base of the init data for building a widget.
  /// </summary>
  public class WidgetInitData
  {
  }
}
