/*
 * Shows a full-screen animated tutorial over the game, with three pages of text boxes drawn around
 * example asteroids, a seedling, two trees and an animated mouse. Text comes from the "stage"
 * elements of an XML file; each stage becomes one text box, looked up by index. Reset opens the
 * window on the first page, the NEXT, PREV and DONE buttons send user messages that ReceiveMessage
 * turns into page changes or closing, and Close starts a fade that Update finishes by hiding the
 * window. Every Update eases per-page alphas, camera position, zoom and background alpha toward
 * targets that page changes set, and Draw renders from those eased values.
 */
using System;
using System.Collections.Generic;

using Jalromex;
using Jalromex.UI;
using Jalromex.Maths;
using Jalromex.Core;

using Tao.OpenGl;
using System.Xml;
using System.IO;
using System.Drawing;
using Jalromex.Drawing;

namespace ProcGenGame
{
    class HelpModeWindow : Jalromex.UI.Window
    {
        string filename = "Resources/tutorial.xml";
        /// <summary>
        /// One list of upper-cased lines per loaded stage; DrawTextBox index i selects the stage,
        /// and mWidths[i] holds the width of that stage's widest line.
        /// </summary>
        List<List<string>> mData = new List<List<string>>();
        List<float> mWidths = new List<float>();

        Asteroid mExampleAsteroid;
        Asteroid mExampleAsteroid2;
        /// <summary>
        /// Fade level of each page's text, indexed by page value minus one (SeedlingPage 0,
        /// TreePage 1, MovePage 2).
        /// </summary>
        float[] mAlphas = new float[] { 0f, 0f, 0f };
        Attributes mAverageAttributes = new Attributes( 0.5f, 0.5f, 0.5f );
        TreeDefense mExampleDefenseTree;
        TreeSeeder mExampleDysonTree;
        ColonyGame mGame;

        enum Page
        {
            None,
            SeedlingPage,
            TreePage,
            MovePage,
            NumPages
        };
        
        Page mCurrentPage = Page.None;

        Vector3f mCamPos = new Vector3f( 0, 0, 0 );
        Vector3f mCamTarget = new Vector3f( 0, 0, 0 );
        /// <summary>
        /// World-space anchors, in the same units as the asteroid positions; the camera target is
        /// set to one of the three focus points on entering a page.
        /// </summary>
        Vector3f mAgentPos = new Vector3f( -20 * 50, -20 * 30, 0 );

        Vector3f mAgentFocus = new Vector3f( -15 * 50, -10 * 50, 0 );
        Vector3f mAsteroidFocus = new Vector3f( -3 * 50, -2 * 50, 0 );
        Vector3f mSendFocus = new Vector3f( 30 * 50, -20 * 50, 0 );

        /// <summary>
        /// Mouse animation position, in screen pixels, because HandleMousePhase eases it toward
        /// GetScreenPos results.
        /// </summary>
        Vector3f mMousePos = new Vector3f( 0, 0, 0 );
        float mBackgroundAlpha = 0f;

        bool mClosing = false;
        float mScale = 0.5f;
        float mTargetScale = 0.5f;

        Button mNextButton;
        Button mPrevButton;
        Button mDoneButton;

        /// <summary>
        /// Step of the 15-step mouse demo cycle, and the pause left before the cursor moves toward
        /// that step's asteroid again.
        /// </summary>
        int mMousePhase;
        float mMousePauseTimer;

        public bool Closing { get { return mClosing; } }

