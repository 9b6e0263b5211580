/*
 * Draws one blade of an asteroid's grass as part of a seedling's shape, using the tree element
 * base class for growth and the hinge. Type picks whether the body or the wing sprite is drawn,
 * and the grass object supplies the scale values each frame. Rendering is skipped at small zoom
 * levels and fades in over a short range of scale above that.
 */
using System;
using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using System.Windows.Forms;

namespace Dyson {
	class GrassLeaf : TreeElement {
		public enum Type {
			Body,
			Wing,
			Nose
		}

		private Attributes mAttribs;
		private Asteroid mAsteroid;
		private Grass mGrass;
		private Type mType;
		private int mOwner;

		/// <summary>
		/// The base gets no parent and a new Random; the hinge's first value is drawn from that
		/// Random in the range 0.9 to 0.95.
		/// </summary>
		public GrassLeaf(Grass grass, Type type, float initialAngle, float normalAngle, float targetLength, float targetThickness, float growthTime, Vector3f position, Attributes attribs, Asteroid asteroid, int owner) :
			base(null, new Random(), normalAngle, targetLength, targetThickness, growthTime, position) {
			mOwner = owner;
			mType = type;
			mGrass = grass;
			mAttribs = attribs;				
			mAsteroid = asteroid;

			SetHinge(0.9f + (float)(mRandom.NextDouble() * 0.05f), 3.5f, 3.0f);

			// The starting angle and the angle offset are set after SetHinge and before
			// ResetGrowthTime.
			mCurrentAngle = initialAngle;
			mAngleOffset = normalAngle;

			ResetGrowthTime();
		}

		public override void Render(float scale) {
			const float minscale = 0.25f;

			if (scale < minscale) return;			

			const float borderscale = 0.4f;
			float forwardscale = 1.0f;

			// Between scale 0.25 and 0.4, forwardscale ramps linearly from 0 to 1: at a scale of
			// 0.325, it is 0.5.
			if (scale < borderscale) {
				forwardscale = (scale - minscale) / (borderscale - minscale);
			} else {
				forwardscale = 1.0f;
			}

			switch (mType) {
				case Type.Body:
				// Nose has no case of its own, so it falls through here and is drawn as a body.
				default:
					float decreaseScale = mGrass.DecreasingScale;
					Agent.DrawSeedlingBody(mAttribs, decreaseScale,
						Start, mOwner, 0, 1 - decreaseScale, 1.0f, CurrentAngle + (float)Math.PI, forwardscale);
					break;
				case Type.Wing:
					// The wing uses the larger of the two grass scales, so it never shrinks below
					// the decreasing scale.
					float grassScale = Math.Max(mGrass.LeafScale, mGrass.DecreasingScale);
					Agent.DrawSeedlingWing(mAttribs, grassScale, Start, mOwner, 0, 1 - grassScale, 1.0f, CurrentAngle + (float)Math.PI, forwardscale);					
					break;
			}

			base.Render(scale);
		}
	}
}
