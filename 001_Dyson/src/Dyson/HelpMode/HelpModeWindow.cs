/*
 * Runs a full-screen tutorial overlay that pans and zooms a small demo scene of two asteroids, a
 * seedling, two trees and an animated mouse between stages read from an XML file. The constructor
 * builds the scene and the buttons and loads the stages; Reset must run before the window is shown
 * so the stage, camera and fade state start from stage 0. Each frame Update advances the stage
 * blend, mouse demo and trees and eases the camera and fade, and Draw renders from that state.
 * Button presses come back through ReceiveMessage, which moves the target stage or starts closing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Tao.OpenGl;
using Jalromex;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.UI;
using I = System.Int32;
using F = System.Single;
using D = System.Double;
using L = System.Int64;
using B = System.Byte;
using S = System.String;
using V = System.Object;
using U = System.UInt32;
using SB = System.SByte;
using US = System.UInt16;
using UL = System.UInt64;
using BL = System.Boolean;

namespace Dyson
{
    class HelpModeWindow : Window
    {
        string filename = "Resources/tutorial.xml";
        List<HelpModeStage> mStages = new List<HelpModeStage>();
        #region Nested types

        /// <summary>
        /// Holds the text of every loaded box; each box stores only its index into this list, and
        /// LoadXML appends to it on every call.
        /// </summary>
        private static List<S> mData = new List<S>();
        private static S GetString(I index) { return mData[index]; }

        #endregion

        #region Fields

        Attributes mAverageAttributes = new Attributes(0.5f, 0.5f, 0.5f);

        Asteroid mExampleAsteroid;
        Asteroid mExampleAsteroid2;

        TreeDefense mExampleDefenseTree;
        TreeSeeder mExampleDysonTree;

        /// <summary>
        /// mCamPos eases toward mCamTarget each frame in Update, and Draw and GetScreenPos both use
        /// mCamPos as the centre of the view.
        /// </summary>
        Vector3f mCamPos = new Vector3f(0, 0);
        Vector3f mCamTarget = new Vector3f(0, 0);

        Vector3f mAgentPos = new Vector3f(-1100, -650, 0);
        Vector3f mAgentFocus = new Vector3f(-770, -520, 0);

        Vector3f mAsteroidFocus = new Vector3f(-150, -100, 0);
        Vector3f mSendFocus = new Vector3f(1500, -1000, 0);

        Vector3f mMousePos = new Vector3f(0, 0, 0);

        ColonyGame mGame;
        F mBackgroundAlpha = 0f;
        F mTransitionDuration = 1f;
        /// <summary>
        /// mScale eases toward mTargetScale the same way and is the world-to-screen factor, so
        /// sizes divided by it keep a fixed on-screen size.
        /// </summary>
        F mScale = 0.5f, mTargetScale = 0.5f;
        BL mClosing = false;

        int mMousePhase = 0;
        F mMousePauseTimer = 0f;

        /// <summary>
        /// While mCurrentStage differs from mTargetStage a transition is running, timed by
        /// mMoveTimer against mTransitionDuration.
        /// </summary>
        int mCurrentStage = 0;
        int mTargetStage = 0;
        F mMoveTimer = 0f;

        Button mNextButton;
        Button mPrevButton;
        Button mDoneButton;

        #endregion

        public BL Closing
        {
            get { return mClosing; }
        }

        public BL IsVisible
        {
            // Counts as visible only while the fade is above 0.01; this is the same threshold at
            // which Update hides the window after a close.
            get { return !Hidden && mBackgroundAlpha > 0.01f; }
        }

        #region Construction & Destruction

        public HelpModeWindow()
            : base(Game.UI, null, new Rectangle( 0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight ) )
        {

            Resizeable = false;
            Moveable = false;
            HasCloseButton = false;

            AlwaysOnTop = true;

            mGame = Game.Instance.ColonyGame;

            // The example asteroids are owned by player 1 and, when a game exists, are taken out
            // of its bucket at [0, 0], so the window updates and draws them itself.
            mExampleAsteroid = new Asteroid( new Vector3f( 0, 0 ) );
            mExampleAsteroid.Initialise();
            mExampleAsteroid.Activate( mAverageAttributes );
            mExampleAsteroid.Owner = 1;
            if( mGame != null ) mGame.Buckets[0, 0].Remove( mExampleAsteroid );

            mExampleAsteroid2 = new Asteroid( new Vector3f( 3000, 200 ) );
            mExampleAsteroid2.Initialise();
            mExampleAsteroid2.Activate( mAverageAttributes );
            mExampleAsteroid2.Owner = 1;
            if( mGame != null ) mGame.Buckets[0, 0].Remove( mExampleAsteroid2 );

            NewTrees();

            // The buttons share a bottom-right anchor and are spaced 100 pixels apart, so NEXT
            // sits rightmost, PREV 116 pixels in and DONE 216 pixels in.
            U offset = 16;

            Button b;

            //
            // Next button
            //

            b = new Button(Manager, this, new Rectangle(0, 0, 96, 64));
            b.AnchorH = Jalromex.UI.AnchorH.Right;
            b.AnchorV = Jalromex.UI.AnchorV.Bottom;
            b.AnchorOffsetBottom = offset;
            b.AnchorOffsetRight = offset;
            b.Text = "NEXT";
            b.TextSize = 2.0f;
            b.Tooltip = "Show the next help page.";
            // The number given to HelpModeWindowArgs is the Result that ReceiveMessage switches
            // on: 1 moves forward, 0 moves back and 2 closes.
            b.OnReleasedMessage = new HelpModeWindowArgs(1).WithDestinationWidget(this);
            mNextButton = b;

            AddWidget(b);

            //
            // Prev button
            //

            b = new Button(Manager, this, new Rectangle(0, 0, 96, 64));
            b.AnchorH = Jalromex.UI.AnchorH.Right;
            b.AnchorV = Jalromex.UI.AnchorV.Bottom;
            b.AnchorOffsetBottom = offset;
            b.AnchorOffsetRight = offset + 100;
            b.Text = "PREV";
            b.TextSize = 2.0f;
            b.Tooltip = "Show the previous help page.";
            b.OnReleasedMessage = new HelpModeWindowArgs(0).WithDestinationWidget(this);
            mPrevButton = b;

            AddWidget(b);

            //
            // Done button
            //

            b = new Button(Manager, this, new Rectangle(0, 0, 96, 64));
            b.AnchorH = Jalromex.UI.AnchorH.Right;
            b.AnchorV = Jalromex.UI.AnchorV.Bottom;
            b.AnchorOffsetBottom = offset;
            b.AnchorOffsetRight = offset + 200;
            b.Text = "DONE";
            b.TextSize = 2.0f;
            b.Tooltip = "Close help and return to the game.";
            b.OnReleasedMessage = new HelpModeWindowArgs(2).WithDestinationWidget(this);
            mDoneButton = b;

            AddWidget(b);

            LoadXML();
        }

        /// <summary>
        /// Rebuilds mStages from each "stage" element, whose "focus" is "x,y" and whose stage scale
        /// is the reciprocal of "zoom", so zoom "4" gives 0.25. Every child node of a stage is cast
        /// to an element and must carry "rect" as "x,y,w,h" and "text". If the file is absent, the
        /// stages already loaded are kept.
        /// </summary>
        private void LoadXML()
        {
            if (File.Exists(filename))
            {
                mStages.Clear();
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);
                XmlNodeList stageRoot = doc.GetElementsByTagName("stage");
                foreach (XmlElement element in stageRoot)
                {
                    char[] comp = { ',' };
                    string[] split = element.Attributes["focus"].Value.Split(comp);
                    HelpModeStage stage = new HelpModeStage(new Vector3f(float.Parse(split[0]), float.Parse(split[1])),
                       1f / float.Parse(element.Attributes["zoom"].Value));

                    XmlNodeList box = element.ChildNodes;
                    foreach (XmlElement c in box)
                    {
                        split = c.Attributes["rect"].Value.Split(comp);

                        mData.Add(c.Attributes["text"].Value);
                        HelpModeTextBox hTextBox = new HelpModeTextBox(
                            new RectangleF(float.Parse(split[0]), float.Parse(split[1]), float.Parse(split[2]), float.Parse(split[3])), mData.Count - 1);
                        stage.AddBox(hTextBox);
                    }
                    mStages.Add(stage);
                }
            }
        }

        /// <summary>
        /// Call before showing: the window reloads the stages, records that help was seen, starts
        /// at stage 0 at scale 0.2 with the fade at zero, and shows only DONE and NEXT.
        /// </summary>
        public void Reset()
        {
            LoadXML();

            Globals.P.SeenHelp = 1;

            mMousePos = new Vector3f(0, 0, 0);

            mMousePhase = 0;
            mMousePauseTimer = 0;

            mBackgroundAlpha = 0f;
            Show();

            mCamPos = mCamTarget = new Vector3f(0, 0, 0);
            mTargetScale = mScale = 0.2f;

            mClosing = false;

            mDoneButton.Show();
            mPrevButton.Hide();
            mNextButton.Show();

            mCurrentStage = 0;
            mTargetStage = 0;
            mTransitionDuration = 1.0f;
            mMoveTimer = 0;
        }

        /// <summary>
        /// Closing starts a fade rather than hiding at once; Update lowers the fade each frame and
        /// hides the window when it drops below 0.01.
        /// </summary>
        public void Close()
        {
            mClosing = true;

            mPrevButton.Hide();
            mNextButton.Hide();
            mDoneButton.Hide();
        }

        #endregion

        #region Update
        
        public override void Update()
        {
            // The window is resized to the screen every frame, and a resize message is sent so the
            // anchored buttons are laid out again.
            Width = Game.Instance.ScreenWidth;
            Height = Game.Instance.ScreenHeight;

            ReceiveMessage(this, new OnResizeEventArgs());

            // The step is a fixed 1/60 s per call, so the transition and tree timing depend on the
            // frame rate rather than on real time.
            F dt = 1 / 60f;

            StageUpdate(dt);

            HandleMousePhase();

            mExampleDefenseTree.Update(dt);
            mExampleDysonTree.Update(dt);

            #region Scroll the view

            // Each frame closes 6% of the remaining gap: a camera 100 units away moves 6, then
            // 5.64, and slows as it nears the target.
            var t = (0.06f);
            mCamPos += (mCamTarget - mCamPos) * t;

            mScale += (mTargetScale - mScale) * t;

            #endregion

            #region Background transition

            if (!mClosing)
            {
                // The fade-in closes 20% of the gap to 1 per frame, giving 0.2, 0.36, 0.488 and so
                // on.
                mBackgroundAlpha += (1f - mBackgroundAlpha) * 0.2f;
            }
            else
            {
                // From 1, multiplying by 0.92 takes 56 frames to pass below 0.01, about 0.93 s at
                // 60 frames a second.
                mBackgroundAlpha *= 0.92f;
                if (mBackgroundAlpha < 0.01f)
                {
                    mBackgroundAlpha = 0;
                    Hide();
                    mClosing = false;
                }
            }

            #endregion
        }

        /// <summary>
        /// Computes a blend factor f from 0 to 1 for the running transition and uses it for the
        /// camera focus, the scale and the alpha of each stage. When no transition runs, f stays 0
        /// and only the current stage is shown.
        /// </summary>
        private void StageUpdate(F time)
        {
            var f = 0f;
            if (mCurrentStage != mTargetStage)
            {
                mMoveTimer += time;
                // Once the timer passes the duration the transition snaps to the target; f is 0
                // that frame, which is correct because both stages are now the same.
                if (mMoveTimer > mTransitionDuration)
                {
                    mCurrentStage = mTargetStage;
                }
                else
                {
                    // Cosine easing: f = 0.5 - 0.5cos(pi t / T), so f is 0 at the start, 0.146 at
                    // a quarter of the time, 0.5 halfway and 1 at the end; raising to the power 1
                    // leaves the value unchanged.
                    F j = (F)Math.Pow(Math.Cos(mMoveTimer / mTransitionDuration * Math.PI), 1f);
                    var cosProg = 0.5f + j * 0.5f;
                    f = 1 - cosProg;
                }
            }

            #region Focus

            var fromFocus = mStages[mCurrentStage].CameraFocus;
            var toFocus = mStages[mTargetStage].CameraFocus;

            var currentFocus = fromFocus + (toFocus - fromFocus) * (f);
            mCamTarget = currentFocus;

            #endregion

            #region Scale

            var currentScale = mStages[mCurrentStage].Scale;
            var targetScale = mStages[mTargetStage].Scale;

            var widthToUse = (float)Game.Instance.ScreenWidth;
            var heightToUse = (float)Game.Instance.ScreenHeight;
            var heightToWidth = heightToUse / widthToUse;
            // Multiplying by width and then by height over width leaves stage scale times screen
            // height: a stage scale of 0.001 on a 720-pixel-high screen gives 0.72.
            mTargetScale = ( currentScale + ( targetScale - currentScale ) * f ) * Game.Instance.ScreenWidth * heightToWidth;

            #endregion

            // The stage being left fades out as 1 - f and the target fades in as f; when both are
            // the same, the current-stage branch gives alpha 1.
            for (var i = 0; i < mStages.Count; i++)
            {
                if (i != mTargetStage && i != mCurrentStage)
                {
                    mStages[i].Alpha = 0f;
                }
                else if (i == mCurrentStage)
                {
                    mStages[i].Alpha = 1f - f;
                }
                else
                {
                    mStages[i].Alpha = f;
                }
            }
        }

        #endregion

        #region Rendering
        
        public override void Draw()
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
            var backDrawAlpha = mBackgroundAlpha;
            if (mClosing)
            {
                // While closing, the backdrop stays fully opaque until the fade drops below 0.5
                // and then falls twice as fast: a fade of 0.3 draws at 0.6.
                backDrawAlpha = 2 * Math.Min(0.5f, mBackgroundAlpha);
            }

            ColorF col = Game.Instance.BackdropColour;
            Gl.glColor4f(col.R, col.G, col.B, backDrawAlpha);
            var width = Game.Instance.ScreenWidth;
            var height = Game.Instance.ScreenHeight;
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glVertex2i(0, 0);
            Gl.glVertex2i(width, 0);
            Gl.glVertex2i(width, height);
            Gl.glVertex2i(0, height);
            Gl.glEnd();

            #region World rendering

            // Centre of the screen, then scale, then camera offset: the same transform that
            // GetScreenPos applies to a world point.
            Gl.glPushMatrix();
            Gl.glTranslatef(width / 2, height / 2, 0);
            Gl.glScalef(mScale, mScale, 0);
            Gl.glTranslatef(-mCamPos.X, -mCamPos.Y, 0);

            // During a close the world is dropped once the fade passes 0.5, the point where the
            // overlay drawn below is fully opaque, so the switch is hidden.
            if (!mClosing || mBackgroundAlpha > 0.5f)
            {
                mExampleAsteroid.Render(mScale);

                mExampleAsteroid2.Render(mScale);

                Batcher.Instance.Flush();
                Game.Instance.DrawAsteroidRock();

                Agent.DrawSeedling(mAverageAttributes, mScale * 3, mAgentPos, 1, 0, 0, 1, 3, 1);

                mExampleDefenseTree.Render(mScale);

                mExampleDysonTree.Render(mScale);

                Batcher.Instance.Flush();

                // Stages with alpha at or below 0.01 are skipped, so at most the two stages in a
                // transition are drawn.
                for (var i = 0; i < mStages.Count; i++)
                {
                    if (mStages[i].Alpha > 0.01f)
                    {
                        DrawStage(i);
                    }
                }
                Batcher.Instance.Flush();
            }

            Gl.glPopMatrix();

            #endregion

            #region Help window rendering

            // The panel behind the buttons is 302 by 70 pixels, 15 pixels in from the bottom-right
            // corner, and fades with the window.
            Manager.BaseWindowImage.DrawInside(new Rectangle(width - 300 - 15, height - 68 - 15, 302, 70), new ColorF(1, 1, 1, mBackgroundAlpha));
            foreach(var widget in mWidgets)
            {
                if( widget.Hidden ) continue;
                widget.Draw();
            }
            Batcher.Instance.Flush();

            #endregion

            if (mClosing)
            {
                Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
                // sin(fade * pi) is 0 at fade 1, peaks at 1 when the fade is 0.5 and returns to 0,
                // so this overlay covers the screen while the world disappears.
                F b = (F)Math.Sin(mBackgroundAlpha * Math.PI);
                Gl.glColor4f(col.R, col.G, col.B, b);
                width = Game.Instance.ScreenWidth;
                height = Game.Instance.ScreenHeight;
                Gl.glBegin(Gl.GL_QUADS);
                Gl.glVertex2i(0, 0);
                Gl.glVertex2i(width, 0);
                Gl.glVertex2i(width, height);
                Gl.glVertex2i(0, height);
                Gl.glEnd();
            }

            #region Background rendering

            var boxAlpha = mBackgroundAlpha;
            GLSprite bg = Game.GetSprite(Game.TextureIndex.Background);
            if (bg != null)
            {
                bg.Draw(new Rectangle(0, 0, 512, 512),
                                new Rectangle(0, 0, Game.Instance.ScreenWidth, Game.Instance.ScreenHeight),
                                Color.FromArgb((int)(boxAlpha * 50), 255, 255, 255), false, false, 0);
            }

            #endregion
        }

        private void DrawStage(I stage)
        {
            // Text scale grows as the stage zooms out: a stage scale of 0.001 gives a text scale
            // of 3.
            F textScale = 3f / (mStages[stage].Scale * 1000f);
            F alpha;

            foreach (HelpModeTextBox box in mStages[stage].Boxes)
            {
                alpha = mStages[stage].Alpha * box.Alpha;
                ColorF boxCol = new ColorF(1, 1, 1, alpha);
                // Sizes divided by mScale stay constant on screen as the camera zooms, here a
                // border of 16 screen pixels.
                Game.DrawBox(Game.TextureIndex.UIWindow, 16f / mScale, box.Box, boxCol);
                Batcher.Instance.Flush();
                Game.Font.Draw(mData[box.TextIndex], box.Box, BitmapFont.HorizontalJustification.Left, BitmapFont.VerticalJustification.Top, 0, new ColorF(1, 1, 1, alpha), textScale, true);
                Batcher.Instance.Flush();
            }

            alpha = mStages[stage].Alpha;
            // Stage indices 1 and 2 depend on the order of stages in the XML. Stage 1 needs at
            // least three boxes for its icons, and stage 2 needs at least four boxes for the mouse
            // labels.
            switch (stage)
            {
                case 1:
                    Vector3f iconSize = new Vector3f(70, 35, 0);
                    iconSize /= mScale;

                    Vector3f iconOffset = new Vector3f(35, 22, 0);
                    iconOffset /= mScale;
                    // The icon is placed along the bottom edge of the box and centred on the box
                    // width.
                    Vector3f iconPos = new Vector3f(mStages[stage].Boxes[1].Box.X, mStages[stage].Boxes[1].Box.Bottom - iconSize.Y, 0);
                    iconPos.X += (mStages[stage].Boxes[1].Box.Width - iconSize.X) / 2;
                    Game.DrawBox(Game.TextureIndex.UIButton, 8f / mScale, new RectangleF(iconPos.X, iconPos.Y, iconSize.X, iconSize.Y), new ColorF(1, 1, 1, alpha));
                    Batcher.Instance.Flush();
                    Agent.DrawSeedling(mExampleAsteroid.Attribs, alpha, iconPos + iconOffset, 1, 0, 0, 1, 1.5708f, alpha);

                    iconOffset = new Vector3f(35, 25, 0);
                    iconOffset /= mScale;
                    iconPos = new Vector3f(mStages[stage].Boxes[2].Box.X, mStages[stage].Boxes[2].Box.Bottom - iconSize.Y, 0);
                    iconPos.X += (mStages[stage].Boxes[1].Box.Width - iconSize.X) / 2;
                    Game.DrawBox(Game.TextureIndex.UIButton, 8f / mScale, new RectangleF(iconPos.X, iconPos.Y, iconSize.X, iconSize.Y), new ColorF(1, 1, 1, alpha));
                    Batcher.Instance.Flush();
                    Missile.DrawMissile(mExampleAsteroid.Attribs, alpha, iconPos + iconOffset, 1, 0, 0, 1, 4.7123f, 1);
                    break;
                case 2:
                    DrawMouse(alpha);
                    break;
            }
        }

        /// <summary>
        /// Maps a world point to screen pixels with the same transform as Draw: with the camera at
        /// x 100, scale 0.5 and a 1280-wide screen, world x 300 maps to (300 - 100) * 0.5 + 640 =
        /// 740.
        /// </summary>
        public Vector3f GetScreenPos(Vector3f pos)
        {
            float s = mScale;
            float screenX = (pos.X - mCamPos.X) * s + Game.Instance.ScreenWidth / 2;
            float screenY = (pos.Y - mCamPos.Y) * s + Game.Instance.ScreenHeight / 2;
            return new Vector3f(screenX, screenY, 0);
        }

        /// <summary>
        /// Page 1 grows fresh trees and page 2 restarts the mouse demo from the origin at phase 0.
        /// </summary>
        private void EnterPage(I page)
        {
            switch (page)
            {
                case 0:
                    break;
                case 1:
                    NewTrees();
                    break;
                case 2:
                    mMousePos = new Vector3f(0, 0, 0);
                    mMousePhase = 0;
                    break;
            }
        }

        /// <summary>
        /// Steps a 15-phase loop in which the demo mouse moves between the two asteroids and
        /// pauses. During a pause the timer counts down by 16 ms per call. Once the timer is below
        /// zero, the mouse closes 6% of the gap each frame and moves to the next phase when it is
        /// within 0.1 units of its target.
        /// </summary>
        private void HandleMousePhase()
        {
            mMousePauseTimer -= 16f / 1000f;
            Vector3f targetPos = new Vector3f();
            switch (mMousePhase)
            {
                case 0:
                    targetPos = mExampleAsteroid.Position;
                    break;
                case 1:
                    targetPos = mExampleAsteroid2.Position;
                    break;
                case 2:
                    targetPos = mExampleAsteroid.Position;
                    break;
                case 3:
                    targetPos = mExampleAsteroid2.Position;
                    break;
                case 4:
                    targetPos = mExampleAsteroid.Position;
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                    targetPos = mExampleAsteroid.Position;
                    break;
                case 12:
                    targetPos = mExampleAsteroid2.Position;
                    break;
                case 13:
                    targetPos = mExampleAsteroid2.Position;
                    break;
                case 14:
                    targetPos = mExampleAsteroid2.Position;
                    break;
            }
            // Starting 3000 units away, shrinking by 0.94 per frame takes about 167 frames,
            // roughly 2.8 s, to come within 0.1 units.
            if (mMousePauseTimer < 0)
            {
                mMousePos += (targetPos - mMousePos) * 0.06F;
                Vector3f d = mMousePos - targetPos;
                if (d.LengthSquared < 0.01f)
                {
                    mMousePauseTimer = 0;
                    mMousePhase++;
                    mMousePhase %= 15;
                    switch (mMousePhase)
                    {
                        case 0:
                        case 1:
                            mMousePauseTimer = 1;
                            break;
                        case 2:
                        case 3:
                        case 4:
                            mMousePauseTimer = 1;
                            break;
                        // Phases 5 to 10 keep the same target as phase 4, so the mouse stays in
                        // place and only the short pauses run, alternating 0.1 s on odd phases and
                        // 0.2 s on even ones, which paces the clicks.
                        case 5:
                        case 6:
                        case 7:
                        case 8:
                        case 9:
                        case 10:
                            mMousePauseTimer = 0.1f;
                            if (mMousePhase % 2 == 0)
                            {
                                mMousePauseTimer = 0.2F;
                            }
                            break;
                        case 11:
                            mMousePauseTimer = 1.5F;
                            break;
                        case 12:
                            mMousePauseTimer = 0.5F;
                            break;
                        case 13:
                            mMousePauseTimer = 0.2F;
                            break;
                        case 14:
                            mMousePauseTimer = 1;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks which button looks pressed and which label box to highlight for the current phase.
        /// It also moves stage 2's boxes 1 to 3 so they follow the mouse. Because DrawStage draws
        /// the boxes before calling this, the boxes are drawn at the positions set on the previous
        /// frame.
        /// </summary>
        private void DrawMouse(float alpha)
        {
            if (mCurrentStage != 2)
            {
                return;
            }
            int boxHighlight = 0;
            switch (mMousePhase)
            {
                case 0:
                case 2:
                case 4:
                    DrawMouse(mMousePos, alpha, false, false);
                    break;
                case 1:
                    boxHighlight = 1;
                    DrawMouse(mMousePos, alpha, true, false);
                    break;
                case 3:
                    boxHighlight = 2;
                    DrawMouse(mMousePos, alpha, false, true);
                    break;
                case 5:
                case 6:
                case 7:
                case 8:
                case 9:
                case 10:
                case 11:
                    boxHighlight = 3;
                    // From phase 5 to 11 the right button is down on odd phases, so it flashes 5,
                    // 7, 9 and 11 as repeated clicks.
                    DrawMouse(mMousePos, alpha, false, mMousePhase % 2 > 0);
                    break;
                case 12:
                    boxHighlight = 3;
                    DrawMouse(mMousePos, alpha, false, false);
                    break;
                case 13:
                    boxHighlight = 3;
                    DrawMouse(mMousePos, alpha, true, false);
                    break;
                case 14:
                    boxHighlight = 3;
                    DrawMouse(mMousePos, alpha, false, false);
                    break;
            }

            for (int i = 1; i < 4; i++)
            {
                mStages[2].Boxes[i].Box.X = mMousePos.X;
                // Each label sits two of its own heights below the mouse position.
                mStages[2].Boxes[i].Box.Y = mMousePos.Y - mStages[2].Boxes[i].Box.Height * 2;
                if (i == boxHighlight)
                {
                    // The highlighted box closes 10% of its gap to full alpha per frame, and the
                    // others fade toward zero at the same rate.
                    mStages[2].Boxes[i].Alpha += (1f - mStages[2].Boxes[i].Alpha) * 0.1f;
                }
                else
                {
                    mStages[2].Boxes[i].Alpha += (0f - mStages[2].Boxes[i].Alpha) * 0.1f;
                }
            }
        }

        /// <summary>
        /// The mouse body is 32 by 48 screen pixels. Each button is 10 by 14 pixels, placed 1 and
        /// 21 pixels from the left edge and 2 pixels from the top, with all sizes divided by
        /// mScale. A pressed button uses the pressed texture and full white; an unpressed one is
        /// grey.
        /// </summary>
        private void DrawMouse(Vector3f pos, F alpha, Boolean leftPressed, Boolean rightPressed)
        {
            F mouseWidth = 32 / mScale;
            F mouseHeight = 48 / mScale;

            F offsetFromCenter = mouseWidth / 2;
            F buttonDist = 10 / mScale;
            F buttonHeight = 14 / mScale;

            Jalromex.Core.ColorF col = new Jalromex.Core.ColorF(1.0F, 1.0F, 1.0F, mBackgroundAlpha * alpha);
            Jalromex.Core.ColorF col2 = new Jalromex.Core.ColorF(0.5F, 0.5F, 0.5F, mBackgroundAlpha * alpha);
            Game.DrawBox(Game.TextureIndex.UIWindow, 4f / mScale, new RectangleF(pos.X, pos.Y, mouseWidth, mouseHeight), col);
            Game.TextureIndex per = leftPressed ? Game.TextureIndex.UIButtonPressed : Game.TextureIndex.UIButton;
            Jalromex.Core.ColorF quo = leftPressed ? col : col2;
            Game.DrawBox(per, 4f / mScale, new RectangleF(pos.X + offsetFromCenter - buttonDist - buttonDist / 2, pos.Y + 2 / mScale,
            buttonDist, buttonHeight), quo);
            per = rightPressed ? Game.TextureIndex.UIButtonPressed : Game.TextureIndex.UIButton;
            quo = rightPressed ? col : col2;
            Game.DrawBox(per, 4f / mScale, new RectangleF(pos.X + offsetFromCenter + buttonDist - buttonDist / 2, pos.Y + 2 / mScale,
            buttonDist, buttonHeight), quo);
        }

        /// <summary>
        /// Replaces both demo trees with new random seeds each call, at angles 3 and 3.8 on the
        /// first asteroid, each placed by a vector built from its angle, scaled by the radius and
        /// offset by the asteroid position.
        /// </summary>
        private void NewTrees()
        {
            float defenserAngle = 3;
            mExampleDefenseTree = new TreeDefense(Game.GameRandom.Next(), defenserAngle, new Vector3f((double)defenserAngle) * mExampleAsteroid.Radius + mExampleAsteroid.Position, 10, mExampleAsteroid);
            mExampleDefenseTree.BaseStalk.SetGrowthTime(1);

            float angle = 3.8f;
            mExampleDysonTree = new TreeSeeder(Game.GameRandom.Next(), angle, new Vector3f((double)angle) * mExampleAsteroid.Radius + mExampleAsteroid.Position, 10, true, mExampleAsteroid);
            mExampleDysonTree.BaseStalk.SetGrowthTime(1);
        }

        #endregion

        #region Messaging

        public override BL ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is HelpModeWindowArgs)
            {
                HelpModeWindowArgs m = (HelpModeWindowArgs)message;
                switch (m.Result)
                {
                    case 0:
                        // The target moves and the timer restarts only when a step is possible;
                        // the buttons are refreshed either way. A press during a transition keeps
                        // mCurrentStage, so the next blend starts from that stage.
                        if (mTargetStage > 0)
                        {
                            mTargetStage -= 1;
                            mMoveTimer = 0;
                        }
                        if (mTargetStage == 0)
                        {
                            mPrevButton.Hide();
                        }
                        else
                        {
                            mPrevButton.Show();
                        }
                        mNextButton.Show();
                        return true;
                    case 1:
                        if (mTargetStage < mStages.Count - 1)
                        {
                            mTargetStage += 1;
                            mMoveTimer = 0;
                        }
                        if (mTargetStage == mStages.Count - 1)
                        {
                            mNextButton.Hide();
                        }
                        else
                        {
                            mNextButton.Show();
                        }
                        mPrevButton.Show();
                        return true;
                    case 2:
                        // With a game running, closing goes through the game's CloseHelp; without
                        // one, the window closes itself.
                        if (mGame != null)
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
            return base.ReceiveMessage(SourceWidget, message);
        }

        #endregion
    }
}
