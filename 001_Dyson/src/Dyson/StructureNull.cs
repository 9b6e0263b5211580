/*
 * A structure whose growth is a seeded tree. The tree is rooted at the structure's polar position
 * on its parent asteroid: the asteroid's rotation plus an angle offset, at a set distance from its
 * centre. When the structure is destroyed while visible, a TreeDestroyer walks the tree from its
 * base.
 */
using System;
using Jalromex.Maths;

namespace Dyson
{
    class StructureNull : Structure
    {
        public StructureNull(Vector3f position, float angle, Asteroid parent, int owner, RootNode SurfaceNode)
            : base(position, angle, parent, owner, SurfaceNode)
        {

        }

        protected override void CreateGrowth()
        {
            Vector3f vector = mParentAsteroid.Position;
            // mPolarCoords.X is an angle added to the asteroid's current rotation, and
            // mPolarCoords.Y is the distance from the asteroid's centre.
            float angle = mParentAsteroid.Rotation + mPolarCoords.X;
            vector.X += (float)(Math.Cos(angle) * mPolarCoords.Y);
            vector.Y += (float)(Math.Sin(angle) * mPolarCoords.Y);
            mTree = new TreeSeeder( mSeed,angle,vector,MaxTotalAge,false,mParentAsteroid);
        }

        protected override void DestroyGrowth()
        {
            if (IsVisible())
            {
                TreeSeeder t = (TreeSeeder)Tree;
            
                TreeDestroyer destroy = new TreeDestroyer(t.Base, this.mParentAsteroid.Owner);
                destroy.Walk();
            }
        }

        float mSpawnTimer = Globals.Structures.SpawnTime1;
    }
}
