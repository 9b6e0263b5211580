/*
 * Runs one short-lived visual effect that is reused rather than recreated. Activate sets the
 * position, velocity, two colours, the per-type fade thresholds and the lifetime. Update moves the
 * particle each frame and clears Active once the lifetime runs out. Render hides or fades it
 * according to the view scale, then draws a sprite whose size and opacity follow the fraction of
 * life remaining. Every type reads the same fields, and the switch on mParticleType chooses both
 * motion and look.
 */
namespace Dyson
{
    class Particle : GameEntity
    {
        ParticleType mParticleType;

        float mScale = 1.0f;
        /// <summary>
        /// A set-only multiplier on the view scale passed to Render. Activate resets it to 1, so it
        /// must be set after each activation.
        /// </summary>
        public float Scale
        {
            set { mScale = value; }
        }

        Jalromex.Maths.Vector3f mVelocity = new Jalromex.Maths.Vector3f();

        /// <summary>
        /// Scale thresholds used by Render. Above mMinFadeRender the particle is hidden, and
        /// between mMinScaleRender and mMinFadeRender its alpha fades out. Below mMaxFadeRender it
        /// is hidden, and it fades in up to mMaxScaleRender.
        /// </summary>
        float mMinFadeRender;
        float mMinScaleRender;
        float mMaxScaleRender;
        float mMaxFadeRender;

        /// <summary>
        /// mLife counts down from mMaxLife, and their ratio drives size, alpha and colour.
        /// </summary>
        float mLife, mMaxLife;

        float mAngle, mAngleVel;

        Jalromex.Core.ColorF mColour = new Jalromex.Core.ColorF();
        /// <summary>
        /// The second colour: the end colour for Smoke and the colour of the second end of a Wing
        /// sprite.
        /// </summary>
        Jalromex.Core.ColorF mColour2 = new Jalromex.Core.ColorF();

        public Particle()
        {
            Active = false;
        }

        public void Activate(ParticleType p, Jalromex.Maths.Vector3f pos, Jalromex.Maths.Vector3f vel, Jalromex.Core.ColorF col, Jalromex.Core.ColorF col2)
        {
            mScale = 1.0f;
            mColour = col;
            mColour2 = col2;
            Position = pos;
            mVelocity = vel;
            Active = true;
            mParticleType = p;

            // Lifetimes are 3 to 6 seconds for Spot, 1 to 2 for Wing, 5 to 7 for Smoke, and 3 for
            // Warning, Circle and any other type. Warning and the default share one set of
            // thresholds; Circle, Spot, Wing and Smoke share another.
            switch (p)
            {
                case ParticleType.Warning:
                    mMinFadeRender = 0.5f;
                    mMinScaleRender = 0.2f;
                    mMaxScaleRender = 0.0f;
                    mMaxFadeRender = 0.0f;
                    mLife = mMaxLife = 3.0f;
                    break;
                case ParticleType.Circle:
                    mMinFadeRender = 20.0f;
                    mMinScaleRender = 20.0f;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mLife = mMaxLife = 3.0f;
                    break;
                case ParticleType.Spot:
                    mMinFadeRender = 20.0f;
                    mMinScaleRender = 20.0f;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mLife = mMaxLife = 3.0f + (float)Game.GameRandom.NextDouble() * 3.0f;
                    break;
                case ParticleType.Wing:
                    mMinFadeRender = 20.0f;
                    mMinScaleRender = 20.0f;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mLife = mMaxLife = 1.0f + (float)Game.GameRandom.NextDouble() * 1.0f;
                    // Wing gets a random starting angle and an angular velocity between -40 and 40
                    // per second.
                    mAngle = (float)(Game.GameRandom.NextDouble() * 2.0 * System.Math.PI);
                    mAngleVel = ((float)Game.GameRandom.NextDouble() - 0.5f) * 80.0f;
                    break;
                case ParticleType.Smoke:
                    mMinFadeRender = 20.0f;
                    mMinScaleRender = 20.0f;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mLife = mMaxLife = 5.0f + (float)(Game.GameRandom.NextDouble() * 2.0);
                    break;
                default:
                    mMinFadeRender = 0.5f;
                    mMinScaleRender = 0.2f;
                    mMaxScaleRender = 0.0f;
                    mMaxFadeRender = 0.0f;

                    mLife = mMaxLife = 3.0f;
                    break;
            }
        }

        public override void Update(float time)
        {
            // base.Update runs before the life check, so it still runs on the frame the particle
            // expires.
            base.Update(time);
            mLife -= time;

            // Once life drops below zero, the particle stops moving and marks itself inactive so
            // its owner can reuse it.
            if (mLife < 0.0f)
            {
                Active = false;
                return;
            }

            switch (mParticleType)
            {
                case ParticleType.Warning:
                default:
                    Position += mVelocity * time;
                    break;
                case ParticleType.Circle:
                    Position += mVelocity * time;
                    break;
                case ParticleType.Spot:
                    Position += (mVelocity * time);
                    // Damping is applied once per call and is not scaled by time, so the slowdown
                    // per second depends on the frame rate.
                    mVelocity *= 0.97f;
                    break;
                case ParticleType.Wing:
                    Position += (mVelocity * time);
                    mVelocity *= 0.97f;
                    mAngleVel *= 0.97f;
                    mAngle += mAngleVel * time;
                    break;
                case ParticleType.Smoke:
                    // Smoke damps its velocity before moving, while Spot and Wing move first and
                    // then damp.
                    mVelocity *= 0.97f;
                    Position += (mVelocity * time);
                    break;
            }
        }