        public HelpModeWindow()
            : base( Game.UI, null, new Rectangle( 0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight ) )
        {

            LoadXML();

            this.Resizeable = false;
            this.Moveable = false;
            this.HasCloseButton = false;
            this.AlwaysOnTop = true;

            mGame = Game.Instance.ColonyGame;

            mExampleAsteroid = new Asteroid( new Vector3f( 0, 0, 0 ) );
            mExampleAsteroid.Initialise();
            mExampleAsteroid.Activate( mAverageAttributes );
            mExampleAsteroid.Owner = 1;

            if ( mGame != null )
            {
                // Takes each example asteroid out of bucket [0, 0] of the running game, when there
                // is one, so the demo asteroids stay out of that bucket.
                mGame.Buckets[ 0, 0 ].Remove( mExampleAsteroid );
            }

            mExampleAsteroid2 = new Asteroid( new Vector3f( 60 * 50, 4 * 50, 0 ) );
            mExampleAsteroid2.Initialise();
            mExampleAsteroid2.Activate( mAverageAttributes );
            mExampleAsteroid2.Owner = 1;

            if ( mGame != null )
            {
                mGame.Buckets[ 0, 0 ].Remove( mExampleAsteroid2 );
            }

            NewTrees();

            uint buttonBottomOffset = 16;

            // Each button's release message carries a code in Data[0] (0 next, 1 previous, 2
            // done), which ReceiveMessage switches on.
            mNextButton = new Button( Manager, this, new Rectangle( 0, 0, 96, 64 ) );
            mNextButton.AnchorH = AnchorH.Right;
            mNextButton.AnchorV = AnchorV.Bottom;
            mNextButton.AnchorOffsetBottom = buttonBottomOffset;
            mNextButton.AnchorOffsetRight = buttonBottomOffset;
            mNextButton.Text = "NEXT";
            mNextButton.TextSize = 2.0f;
            mNextButton.Tooltip = "Show the next help page.";
            mNextButton.OnReleasedMessage = new Message();
            mNextButton.OnReleasedMessage.Type = MessageType.UserMessage;
            mNextButton.OnReleasedMessage.Data[ 0 ] = 0;
            this.AddWidget( mNextButton );

            mPrevButton = new Button( Manager, this, new Rectangle( 0, 0, 96, 64 ) );
            mPrevButton.AnchorH = AnchorH.Left;
            mPrevButton.AnchorV = AnchorV.Bottom;
            mPrevButton.AnchorOffsetBottom = buttonBottomOffset;
            mPrevButton.AnchorOffsetLeft = buttonBottomOffset;
            mPrevButton.Text = "PREV";
            mPrevButton.TextSize = 2.0f;
            mPrevButton.Tooltip = "Show the previous help page.";
            mPrevButton.OnReleasedMessage = new Message();
            mPrevButton.OnReleasedMessage.Type = MessageType.UserMessage;
            mPrevButton.OnReleasedMessage.Data[ 0 ] = 1;
            this.AddWidget( mPrevButton );

            mDoneButton = new Button( Manager, this, new Rectangle( 0, 0, 96, 64 ) );
            mDoneButton.AnchorH = AnchorH.Right;
            mDoneButton.AnchorV = AnchorV.Bottom;
            mDoneButton.AnchorOffsetBottom = buttonBottomOffset;
            // DONE shares the right edge with NEXT and is pushed 100 pixels further left, so the
            // two 96-wide buttons sit side by side with a 4-pixel gap.
            mDoneButton.AnchorOffsetRight = buttonBottomOffset + 100;
            mDoneButton.Text = "DONE";
            mDoneButton.TextSize = 2.0f;
            mDoneButton.Tooltip = "Close help and return to the game.";
            mDoneButton.OnReleasedMessage = new Message();
            mDoneButton.OnReleasedMessage.Type = MessageType.UserMessage;
            mDoneButton.OnReleasedMessage.Data[ 0 ] = 2;
            this.AddWidget( mDoneButton );

            mAlphas[ 0 ] = mAlphas[ 1 ] = mAlphas[ 2 ] = 0f;
        }

