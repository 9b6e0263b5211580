/*
 * Models one grass stalk as a tree element with a hinge, with a leaf of the owner's grass on its
 * tip. When the root stalk finishes growing, it inserts a second "head" stalk between itself and
 * the leaf, so the stalk has two hinged segments. Render draws stalks only when zoomed out and
 * fades them as the scale rises.
 */
using System.Xml.Serialization;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization.Formatters.Binary;
using Jalromex.UI;
using Jalromex.Maths;
using Jalromex;
using System;
using Jalromex.Core;
using Jalromex.Input;

namespace Dyson
{
    /// <summary>
    /// A single stalk of grass
    /// </summary>
    class GrassStalk :TreeElement
    {
        int mOwner;
        public GrassStalk(Grass grass, float initialAngle, float normalAngle, float targetLength, float targetThickness, float growthTime, Vector3f position, Attributes attribs, Asteroid asteroid, int owner):
            
            base(null, new Random(),  normalAngle, targetLength, targetThickness, growthTime, position)
        {
            mOwner = owner;
            SetHinge(0.75f + (float)mRandom.NextDouble() * 0.1f, 0.5f, 4);
            mCurrentAngle = initialAngle;
            mAngleOffset = normalAngle;
            ResetGrowthTime();

            // Only a stalk built with a grass gets a leaf. The head built in OnFinishedGrowing
            // passes null and so starts bare.
            if (grass != null)
            {
                AddChild(new GrassLeaf(grass, GrassLeaf.Type.Body, initialAngle, 0, 30, 10, 20, End, attribs, asteroid, owner));
                AutoExpand = true;
            }

        }

        public override void OnFinishedGrowing(float duration)
        {
            // Only the root stalk restructures. The leaf in Children[0] moves to the new head
            // stalk at this stalk's End, and the head then becomes this stalk's only child.
            if (Depth == 0)
            {
                SetGrowthTime(duration);
                GrassStalk head = new GrassStalk(null, mCurrentAngle, 0, mCurrentLength, mCurrentThickness, mGrowthTime, End,null, null, mOwner);
                head.AddChild(Children[0]);
                Children.Clear();

                head.mCurrentThickness = CurrentThickness;
                // The head takes this stalk's current thickness and a zero thickness growth rate,
                // so it does not thicken further.
                head.mGrowthRateThickness = 0;

                AddChild(head);
                AutoExpand = false;
            }
        }

        public override void Render(float scale)
        {
            float minScale = 0.25f;
            float mediumScale = 0.4f;
            // Drawn only below scale 0.4. Opacity is 1 up to 0.25 and fades linearly to 0 at 0.4,
            // for example 0.325 gives 1 - 0.075/0.15 = 0.5.
            if (scale < mediumScale)
            {

                float opacity = 0;
                if (scale > minScale)
                {
                    opacity = 1 - (scale - minScale)/(mediumScale - minScale);
                }
                else
                {
                    opacity = 1;
                }
                Game.DrawLine(Start, End, new ColorF(0, 0, 0, opacity), CurrentThickness);
                base.Render(scale);
            }
        }
    }
}
