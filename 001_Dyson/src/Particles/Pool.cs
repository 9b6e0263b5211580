/*
 * Holds a fixed number of entities, all created up front; nothing is created after construction.
 * Get moves one entity from the inactive list to the active list and activates it. Update returns
 * entities to the inactive list once they report themselves inactive.
 */
using Jalromex.Core;

namespace Dyson
{
    class Pool<Entity> where Entity : class, IGameEntity, new()
    {
        DeferredList<Entity> mActives = new DeferredList<Entity>();
        DeferredList<Entity> mInactives = new DeferredList<Entity>();

        public Pool(int size)
        {
            for (int i = 0; i < size; ++i)
            {
                mInactives.Add(new Entity());
            }
        }

        public Entity Get(Attributes a)
        {
            // Returns null when every entity is in use, so callers must handle a null result.
            if (mInactives.Count == 0)
            {
                return null;
            }

            Entity result = mInactives[0];
            mActives.Add(result);
            mInactives.Remove(result);
            result.Activate(a);

            return result;
        }

        public int NumActives
        {
            get { return mActives.Count; }
        }

        public void Update(float time)
        {
            for (int i = 0; i < mActives.Count; ++i)
            {
                // The entry is read again at index i after RemoveDeferred, so it must stay in
                // place until ProcessDeferred runs after the loop.
                mActives[i].Update(time);
                if (!mActives[i].Active)
                {
                    mActives.RemoveDeferred(mActives[i]);
                    mInactives.Add(mActives[i]);
                }
            }

            mActives.ProcessDeferred();
        }
    }
}
