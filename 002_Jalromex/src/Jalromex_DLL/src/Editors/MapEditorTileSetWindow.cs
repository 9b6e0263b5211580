/*
 * Extends window init data with a tile set, held in one field that the property reads and writes
 * with no checks.
 */
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using Jalromex.UI;
using Jalromex.World;

namespace Jalromex.Editors
{
  public class MapEditorTileSetWindowInitData : Jalromex.UI.WindowInitData
  {
    private Jalromex.World.TileSet mTileSet;
    public Jalromex.World.TileSet TileSet
    {
      get { return mTileSet; }
      set { mTileSet = value; }
    }
  }
}