        /// <summary>
        /// Each "stage" element yields one entry, and every child node of it must have a "text"
        /// attribute. If the file is missing, mData stays empty and any later DrawTextBox call
        /// indexes past the end, so the file has to supply at least 12 stages (indices 0 to 11 are
        /// drawn).
        /// </summary>
        void LoadXML()
        {
            //laod in the string data
            if ( File.Exists( filename ) )
            {
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load( filename );

                XmlNodeList stages = xmlDoc.GetElementsByTagName( "stage" );

                int num = 0;
                foreach ( XmlElement node in stages )
                {
                    mData.Add( new List<string>() );
                    float width = 0f;
                    for ( int i = 0; i < node.ChildNodes.Count; i++ )
                    {
                        mData[ num ].Add( node.ChildNodes[ i ].Attributes[ "text" ].Value.ToUpper() );
                        width = Math.Max( width, Game.Font.GetStringWidthNoFormatting( mData[ num ][ i ] ) );
                    }
                    mWidths.Add( width );

                    num++;
                }
            }
        }

        /// <summary>
        /// Restarts the tutorial: the page is forced to None first so that ChangePage(SeedlingPage)
        /// always runs its enter logic, and camera and zoom are snapped to the origin and 0.2 so
        /// Update visibly pans and zooms in from there.
        /// </summary>
        public void Reset()
        {
            //we've seen the window before, so flag that bool as such
            Globals.P.SeenHelp = 1;

            mMousePos = new Vector3f( 0, 0, 0 );
            mMousePhase = 0;
            mMousePauseTimer = 0f;
            mBackgroundAlpha = 0f;

            mCurrentPage = Page.None;
            Show();

            mCamPos = mCamTarget = new Vector3f( 0, 0, 0 );
            mTargetScale = mScale = 0.2f;
            mClosing = false;

            ChangePage( Page.SeedlingPage );

            mDoneButton.Show();
            mNextButton.Show();
        }

        /// <summary>
        /// Only starts the fade-out; Update keeps shrinking the background alpha and calls Hide
        /// once it drops below 0.01.
        /// </summary>
        public void Close()
        {
            mClosing = true;

            mPrevButton.Hide();
            mNextButton.Hide();
            mDoneButton.Hide();
        }

        public override void Update()
        {
            // The window tracks the screen size, and each widget gets an UpdateBounds message
            // before base.Update so the anchored buttons reposition after a resize.
            this.Width = Game.Instance.ScreenWidth;
            this.Height = Game.Instance.ScreenHeight;

            foreach ( Widget widget in mWidgets )
            {
                Message m = new Message();
                m.Type = MessageType.UpdateBounds;
                widget.ReceiveMessage( this, m );
            }
            base.Update();

            // Per-frame easing factor of 0.06. A page alpha fading in from 0 reaches 0.06 after
            // one update and 0.1164 after two, while fading out uses the faster factor 0.2.
            float alphaRate = 3f * ( 1f / 50f );
            float rate = 0.2f;

            for ( int i = 0; i < 3; i++ )
            {
                // Only the current page's text fades in, and while closing all of them fade out;
                // with page None the test never matches, so all three fade.
                if ( i == (int)mCurrentPage - 1 && !mClosing )
                {
                    mAlphas[ i ] += ( 1f - mAlphas[ i ] ) * alphaRate;
                }
                else
                {
                    mAlphas[ i ] += ( 0f - mAlphas[ i ] ) * rate;
                }
            }

            UpdatePage();
            HandleMousePhase();

            // Fixed 0.016 step per update, independent of real frame time.
            mExampleDefenseTree.Update( 0.016f );
            mExampleDysonTree.Update( 0.016f );

            mCamPos += ( mCamTarget - mCamPos ) * alphaRate;
            mScale += ( mTargetScale - mScale ) * alphaRate;

            if ( !mClosing )
            {
                mBackgroundAlpha += ( 1f - mBackgroundAlpha ) * 0.2f;
            }
            else
            {
                // Multiplying by 0.92 each update takes the alpha from 1 to below 0.01 in 56
                // updates, after which the window hides itself and clears the closing flag.
                mBackgroundAlpha *= 0.92f;
                if ( mBackgroundAlpha < 0.01f )
                {
                    mBackgroundAlpha = 0f;
                    Hide();
                    mClosing = false;
                }
            }
        }

