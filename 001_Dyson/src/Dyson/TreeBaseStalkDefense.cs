/*
 * A defence branch that acts as a tree's base stalk. When it finishes growing, it saves the next
 * duration as its own growth time and then runs the base branch handling.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;
namespace Dyson
{
    class TreeBaseStalkDefense : TreeBranchDefense
    {

        public TreeBaseStalkDefense( Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime,Vector3f position)
            : base(tree, r, angleOffset, targetLength, targetThickness, 5.0f, position)
        {

        }

        public override void OnFinishedGrowing( float nextDuration)
        {
            mGrowthTime = nextDuration;
            base.OnFinishedGrowing(nextDuration);            
        }
    }
}
