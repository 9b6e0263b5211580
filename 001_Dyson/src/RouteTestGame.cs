/*
 * Minimal test mode: Update does nothing. Render clears to off-white, sets alpha blending and a
 * pixel-space orthographic projection, draws the vector renderer's queued output, then restores
 * the projection matrix and swaps buffers.
 */
using Tao.OpenGl;
using SdlDotNet.Graphics;
using Jalromex.Debugging;

namespace ProcGenGame
{
    class RouteTestGame
    {
        public void Update(float time)
        {
        }

        public void Render()
        {
            Gl.glClearColor(1.0f, .98f, .92f, 1.0f);
            Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPushMatrix();
            Gl.glLoadIdentity();
            // Top and bottom are swapped so y grows downward, matching screen pixels.
            Gl.glOrtho(0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight, 0, 100.0, -100.0);

            VectorRenderer.Render();
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glPopMatrix();
            Video.GLSwapBuffers();
        }
    }
}
