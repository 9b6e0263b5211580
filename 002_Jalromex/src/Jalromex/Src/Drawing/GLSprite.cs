/*
 * Draws a sprite's OpenGL texture as quads. It maps a source rectangle given in pixels onto a
 * destination rectangle, with optional flips and quarter turns. Refresh stores the size of one
 * pixel in texture coordinates. DrawPrepare turns the source rectangle into four corner texture
 * coordinates, held in the corners field, and reorders them. DrawQuad emits those corners against
 * the destination rectangle's corners. DrawPrepare must therefore run before DrawQuad, and
 * DrawQuad must be called between glBegin(GL_QUADS) and glEnd, as Draw does. The sprite listens to
 * Program.OnVideoResize from construction until Dispose.
 */
using System.Drawing;

using SdlDotNet.Graphics;
using Tao.OpenGl;

using Jalromex.Core;
using Jalromex.Maths;

namespace Jalromex.Drawing
{
    public class GLSprite : GLSurface
    {
        private float mPixelWidth;
        private float mPixelHeight;
        public float PixelWidth { get { return mPixelWidth; } }
        public float PixelHeight { get { return mPixelHeight; } }
        public float left;
        public float top;
        public float right;
        public float bottom;
        public Vector2f[] corners = new Vector2f[4];
        public Vector2f scratch = new Vector2f();

        public GLSprite(Surface surface)
            : base(surface)
        {
            Program.OnVideoResize += new Program.OnVideoResizeEvent(OnVideoResize);
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Removing a fresh delegate for the same target and method detaches the one added in
            // the constructor, because delegates compare equal by target and method.
            Program.OnVideoResize -= new Program.OnVideoResizeEvent(OnVideoResize);
        }

        public void OnVideoResize()
        {
            // mark our texture as invalid so that it is re-created on next draw
            textureId = -1;
        }

        public override void Refresh(Surface surface, bool flipSurface)
        {
            // Passes the sprite's own isFlipped to the base rather than the flipSurface argument.
            base.Refresh(surface, this.isFlipped);
            // Width of one pixel in texture coordinates. For a 256-wide texture this is 1/256, so
            // pixel 64 maps to 0.25.
            mPixelWidth = 1.0f / textureWidth;
            mPixelHeight = 1.0f / textureHeight;
        }

        public void Draw(Rectangle SourceRect, Rectangle DestRect, Color color, bool flipX = false, bool flipY = false, int rotate90 = 0)
        {
            Check();
            // Fills corners, which DrawQuad reads below.
            DrawPrepare(SourceRect, flipX, flipY, rotate90);

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            Gl.glBegin(Gl.GL_QUADS);
            // Scales each colour byte from 0–255 to 0–1 (alpha 128 gives about 0.502). It is set
            // before the vertices so the tint covers the whole quad.
            Gl.glColor4f((float)color.R / 255.0f, (float)color.G / 255.0f, (float)color.B / 255.0f, (float)color.A / 255.0f);

            DrawQuad(DestRect);

            Gl.glEnd();
        }

        public override void Draw()
        {
            Draw(new Vector2i(0, 0));
        }

        public override void Draw(float locationX, float locationY)
        {
            Draw(new Vector2i((int)locationX, (int)locationY));
        }

        public void Draw(Vector2i location, Color color)
        {
            Rectangle srcRect = new Rectangle(0, 0, surface.Width, surface.Height);
            // The destination has the surface's full pixel size at location, so the sprite is
            // drawn unscaled.
            Rectangle destRect = new Rectangle((Point)location, new Size(surface.Width, surface.Height));
            Draw(srcRect, destRect, color, false, false, 0);
        }

        public override void Draw(Vector2i location)
        {
            Draw(location, Color.White);
        }

        public void DrawPrepare(Rectangle SourceRect)
        {
            DrawPrepare(SourceRect, false, false, 0);
        }