        public override void Draw()
        {
            Gl.glBindTexture( Gl.GL_TEXTURE_2D, 0 );            
            Gl.glBlendFunc( Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA );

            // While closing, the backdrop stays opaque until the background alpha falls to 0.5,
            // then fades linearly: 0.4 gives 0.8 and 0.1 gives 0.2.
            float alpha = mBackgroundAlpha;
            if ( mClosing )
            {
                alpha = 2f * Math.Min( 0.5f, mBackgroundAlpha );
            }

            Gl.glColor4f( 1.0f, 0.98f, 0.92f, alpha );
            int width = Game.Instance.ScreenWidth;
            int height = Game.Instance.ScreenHeight;
            Gl.glBegin( Gl.GL_QUADS );
            Gl.glVertex2i( 0, 0 );
            Gl.glVertex2i( width, 0 );
            Gl.glVertex2i( width, height );
            Gl.glVertex2i( 0, height );
            Gl.glEnd();

            // World-to-screen transform: centre of screen, then zoom, then camera offset;
            // GetScreenPos repeats this arithmetic so text boxes can be placed in plain screen
            // coordinates.
            Gl.glPushMatrix();
            Gl.glTranslatef( width / 2, height / 2, 0 );
            Gl.glScalef( mScale, mScale, 0 );

            Gl.glTranslatef( -mCamPos.X, -mCamPos.Y, 0 );

            // The scene is only drawn until the closing fade passes the halfway point, which is
            // where the flash overlay below is brightest.
            if ( !mClosing || mBackgroundAlpha > 0.5f )
            {
                mExampleAsteroid.Render( mScale );
                mExampleAsteroid2.Render( mScale );
                // The batch is flushed before the immediate-mode draws that follow so the queued
                // asteroid sprites are drawn first.
                Batcher.Instance.Flush();

                Game.Instance.DrawAsteroidRock();

                Agent.DrawSeedling( mAverageAttributes, mScale * 3f, mAgentPos, 1, 0, 0, 1, 3f );

                mExampleDefenseTree.Render( mScale );
                mExampleDysonTree.Render( mScale );

                Batcher.Instance.Flush();
            }

            Gl.glPopMatrix();

            DrawMouse();

            Vector3f pos = new Vector3f( 0, 0, 0 );

            float aspectRatio = (float)Game.Instance.ScreenWidth / (float)Game.Instance.ScreenHeight;

            if ( mAlphas[ 0 ] > 0.01f )
            {
                // Text offsets are added in world units, with X offsets scaled by the aspect ratio
                // so boxes spread further sideways on wider screens.
                pos = GetScreenPos( mAgentPos + new Vector3f( 180 * aspectRatio, -125, 0 ) );
                DrawTextBox( pos, 2.0f, 0, mAlphas[ 0 ] );

                pos = GetScreenPos( mAgentPos + new Vector3f( 0, -125, 0 ) );
                DrawTextBox( pos, 1.0f, 1, mAlphas[ 0 ] );

                pos = GetScreenPos( mAgentPos + new Vector3f( -50.0f * aspectRatio, 40, 0 ) );
                DrawTextBox( pos, 1.0f, 2, mAlphas[ 0 ] );

                pos = GetScreenPos( mAgentPos + new Vector3f( 80 * aspectRatio, 0, 0 ) );
                DrawTextBox( pos, 1.0f, 3, mAlphas[ 0 ] );

                pos = GetScreenPos( mAgentPos + new Vector3f( -50 * aspectRatio, 260, 0 ) );
                DrawTextBox( pos, 2.0f, 4, mAlphas[ 0 ] );
            }
            if ( mAlphas[ 1 ] > 0.01f )
            {
                pos = GetScreenPos( mAsteroidFocus + new Vector3f( 0, -400, 0 ) );
                DrawTextBox( pos, 2.0f, 5, mAlphas[ 1 ] );

                // Button-style icons showing a seedling and a missile are drawn at fixed pixel
                // offsets from text box 5; each box is flushed before its icon is drawn on top.
                Game.DrawBox( Game.TextureIndex.UIButton, 8, new RectangleF( pos.X + 150, pos.Y + 314, 70, 35 ), new ColorF( 1, 1, 1, 1 ) );
                Batcher.Instance.Flush();
                Agent.DrawSeedling( mExampleAsteroid.Attribs, 1, new Vector3f( pos.X + 150 + 35, pos.Y + 314 + 22, 0 ), 1, 0, 0, 1, 1.5708f );

                Game.DrawBox( Game.TextureIndex.UIButton, 8, new RectangleF( pos.X + 240, pos.Y + 380, 70, 35 ), new ColorF( 1, 1, 1, 1 ) );
                Batcher.Instance.Flush();
                Missile.DrawMissile( mExampleAsteroid.Attribs, 1, new Vector3f( pos.X + 240 + 35, pos.Y + 380 + 25, 0 ), 1, 0, 0, 1, 4.7123f );

                pos = GetScreenPos( mExampleDysonTree.Position + new Vector3f( -200, -50, 0 ) );
                DrawTextBox( pos, 1.0f, 6, mAlphas[ 1 ] );

                pos = GetScreenPos( mExampleDefenseTree.Position + new Vector3f( -160, -40, 0 ) );
                DrawTextBox( pos, 1.0f, 7, mAlphas[ 1 ] );
            }
            if ( mAlphas[ 2 ] > 0.01f )
            {
                pos = GetScreenPos( mSendFocus + new Vector3f( -2300 * aspectRatio, -2300, 0 ) );
                DrawTextBox( pos, 2.0f, 8, mAlphas[ 2 ] );
            }

            // Widgets are drawn by hand here, skipping hidden ones, because the buttons are shown
            // and hidden as pages change.
            foreach ( Widget widget in mWidgets )
            {
                if ( !widget.Hidden )
                {
                    widget.Draw();
                }
            }

            Batcher.Instance.Flush();

            if ( mClosing )
            {
                Gl.glBindTexture( Gl.GL_TEXTURE_2D, 0 );

                // Flash overlay while closing: sin(alpha * pi) is 0 at alpha 1, peaks at 1 when
                // alpha is 0.5 and returns to 0 as alpha reaches 0.
                float temp = ( float )Math.Sin( mBackgroundAlpha * Math.PI );

                Gl.glColor4f( 1.0f, 0.98f, 0.92f, temp );
                width = Game.Instance.ScreenWidth;
                height = Game.Instance.ScreenHeight;
                Gl.glBegin( Gl.GL_QUADS );
                Gl.glVertex2i( 0, 0 );
                Gl.glVertex2i( width, 0 );
                Gl.glVertex2i( width, height );
                Gl.glVertex2i( 0, height );
                Gl.glEnd();
            }

            GLSprite bg = Game.GetSprite( Game.TextureIndex.Background );
            if ( bg != null )
            {
                // The 512 by 512 background texture is stretched over the screen at most 50 of 255
                // opacity.
                bg.Draw( new Rectangle( 0, 0, 512, 512 ), new Rectangle( 0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight ), Color.FromArgb( ( byte )( mBackgroundAlpha * 50 ), 255, 255, 255 ), false, false, 0 );
            }
        }

