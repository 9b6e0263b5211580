using System.Drawing;

using Jalromex.Editors;

namespace Jalromex.UI
{
/// <summary>
/// The TileSizeDialog for the size of a layer, in tiles
/// </summary>
public class LayerPropertiesDialog : TileSizeDialog
{
    public LayerPropertiesDialog( UI ui, Widget parent, Rectangle rect )
        : base( ui, parent, rect )
    {
    }

    protected override string TitleFormat { get { return "Size in tiles of layer {0}"; } }

    protected override MapEditor.MapEditorMessages ResultMessage { get { return MapEditor.MapEditorMessages.LayerSizeEdit; } }
}
}
