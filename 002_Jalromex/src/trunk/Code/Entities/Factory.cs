/*
 * Base for entity factories. A subclass builds an entity of a numeric type at a position in a grid
 * layer under a given id, and CreateEntity supplies that id from the factory's own counter.
 */
using System;
using Jalromex.World;


namespace Jalromex.Entities
{
    public abstract class EntityFactory
    {
        private Int32 mNextID = 0;

        protected DynamicCollision mDynamicCollision;

        public
        EntityFactory(DynamicCollision dc)
        {
            mDynamicCollision = dc;
        }

        public abstract Entity
        CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer);
        
        public Entity
        CreateEntity(int type, int x, int y, bool active, GridLayer layer)
        {
            return CreateEntitySetId(type, NextID, x, y, active, layer);
        }

        /// <summary>
        /// Each read increments first, so ids start at 1 and every read uses one up.
        /// </summary>
        protected Int32 
        NextID
        {
            get
            {
                mNextID++;
                return mNextID;
            }
        }

        /// <summary>
        /// Creates an array containing all of the possible entities.
        /// </summary>
        public abstract int[] GetEntitySet();
    }
}
