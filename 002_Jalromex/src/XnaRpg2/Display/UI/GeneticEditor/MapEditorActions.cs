/*
 * Undoable editor actions, one adding a layer and one removing an entity from a layer. Each makes
 * its change in Do, reverses it in Undo and repeats Do for Redo.
 */
#region Using Statements
using Jalromex.World;
using Jalromex.Entities;
#endregion
namespace Jalromex.Editors
{
class MapEditorActionNewLayer : MapEditorAction
{
    int mLayerIndex;

    public MapEditorActionNewLayer( Level level )
        : base( "New Layer", level )
    {
    }

    public override void Do()
    {
        Level.Grid.AddNewLayer();
        // The new layer is taken to be the last one, so its index is recorded for Undo to delete;
        // Redo appends a fresh layer and records its index again.
        mLayerIndex = Level.Grid.NumLayers - 1;
    }

    public override void Undo()
    {
        Level.Grid.DeleteLayer( mLayerIndex );
    }

    public override void Redo()
    {
        Do();
    }
}

class MapEditorActionDeleteEntity : MapEditorAction
{
    /// <summary>
    /// The same entity object is kept, so Undo puts it back onto the layer it came from.
    /// </summary>
    Entity mEntityToDelete = null;
    int mLayer;

    public MapEditorActionDeleteEntity(Entity entityToDelete, int layer, Level level)
        : base("Delete Entity", level)
    {
        mEntityToDelete = entityToDelete;
        mLayer = layer;
    }

    public override void Do()
    {
        Level.Grid.Layer( mLayer ).RemoveEntity(mEntityToDelete);
    }

    public override void Undo()
    {
        Level.Grid.Layer( mLayer ).AddEntity(mEntityToDelete);
    }

    public override void Redo()
    {
        Do();
    }
}
}
