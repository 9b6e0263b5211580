/*
 * Drives a full-screen overlay whose alpha eases from its current value toward 0 (FadeIn) or 1
 * (FadeOut) over a given duration. FadeIn and FadeOut only record the target through StartFade.
 * Update advances the timer and reshapes progress with the chosen curve. Render draws a quad in
 * the backdrop colour at that alpha, with the background sprite faintly on top. Update and Render
 * both do nothing until the game's texture pregeneration is complete, so a fade does not advance
 * during it.
 */
using Jalromex.Core;
using Jalromex.Drawing;

using System;
using System.Drawing;

namespace Dyson
{
    public class Fader
    {
        public enum Transition
        {
            Accelerate,
            Decelerate,
            Smooth,
            Linear
        }

        /// <summary>
        /// An alpha of 1 at start means the overlay begins fully opaque and hides the screen until
        /// a FadeIn runs.
        /// </summary>
        private float mDuration = 3;
        private float mStartAlpha = 1.0f;
        private float mAlpha = 1.0f;
        private float mTimer;
        private float mEndAlpha;
        private Transition mTransition = Transition.Smooth;
        private bool mReady;

        public bool Ready { get { return mReady; } }

        public void Update(float time)
        {
            if (!Game.Instance.TexturePregenComplete) { return; }
            if (!mReady)
            {
                mTimer += time;
                // Clamping the timer to the duration makes the final weight exactly 1, so the fade
                // lands exactly on its end alpha.
                if (mTimer > mDuration)
                {
                    mReady = true;
                    mTimer = mDuration;
                }
                float weight = mTimer / mDuration;
                switch (mTransition)
                {
                    case Transition.Accelerate:
                        weight = 1 - (float)Math.Cos(weight * Math.PI / 2);
                        break;
                    case Transition.Decelerate:
                        weight = (float)Math.Sin(weight * Math.PI / 2);
                        break;
                    // Cosine ease in and out: progress 0.25 gives cos(π/4) ≈ 0.707 and so 1 -
                    // 0.854 = 0.146, while 0.5 maps to 0.5.
                    case Transition.Smooth:
                        weight = 1 - ((float)(Math.Cos(weight * Math.PI) + 1) * .5f);
                        break;
                    case Transition.Linear:
                        break;
                }
                mAlpha = mStartAlpha + (mEndAlpha - mStartAlpha) * weight;
            }
        }

        public void Render()
        {
            if (!Game.Instance.TexturePregenComplete) { return; }
            Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
            Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);
             
            float alpha = mAlpha;
            ColorF bgc = Game.Instance.BackdropColour;
            Tao.OpenGl.Gl.glColor4f(bgc.R, bgc.G, bgc.B, alpha);
            int width = Game.Instance.ScreenWidth;
            int height = Game.Instance.ScreenHeight;
            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
                Tao.OpenGl.Gl.glVertex2i(0, 0);
                Tao.OpenGl.Gl.glVertex2i(width, 0);
                Tao.OpenGl.Gl.glVertex2i(width, height);
                Tao.OpenGl.Gl.glVertex2i(0, height);
            Tao.OpenGl.Gl.glEnd();

            GLSprite s = Game.GetSprite(Game.TextureIndex.Background);
            if (s != null)
            {
                // The sprite's alpha is the overlay alpha scaled to at most 50 of 255, so the
                // background only tints the overlay even when it is fully opaque.
                s.Draw(new Rectangle(0, 0, s.TextureWidth, s.TextureHeight), new Rectangle(0, 0, width, height), Color.FromArgb((int)(byte)(alpha * 50.0f), 255, 255, 255), false, false, 0);
            }
        }

        public void FadeIn(float duration)
        {
            FadeIn(duration, Transition.Smooth);
        }

        public void FadeIn(float duration, Transition transition)
        {
            StartFade(duration, transition, 0.0f);
        }

        private void StartFade(float duration, Transition transition, float alpha)
        {
            mDuration = duration;
            mTimer = 0;
            // Starting from the current alpha lets a new fade take over in the middle of another
            // without a jump.
            mStartAlpha = mAlpha;
            mEndAlpha = alpha;
            mTransition = transition;
            mReady = false;
        }

        public void FadeOut(float duration)
        {
            FadeOut(duration, Transition.Smooth);
        }

        public void FadeOut(float duration, Transition transition)
        {
            StartFade(duration, transition, 1.0f);
        }
    }
}
