/*
 * Holds an entity's three traits, energy, strength and speed, packed into one vector as X, Y and
 * Z. The getters read the components back, and both Set overloads replace the whole vector.
 */
using Jalromex.Maths;

namespace Dyson
{
    class Attributes
    {
        public Vector3f mData;

        public float Energy
        {
            get { return mData.X; }
        }
        public float Strength
        {
            get { return mData.Y; }
        }
        public float Speed
        {
            get { return mData.Z; }
        }

        public void Set(float en, float str, float spd)
        {
            mData = new Jalromex.Maths.Vector3f(en, str, spd);
        }

        public void Normalise()
        {
        }

        public void Set(Attributes from)
        {
            // Builds a new vector from the three values of the given attributes rather than
            // sharing its vector field.
            mData = new Jalromex.Maths.Vector3f(from.Energy, from.Strength, from.Speed);
        }

        public Attributes(float en, float str, float spd)
        {
            Set(en, str, spd);
        }
    }
}
