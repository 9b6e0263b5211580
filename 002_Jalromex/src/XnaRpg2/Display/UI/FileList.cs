/*
 * Shows a directory listing in a bordered box and lets the user pick a file with the mouse. The
 * constructor reads the starting directory through Populate, which builds separate file and
 * directory name arrays, sizes the scroll bar and calls BuildDisplayList to fill only the rows
 * that fit at the current scroll offset. Each frame, Update hit-tests the mouse against those
 * rows. Clicking a directory (drawn YellowGreen) moves mPath and repopulates, while clicking a
 * file (drawn White) sets mResult, which makes Finished true. Draw paints the background, a title
 * shortened to fit, the visible rows and the scroll bar.
 */
#region using
using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Drawing;
using SdlDotNet.Input;
using Tao.OpenGl;
using System.IO;
using Jalromex.Core;

#endregion
namespace Jalromex.UI.Legacy
{
public class FileList
{
    /// <summary>
    /// Finished turns true once a file row is clicked, and every Populate resets it to false.
    /// </summary>
    public bool Finished { get { return ( mResult != null ); } }
    public string Result
    {
        get
        {
            // Joins the current directory and the chosen name with a slash, e.g. mPath "data/maps"
            // and mResult "town.map" give "data/maps/town.map".
            return string.Format( "{0}/{1}", mPath, mResult );
        }
    }

    protected string[] mFileList = null;
    protected string[] mDirectoryList = null;
    protected Rectangle mDimensions;
    protected string mTitle = null;
    protected GraphicBox mBackgroundBox = null;
    protected BitmapFont mFont = null;
    /// <summary>
    /// Rows visible at the current scroll offset, possibly shortened with "..." to fit the width;
    /// slots past the last entry stay null and are skipped by Update and Draw.
    /// </summary>
    protected string[] mDisplayList = null;
    protected string[] mNameList = null; // the full names of the shown entries
    /// <summary>
    /// Per-row colour; YellowGreen marks a directory, and Update relies on that colour to tell
    /// directories from files.
    /// </summary>
    protected Color[] mDisplayListColors = null;
    protected string mResult = null;
    protected string mPath;
    protected string mMask;
    protected ScrollBarY mScrollBarY = null;
    /// <summary>
    /// Row pitch is the font line height plus 2 px; the header is one row plus 4 px.
    /// </summary>
    protected int mListSpacing { get { return mFont.LineHeight + 2; } }
    protected int mHeaderSize { get { return mListSpacing + 4; } }
    protected int mFooterSize = 4;
    protected int mHighlight = -1;
    protected int mSelected = -1;
    /// <summary>
    /// Set on a click and cleared only once the primary button is released, so holding the button
    /// selects at most once.
    /// </summary>
    protected bool mDebounce = false;

    public FileList( string path, string mask, GraphicBox box, BitmapFont font, Rectangle dimensions, string scrollBarFileName )
    {
        // Backslashes become forward slashes because the "../" handling and Result both work on
        // '/'.
        mPath = path.Replace( '\\', '/' );
        mMask = mask;
        mBackgroundBox = box;
        mFont = font;
        mDimensions = dimensions;

        CheckDimensions();

        // assume a sort of minimum scroll bar size here (16)
        mScrollBarY = new ScrollBarY( scrollBarFileName,
            mDimensions.X + mDimensions.Width - 16,
            mDimensions.Y + mHeaderSize,
            mDimensions.Height - mHeaderSize - mFooterSize, 0 );

        // If the directory cannot be read, the list shows a single red row carrying the exception
        // message instead of throwing out of the constructor; the display and name lists then
        // share the file array.
        try
        {
            Populate( mPath, mMask );
        }
        catch( Exception ex )
        {
            mFileList = new string[1];
            mFileList[0] = "ERROR: " + ex.Message;
            mDirectoryList = new string[1];
            mDirectoryList[0] = "ERROR";
            mDisplayList = mNameList = mFileList;
            mDisplayListColors = new Color[1];
            mDisplayListColors[0] = Color.Red;
        }
    }

