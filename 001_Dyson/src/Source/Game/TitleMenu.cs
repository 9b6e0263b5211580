/*
 * Runs the title screen panel: four stacked buttons right of centre to play with the tutorial,
 * play without it, toggle the music and quit. Update recomputes the panel position each frame and
 * returns the result for the first button pressed, or Nothing. The music button also flips
 * Game.Instance.MusicOn and changes its own label. Render draws the panel, then the button bodies,
 * then their labels, flushing the batch between each.
 */
using System.Collections.Generic;
using SdlDotNet.Core;
using Jalromex.Drawing;
using Jalromex.Core;
using System.Drawing;

namespace ProcGenGame
{
    class TitleMenu
    {
        private List<Button> mButtons = new List<Button>();
        private Vector mMenuPosition = new Vector();
        private float mMenuWidth = 300.0f;
        private float mMenuHeight = 200.0f;

        public TitleMenu()
        {
            // The panel's right edge sits 108 pixels in from the screen edge, and the panel is
            // raised 24 pixels above centre; on a 1024 by 768 screen it lands at (616, 260).
            mMenuPosition = new Vector(Game.Instance.ScreenWidth - 108 - mMenuWidth, (Game.Instance.ScreenHeight / 2) - (mMenuHeight / 2) - 24.0f, 0.0f);

            float buttonwidth = mMenuWidth - 12.0f;

            float centre = mMenuPosition.X + (mMenuWidth / 2.0f);

            float xpos = centre - (buttonwidth / 2.0f);

            // Buttons are 288 wide and 50 apart; with the panel at (616, 260) they start at x 622,
            // with tops at 270, 320, 370 and 420.
            AddButton(new System.Drawing.Rectangle((int)xpos, (int)mMenuPosition.Y + 10, (int)buttonwidth, 30), "PLAY A NEW GAME WITH THE TUTORIAL");
            AddButton(new System.Drawing.Rectangle((int)xpos, (int)mMenuPosition.Y + 10 + 50, (int)buttonwidth, 30), "PLAY WITHOUT A TUTORIAL");
            AddButton(new System.Drawing.Rectangle((int)xpos, (int)mMenuPosition.Y + 10 + 100, (int)buttonwidth, 30), "TURN OFF THE MUSIC");
            AddButton(new System.Drawing.Rectangle((int)xpos, (int)mMenuPosition.Y + 10 + 150, (int)buttonwidth, 30), "QUIT");
        }

        public TitleMenuResult Update(float time)
        {
            mMenuPosition = new Vector(Game.Instance.ScreenWidth - 108 - mMenuWidth, (Game.Instance.ScreenHeight / 2) - (mMenuHeight / 2) - 24.0f, 0.0f);

            for (int i = 0; i < mButtons.Count; i++)
            {
                Button b = mButtons[i];

                // Buttons are checked in order and the first press returns, so later buttons are
                // not updated that frame.
                if (b.Update())
                {                

                    switch (i)
                    {
                        case 0:
                            return TitleMenuResult.PlayTut;
                        case 1:
                            return TitleMenuResult.PlayNoTut;
                        case 2:
                            // Only 1 counts as on, so any other value turns the music on.
                            if (Game.Instance.MusicOn == 1)
                            {
                                Game.Instance.MusicOn = 0;
                                // The label now offers the opposite action.
                                mButtons[2].Text = "TURN THE MUSIC BACK ON";
                                return TitleMenuResult.MusicOff;
                            }
                            else
                            {
                                Game.Instance.MusicOn = 1;
                                mButtons[2].Text = "TURN OFF THE MUSIC";
                                return TitleMenuResult.MusicOn;
                            }
                        case 3:
                            return TitleMenuResult.Quit;
                    }
                }
            }

            return TitleMenuResult.Nothing;
        }

        private void AddButton(System.Drawing.Rectangle Rect, string Text)
        {
            Button b = new Button();
            b.Text = Text;
            b.Rect = Rect;

            mButtons.Add(b);
        }

        public void Render()
        {
            ColorF col = new ColorF(0.3f, 0.3f, 0.3f, 0.75f);

            System.Drawing.RectangleF rect = new System.Drawing.RectangleF((int)mMenuPosition.X, (int)mMenuPosition.Y, mMenuWidth, mMenuHeight);

            Game.DrawBox(Game.TextureIndex.CircleFill, 8.0f, rect, col);

            // The flushes keep the panel under the buttons and the buttons under their labels.
            Batcher.Instance.Flush();

            foreach (Button b in mButtons)
            {
                b.Render();
            }

            Batcher.Instance.Flush();

            foreach (Button b in mButtons)
            {
                b.RenderText();
            }
        }
    }
}
