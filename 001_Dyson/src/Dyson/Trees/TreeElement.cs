/*
 * Draws a defense leaf as a missile that appears and grows with the zoom scale and with the
 * element's own growth.
 */
using System;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Core;

namespace Dyson
{
	class TreeDefenseLeaf : TreeElement
	{
		public TreeDefenseLeaf(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
			: base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
		{
			SetHinge(0.9f + (float)r.NextDouble() * 0.05f,
				3.5f,
				3);
		}

		public override void Render(float scale)
		{
			float renderswitch = 0.17f;
			// Below 0.17 nothing is drawn, not even the base render, since the return comes first.
			if (scale < renderswitch)
			{
				return;
			}

			float growswitch = 0.25f;
			float mMissileScale = 1;
			if (scale < growswitch)
				mMissileScale = (scale - renderswitch) / (growswitch - renderswitch);
			else
				mMissileScale = 1;

			float growthScale = CurrentLength / mTargetLength;
			// fake it using a missile render function
			Missile.DrawMissile(mTree.Asteroid.Attribs, growthScale, Start, mTree.Asteroid.Owner, 0, 1 - growthScale, 1, CurrentAngle + (float)Math.PI, mMissileScale);

			base.Render(scale);
		}
	}
}
