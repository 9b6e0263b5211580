/*
 * A structure whose growth is a TreeSeeder planted at its surface spot and whose destruction
 * breaks that tree into particles.
 */
using System;
using Jalromex.Maths;

namespace ProcGenGame
{
    class StructureNull : Structure
    {
        float mSpawnTimer = Globals.Structures.SpawnTime1;

        public StructureNull(Vector3f position, float angle, Asteroid parent, RootNode SurfaceNode)
            : base(position, angle, parent, SurfaceNode)
        {
        }

        protected override void CreateGrowth()
        {
            Vector3f position = mParentAsteroid.Position;
            // The spot is kept in polar form relative to the asteroid: X is an angle added to its
            // rotation and Y a distance from its centre. Rotation 0.5, X 1.0 and Y 50 place the
            // tree 50 units out along angle 1.5.
            float angle = mParentAsteroid.Rotation + mPolarCoords.X;

            position.X += (float)(Math.Cos(angle) * mPolarCoords.Y);
            position.Y += (float)(Math.Sin(angle) * mPolarCoords.Y);

            mTree = new TreeSeeder(mSeed, angle, position, MaxTotalAge, false, mParentAsteroid);
        }

        protected override void DestroyGrowth()
        {
            // Particles are made only while visible; the walk starts at the seeder's base and uses
            // the asteroid owner's colours.
            if (IsVisible())
            {
                TreeSeeder seeder = (TreeSeeder)mTree;
                TreeDestroyer destroyer = new TreeDestroyer(seeder.Base, mParentAsteroid.Owner);
                destroyer.Walk();
            }
        }
    }
}