        /// <summary>
        /// Draws stage i as a box sized to its widest line times textSize and tall enough for all
        /// its lines, then lists the lines downward one line height apart, with the counter
        /// widthAdded used as the line index. pos is the top-left corner in screen pixels.
        /// </summary>
        void DrawTextBox( Vector3f pos, float textSize, int i, float alpha )
        {
            ColorF col = new ColorF( 1, 1, 1, alpha );

            int widthAdded = 0;
            int lineSep = ( int )( Game.Font.LineHeight * textSize );

            Game.DrawBox( Game.TextureIndex.UIWindow, 8, new RectangleF( pos.X, pos.Y, mWidths[ i ] * textSize, lineSep * mData[ i ].Count ), col );   // this with no batcher flush leads to strange flickering with sprites

            Batcher.Instance.Flush();

            for ( widthAdded = 0; widthAdded < mData[ i ].Count; widthAdded++ )
            {
                Game.Font.BatchString( mData[ i ][ widthAdded ], new Vector3f( pos.X, pos.Y + widthAdded * lineSep, 0 ), col, false, textSize );
            }
        }

        /// <summary>
        /// Same mapping Draw applies with OpenGL: with scale 0.5, camera at the origin and a
        /// 1280-wide screen, world X 100 maps to 100 * 0.5 + 640 = 690 pixels.
        /// </summary>
        public Vector3f GetScreenPos( Vector3f pos )
        {
            float scale = mScale;

            float xpos = ( pos.X - mCamPos.X ) * scale + Game.Instance.ScreenWidth / 2;
            float ypos = ( pos.Y - mCamPos.Y ) * scale + Game.Instance.ScreenHeight / 2;

            return new Vector3f( xpos, ypos, 0 );
        }         