    public virtual void Update()
    {
        if( !Mouse.IsButtonPressed( MouseButton.PrimaryButton ) )
            mDebounce = false;

        // Highlight and selection are recomputed from scratch every frame, so they hold only while
        // the mouse is over a row.
        mHighlight = -1;
        mSelected = -1;

        int mousex = Mouse.MousePosition.X;
        int mousey = Mouse.MousePosition.Y;

        if( RectContains( mDimensions, mousex, mousey ) )
        {
            Rectangle itemrect = new Rectangle();

            for( int i = 0; i < mDisplayList.Length; i++ )
            {
                if( mDisplayList[i] == null )
                    continue;

                itemrect.X = mDimensions.X + 4;
                // Row i sits mListSpacing*i below the header, and its hit box is only as wide as
                // its displayed text.
                itemrect.Y = mDimensions.Y + mHeaderSize + (mListSpacing * i);
                itemrect.Height = mFont.LineHeight;
                itemrect.Width = mFont.GetStringWidth( mDisplayList[i] );
                if( RectContains( itemrect, mousex, mousey ) )
                {
                    mHighlight = i;

                    if( Mouse.IsButtonPressed( MouseButton.PrimaryButton ) && !mDebounce )
                    {
                        mSelected = i;
                        mDebounce = true;
                        if( mDisplayListColors[i] == Color.YellowGreen )
                        {
                            if( mDisplayList[i] == "../" )
                            {
                                // "../" drops the last '/' segment, e.g. "data/maps" becomes
                                // "data"; a path with no slash becomes "", which then gets no
                                // "../" row.
                                if( !mPath.Contains( "/" ) )
                                {
                                    mPath = "";
                                }
                                else
                                {
                                    mPath = mPath.Substring( 0, mPath.LastIndexOf( '/' ) );
                                }
                                Populate( mPath, mMask );
                                // The break is needed because Populate has just replaced
                                // mDisplayList, so later indexes would refer to the new listing.
                                break;
                            }
                            else
                            {
                                // Populate does not strip a leading separator from directory
                                // names, so the name is appended to mPath as it stands.
                                mPath = mPath + mNameList[i];
                                Populate( mPath, mMask );
                                break;
                            }
                        }
                        else
                        {
                            // A file click only records the name; the caller reads Finished and
                            // Result.
                            mResult = mNameList[i];
                        }
                    }
                }
            }
        }

        mScrollBarY.Update();
        // Scrolling rebuilds the visible rows from the new offset.
        if( mScrollBarY.Scrolled )
        {
            BuildDisplayList();
        }
    }

    public void SetPosition( int x, int y )
    {
        mDimensions.X = x;
        mDimensions.Y = y;
    }

    public void SetSize( int w, int h )
    {
        mDimensions.Width = w;
        mDimensions.Height = h;
        CheckDimensions();
    }

    /// <summary>
    /// Width and height are raised to at least 100 px; SetPosition does not call this because
    /// moving cannot shrink the box.
    /// </summary>
    protected void CheckDimensions()
    {
        // make adjustments in order to fit the "minimum" window size
        if( mDimensions.Width < 100 )
            mDimensions.Width = 100;

        if( mDimensions.Height < 100 )
            mDimensions.Height = 100;
    }

    protected void Populate( string path, string mask )
    {
        // Reset the result
        mResult = null;

        // BEWARE OF SVN!  You really don't want to load up your own SVN files into your application at runtime!
        string cleanPath = path;

        // Directory.GetFiles returns paths prefixed with the searched path, so removing
        // cleanPath.Length characters and then a leading '/' leaves the bare file name.
        string[] files = Directory.GetFiles( cleanPath, mask );
        List<string> list = new List<string>( files );

        for( int i = 0; i < list.Count; i++ )
        {
            list[i] = list[i].Remove( 0, cleanPath.Length );
            if( list[i].StartsWith( "/" ) )
            {
                list[i] = list[i].Substring( 1 );
            }
        }
        mFileList = list.ToArray();

        string[] dirList = Directory.GetDirectories( cleanPath );
        list.Clear();
        list.AddRange( dirList );
        if( list.Count > 0 )
        {
            // Drops the first directory when its path contains "/.svn", keeping that folder out of
            // the listing as the comment above warns.
            if( list[0].Contains( "/.svn" ) )
            {
                list.Remove( list[0] );
            }
        }
        for( int i = 0; i < list.Count; i++ )
        {
            list[i] = list[i].Remove( 0, cleanPath.Length );
        }
        dirList = list.ToArray();

        // Any path longer than one character gets a "../" row at index 0, ahead of the
        // subdirectories.
        if( path.Length > 1 )
        {
            mDirectoryList = new string[dirList.Length + 1];
            for( int i = 0; i < dirList.Length; i++ )
                mDirectoryList[i + 1] = list[i];
            mDirectoryList[0] = "../";
        }
        else
            mDirectoryList = dirList;

        mTitle = string.Format( "Index of {0}:", path );

        // The scrollable height counts every directory and file plus one extra row.
        mScrollBarY.SetDataHeight( ( mFileList.Length + mDirectoryList.Length + 1 ) * mListSpacing );
        BuildDisplayList();
    }

