/*
 * A short-lived explosion entity. Set gives it an owner faction and a radius, and Activate resets
 * its timer and exploded flag. Update ages it and deactivates it after mDuration seconds. Render
 * draws a disc in the faction colour that grows and fades. On the first visible render it also
 * plays a sound and throws out particles, if the explosion is on screen.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;

namespace Dyson
{
    class Explosion : GameEntity
    {

        public Explosion()
        {
            this.mRadius = 100f;
        }

        public void Set(int owner, float radius)
        {
            this.mOwner = owner;
            this.mRadius = radius;
        }

        public override void Activate(Attributes a)
        {
            this.mTimer = 0f;
            this.mExploded = false;
            base.Activate(a);
        }

        public void Explode()
        {
            // One particle is made per 5 units of radius. A radius of 100 gives 20 particles, each
            // with a random direction and a speed from 20 up to the radius.
            int numExplosions = (int) (this.mRadius / 5f);
            for (int i = 0; i < numExplosions; i++)
            {
                float dir = (float) (Game.GameRandom.NextDouble() * Math.PI * 2.0);
                float speed = 20f + (((float) Game.GameRandom.NextDouble()) * (this.mRadius - 20f));
                ColorF colour = ColonyGame.GetFactionColour(this.mOwner, Game.GameRandom.Next() % 5);
                this.mGame.Particle(ParticleType.Spot, this.Position, new Vector3f(((float) Math.Cos(dir)) * speed, ((float) Math.Sin(dir)) * speed, 0f), colour, colour);
            }
        }

        public override void Render(float scale)
        {
            if (this.IsVisible())
            {
                float transitionAlpha = 0.03f;
                float transitionToTotal = 0.2f;
                // Nothing is drawn at zoom scales of 0.03 or less. Between 0.03 and 0.2 the alpha
                // ramps up linearly, so a scale of 0.115 gives an alpha of 0.5.
                if (scale > transitionAlpha)
                {
                    float alpha = 1f;
                    if (scale < transitionToTotal)
                    {
                        alpha = (scale - transitionAlpha) / (transitionToTotal - transitionAlpha);
                    }
                    if (!this.mRenderedExtent)
                    {
                        mRenderedExtent = true;
                        Game.DrawSprite(Game.TextureIndex.CircleFill, this.Position, this.mRadius, 1f, new ColorF(1f, 0f, 0f, alpha));
                    }
                    // time runs from 0 to 1 over the explosion's life. For radius 100 at the
                    // halfway point, the disc is 20 + 0.5 × 80 = 60 and its alpha is halved.
                    float time = this.mTimer / mDuration;
                    alpha *= 1f - time;
                    float size = 20f + (time * (this.mRadius - 20f));
                    ColorF orange = ColonyGame.GetFactionColour(this.mOwner, 0);
                    orange.A = alpha;

                    Game.DrawSprite(Game.TextureIndex.CircleFill, this.Position, size, 1f, orange);
          
                }
                base.Render(scale);
                // mExploded is set on the first visible render even if the explosion is off
                // screen. An explosion first rendered off screen therefore never plays its sound
                // or particles.
                if (!this.mExploded)
                {
                    this.mExploded = true;
                    if (this.OnScreen)
                    {
                        this.PlayExplodeSound();
                        this.Explode();
                    }
                }
            }
        }

        public void PlayExplodeSound()
        {
            if (this.IsVisible())
            {
                int leftPan = 0;
                int rightPan = 0;
                int volume = 0;
                this.GetSoundVolumes(ref leftPan, ref rightPan, ref volume, 255f);
                // No sound is played when the computed volume is zero.
                if (volume > 0)
                {
                    Game.Instance.LaunchSounds.PlaySound("missile_explode", volume, leftPan, rightPan);
                }
            }
        }

        public override void Update(float time)
        {
            base.Update(time);
            this.mTimer += time;
            // Once the elapsed time passes mDuration, the explosion deactivates itself.
            if (this.mTimer > mDuration)
            {
                this.Active = false;
            }
        }

        private static float mDuration = 1.5f;
        private float mTimer;
        private bool mExploded;
        private bool mRenderedExtent = false;
        private int mOwner;
    }
}