        public void DrawPrepare(Rectangle SourceRect, bool flipX, bool flipY, int rotate90)
        {
            // Example: SourceRect (32,0,16,16) on a 256-pixel texture gives left 0.125 and right
            // 48/256 = 0.1875.
            left = mPixelWidth * SourceRect.Left;
            top = mPixelHeight * SourceRect.Top;
            right = mPixelWidth * SourceRect.Right;
            bottom = mPixelHeight * SourceRect.Bottom;

            // set up the quad corners to the specified source area
            corners[0].X = left;
            corners[0].Y = top;

            corners[1].X = right;
            corners[1].Y = top;

            corners[2].X = right;
            corners[2].Y = bottom;

            corners[3].X = left;
            corners[3].Y = bottom;

            // if flipping in the X-axis, exchange quad corners
            if (flipX)
            {
                // A horizontal flip swaps the left and right corners of each row: 0 with 1, and 2
                // with 3.
                scratch = corners[0];
                corners[0] = corners[1];
                corners[1] = scratch;

                scratch = corners[2];
                corners[2] = corners[3];
                corners[3] = scratch;
            }

            // if flipping in the Y-axis, exchange quad corners
            if (flipY)
            {
                // A vertical flip swaps the top and bottom corners of each column: 0 with 3, and 1
                // with 2.
                scratch = corners[0];
                corners[0] = corners[3];
                corners[3] = scratch;

                scratch = corners[2];
                corners[2] = corners[1];
                corners[1] = scratch;
            }

            // if rotating, shift the corner pointers accordingly
            if (rotate90 > 0)
            {
                // Each step moves every texture corner on to the next vertex in DrawQuad's order,
                // turning the image a quarter turn. A value of 2 turns it half way round.
                for (int i = 0; i < rotate90; ++i)
                {
                    scratch = corners[3];
                    corners[3] = corners[2];
                    corners[2] = corners[1];
                    corners[1] = corners[0];
                    corners[0] = scratch;
                }
            }

            if (rotate90 < 0)
            {
                // Negative values shift corners the other way, so -1 undoes one positive step.
                for (int i = 0; i < -rotate90; ++i)
                {
                    scratch = corners[0];
                    corners[0] = corners[1];
                    corners[1] = corners[2];
                    corners[2] = corners[3];
                    corners[3] = scratch;
                }
            }
        }

        public void DrawQuad(Rectangle DestRect)
        {
	        // All vertices lie at z = 0.
	        int z = 0;

	        // draw the quad with the appropriate corners
	        Gl.glTexCoord2f(corners[0].X, corners[0].Y);
	        Gl.glVertex3i(DestRect.Left, DestRect.Top, z);

	        Gl.glTexCoord2f(corners[1].X, corners[1].Y);
	        Gl.glVertex3i(DestRect.Right, DestRect.Top, z);

	        Gl.glTexCoord2f(corners[2].X, corners[2].Y);
	        Gl.glVertex3i(DestRect.Right, DestRect.Bottom, z);

	        Gl.glTexCoord2f(corners[3].X, corners[3].Y);
	        Gl.glVertex3i(DestRect.Left, DestRect.Bottom, z);
        }

        public void DrawQuad(Rectangle DestRect, Color col)
        {
	        int z = 0;
	        // Unlike the other overload, this one sets the current colour itself. The caller must
	        // still wrap it in glBegin and glEnd.
	        float A = (float)col.A / (float)255;
	        float R = (float)col.R / (float)255;
	        float G = (float)col.G / (float)255;
	        float B = (float)col.B / (float)255;

            Gl.glColor4f(R, G, B, A);

            // draw the quad with the appropriate corners
            Gl.glTexCoord2f(corners[0].X, corners[0].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Top, z);

            Gl.glTexCoord2f(corners[1].X, corners[1].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Top, z);

            Gl.glTexCoord2f(corners[2].X, corners[2].Y);
            Gl.glVertex3i(DestRect.Right, DestRect.Bottom, z);

            Gl.glTexCoord2f(corners[3].X, corners[3].Y);
            Gl.glVertex3i(DestRect.Left, DestRect.Bottom, z);
        }


    }
}
