/*
 * Collects a line of typed text for a titled box. The constructor builds a whitelist of character
 * codes from the allowed groups, Update appends characters for newly pressed keys whose codes are
 * in that list, and Draw centres the title and text in a rectangle. Return sets Finished, after
 * which typing is ignored until Reset clears both the text and the flag. Result stays null until
 * the first accepted key and can become an empty string after backspacing, so callers should
 * handle both.
 */
using System;
using System.Collections.Generic;
using Jalromex.Input;
using Jalromex.Drawing;
using Jalromex.Core;
using System.Drawing;
using SdlDotNet.Input;

namespace Jalromex.UI.Legacy
{
    public class TextEntryDialog
    {
        private string mTitle;
        private string mText;
        private bool mFinished = false;
        private bool mAllowNumbers;
        private bool mAllowLetters;
        private bool mAllowOther;

        /// <summary>
        /// Holds character codes that are compared directly with integer Key values in Update; a
        /// key is accepted only if its Key number equals one of these codes.
        /// </summary>
        private List<int> mValidChars = new List<int>();

        public TextEntryDialog(string title, bool allowChars, bool allowNumbers, bool allowOther)
        {
            mTitle = title;
            mText = null;
            mAllowOther = allowOther;
            mAllowLetters = allowChars;
            mAllowNumbers = allowNumbers;

            // generate valid chararcters
            if (allowChars)
            {
                char[] chars = ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz").ToCharArray();
                int[] intchars = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
				{
			        intchars[i]=chars[i];
				}
                

                mValidChars.AddRange(intchars);
            }

            if (allowNumbers)
            {
                char[] chars = ("1234567890").ToCharArray();
                int[] intchars = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
				{
			        intchars[i]=chars[i];
				}
                mValidChars.AddRange(intchars);
            }

            if (allowOther)
            {
                char[] chars = ("_-[]{}.,()").ToCharArray();
                int[] intchars = new int[chars.Length];
                for (int i = 0; i < chars.Length; i++)
				{
			        intchars[i]=chars[i];
				}
                mValidChars.AddRange(intchars);
            }
        }

        public void Update(KeyboardStateRecorder controllers)
        {
            if (!mFinished)
            {
                // Backspace and Delete both remove the last character; on null or empty text
                // nothing happens.
                if (controllers.KeyJustPressed(Key.Backspace) || controllers.KeyJustPressed(Key.Delete))
                {
                    if (mText != null && mText.Length > 0)
                        mText = mText.Remove(mText.Length - 1);
                }

                // Scans key codes 0..322 on each call, so several keys pressed in the same frame
                // are appended in ascending key-code order, not in the order they were typed.
                for (int i = 0; i < 323; i++)
                {
                    if (controllers.KeyJustPressed((Key)i))
                    {
                        if (mValidChars.Contains(i))
                        {
                            string ch = SdlDotNet.Input.Keyboard.KeyboardCharacter((Key)i);
                            // The character comes from KeyboardCharacter and is upper-cased when
                            // either Shift is held, so a with Shift becomes A.
                            if (controllers.KeyHeld(Key.LeftShift) || controllers.KeyHeld(Key.RightShift))
                            {
                                ch = ch.ToUpper();
                            }

                            if (mText == null)
                            {
                                mText = ch;
                            }
                            else
                            {
                                mText += ch;
                            }
                        }
                    }
                }
            }

            // Checked outside the !mFinished block, so pressing Return again after finishing just
            // keeps the flag set.
            if (controllers.KeyJustPressed(Key.Return))
                mFinished = true;

        }

        public void Draw(GraphicBox box, BitmapFont font,  System.Drawing.Rectangle centreRect)
        {
            Draw(box, font, centreRect, new ColorF(1.0f, 1.0f, 1.0f, 1.0f));
        }

        public void Draw(GraphicBox box, BitmapFont font, System.Drawing.Rectangle centreRect, ColorF color)
        {
            box.Draw(centreRect, color);

            // Centres the title horizontally with a one-pixel offset. For example, a rectangle at
            // X 100 with Width 200 and a 50-pixel title gives 100 + 100 - 25 + 1 = 176.
            font.PrintString(mTitle, centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mTitle) / 2 + 1,
                centreRect.Y + 1, Color.White, true);

            if (mText != null)
            {
                // The typed text goes at the vertical middle of the rectangle, while the title
                // sits at its top edge.
                font.PrintString(mText,
                    centreRect.X + centreRect.Width / 2 - font.GetStringWidth(mText) / 2 + 1,
                    centreRect.Y + centreRect.Height / 2 + 1,
                    Color.White, true);
            }
        }

        public bool Finished
        {
            get { return mFinished; }
        }

        public string Result
        {
            get { return mText; }
            set { mText = value; }
        }

        public string Title
        {
            get { return mTitle; }
            set { mTitle = value; }
        }

        public void Reset()
        {
            mText = null;
            mFinished = false;
            
        }
    }
}
