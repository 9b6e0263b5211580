/*
 * Short-lived visual effect of five kinds: warning ring, circle, spot, wing and smoke. A Particle
 * starts inactive and comes to life through Activate, which sets its kind, colours, velocity,
 * lifetime and the zoom band it shows in. Update moves it and deactivates it once its life runs
 * out. Render fades it in or out by zoom and draws it growing and fading with age. Activate sets
 * every field its kind uses, so the same object can be activated again after it expires.
 */
using System;

using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Helpers;

namespace ProcGenGame
{
    class Particle : GameEntity
    {

        ParticleType mParticleType;
        /// <summary>
        /// Zoom thresholds tested in Render: above mMinFadeRender or below mMaxFadeRender the
        /// particle is hidden, and between each fade/scale pair visibility ramps linearly.
        /// </summary>
        float mMinFadeRender;
        float mMinScaleRender;
        float mMaxScaleRender;
        float mMaxFadeRender;
        /// <summary>
        /// Remaining and initial lifetime; their ratio runs from 1 to 0 and drives size and alpha
        /// in Render.
        /// </summary>
        float mLife;
        float mMaxLife;

        // circles this scale
        float mScale;

        /// <summary>
        /// mColour is the first colour and mColour2 the second: smoke blends between them, and
        /// wings use one at each end.
        /// </summary>
        Vector3f mVelocity = new Vector3f();
        ColorF mColour = new ColorF();
        ColorF mColour2 = new ColorF();
        /// <summary>
        /// Activate resets this to 1, so it must be set after Activate to have an effect.
        /// </summary>
        public float Scale
        {
            set
            {
                mScale = value;
            }
        }

        /// <summary>
        /// Spin of wing particles; no other kind uses it.
        /// </summary>
        float mAngle = 0;
        float mAngleVel = 0;

        public Particle()
        {
            mScale = 1.0f;            
            Active = false;
        }
        public void Activate(ParticleType p, Vector3f pos, Vector3f vel, ColorF col, ColorF col2)
        {
            mScale = 1.0f;
            mColour = col;
            mColour2 = col2;
            Position = pos;
            mVelocity = vel;
            Active = true;
            mParticleType = p;
            switch (p)
            {
                case ParticleType.Warning:
                default:
                    // Warning particles show only at scale 0.5 and below, fading in from 0.5 down
                    // to 0.2. Their lower thresholds of 0 hide nothing at positive scale.
                    mMinFadeRender = 0.5f;
                    mMinScaleRender = 0.2f;
                    mMaxScaleRender = 0;
                    mMaxFadeRender = 0;
                    mMaxLife = mLife = 3.0f;
                    break;
                case ParticleType.Circle:
                    // Both upper thresholds are 20, so these kinds vanish above 20 with no
                    // fade-out; they are hidden below 0.2 and fade in from 0.2 to 0.5.
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mMaxLife = mLife = 3.0f;
                    break;
                case ParticleType.Spot:
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mMaxLife = mLife = 3.0f + (float)Game.GameRandom.NextDouble() * 3.0f;
                    break;
                case ParticleType.Wing:
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mMaxLife = mLife = 1.0f + (float)Game.GameRandom.NextDouble() * 1.0f;
                    mAngle = (float)(Game.GameRandom.NextDouble() * 2.0 * Math.PI);
                    // Spin starts between -40 and 40 radians per time unit.
                    mAngleVel = (float)(Game.GameRandom.NextDouble() - 0.5) * 4.0f * 20.0f;
                    break;
                case ParticleType.Smoke:
                    mMinFadeRender = 20;
                    mMinScaleRender = 20;
                    mMaxScaleRender = 0.5f;
                    mMaxFadeRender = 0.2f;
                    mMaxLife = mLife = 5.0f + (float)(Game.GameRandom.NextDouble() * 2.0f);                    
                    break;
            }   
   
        }

