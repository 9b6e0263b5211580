/*
 * Draws resizable boxes from one square texture split into nine parts: four fixed-size corners,
 * four edges that stretch along one axis and a centre that stretches both ways. The constructors
 * load the texture into a GLSprite and derive the border and inner sizes. Draw and DrawTab then
 * bind it, set the colour and emit one quad per part inside a single GL_QUADS block, choosing each
 * part with DrawPrepare before DrawQuad. The rectangle given to Draw is the interior, so the
 * borders land outside it; the Inside variants shrink the rectangle first so the whole box fits in
 * it.
 */
#region Using Statements

using System.Drawing;

using Tao.OpenGl;
using Jalromex.Drawing;
using Jalromex.Core;

#endregion
namespace Jalromex.UI
{
public class GraphicBox
{
    /// <summary>
    /// Source regions in texture pixels: e.g. a 32 px texture with an 8 px border gives an inner
    /// size of 16, so TopRight is (24,0,8,8) and Centre is (8,8,16,16).
    /// </summary>
    Rectangle TopLeft { get { return new Rectangle( 0, 0, mBorderSize, mBorderSize ); } }
    Rectangle Top { get { return new Rectangle( mBorderSize, 0, mInnerSize, mBorderSize ); } }
    Rectangle TopRight { get { return new Rectangle( mBorderSize + mInnerSize, 0, mBorderSize, mBorderSize ); } }
    Rectangle Left { get { return new Rectangle( 0, mBorderSize, mBorderSize, mInnerSize ); } }
    Rectangle Centre { get { return new Rectangle( mBorderSize, mBorderSize, mInnerSize, mInnerSize ); } }
    Rectangle Right { get { return new Rectangle( mBorderSize + mInnerSize, mBorderSize, mBorderSize, mInnerSize ); } }
    Rectangle BottomLeft { get { return new Rectangle( 0, mBorderSize + mInnerSize, mBorderSize, mBorderSize ); } }
    Rectangle Bottom { get { return new Rectangle( mBorderSize, mBorderSize + mInnerSize, mInnerSize, mBorderSize ); } }
    Rectangle BottomRight { get { return new Rectangle( mBorderSize + mInnerSize, mBorderSize + mInnerSize, mBorderSize, mBorderSize ); } }

    GLSprite mDrawingSprite = null;
    int mBorderSize = 0;
    int mInnerSize = 0;
    int mTextureSize = 0;

    public int Border { get { return mBorderSize; } }

    public GraphicBox( string textureFilename, int borderSize )
    {
        mDrawingSprite = new GLSprite( new SdlDotNet.Graphics.Surface( textureFilename ) );

        mBorderSize = borderSize;
        // The texture side is TextureWidth times WidthRatio. The assert, checked only in debug
        // builds, compares it with the same product for height, since the regions above use one
        // size for both axes.
        mTextureSize = (int) ( mDrawingSprite.TextureWidth * mDrawingSprite.WidthRatio );
        mInnerSize = mTextureSize - 2 * mBorderSize;

        System.Diagnostics.Debug.Assert( mDrawingSprite.TextureWidth * mDrawingSprite.WidthRatio == mDrawingSprite.TextureHeight * mDrawingSprite.HeightRatio, "Rectangles must be square." );
    }

    /// <summary>
    /// Same setup as the file constructor, from an already loaded surface.
    /// </summary>
    public GraphicBox( SdlDotNet.Graphics.Surface s, int borderSize )
    {
        mDrawingSprite = new GLSprite( s );

        mBorderSize = borderSize;
        mTextureSize = (int) ( mDrawingSprite.TextureWidth * mDrawingSprite.WidthRatio );
        mInnerSize = mTextureSize - 2 * mBorderSize;

        System.Diagnostics.Debug.Assert( mDrawingSprite.TextureWidth * mDrawingSprite.WidthRatio == mDrawingSprite.TextureHeight * mDrawingSprite.HeightRatio, "Rectangles must be square." );
    }

    public void DrawInside( Rectangle Rect, ColorF color )
    {
        // Moves each edge in by one border, e.g. (0,0,100,50) with border 8 becomes (8,8,84,34),
        // so the drawn border ends at the original rectangle.
        Rect.X += Border;
        Rect.Y += Border;
        Rect.Width -= 2 * Border;
        Rect.Height -= 2 * Border;

        Draw( Rect, color );
    }

