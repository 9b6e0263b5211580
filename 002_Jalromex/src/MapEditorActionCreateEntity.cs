/*
 * Undoable placement of an entity on a grid layer. The entity is built through Level.CreateEntity
 * on the first Do, and that same instance is removed by Undo and re-added by Redo.
 */
using Jalromex.World;

namespace Jalromex.Editors
{
    class MapEditorActionCreateEntity : MapEditorAction
    {
        int mType;
        int mX;
        int mY;
        bool mActive;
        int mLayer;

        Jalromex.Entities.Entity mCreatedEntity = null;

        public MapEditorActionCreateEntity(int type, int id, int x, int y, bool active, int layer, Level level)
            : base("Create Entity", level)
        {
            mType = type;
            mX = x;
            mY = y;
            mActive = active;
            mLayer = layer;
        }

        public override void Do()
        {
            // Creating only once means Redo re-adds the very object that Undo removed instead of
            // building a new one.
            if (mCreatedEntity == null)
            {
                mCreatedEntity = Level.CreateEntity(mType, mX, mY, mActive, Level.Grid.Layer(mLayer));
            }

            Level.Grid.Layer(mLayer).AddEntity(mCreatedEntity);
        }

        public override void Undo()
        {
            Level.Grid.Layer(mLayer).RemoveEntity(mCreatedEntity);
        }

        public override void Redo()
        {
            Do();
        }
    }
}