        public override void Render(float scale)
        {
            // The thresholds are compared against the view scale multiplied by this particle's own
            // scale.
            scale *= mScale;

            float alpha = 1.0f;
            if (scale > mMinFadeRender)
            {
                return;
            }
            else if (scale > mMinScaleRender)
            {
                // When the two thresholds are equal, as for Circle with both at 20, this branch
                // cannot be reached, so range is never zero here. For Warning, a scale of 0.35
                // gives alpha 1 - 0.15 / 0.3 = 0.5.
                float range = mMinFadeRender - mMinScaleRender;
                alpha = 1.0f - ((scale - mMinScaleRender) / range);
            }
            else if (scale < mMaxFadeRender)
            {
                return;
            }
            else if (scale < mMaxScaleRender)
            {
                // For Circle, Spot, Wing and Smoke, a scale of 0.35 gives alpha 0.15 / 0.3 = 0.5.
                // Warning has both lower thresholds at 0, so only negative scales are dropped.
                float range = mMaxScaleRender - mMaxFadeRender;
                alpha = (scale - mMaxFadeRender) / range;
            }

            base.Render(scale);

            switch (mParticleType)
            {
                case ParticleType.Warning:
                default:
                    {
                        // lifeFrac falls from 1 to 0 over the lifetime. The ring grows with the
                        // square of the elapsed fraction, so halfway gives 290 + 0.25 * 600 = 440,
                        // while alpha fades with lifeFrac.
                        float lifeFrac = mLife / mMaxLife;
                        float lifeAntiFrac = 1.0f - lifeFrac;

                        Game.DrawSprite(Game.TextureIndex.ThickRing, Position, 290.0f + lifeAntiFrac * lifeAntiFrac * 600.0f, 1.0f,
                            new Jalromex.Core.ColorF(mColour.R, mColour.G, mColour.B, mColour.A * alpha * lifeFrac));
                        break;
                    }
                case ParticleType.Circle:
                    {
                        float lifeFrac = mLife / mMaxLife;
                        float lifeAntiFrac = 1.0f - lifeFrac;

                        // Circle and Spot draw the same way: a filled circle growing from 0.5 to
                        // 20.5 at 80 percent opacity.
                        Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 0.5f + lifeAntiFrac * lifeAntiFrac * 20.0f, 1.0f,
                            new Jalromex.Core.ColorF(mColour.R, mColour.G, mColour.B, mColour.A * alpha * lifeFrac * 0.8f));
                        break;
                    }
                case ParticleType.Spot:
                    {
                        float lifeFrac = mLife / mMaxLife;
                        float lifeAntiFrac = 1.0f - lifeFrac;

                        Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 0.5f + lifeAntiFrac * lifeAntiFrac * 20.0f, 1.0f,
                            new Jalromex.Core.ColorF(mColour.R, mColour.G, mColour.B, mColour.A * alpha * lifeFrac * 0.8f));
                        break;
                    }
                case ParticleType.Smoke:
                    {
                        float lifeFrac = mLife / mMaxLife;
                        float lifeAntiFrac = 1.0f - lifeFrac;

                        // The colour blends from mColour at birth to mColour2 at death; alpha is
                        // set separately.
                        Jalromex.Core.ColorF interpolatedCol = mColour2 + (mColour - mColour2) * lifeFrac;
                        interpolatedCol.A = mColour.A * alpha * lifeFrac * 0.8f;

                        Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 7.0f + lifeAntiFrac * lifeAntiFrac * 30.0f, 1.0f,
                            interpolatedCol);
                        break;
                    }
                case ParticleType.Wing:
                    {
                        float lifeFrac = mLife / mMaxLife;

                        // Wing draws one sprite spanning two points on either side of Position,
                        // each end with its own colour. The offset is a vector built from mAngle
                        // and sized by mScale alone, not by the view scale.
                        Jalromex.Maths.Vector3f effective = new Jalromex.Maths.Vector3f(mAngle) * 5.0f * mScale;

                        Jalromex.Core.ColorF firstCol = new Jalromex.Core.ColorF(mColour.R, mColour.G, mColour.B, mColour.A * lifeFrac * alpha);
                        Jalromex.Core.ColorF secondCol = new Jalromex.Core.ColorF(mColour2.R, mColour2.G, mColour2.B, mColour2.A * lifeFrac * alpha);

                        Game.DrawSprite(Game.TextureIndex.Wing, Position + effective, Position - effective, firstCol, secondCol, 0.15f * mScale, 0.15f * mScale);
                        break;
                    }
            }
        }
    }
}
