/*
 * Shows tutorial messages loaded from an XML file, one stage at a time, in a box that slides down
 * from above the screen, waits for OK and slides back up, with a pause before the next stage.
 * Update drives the animation and layout and returns whether the mouse is over OK; Render draws
 * with the layout Update last computed, so Update has to run first each frame. TimeMult is 1 while
 * the box is out of view and falls to 0 while it is fully shown. Once every stage is dismissed,
 * the tutorial deactivates itself.
 */
using System;
using System.Xml;
using System.Drawing;
using System.Collections.Generic;
using Jalromex.Core;
using Jalromex.Core.Resource;
using Jalromex.Drawing;
using Jalromex.Maths;

namespace ProcGenGame
{
    class Tutorial
    {
        /// <summary>
        /// A relative path, resolved against the working directory. Without the file, mToShow stays
        /// empty and the first active Update just turns the tutorial off.
        /// </summary>
        string filename = "Resources/tutorial.xml";
        string[][] mData;
        List<int> mToShow = new List<int>();

        bool mActive = false;
        public bool Active { get { return mActive; } set { mActive = value; } }

        public float TimeMult { get { return mTimeMult; } }

        int mTextSize = 2;
        int mButtonOffset = 40;
        int mButtonSize = 30;

        Button mOK = new Button();

        int mNumStages = 0;
        /// <summary>
        /// Counts the stages dismissed so far; e.g. 5 stages with 2 left gives 3.
        /// </summary>
        public int Stage { get { return mNumStages - mToShow.Count; } }

        Vector3f mMenuPosition = new Vector3f();
        float mMenuWidth = 350, mMenuHeight = 200;
        float mTimeMult = 1;

        public Tutorial()
        {
            if (System.IO.File.Exists(filename))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(filename);

                XmlNodeList stages = doc.GetElementsByTagName("stage");

                mData = new string[stages.Count][];
                int i = 0;

                foreach (XmlElement elem in stages)
                {
                    mToShow.Add(i);

                    mData[i] = new string[elem.ChildNodes.Count];

                    for (int j = 0; j < elem.ChildNodes.Count; j++)
                    {
                        // Each child node of a stage becomes one displayed line, taken from its
                        // text attribute and upper-cased.
                        mData[i][j] = elem.ChildNodes[j].Attributes["text"].Value.ToUpper();
                    }

                    i++;

                }


                mNumStages = i;
            }
            mOK.Text = "OK";
        }

        /// <summary>
        /// Phase 0 waits and then slides in, 1 waits for OK, 2 slides out; mOffset runs from 0 to
        /// pi through these.
        /// </summary>
        int phase = 0;
        float mOffset = 0;
        float mBetweenTimer = 0;

        public bool Update()
        {
            if (!mActive)
                return false;

            bool mouseover = false;

            mTimeMult = 1;

            if (mToShow.Count > 0)
            {
                int pID = mToShow[0];

                ColonyGame g = Game.Instance.ColonyGame;



                // update dialog box size from string contents
                int slack = 8;
                mMenuPosition.X = slack;
                // Offset 0 puts the box one screen height above its resting place, pi/2 at slack
                // from the top and pi back above the screen; TimeMult is 1 at 0 and 0 at pi/2.
                mMenuPosition.Y = slack - Game.Instance.ScreenHeight + (float)(Math.Sin(mOffset) * (float)Game.Instance.ScreenHeight);
                mMenuWidth = Game.Instance.ScreenWidth - (slack * 2);

                mTimeMult = 1.0f - (float)Math.Sin(mOffset);

                int buttonw = 120;
                mOK.Rect.X = Game.Instance.ScreenWidth / 2 - buttonw / 2;
                mOK.Rect.Width = buttonw;

                int sp = (mTextSize * Game.Font.LineHeight - mTextSize);
                // Example: text size 2 with a 10-pixel line height gives sp = 18, so 3 lines give
                // 54 + 18 + 40 = 112.
                int mh = mData[pID].Length * sp + sp + mButtonOffset;
                mMenuHeight = mh;

                // The button sits mButtonOffset above the bottom edge of the box.
                mOK.Rect.Y = (int)(mMenuPosition.Y + mh - mButtonOffset);
                mOK.Rect.Height = mButtonSize;

                if (mOK.Rect.Contains((Point)Game.Mouse.Position))
                    mouseover = true;

                switch (phase)
                {
                    case 0:
                        // if it's time to start it
                        if (mBetweenTimer > 0)
                        {
                            // wait
                            mBetweenTimer -= 0.02f;
                            break;
                        }
                        // move downwards
                        mOffset += 0.03f;

                        if (mOffset > Math.PI / 2)
                        {
                            // when we're on screen, wait for the player
                            mOffset = Globals.FloatPiHalf;
                            phase = 1;
                        }
                        break;

                    case 1:
                        // wait for them to click OK.
                        if (mOK.Update(new Vector2i(0, 0)))
                        {
                            phase = 2;
                        }
                        break;

                    case 2:
                        // move out of view
                        mOffset += 0.03f;
                        if (mOffset > Math.PI)
                        {
                            mOffset = Globals.FloatPi;
                            // Removing the head makes the next stage current; the offset is then
                            // set back to 0 for its entry.
                            mToShow.Remove(pID);

                            // next
                            phase = 0;
                            mBetweenTimer = 5.0f;
                            mOffset = 0;
                        }
                        break;
                }
            }
            else
            {
                // when the user has confirmed all messages are read, we can quit the tutorial
                mActive = false;
            }

            return mouseover;
        }

        public void Render()
        {
            if (!mActive)
                return;

            if (mToShow.Count > 0)
            {
                int pID = mToShow[0];

                ColorF c = new ColorF(0.3f, 0.3f, 0.3f, 0.75f);

                // lines of text in dialog box
                int sp = (mTextSize * Game.Font.LineHeight - mTextSize);

                // draw the dialog box around the current text array
                RectangleF rect = new RectangleF((int)mMenuPosition.X, (int)mMenuPosition.Y, mMenuWidth, mMenuHeight);
                Game.DrawBox(Game.TextureIndex.CircleFill, 8, rect, c);

                mOK.Render(new Vector2i(0, 0));

                // The flush commits the box and button before any text is batched, so the text
                // draws on top of them.
                Batcher.Instance.Flush();
                mOK.RenderText(new Vector2i(0, 0));

                // draw the text on top
                int y = (int)mMenuPosition.Y;
                ColorF c1 = new ColorF(1, 1, 1, 1);

                for (int i = 0; i < mData[pID].Length; i++)
                {
                    // Lines start at the box top and move down by the same spacing Update used to
                    // size the box.
                    Game.Font.BatchString(mData[pID][i], new Vector3f((int)mMenuPosition.X, y, 0), c1, false, mTextSize);
                    y += sp;
                }
                Batcher.Instance.Flush();
            }
        }
    }
}