    protected void BuildDisplayList()
    {
        int y = mDimensions.Y + mHeaderSize;
        int startPos = y;
        int maxPos = mDimensions.Y + mDimensions.Height - mFooterSize - mFont.LineHeight;
        // With Y 0, Height 200 and a 14 px font: spacing is 16, header 20 and footer 4. So y
        // starts at 20, maxPos is 200-4-14 = 182 and numlines is 162/16+1 = 11, matching the 11
        // rows at y = 20, 36, ..., 180.
        int numlines = ( maxPos - y ) / mListSpacing + 1;

        int maxItems = mFileList.Length + mDirectoryList.Length;
        // The first shown entry is the scroll offset in whole rows, e.g. ScrollY 40 with spacing
        // 16 starts at entry 2; directories come before files in this combined index.
        int index = mScrollBarY.ScrollY / mListSpacing;
        int indexReset = index;
        int j = 0;

        mDisplayList = new string[numlines];
        mNameList = new string[numlines];
        mDisplayListColors = new Color[numlines];

        while( y <= maxPos && index < maxItems )
        {
            string str;
            if( index < mDirectoryList.Length )
            {
                str = mDirectoryList[index];
                mDisplayListColors[j] = Color.YellowGreen;
            }
            else
            {
                str = mFileList[index - mDirectoryList.Length];
                mDisplayListColors[j] = Color.White;
            }

            // mNameList keeps the full name for navigation and Result, while mDisplayList may hold
            // a shortened copy.
            mNameList[j] = str;
            int width = mFont.GetStringWidth( str );
            if( width > mDimensions.Width - 8 )
            {
                str = ShortenString( mDimensions.Width - 8, str );
            }

            mDisplayList[j] = str;
            j++;
            y += mListSpacing;
            index++;
        }
    }

    protected bool RectContains( Rectangle rect, int x, int y )
    {
        // Strict comparisons leave points on the edges outside.
        return ( x > rect.Left && x < rect.Right && y > rect.Top && y < rect.Bottom );
    }

    protected string ShortenString( int desiredPixelWidth, string toShorten )
    {
        string str = toShorten;
        int width = mFont.GetStringWidth( str );
        int guess = 0;
        int length = toShorten.Length;
        int turn = 0;
        // Cuts a gap out of the middle and widens it one character per turn, alternating sides:
        // "abcdefghij" gives "abcde...hij", then "abcd...hij", then "abcd...ij", until the width
        // fits.
        int before = length / 2;
        int after = before + 1;

        do
        {
            turn++;
            if( turn % 2 == 0 ) // even turn
                before--;
            else
                after++;

            // When the gap reaches either end, the loop stops and the last candidate is returned
            // even if it is still too wide; strings of three characters or fewer come back
            // unchanged.
            if( before < 0 || after >= length )
            {
                break;
            }

            str = string.Format( "{0}...{1}", toShorten.Substring( 0, before ), toShorten.Substring( after ) );
            guess = mFont.GetStringWidth( str );
        }
        while( guess > desiredPixelWidth );

        return str;
    }

    public virtual void Draw()
    {
        // draw overall background
        mBackgroundBox.Draw( mDimensions, new ColorF( .50f, .50f, .50f, 1f ) );

        // Draw the title
        string title = mTitle;
        // The title is centred and shortened with ShortenString if it is wider than the box minus
        // 8 px.
        if( title != null )
        {
            if( mFont.GetStringWidth( title ) > mDimensions.Width - 8 )
            {
                title = ShortenString( mDimensions.Width - 8, title );
            }
            mFont.PrintString( title,
                mDimensions.X + mDimensions.Width / 2 - mFont.GetStringWidth( title ) / 2,
                mDimensions.Y + 2, Color.White, true );
        }

        // draw the list 
        int y = mDimensions.Y + mHeaderSize;
        int startPos = y;

        int index = 0;

        // startPos advances only for non-null rows; BuildDisplayList fills rows from index 0
        // without gaps, so this matches the mListSpacing*j position used for the highlight box and
        // in Update.
        for( int j = 0; j < mDisplayList.Length; j++ )
        {
            if( mDisplayList[j] != null )
            {
                // The highlighted row gets a lighter box behind its text, sized like the hit box
                // in Update.
                if( mHighlight == j )
                {
                    Rectangle itemrect = new Rectangle();
                    itemrect.X = mDimensions.X + 4;
                    itemrect.Y = mDimensions.Y + mHeaderSize + ( mListSpacing * j );
                    itemrect.Height = mFont.LineHeight;
                    itemrect.Width = mFont.GetStringWidth( mDisplayList[j] );
                    mBackgroundBox.Draw( itemrect, new ColorF( .75f, .75f, .75f, 1f ) );
                    mFont.PrintString( mDisplayList[j], mDimensions.X + 4, startPos,
                        mDisplayListColors[j], true );
                }
                else
                {
                    mFont.PrintString( mDisplayList[j], mDimensions.X + 4, startPos,
                        mDisplayListColors[j] );
                }
                startPos += mListSpacing;
            }
        }

        mScrollBarY.Draw( new ColorF( 1f, 1f, 1f, 1f ) );
    }
}
}
