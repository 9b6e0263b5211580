/*
 * A one-line text input driven by the UI's focus and the shared keyboard state. A click makes it
 * the focus widget. Each Update while it is focused and unfinished edits mText from the keys
 * pressed that frame. Return sets Finished, which freezes the text until Reset is called. Draw
 * shows the text inside the pressed-button box, with a trailing underscore as a cursor while
 * editing.
 */
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Input;
using SdlDotNet.Input;

namespace Jalromex.UI
{
    /// <summary>
    /// A one-line text box. Clicking it gives it the UI's focus; while focused it takes the keys
    /// of its set of valid characters, Backspace/Delete rub out the last one and Return finishes the entry.
    /// </summary>
    public class TextEntryWidget : Widget
    {
        private string mText = "";
        private bool mFinished = false;
        private ColorF mTextColour = new ColorF(0, 0, 0, 1);
        /// <summary>
        /// Holds key codes. Each one is compared with the integer value of a Key, so a character
        /// counts only when its code equals a Key value.
        /// </summary>
        private List<int> mValidChars = new List<int>();

        public TextEntryWidget(UI ui, Widget parent, Rectangle rect, List<int> validChars)
            : base(ui, parent, rect)
        {
            SetValidChars(validChars);
        }

        /// <summary>
        /// Each flag appends one fixed group of characters; with no flags set, no key is accepted.
        /// </summary>
        public TextEntryWidget(UI ui, Widget parent, Rectangle rect, bool allowLetters, bool allowNumbers, bool allowOther)
            : base(ui, parent, rect)
        {
            if (allowLetters)
                AddValidChars("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz");
            if (allowNumbers)
                AddValidChars("1234567890");
            if (allowOther)
                AddValidChars("_-[]{}.,()");
        }

        private void AddValidChars(string chars)
        {
            foreach (char c in chars)
                mValidChars.Add(c);
        }

        public string Text
        {
            get
            {
                return mText;
            }
            set
            {
                mText = value;
            }
        }

        public ColorF TextColour
        {
            get
            {
                return mTextColour;
            }
            set
            {
                mTextColour = value;
            }
        }

        /// <summary>
        /// Return has been pressed since the last Reset.
        /// </summary>
        public bool Finished
        {
            get
            {
                return mFinished;
            }
        }

        public void Reset()
        {
            mText = "";
            mFinished = false;
        }

        public void SetValidChars(List<int> validChars)
        {
            // Copies the list, so later changes to the caller's list have no effect here.
            mValidChars = new List<int>(validChars);
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            if (mouse.LButtonJustPressed && Contains(mouse.Position))
            {
                // Taking focus is what enables typing in Update; input handling alone adds no
                // characters.
                Manager.FocusWidget = this;
                return true;
            }

            return base.HandleInput(keys, mouse);
        }

        public override void Update()
        {
            KeyboardStateRecorder keys = Manager.KeyState;
            // Keys are read from the manager's recorder, not the ones passed to HandleInput, and
            // editing stops once Finished is set.
            if (Manager.FocusWidget == this && !mFinished && keys != null)
            {
                if (keys.KeyJustPressed(Key.Backspace) || keys.KeyJustPressed(Key.Delete))
                {
                    if (mText != null && mText.Length > 0)
                        mText = mText.Remove(mText.Length - 1);
                }

                // Every key code below Key.Last is scanned, so several valid keys pressed in the
                // same frame are all appended in key-code order.
                for (int i = 0; i < (int)Key.Last; i++)
                {
                    if (keys.KeyJustPressed((Key)i) && mValidChars.Contains(i))
                    {
                        string ch = Keyboard.KeyboardCharacter((Key)i);
                        if (keys.KeyHeld(Key.LeftShift) || keys.KeyHeld(Key.RightShift))
                            ch = ch.ToUpper();

                        mText = mText + ch;
                    }
                }

                // Return is checked after the character keys, so characters typed in the same
                // frame are still added.
                if (keys.KeyJustPressed(Key.Return))
                    mFinished = true;
            }

            base.Update();
        }

        public override void Draw()
        {
            UpdateWorldPosition();
            Rectangle rect = WorldRect;

            GraphicBox box = Manager.BaseButtonPressedImage;
            if (box != null)
                box.DrawInside(rect, new ColorF(1, 1, 1, 1));

            string shown = mText;
            if (Manager.FocusWidget == this && !mFinished)
                shown += "_";

            int border = box != null ? box.Border : 0;
            // Text is inset by the box border and centred vertically; e.g. height 24 and line
            // height 16 put it 4 pixels down.
            Manager.Font.PrintString(shown, rect.X + border, rect.Y + (rect.Height - Manager.Font.LineHeight) / 2, mTextColour.GetColor());

            base.Draw();
        }
    }
}
