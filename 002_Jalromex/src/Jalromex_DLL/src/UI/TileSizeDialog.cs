/*
 * Window init data carrying a layer index and a current tile width and height, each a property
 * without range checks.
 */
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Jalromex.World;

namespace Jalromex.UI
{
  public class TileSizeDialogInitData : WindowInitData
  {
    public int LayerIndex
    {
      get { return mLayerIndex; }
      set { mLayerIndex = value; }
    }
    public int CurrentWidth
    {
      get { return mCurrentWidth; }
      set { mCurrentWidth = value; }
    }
    public int CurrentHeight
    {
      get { return mCurrentHeight; }
      set { mCurrentHeight = value; }
    }
    /// <summary>
    /// All three start at -1 and keep it until their setter runs; the setters accept any int, so -1
    /// can also be set explicitly.
    /// </summary>
    private int mLayerIndex = -1;
    private int mCurrentWidth = -1;
    private int mCurrentHeight = -1;
  }
}
