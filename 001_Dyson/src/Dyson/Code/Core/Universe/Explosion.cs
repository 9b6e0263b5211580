/*
 * A short-lived explosion entity, drawn and heard in its owner's faction colours. Set gives it an
 * owner and radius, Activate resets its timer, and Update deactivates it after a fixed 1.5
 * seconds. Render draws a red disc of the full radius once, then a growing, fading circle on each
 * visible frame. The first visible Render also plays the sound and scatters particles, but only if
 * the entity is on screen at that moment.
 */
using System;
using Jalromex.Core;
using Jalromex.Maths;

namespace ProcGenGame
{
    internal class Explosion : GameEntity
    {
        /// <summary>
        /// Shared by every explosion; Render divides mTimer by it to get progress from 0 to 1.
        /// </summary>
        private static float mDuration = 1.5f;

        private float mTimer;
        private bool mExploded;
        private bool mRenderedExtent;

        private int mOwner;

        public Explosion()
        {
            mRadius = 100;
        }

        public void Set(int owner, float radius)
        {
            mOwner = owner;
            mRadius = radius;
        }

        public override void Activate(Attributes a)
        {
            mTimer = 0;
            mExploded = false;
            base.Activate(a);
        }

        public void Explode()
        {
            // Explode into particles
            var numExplosions = (int)(mRadius / 5.0f);
            // One particle is made per 5 units of radius, so a radius of 100 gives 20 particles.
            for (var i = 0; i < numExplosions; i++)
            {
                var dir = (float)(Game.GameRandom.NextDouble() * Math.PI * 2.0);
                // Speed falls between 20 and the radius, so larger explosions throw particles
                // further; the velocity has no z part.
                var speed = 20 + (float)Game.GameRandom.NextDouble() * (mRadius - 20);
                var tint = ColonyGame.GetFactionColour(mOwner, Game.GameRandom.Next() % 5);
                mGame.Particle(ParticleType.Spot, Position, new Vector3f((float)Math.Cos(dir) * speed, (float)Math.Sin(dir) * speed, 0), tint, tint);
            }
        }

        public override void Update(float time)
        {
            base.Update(time);
            mTimer += time;
            if (mTimer > mDuration)
            {
                Active = false;
            }
        }

        public override void Render(float scale)
        {
            if (!IsVisible()) { return; }

            // Graphics
            // Visualise explosion!
            var transitionAlpha = 0.03f;
            // Below a scale of 0.03 nothing is drawn. Between 0.03 and 0.2 the alpha ramps
            // linearly, so a scale of 0.115 gives (0.115 - 0.03) / 0.17 = 0.5. Above 0.2 the alpha
            // is 1.
            var transitionToTotal = 0.2f;

            if (scale > transitionAlpha)
            {
                var alpha = 1.0f;
                if (scale < transitionToTotal)
                {
                    alpha = (scale - transitionAlpha) / (transitionToTotal - transitionAlpha);
                }

                // Explosion "volume"
                if (!mRenderedExtent)
                {
                    // Set on the first drawn frame, so the full-radius red disc is drawn only
                    // once.
                    mRenderedExtent = true;
                    Game.DrawSprite(Game.TextureIndex.CircleFill, Position, mRadius, 1.0f, new ColorF(1, 0, 0, alpha));
                }

                // Visually confirm explosion is still happening
                var time = mTimer / mDuration;
                alpha *= 1.0f - time;
                // For example, at half the duration with a radius of 100, alpha is halved and the
                // size is 20 + 0.5 × 80 = 60.
                var mR = 20 + time * (mRadius - 20);
                var tint = ColonyGame.GetFactionColour(mOwner, 0);
                tint.A = alpha;

                Game.DrawSprite(Game.TextureIndex.CircleFill, Position, mR, 1.0f, tint);
            }

            base.Render(scale);

            // Sound
            if (!mExploded)
            {
                // Marked even when the entity is off screen, so an explosion first rendered off
                // screen never plays its sound or particles.
                mExploded = true;
                if (OnScreen)
                {
                    PlayExplodeSound();
                    Explode();
                }
            }
        }

        public void PlayExplodeSound()
        {
            if (!IsVisible()) { return; }

            int pan = 0, volume = 0, vol = 0;
            GetSoundVolumes(ref pan, ref volume, ref vol, 255);

            // Plays only when GetSoundVolumes gives a positive volume.
            if (vol > 0)
            {
                Game.Instance.LaunchSounds.PlaySound("missile_explode", vol, pan, volume);
            }
        }
    }
}
