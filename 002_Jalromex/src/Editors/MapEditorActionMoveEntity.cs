/*
 * Records the entity's current position and a target when the action is made; Do and Redo set the
 * target, Undo puts the recorded position back.
 */
using Jalromex.Entities;
using Jalromex.Maths;
using Jalromex.World;

namespace Jalromex.Editors
{
    /// <summary>
    /// A map editor action for moving an entity to another position.
    /// </summary>
    class MapEditorActionMoveEntity : MapEditorAction
    {
        Entity mEntity;
        Vector2f mOldPosition;
        Vector2f mNewPosition;

        public MapEditorActionMoveEntity(Entity entity, int x, int y, Level level)
            : base("Move entity", level)
        {
            mEntity = entity;
            // Read at construction, so the action must be made before the entity is moved.
            mOldPosition = entity.Position;
            mNewPosition = new Vector2f(x, y);
        }

        public override void Do()
        {
            mEntity.Position = mNewPosition;
        }

        public override void Undo()
        {
            mEntity.Position = mOldPosition;
        }

        public override void Redo()
        {
            Do();
        }
    }
}