        /// <summary>
        /// Calling with the current page does nothing; otherwise the old page's exit logic runs
        /// before the new page's entry logic, and the page value changes last.
        /// </summary>
        void ChangePage( Page toPage )
        {
            if ( toPage != this.mCurrentPage )
            {
                LeavePage( this.mCurrentPage );
                EnterPage( toPage );

                this.mCurrentPage = toPage;
            }
        }

        /// <summary>
        /// Chooses how many world units the page should show (500, 900 or 5000, or 1000 on None)
        /// and sets the zoom so that width fits the smaller screen dimension. At 1280 by 720 on
        /// TreePage the ratios are 0.703 and 1.25, so the scale target is 0.8 and 900 units span
        /// the 720-pixel height.
        /// </summary>
        void UpdatePage()
        {
            float width = 50 * 20;

            switch ( mCurrentPage )
            {
                case Page.SeedlingPage:
                    width = 50 * 10;
                    break;
                case Page.TreePage:
                    width = 50 * 18;
                    break;
                case Page.MovePage:
                    width = 50 * 100;
                    break;
            }

            float ratioX = width / (float)Game.Instance.ScreenWidth;
            float ratioY = width / (float)Game.Instance.ScreenHeight;

            mTargetScale = 1f / (float)Math.Max( ratioX, ratioY );
        }

        /// <summary>
        /// Restores the button that the page being left had hidden: MovePage hides NEXT,
        /// SeedlingPage hides PREV.
        /// </summary>
        void LeavePage( Page page )
        {
            switch ( page )
            {
				case Page.MovePage:
                    mNextButton.Show();
                    break;
                case Page.SeedlingPage:
                    mPrevButton.Show();
                    break;
            }
        }

        void EnterPage( Page page )
        {
            switch ( page )
            {
                // On the first page PREV is hidden, and NEXT is shown again in case the window was
                // last closed from a state where it was hidden.
                case Page.SeedlingPage:
                    mPrevButton.Hide();
                    mNextButton.Show();
                    mCamTarget = mAgentFocus;
                    break;
                case Page.TreePage:
                    mCamTarget = mAsteroidFocus;
                    // Rebuilds both trees with new random seeds, so their growth replays every
                    // time this page is entered.
                    NewTrees();
                    break;
                case Page.MovePage:
                    mNextButton.Hide();
                    mPrevButton.Show();
                    mCamTarget = mSendFocus;
                    // The mouse demo restarts from step 0 at the screen origin whenever this page
                    // is entered.
                    mMousePos = new Vector3f( 0, 0, 0 );
                    mMousePhase = 0;
                    break;

            }
        }


