/*
 * Defines a tree leaf drawn as a seedling in the asteroid's attributes and owner colours. Its
 * growth progress, current length over target length, sets the seedling's size, and it fades in
 * with render scale.
 */
using System;
using Jalromex.Maths;
using Tao.OpenGl;

namespace Dyson
{
	internal class TreeLeaf : TreeElement
	{
		public TreeLeaf(Tree tree, Random r, float angleOffset, float targetLength, 
		                float targetThickness, float growthTime, Vector3f position) : 
		base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
		{
	        // Random spring props
        	SetHinge(0.9f + (float)(r.NextDouble()*0.05), 3.5f, 3.0f);
		}
		
        public override void Render(float scale)
		{
            const float minscale = 0.17f;
			const float maxscale = 0.25f;
			if(scale < minscale)
				return;
			float alpha;
			// Invisible below scale 0.17 and fully opaque from 0.25, linear between; for example,
			// scale 0.21 gives alpha 0.5.
			if(scale < maxscale)
				alpha = (scale - minscale)/(maxscale - minscale);
			else
				alpha = 1.0f;

			float x = CurrentLength / mTargetLength;
			Agent.DrawSeedling(mTree.Asteroid.Attribs, x, Start, mTree.Asteroid.Owner, 
			                   0.0f, 1.0f-x, 1.0f, CurrentAngle+ (float)Math.PI, alpha);
			
			base.Render (scale);
		}
		
		
	}
}
