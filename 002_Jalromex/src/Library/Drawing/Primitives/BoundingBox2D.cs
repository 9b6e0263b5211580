using System.Drawing;
using Tao.OpenGl;
using Jalromex.Maths;
using Jalromex.Core;

namespace Jalromex.Drawing.Primitives
{
    /// <summary>
    /// a 2D bounding box quad, generated from a Box
    /// </summary>
    public class GLBoundingBox2D
    {
        /// <summary>
        /// The four corners, in the order the box's GetVertex yields them for 0..3.
        /// </summary>
        private Vertex2D[] mVertices = new Vertex2D[4];

        /// <summary>
        /// unit bounding box
        /// </summary>
        public GLBoundingBox2D()
        {
            // Spans -1..1 on both axes, so each side is 2 units long.
            BoundingBox2D Box = new BoundingBox2D(-1.0f, -1.0f, 1.0f, 1.0f);

            ConstructFromBoundingBox( Box );
        }

        /// <summary>
        /// GLBoundingBox2D defines a unit quad used to draw boundingboxes of
        /// certain sizes (each time by doing glScalef(width, height))
        /// </summary>
        /// <param name="BoundingBox"></param>
        public GLBoundingBox2D(BoundingBox2D BoundingBox)
        {
            ConstructFromBoundingBox(BoundingBox);
        }

        private void ConstructFromBoundingBox(BoundingBox2D Box)
        {
            for (int i = 0; i < 4; ++i)
            {
                mVertices[i] = new Vertex2D();
                mVertices[i].mVertex = Box.GetVertex( i );
                mVertices[i].mTexCoord[ 0 ] = Box.GetVertex( i );
            }

            // Set only after the loop has created all four vertices, because the setter writes
            // into each one.
            Color = new ColorF( System.Drawing.Color.Black );
            // Each normal points diagonally outward through its corner. V runs opposite to Y:
            // corners whose normal has Y -1 get V 1, and corners with Y +1 get V 0.
            mVertices[ 0 ].mNormal = new Vector3f( -1.0f, -1.0f, 0.0f );
            mVertices[ 0 ].mTexCoord[ 0 ] = new Vector2f( 0, 1 );

            mVertices[ 1 ].mNormal = new Vector3f( 1.0f, -1.0f, 0.0f );
            mVertices[ 1 ].mTexCoord[ 0 ] = new Vector2f( 1, 1 );

            mVertices[ 2 ].mNormal = new Vector3f( 1.0f, 1.0f, 0.0f );
            mVertices[ 2 ].mTexCoord[ 0 ] = new Vector2f( 1, 0 );

            mVertices[ 3 ].mNormal = new Vector3f( -1.0f, 1.0f, 0.0f );
            mVertices[ 3 ].mTexCoord[ 0 ] = new Vector2f( 0, 0 );
        }

        /// <summary>
        /// Get or set the color of the bounding box quad
        /// </summary>
        public ColorF Color
        {
            // The getter reads vertex 0 only. The setter keeps all four vertices the same color.
            get { return mVertices[0].mColor; }
            set 
            { 
                for (int i = 0; i < 4; ++i)
                {
                    mVertices[i].mColor = value;
                }
            }
        }

        /// <summary>
        /// draw the box
        /// </summary>
        public void GLDraw()
        {
            Gl.glBegin( Gl.GL_QUADS );
            for (int i = 0; i < 4; ++i)
            {
                mVertices[i].GLDraw( true, false, true, 0.0f );
            }
            Gl.glEnd();
        }

        /// <summary>
        /// draw the outline edges of the box
        /// </summary>
        public void GLDrawOutline()
        {
            Gl.glBegin( Gl.GL_LINE_STRIP );
            for (int i = 0; i < 4; ++i)
            {
                mVertices[i].GLDraw( true, false, true, 0.0f );
            }
            // GL_LINE_STRIP does not join the last vertex back to the first. Vertex 0 is sent
            // again to close the outline, giving five vertices and four edges.
            mVertices[0].GLDraw( true, false, true, 0.0f );
            Gl.glEnd();
        }
    }
}