        /// <summary>
        /// Runs every update whatever the page, although DrawMouse only shows it on MovePage. The
        /// timer counts down 0.016 per update; once it goes negative the cursor eases 6% of the way
        /// toward the current step's asteroid each update.
        /// </summary>
        void HandleMousePhase()
        {
            mMousePauseTimer -= 0.016f;

            Vector3f from = new Vector3f( 0, 0, 0 );
            Vector3f to = new Vector3f( 0, 0, 0 );

            // Steps 1, 3, 12, 13 and 14 target the second asteroid; all other steps, including 4
            // to 11, target the first one.
            switch ( mMousePhase )
            {               
                case 0:
                    from = GetScreenPos( mExampleAsteroid.Position ); //asteroid 1
                    break;
                case 1:
                    from = GetScreenPos( mExampleAsteroid2.Position );
                    break;
                case 2:
                    from = GetScreenPos( mExampleAsteroid.Position );
                    break;
                case 3:
                case 12:
                case 13:
                case 14:
                    from = GetScreenPos( mExampleAsteroid2.Position );
                    break;
                default:
                    from = GetScreenPos( mExampleAsteroid.Position );
                    break;
            }
                    
            if ( mMousePauseTimer < 0 )
            {
                mMousePos += ( from - mMousePos ) * 0.06f;

                // if close enough to pos, move on to next phase
                to = mMousePos - from;
                // Arrival is a squared distance below 0.01, that is within 0.1 pixels; the step
                // then advances, wrapping 14 back to 0, and the new step's pause is set.
                if ( to.LengthSquared < 0.01f )
                {
                    mMousePauseTimer = 0;

                    mMousePhase++;
                    mMousePhase %= 15;

                    switch ( mMousePhase )
                    {
                        case 0:
                           mMousePauseTimer = 1f;

                            break;
                        case 1:
                            mMousePauseTimer = 1f;
                            break;
                        case 2:
                            mMousePauseTimer = 1f;
                            break;
                            
                        case 3:
                            mMousePauseTimer = 1f;
                            break;
                        case 4:
                            mMousePauseTimer = 1f;
                            break;
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                            mMousePauseTimer = 0.1f;
                            // Steps 5 to 10 alternate short pauses: odd steps wait 0.1 and even
                            // steps 0.2, giving the rapid click pattern.
                            if ( mMousePhase % 2 == 0 )
                            {
                                mMousePauseTimer = 0.2f;
                            }
                            break;
                        case 11:
                            mMousePauseTimer = 1.5f;
                            break;
                        case 12:
                            mMousePauseTimer = 0.5f;
                            break;
                        case 13:
                            mMousePauseTimer = 0.2f;
                            break;
                        case 14:
                            mMousePauseTimer = 1f;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the text box and button state for the current step: 1 shows stage 9 with the left
        /// button down, 3 shows stage 10 with the right button down, and steps 5 to 14 show stage
        /// 11.
        /// </summary>
        void DrawMouse()
        {
            if ( mCurrentPage != Page.MovePage )
            {
                return;
            }

            switch ( mMousePhase )
            {
                case 0:
                case 2:
                case 4:
                    DrawMouse( mMousePos, false, false );
                    break;
                case 1:
                    DrawTextBox( mMousePos + new Vector3f( 0, -60, 0 ), 2.0f, 9, mAlphas[ 2 ] );
                    DrawMouse( mMousePos, true, false );
                    break;
                case 3:
                    DrawTextBox( mMousePos + new Vector3f( 0, -60, 0 ), 2.0f, 10, mAlphas[ 2 ] );
                    DrawMouse( mMousePos, false, true );
                    break;
                case 13:
                    DrawTextBox( mMousePos + new Vector3f( 0, -60, 0 ), 2.0f, 11, mAlphas[ 2 ] );
                    DrawMouse( mMousePos, true, false );
                    break;
                case 12:
                case 14:
                        DrawTextBox( mMousePos + new Vector3f( 0, -60, 0 ), 2.0f, 11, mAlphas[ 2 ] );
                        DrawMouse( mMousePos, false, false);
                    break;
                default:
                    DrawTextBox( mMousePos + new Vector3f( 0, -60, 0 ), 2.0f, 11, mAlphas[ 2 ] );
                    // Covers steps 5 to 11, where odd steps (5, 7, 9, 11) draw the right button
                    // pressed.
                    DrawMouse( mMousePos, false, ( mMousePhase % 2 > 0 ) );
                    break;
            }


        }
        
        /// <summary>
        /// Draws a 32 by 48 mouse body with two 10 by 14 button sprites. With xpos at pos.X + 16
        /// the left button starts at pos.X + 1 and the right at pos.X + 21; a pressed button is
        /// drawn in full white and an unpressed one in half grey.
        /// </summary>
        void DrawMouse( Vector3f pos, bool leftPressed, bool rightPressed )
        {
            float width = 32;
            float height = 48;

            float xpos = (pos.X + width / 2);
            float ypos = 10;
            float ysize = 14;

            ColorF col = new ColorF( 1, 1, 1, mBackgroundAlpha );
            ColorF pressed = new ColorF( 0.5f, 0.5f, 0.5f, mBackgroundAlpha);

            Game.DrawBox( Game.TextureIndex.UIWindow, 4, new RectangleF( pos.X, pos.Y, width, height ), col );
            
            Game.TextureIndex spriteIndex = leftPressed ? Game.TextureIndex.UIButtonMouseLeftDown : Game.TextureIndex.UIButtonMouseLeft;
            ColorF spriteCol = leftPressed ? col : pressed;
            Game.DrawBox( spriteIndex, 4, new RectangleF( xpos - ypos - ypos / 2, pos.Y + 2, ypos, ysize ), spriteCol );

            spriteIndex = rightPressed ? Game.TextureIndex.UIButtonMouseLeftDown : Game.TextureIndex.UIButtonMouseLeft;
            spriteCol = rightPressed ? col : pressed;
            Game.DrawBox( spriteIndex, 4, new RectangleF( xpos + ypos - ypos / 2, pos.Y + 2, ypos, ysize ), spriteCol );
        }

        /// <summary>
        /// Both trees are attached to the first example asteroid, placed from its position plus a
        /// Vector3f built from radius and multiplied by the asteroid's radius, with a one-unit
        /// growth time.
        /// </summary>
        void NewTrees()
        {
            float radius = 3.0f;

            mExampleDefenseTree = new TreeDefense( Game.GameRandom.Next(), radius, new Vector3f( radius ) * mExampleAsteroid.Radius + mExampleAsteroid.Position, 10, mExampleAsteroid );
            mExampleDefenseTree.BaseStalk.SetGrowthTime( 1.0f );

            radius = 3.8f;
            mExampleDysonTree = new TreeSeeder( Game.GameRandom.Next(), radius, new Vector3f( radius ) * mExampleAsteroid.Radius + mExampleAsteroid.Position, 10, true, mExampleAsteroid );
            mExampleDysonTree.BaseStalk.SetGrowthTime( 1.0f );

        }

        #region Process Messages

        public override bool ReceiveMessage( Widget SourceWidget, Message message )
        {

            if ( message.Type == MessageType.UserMessage )
            {
                switch ( message.Data[ 0 ] )
                {
                    // NEXT steps forward one page and stops at MovePage, since NumPages is pulled
                    // back by one.
                    case 0: // show next page
                            int page = ( int )mCurrentPage;
                            page++;
                            if ( page == ( int )Page.NumPages )
                            {
                                page--;
                            }
                            ChangePage( (Page)page );
                            return true;
                    case 1: // show previous page
                            // PREV steps back one page and stops at SeedlingPage, since value 0 is
                            // Page.None.
                            page = ( int )mCurrentPage;
                            page--;
                            if ( page == 0 )
                            {
                                page++;
                            }
                            ChangePage( (Page)page );
                            return true;
                    case 2: // exit
                            // Inside a running game the close request goes through the game's
                            // CloseHelp; without one the window closes itself.
                            if ( mGame != null )
                            {
                                mGame.CloseHelp();
                            }
                            else
                            {
                                Close();
                            }
                            return true;
                }
            }

            // Any other message, or a user code other than 0 to 2, is passed to the base window.
            return base.ReceiveMessage( SourceWidget, message );
        }
        #endregion
    }
}
