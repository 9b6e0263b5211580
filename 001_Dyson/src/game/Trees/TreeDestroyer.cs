/*
 * Walks a tree and scatters wing particles along the length of each element, coloured from the
 * owner's faction palette, before handing each element on to the base walker.
 */
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    class TreeDestroyer : TreeWalker
    {
        #region Constructor

        public TreeDestroyer(TreeElement baseElement, int owner) : base(baseElement)
        {
            mGame = Game.Instance.ColonyGame;
            mOwner = owner;
        }

        #endregion

        #region Abstract method overrides

        public override void ProcessElement(TreeElement element)
        {
            Vector3f delta = element.End - element.Start;
            // Emits one particle per two units of element length, so an element shorter than 2
            // produces none.
            int count = (int)(delta.Length / 2f);
            for (int i = 0; i < count; ++i)
            {
                Vector3f velocity = new Vector3f(0f, 0f, 0f);
                float speed = 20f;
                // Each velocity component is random within plus or minus 10.
                velocity.X += (float)(Game.GameRandom.NextDouble() - 0.5) * speed;
                velocity.Y += (float)(Game.GameRandom.NextDouble() - 0.5) * speed;

                Vector3f root = element.Start + (delta * (float)Game.GameRandom.NextDouble());

                // Next(2, 5) picks faction colour indices 2 to 4 for the start and end colours.
                mGame.Particle(ParticleType.Wing, root, velocity,
                    ColonyGame.GetFactionColour(mOwner, Game.GameRandom.Next(2, 5)),
                    ColonyGame.GetFactionColour(mOwner, Game.GameRandom.Next(2, 5)));
            }

            base.ProcessElement(element);
        }

        #endregion

        #region Members

        private ColonyGame mGame;
        private int mOwner;

        #endregion
    }
}
