/*
 * A tree element that grows as a defensive leaf and is drawn as a missile pointing back along its
 * own angle.
 */
using System;

using Jalromex.Maths;

namespace ProcGenGame
{
    class TreeDefenseLeaf : TreeElement
    {
        public TreeDefenseLeaf(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
            : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
        {
            SetHinge(0.9f + (float)(r.NextDouble() * 0.05f), 3.5f, 3f);
        }

        public override void Render(float scale)
        {
            float THRESHOLD_MIN = 0.17f;

            // Below scale 0.17 both this drawing and the base rendering are skipped.
            if (scale < THRESHOLD_MIN)
            {
                return;
            }

            // Growth fraction, reaching 1 as the leaf reaches its target length; it is passed
            // along with 1 - perc.
            float perc = CurrentLength / mTargetLength;

            Missile.DrawMissile(mTree.Asteroid.Attribs, perc, Start, mTree.Asteroid.Owner, 0.0f, 1f - perc, 1f, CurrentAngle + (float)Math.PI);

            base.Render(scale);
        }
    }
}
