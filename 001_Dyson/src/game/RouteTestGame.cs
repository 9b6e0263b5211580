/*
 * A minimal game mode that does no logic in Update and only draws the debug vector renderer's
 * output. It draws on a cleared backdrop in screen-pixel coordinates, then swaps buffers.
 */
using Jalromex.Core;
using SdlDotNet.Input;

namespace Dyson
{
    class RouteTestGame
    {
        // runs the game logic
        public void Update(float time)
        {
           
        }

        // draws the game
        public void Render()
        {
            // get background colour
            ColorF BGcolor1 = Game.Instance.BackdropColour;
            Tao.OpenGl.Gl.glClearColor(BGcolor1.R, BGcolor1.G, BGcolor1.B, 1);

            // Both colour and depth buffers are cleared, so nothing from the previous frame
            // remains.
            Tao.OpenGl.Gl.glClear(Tao.OpenGl.Gl.GL_COLOR_BUFFER_BIT | Tao.OpenGl.Gl.GL_DEPTH_BUFFER_BIT);
            Tao.OpenGl.Gl.glBlendFunc(Tao.OpenGl.Gl.GL_SRC_ALPHA, Tao.OpenGl.Gl.GL_ONE_MINUS_SRC_ALPHA);

            // seet view settings
            Tao.OpenGl.Gl.glViewport(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight);
            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_MODELVIEW);
            Tao.OpenGl.Gl.glLoadIdentity();

            Tao.OpenGl.Gl.glMatrixMode(Tao.OpenGl.Gl.GL_PROJECTION);
            // The projection is pushed here and popped after drawing, so the matrix that was set
            // before Render is restored.
            Tao.OpenGl.Gl.glPushMatrix();
            Tao.OpenGl.Gl.glLoadIdentity();
            // Top is 0 and bottom is ScreenHeight, so y grows downward and one unit equals one
            // pixel. Depth runs from 100 to -100.
            Tao.OpenGl.Gl.glOrtho(0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight, 0, 100, -100);

            Jalromex.Debugging.VectorRenderer.Render();

            Tao.OpenGl.Gl.glPopMatrix();

            // Drawing goes to the back buffer, and nothing shows until this swap.
            SdlDotNet.Graphics.Video.GLSwapBuffers();
        }
    }
}