        /// <summary>
        /// Damping multiplies by 0.97 once per call, so its strength depends on the call rate
        /// rather than on elapsed time.
        /// </summary>
        public override void Update(float time)
        {
            base.Update(time);
            mLife -= time;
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
                    Position += mVelocity * time;
                    mVelocity *= 0.97f;
                    break;
                case ParticleType.Wing:
                    Position += mVelocity * time;
                    mVelocity *= 0.97f;
                    mAngleVel *= 0.97f;
                    mAngle += mAngleVel * time;                    
                    break;
                case ParticleType.Smoke:
                    // Smoke damps before moving, while spot and wing move first.
                    mVelocity *= 0.97f;
                    Position += mVelocity * time;
                    break;
            }
        }

        public override void Render(float scale)
        {
            // mScale shifts the zoom band: a particle with Scale 2 is judged as if the view were
            // twice as close.
            scale *= mScale;
            float visibility = 1.0f;
            if (scale > mMinFadeRender)
            {
                return;
            }
            else if (scale > mMinScaleRender)
            {
                float range = mMinFadeRender - mMinScaleRender;
                // A circle at scale 0.35 gets (0.35 - 0.2) / 0.3 = 0.5 visibility.
                visibility = 1.0f - (scale - mMinScaleRender) / range;
            }
            else if (scale < mMaxFadeRender)
            {
                return;
            }
            else
            {
                if (scale < mMaxScaleRender)
                {
                    float range = mMaxScaleRender - mMaxFadeRender;
                    visibility = (scale - mMaxFadeRender) / range;
                }
            }                
            base.Render(scale);            
            
            switch(mParticleType)
            {
                case ParticleType.Warning:                            
                default:
                    float liferatio2 = mLife / mMaxLife;
                    // The ring widens from 290 to 890, quadratically in age, while its alpha falls
                    // with the life ratio.
                    Game.DrawSprite(Game.TextureIndex.ThickRing, Position, 290 + (1.0f - liferatio2) * (1.0f - liferatio2) * 600.0f, 1, new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * visibility * liferatio2));
                    break;
                case ParticleType.Circle:

                    float liferatio = mLife / mMaxLife;
                    float fadetime = 1 - liferatio;
                    // Size grows from 0.5 to 20.5, quadratic in age; alpha peaks at 0.8 of the
                    // colour's.
                    Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 0.5f + fadetime * fadetime * 20.0f, 1, new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * visibility * liferatio * 0.8f));
                    break;
                case ParticleType.Smoke:
                    float liferatio4 = mLife / mMaxLife;
                    float fadetime4 = 1 - liferatio4;
                    // Colour goes from mColour at birth to mColour2 at death, and size from 7 to
                    // 37.
                    ColorF c4 = mColour2 + (mColour - mColour2) * liferatio4;
                    c4.A = mColour.A * visibility * liferatio4 * 0.8f;
                    Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 7 + fadetime4 * fadetime4 * 30.0f, 1, c4);                    
                                        
                    break;
                case ParticleType.Spot:

                    float liferatio3 = mLife / mMaxLife;
                    float fadetime3 = 1 - liferatio3;
                    Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 0.5f + fadetime3 * fadetime3 * 20.0f, 1, new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * visibility * liferatio3 * 0.8f));
                    break;
                case ParticleType.Wing:
                    float liferatio5 = mLife / mMaxLife;
                    // The wing is drawn from Position + offset to Position - offset, with offset
                    // pointing along mAngle and scaled by 5 × mScale.
                    Vector3f offset = new Vector3f(mAngle) * 5 * mScale;
                    ColorF col5a = new ColorF(mColour.R, mColour.G, mColour.B, mColour.A * liferatio5 * visibility);
                    ColorF col5b = new ColorF(mColour2.R, mColour2.G, mColour2.B, mColour2.A * liferatio5 * visibility);
                    Game.DrawSprite(Game.TextureIndex.Wing, Position + offset, Position - offset, col5a, col5b, 0.15f * mScale, 0.15f * mScale);
                    break;
            }
        }
    }
}