    public void Draw( Rectangle centreRect, ColorF color )
    {
        // All nine quads share this texture and colour, set once before glBegin because OpenGL
        // does not allow binding a texture between glBegin and glEnd.
        Gl.glBindTexture( Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId );
        Gl.glColor4f( color.R, color.G, color.B, color.A );  // set color to full bright

        Gl.glBegin( Gl.GL_QUADS ); // QUAD SPRITE MODE
        {
            Rectangle drawRect = new Rectangle();

            int left = centreRect.Left;
            int right = centreRect.Right;

            // The top row is one border high, directly above centreRect, and runs from one border
            // left of it to one border right of it.
            drawRect.Y = centreRect.Y - mBorderSize;
            drawRect.Height = mBorderSize;
            // top left
            mDrawingSprite.DrawPrepare( TopLeft );
            drawRect.X = left - mBorderSize;
            drawRect.Width = mBorderSize;
            mDrawingSprite.DrawQuad( drawRect );
            // top
            mDrawingSprite.DrawPrepare( Top );
            drawRect.X = left;
            drawRect.Width = centreRect.Width;
            mDrawingSprite.DrawQuad( drawRect );
            // top right
            mDrawingSprite.DrawPrepare( TopRight );
            drawRect.X = right;
            drawRect.Width = mBorderSize;
            mDrawingSprite.DrawQuad( drawRect );

            // The middle row takes the interior height; the centre quad uses centreRect itself.
            drawRect.Y = centreRect.Y;
            drawRect.Height = centreRect.Height;
            // left
            mDrawingSprite.DrawPrepare( Left );
            drawRect.X = left - mBorderSize;
            drawRect.Width = mBorderSize;
            mDrawingSprite.DrawQuad( drawRect );
            // centre
            mDrawingSprite.DrawPrepare( Centre );
            drawRect.X = left;
            drawRect.Width = centreRect.Width;
            mDrawingSprite.DrawQuad( centreRect );
            // right
            mDrawingSprite.DrawPrepare( Right );
            drawRect.X = right;
            drawRect.Width = mBorderSize;
            mDrawingSprite.DrawQuad( drawRect );

            // The bottom row starts at centreRect.Bottom.
            drawRect.Y = centreRect.Bottom;
            drawRect.Height = mBorderSize;
            // bottom left
            mDrawingSprite.DrawPrepare( BottomLeft );
            drawRect.X = left - mBorderSize;
            drawRect.Width = mBorderSize;
            mDrawingSprite.DrawQuad( drawRect );

            // bottom
            mDrawingSprite.DrawPrepare( Bottom );
            drawRect.X = left;
            drawRect.Width = centreRect.Width;
            mDrawingSprite.DrawQuad( drawRect );

            // bottom right
            mDrawingSprite.DrawPrepare( BottomRight );
            drawRect.X = right;
            drawRect.Width = mBorderSize;
            mDrawingSprite.DrawQuad( drawRect );
        }
        Gl.glEnd();
    }

    public void DrawTabInside( Rectangle Rect, ColorF color )
    {
        Rect.X += Border;
        Rect.Y += Border;
        Rect.Width -= 2 * Border;
        Rect.Height -= 2 * Border;

        DrawTab( Rect, color );
    }

    /// <summary>
    /// Like Draw but without the bottom row, so the box is open along its lower edge.
    /// </summary>
    public void DrawTab( Rectangle centreRect, ColorF color )
    {
        Gl.glBindTexture( Gl.GL_TEXTURE_2D, mDrawingSprite.TextureId );
        Gl.glColor4f( color.R, color.G, color.B, color.A );  // set color to full bright

        Gl.glBegin( Gl.GL_QUADS ); // QUAD SPRITE MODE
        {
            // top left
            mDrawingSprite.DrawPrepare( TopLeft );
            // Each quad's rectangle is built in place rather than by updating one shared
            // rectangle.
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left - mBorderSize, centreRect.Y - mBorderSize, mBorderSize, mBorderSize ) );
            // top
            mDrawingSprite.DrawPrepare( Top );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left, centreRect.Y - mBorderSize, centreRect.Width, mBorderSize ) );
            // top right
            mDrawingSprite.DrawPrepare( TopRight );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Right, centreRect.Y - mBorderSize, mBorderSize, mBorderSize ) );

            // left
            mDrawingSprite.DrawPrepare( Left );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Left - mBorderSize, centreRect.Y, mBorderSize, centreRect.Height ) );
            // centre
            mDrawingSprite.DrawPrepare( Centre );
            mDrawingSprite.DrawQuad( centreRect );
            // right
            mDrawingSprite.DrawPrepare( Right );
            mDrawingSprite.DrawQuad( new Rectangle( centreRect.Right, centreRect.Y, mBorderSize, centreRect.Height ) );
        }
        Gl.glEnd();
    }
}
}
