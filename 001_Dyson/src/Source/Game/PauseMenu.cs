/*
 * Draws and drives a centred translucent box that holds a few lines of upper-cased text and two
 * buttons: index 0 continues and index 1 quits the colony game. The constructor lays the buttons
 * out for the small default box. The SwitchMessage methods swap the text for a win, a defeat or
 * the plain pause prompt, resize the box and move the buttons up or down to match. Update
 * recentres the box every frame and reports whether continue was pressed, while Render draws the
 * box, then the text and button bodies, then the button labels.
 */
using System;
using System.Collections.Generic;
using SdlDotNet.Core;
using Jalromex.Drawing;
using Jalromex.Core;
using System.Drawing;

namespace ProcGenGame
{
    class PauseMenu
    {
        /// <summary>
        /// Order matters here, because Update and the SwitchMessage methods treat entry 0 as
        /// continue and entry 1 as quit.
        /// </summary>
        private List<Button> mButtons = new List<Button>();
        private Vector mMenuPosition = new Vector();
        private float mMenuWidth = 150.0f;
        private float mMenuHeight = 120.0f;
        /// <summary>
        /// Lines are drawn top to bottom, each centred horizontally in the box.
        /// </summary>
        private List<string> mMessage = new List<string>();
        private string mDefaultMessage = "PAUSED";

        public PauseMenu()
        {
            SetPosition();

            // On an 800 by 600 screen the box sits at (325, 240), so the buttons are 138 wide at x
            // 331, with tops at 270 and 320.
            float buttonwidth = mMenuWidth - 12.0f;

            float centre = mMenuPosition.X + (mMenuWidth / 2.0f);

            float xpos = centre - (buttonwidth / 2.0f);

            AddButton(new System.Drawing.Rectangle((int)xpos, (int)mMenuPosition.Y + 30, (int)buttonwidth, 30), "CONTINUE");
            AddButton(new System.Drawing.Rectangle((int)xpos, (int)mMenuPosition.Y + 30 + 50, (int)buttonwidth, 30), "QUIT");

            SwitchMessageBack();
        }

        public void SwitchMessage()
        {
            mMessage.Clear();
            mMessage.Add("Congratulations.");
            mMessage.Add("Your kind has prevailed");
            mMessage.Add("against all others.");
            mMessage.Add("You may continue playing");
            mMessage.Add("if you wish.");

            mMenuHeight = 200.0f;
            mMenuWidth = 300.0f;
            SetPosition();
            // Only the Y of each button changes, and X and width stay as the constructor set them.
            // They stay centred because the box keeps the same screen centre. On 800 by 600 the
            // 300 by 200 box sits at (250, 200), which gives button tops of 310 and 360.
            mButtons[0].Rect.Y = (int)(mMenuPosition.Y + mMenuHeight - 40 - 50);
            mButtons[1].Rect.Y = (int)(mMenuPosition.Y + mMenuHeight - 40);
        }

        private void SetPosition()
        {
            mMenuPosition = new Vector((Game.Instance.ScreenWidth / 2) - (mMenuWidth / 2.0f), (Game.Instance.ScreenHeight / 2) - (mMenuHeight / 2.0f), 0.0f);
        }

        public void SwitchMessageDefeat()
        {
            mMessage.Clear();
            mMessage.Add("Your kind has been");
            mMessage.Add("eradicated.");
            mMessage.Add("It will be another");
            mMessage.Add("that becomes dominant");
            mMessage.Add("in this belt.");
            mMenuHeight = 200.0f;
            mMenuWidth = 300.0f;
            SetPosition();
            mButtons[0].Rect.Y = (int)(mMenuPosition.Y + mMenuHeight - 60 - 50);
            mButtons[1].Rect.Y = (int)(mMenuPosition.Y + mMenuHeight - 60);
            // Hiding continue leaves quit as the only choice after a defeat.
            mButtons[0].SetInvisible();
        }

        public void SwitchMessageBack()
        {
            mMessage.Clear();
            mMessage.Add(mDefaultMessage);

            mMenuWidth = 150.0f;
            mMenuHeight = 120.0f;

            // With the default size these match the constructor's layout, for example tops of 270
            // and 320 when the box sits at y 240.
            mButtons[0].Rect.Y = (int)(mMenuPosition.Y + mMenuHeight - 40 - 50);
            mButtons[1].Rect.Y = (int)(mMenuPosition.Y + mMenuHeight - 40);
        }

        public bool Update(float time)
        {
            // Recentring every frame lets a change in screen size move the box.
            SetPosition();

            ColonyGame g = Game.Instance.ColonyGame;

            for (int i = 0; i < mButtons.Count; i++)
            {
                Button b = mButtons[i];

                // A quit press calls Quit and the loop carries on scanning; only continue ends the
                // pause, by returning true.
                if (b.Update())
                {
                    switch (i)
                    {
                        case 0:
                            return true;
                        case 1:
                            g.Quit();
                            break;
                    }
                }
            }

            return false;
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

            // Flushing here sends the box to the screen before the text and buttons are batched
            // over it.
            Batcher.Instance.Flush();

            int mTextSize = 1;

            // The first line starts half a line height below the box top, raised by 5 pixels.
            float ypos = mMenuPosition.Y + (Game.Font.LineHeight * mTextSize) / 2 - 5.0f;

            foreach (string s in mMessage)
            {
                string s2 = s.ToUpper();

                int width = Game.Font.GetStringWidth(s2, (float)mTextSize);

                Game.Font.BatchString(s2, new SdlDotNet.Core.Vector(mMenuPosition.X + (mMenuWidth / 2.0f) - (width / 2), ypos, -20.0f), new ColorF(1.0f, 1.0f, 1.0f, 0.9f), false, (float)mTextSize);

                // At size 1 each line advances by the line height less 2 pixels.
                ypos += (Game.Font.LineHeight * mTextSize) - (mTextSize * 2);
            }

            foreach (Button b in mButtons)
            {
                b.Render();
            }

            // This second flush draws the button bodies before their labels are batched.
            Batcher.Instance.Flush();

            foreach (Button b in mButtons)
            {
                b.RenderText();
            }
        }
    }
}
