/*
 * Collects coloured 2D line segments in a fixed static buffer and draws them in one vertex-array
 * call. Alongside it are immediate-mode helpers that draw a single line or rectangle outline at
 * once. Buffered lines appear only when Render runs, either when called directly or when DrawLine
 * finds the buffer full. All callers share the one buffer.
 */
namespace Jalromex.Debugging
{
    using System.Drawing;
    using Tao.OpenGl;
    using Jalromex.Drawing;
    using Jalromex.Filing;
    using Jalromex.Maths;

    public class VectorRenderer
    {
        public static void DrawLine(float x1, float y1, float x2, float y2, Color color) { DrawLine(new Vector2f(x1, y1), new Vector2f(x2, y2), color); }
        /// <summary>
        /// Stores two vertices per line and scales each colour channel from 0–255 to 0–1, e.g. R
        /// 128 becomes about 0.502. Checking for a full buffer before writing works because the
        /// count starts at zero, grows by two and the capacity is even, so a flush happens after
        /// every 256 lines.
        /// </summary>
        public static void DrawLine(Vector2f start, Vector2f end, Color color)
        {
            if (mNumVerts == mMaxVerts)
                Render(); // render current buffer

            mVerts[mNumVerts] = start;

            mColours[mNumVerts].r = (float)color.R / 255f;
            mColours[mNumVerts].g = (float)color.G / 255f;
            mColours[mNumVerts].b = (float)color.B / 255f;
            mColours[mNumVerts].a = (float)color.A / 255f;
            
            mNumVerts++;

            mVerts[mNumVerts] = end;

            mColours[mNumVerts].r = (float)color.R / 255f;
            mColours[mNumVerts].g = (float)color.G / 255f;
            mColours[mNumVerts].b = (float)color.B / 255f;
            mColours[mNumVerts].a = (float)color.A / 255f;

            mNumVerts++;
        }

        /// <summary>
        /// Queues the outline as four lines (top, right, bottom, left), each starting where the
        /// previous one ended.
        /// </summary>
        public static void DrawRect(Rectangle rect, Color color)
        {
            Vector2f A, B;

            A = new Vector2f();
            B = new Vector2f();

            A.X = rect.Left;
            A.Y = rect.Top;

            B.X = rect.Right;
            B.Y = rect.Top;

            VectorRenderer.DrawLine(A, B, color);


            A = B;

            B.X = rect.Right;
            B.Y = rect.Bottom;

            VectorRenderer.DrawLine(A, B, color);


            A = B;

            B.X = rect.Left;
            B.Y = rect.Bottom;

            VectorRenderer.DrawLine(A, B, color);


            A = B;

            B.X = rect.Left;
            B.Y = rect.Top;

            VectorRenderer.DrawLine(A, B, color);
        }

        /// <summary>
        /// Draws the same outline at once in immediate mode, separately from the buffer and Render.
        /// </summary>
        public static void DrawRectNow(Rectangle rect, Color color)
        {
            // disable texture
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glBegin(Gl.GL_LINES);

            Gl.glColor4ub(color.R, color.G, color.B, color.A);

            Vector2f A, B;

            A = new Vector2f();
            B = new Vector2f();

            A.X = rect.Left;
            A.Y = rect.Top;

            B.X = rect.Right;
            B.Y = rect.Top;

            Gl.glVertex2f(A.X, A.Y);
            Gl.glVertex2f(B.X, B.Y);

            A = B;

            B.X = rect.Right;
            B.Y = rect.Bottom;

            Gl.glVertex2f(A.X, A.Y);
            Gl.glVertex2f(B.X, B.Y);

            A = B;

            B.X = rect.Left;
            B.Y = rect.Bottom;

            Gl.glVertex2f(A.X, A.Y);
            Gl.glVertex2f(B.X, B.Y);

            A = B;

            B.X = rect.Left;
            B.Y = rect.Top;

            Gl.glVertex2f(A.X, A.Y);
            Gl.glVertex2f(B.X, B.Y);

            Gl.glEnd();
        }

        public static void DrawLineNow(Vector2f start, Vector2f end, Color color)
        {
            // disable texture
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glBegin(Gl.GL_LINES);
            
            Gl.glColor4ub(color.R, color.G, color.B, color.A );
            
            Gl.glVertex2f(start.X, start.Y);

            // Both ends of the line get the same colour.
            Gl.glColor4ub(color.R, color.G, color.B, color.A );
            
            Gl.glVertex2f(end.X, end.Y);
            
            Gl.glEnd();
        }

        public static void DrawLineNow(Vector3f start, Vector3f end, Color color)
        {
            // disable texture
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glBegin(Gl.GL_LINES);

            Gl.glColor4ub(color.R, color.G, color.B, color.A);

            Gl.glVertex3f(start.X, start.Y, start.Z);

            Gl.glColor4ub(color.R, color.G, color.B, color.A);

            Gl.glVertex3f(end.X, end.Y, end.Z);

            Gl.glEnd();
        }

        /// <summary>
        /// Binds no texture, so lines show their vertex colours, then points GL at the two static
        /// arrays. It draws mNumVerts vertices as line pairs and then empties the buffer. The
        /// client states are switched off afterwards so later drawing is unaffected.
        /// </summary>
        public static void Render()
        {
            // disable texture
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);

            Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

            Gl.glVertexPointer(2, Gl.GL_FLOAT, 0, mVerts);
            Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);

            Gl.glDrawArrays(Gl.GL_LINES, 0, mNumVerts);

            Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
            Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);

            mNumVerts = 0;
        }

        /// <summary>
        /// Capacity in vertices, two per line.
        /// </summary>
        static readonly int mMaxVerts = 512;
        static Vector2f[] mVerts = new Vector2f[mMaxVerts];

        struct colour
        {
            public float r, g, b, a;
        }

        static colour[] mColours = new colour[mMaxVerts];

        static int mNumVerts = 0;
    }
}
