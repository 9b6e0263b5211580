#region using
using System;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;
using SdlDotNet.Input;
#endregion
namespace Jalromex.UI.Legacy
{
/// <summary>
/// An immediate-mode vertical scroll bar, 16 pixels wide, for a list of data dataHeight pixels high of which
/// height pixels are in view. It reads the SDL mouse itself: drag the thumb, or press on the bar to centre the thumb there.
/// </summary>
public class ScrollBarY
{
    const int Width = 16;

    GLSprite mSprite;
    Rectangle mRect;
    int mDataHeight;
    int mScrollY = 0;
    bool mScrolled = false;
    bool mDragging = false;
    bool mWasPressed = false;
    int mGrabOffset = 0;

    public ScrollBarY( string imageFile, int x, int y, int height, int dataHeight )
    {
        mSprite = new GLSprite( new SdlDotNet.Graphics.Surface( imageFile ) );
        mRect = new Rectangle( x, y, Width, height );
        mDataHeight = dataHeight;
    }

    /// <summary>How far the view is scrolled: the pixels of data above it</summary>
    public int ScrollY { get { return mScrollY; } }

    /// <summary>True when the last Update moved the view</summary>
    public bool Scrolled { get { return mScrolled; } }

    int MaxScroll { get { return Math.Max( 0, mDataHeight - mRect.Height ); } }

    int ThumbLength
    {
        get
        {
            if( mDataHeight <= mRect.Height )
                return mRect.Height;
            return Math.Max( Width, mRect.Height * mRect.Height / mDataHeight );
        }
    }

    Rectangle ThumbRect
    {
        get
        {
            int travel = mRect.Height - ThumbLength;
            int y = MaxScroll == 0 ? 0 : mScrollY * travel / MaxScroll;
            return new Rectangle( mRect.X, mRect.Y + y, Width, ThumbLength );
        }
    }

    public void SetDataHeight( int dataHeight )
    {
        mDataHeight = dataHeight;
        mScrollY = Math.Min( mScrollY, MaxScroll );
    }

    public void Update()
    {
        int oldScroll = mScrollY;
        bool pressed = Mouse.IsButtonPressed( MouseButton.PrimaryButton );
        Point mouse = Mouse.MousePosition;

        if( pressed && !mWasPressed && mRect.Contains( mouse ) )
        {
            Rectangle thumb = ThumbRect;
            mGrabOffset = thumb.Contains( mouse ) ? mouse.Y - thumb.Y : thumb.Height / 2;
            mDragging = true;
        }
        if( !pressed )
            mDragging = false;

        if( mDragging )
        {
            int travel = mRect.Height - ThumbLength;
            if( travel > 0 )
            {
                int y = Math.Max( 0, Math.Min( travel, mouse.Y - mGrabOffset - mRect.Y ) );
                mScrollY = y * MaxScroll / travel;
            }
        }

        mWasPressed = pressed;
        mScrolled = ( mScrollY != oldScroll );
    }

    public void Draw( ColorF color )
    {
        Rectangle source = new Rectangle( 0, 0, mSprite.Surface.Width, mSprite.Surface.Height );
        mSprite.Draw( source, mRect, new ColorF( color.R * 0.5f, color.G * 0.5f, color.B * 0.5f, color.A ).GetColor() );
        mSprite.Draw( source, ThumbRect, color.GetColor() );
    }
}
}
