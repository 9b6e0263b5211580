/*
 * Walks a tree of elements depth first from its base; the destroyer variant scatters coloured
 * particles along each element it reaches. TreeWalker records an element as visited after its
 * children and skips children already recorded, so an element shared by several parents is
 * processed once. TreeDestroyer emits an element's particles first, then calls the base walk,
 * which recurses through the overridden method.
 */
using System;
using System.Collections.Generic;

using Jalromex.Maths;

namespace ProcGenGame
{
    class TreeWalker
    {
        protected TreeElement mBaseElement;
        protected List<TreeElement> mVisitedElements = new List<TreeElement>();

        public TreeWalker(TreeElement baseElement)
        {
            mBaseElement = baseElement;
        }

        public void Walk()
        {
            ProcessElement(mBaseElement);
        }

        public virtual void ProcessElement(TreeElement element)
        {
            foreach (TreeElement e in element.Children)
            {
                if (mVisitedElements.Contains(e) == false)
                    ProcessElement(e);
            }
            mVisitedElements.Add(element);
        }
    }

    class TreeDestroyer : TreeWalker
    {
        ColonyGame mGame;
        int mOwner;

        public TreeDestroyer(TreeElement baseElement, int owner)
            : base(baseElement)
        {
            mGame = Game.Instance.ColonyGame;
            mOwner = owner;
        }

        public override void ProcessElement(TreeElement element)
        {
            Vector3f offset = element.End - element.Start;
            // About one particle per 2 units of length, rounded down: a 9-unit element gives 4,
            // and one shorter than 2 gives none.
            int numClusters = (int)(offset.Length / 2f);
            for (int c = 0; c < numClusters; c++)
            {
                Vector3f initialVelocity = new Vector3f(0, 0, 0);

                float minMax = 20f;
                // Each velocity component is random in [-10, 10).
                initialVelocity.X += minMax * (float)(Game.GameRandom.NextDouble() - 0.5f);
                initialVelocity.Y += minMax * (float)(Game.GameRandom.NextDouble() - 0.5f);

                Vector3f position = element.Start + offset*(float)Game.GameRandom.NextDouble();

                // Next(2, 5) picks shade 2, 3 or 4 for each of the two colours.
                mGame.Particle(ParticleType.Wing, position, initialVelocity,
                    ColonyGame.GetFactionColour(mOwner, Game.GameRandom.Next(2, 5)),
                    ColonyGame.GetFactionColour(mOwner, Game.GameRandom.Next(2, 5)));
             
            }

            base.ProcessElement(element);
        }
    }
}
