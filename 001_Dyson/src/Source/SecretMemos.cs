/*
 * Two small time-limited moving objects. `MemoTextAnim` holds a text label tied to an asteroid and
 * moves by its fixed velocity on each update. Its lifetime grows with its index, so later labels
 * outlast earlier ones. `GlowParticle` moves by a velocity that is rescaled by its own length
 * every update.
 */
using Jalromex.Drawing;
using Jalromex.Maths;
using Tao.OpenGl;
using Jalromex.UI;
using Jalromex.Core;

namespace Dyson
{
    class MemoTextAnim
    {
        public MemoTextAnim() { }
        public MemoTextAnim(string text, int index, float x, float y, Asteroid parent, Vector3f v)
        {
            mText = text;
            Ttl = 2000;
            mIndex = index;
            mPos = new Vector3f(x, y);
            mParentAsteroid = parent;
            // Each index adds 250 to the base 2000. Index 3, for example, lives 2750, and
            // `mMaxTtl` keeps that starting value.
            Ttl += mIndex * 250;
            mMaxTtl = Ttl;
            mVel = v;
        }

        public float Ttl;
        float mMaxTtl;
        public int mIndex;
        public Vector3f mPos;
        public string mText;
        public Asteroid mParentAsteroid;
        public Vector3f mVel;

        public void Update(int Time)
        {
            Ttl -= Time;
            // Position moves by the full velocity on every call, whatever `Time` is, so speed is
            // per update rather than per unit of time.
            mPos += mVel;
        }
    }

    class GlowParticle
    {
        public GlowParticle(Vector3f pos, Vector3f vel, int ttl)
        {
            mPos = pos;
            mVel = vel;
            mTtl = ttl;
        }

        public Vector3f mPos;
        Vector3f mVel;
        public int mTtl;

        public void Update(int time)
        {
            mTtl -= time;
            // Scaling by length × 1.2 turns speed L into 1.2 L². Speed 1 becomes 1.2 and then
            // 1.728, while speeds below about 0.83 shrink toward zero.
            mVel *= mVel.Length * 1.2f;
            mPos += mVel;
        }
    }
}
