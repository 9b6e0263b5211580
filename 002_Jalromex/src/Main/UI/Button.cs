/*
 * Turns left-button input into UI messages and draws a skinned push button. HandleInput and Press
 * work on one pressed flag, whose meaning depends on Sticky: for a sticky button it is the toggled
 * state, and for a plain one it is set only while a press that began on the button is held. Send
 * passes the pressed and released messages to the manager, and Draw picks the skin from the same
 * flag.
 */
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Input;

namespace Jalromex.UI
{
    /// <summary>
    /// A push button drawn with the UI's button skins. A plain button sends OnPressedMessage
    /// when the left button goes down on it and OnReleasedMessage when it comes up over it;
    /// a sticky button toggles on each click, sending OnPressedMessage when it goes down and
    /// OnReleasedMessage when it comes back up.
    /// </summary>
    public class Button : Widget
    {
        private string mText = null;
        private float mTextSize = 1.0f;
        private ColorF mTextColour = new ColorF(0, 0, 0, 1);
        private UiEventArgs mOnPressedMessage = null;
        private UiEventArgs mOnReleasedMessage = null;
        private bool mSticky = false;
        /// <summary>
        /// For a sticky button this is the toggle state. For a plain one it is set while a press
        /// that began on the button is still held. Draw shows the pressed skin while it is set.
        /// </summary>
        private bool mPressed = false;
        private string mImage = null;
        /// <summary>
        /// This is made from mImage on the first Draw that needs it. It is dropped when Image
        /// changes, so the next Draw loads the new file.
        /// </summary>
        private GLSprite mImageSprite = null;

        public Button(UI ui, Widget parent, Rectangle rect)
            : base(ui, parent, rect)
        {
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

        public float TextSize
        {
            get
            {
                return mTextSize;
            }
            set
            {
                mTextSize = value;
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

        public UiEventArgs OnPressedMessage
        {
            get
            {
                return mOnPressedMessage;
            }
            set
            {
                mOnPressedMessage = value;
            }
        }

        public UiEventArgs OnReleasedMessage
        {
            get
            {
                return mOnReleasedMessage;
            }
            set
            {
                mOnReleasedMessage = value;
            }
        }

        public bool Sticky
        {
            get
            {
                return mSticky;
            }
            set
            {
                mSticky = value;
            }
        }

        /// <summary>
        /// File name of a picture drawn on the button.
        /// </summary>
        public string Image
        {
            get
            {
                return mImage;
            }
            set
            {
                mImage = value;
                mImageSprite = null;
            }
        }

        /// <summary>
        /// Works the button as a click would: a sticky button toggles, a plain one goes down and up.
        /// </summary>
        public void Press()
        {
            if (mSticky)
            {
                mPressed = !mPressed;
                // The flag is read after the toggle. Going from off to on sends OnPressedMessage,
                // and going from on to off sends OnReleasedMessage.
                Send(mPressed ? mOnPressedMessage : mOnReleasedMessage);
            }
            else
            {
                Send(mOnPressedMessage);
                Send(mOnReleasedMessage);
            }
        }

        private void Send(UiEventArgs message)
        {
            // A button with no message set for an event stays silent on that event.
            if (message != null)
                Manager.DeliverMessage(this, message);
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            bool over = Contains(mouse.Position);

            if (mSticky)
            {
                if (over && mouse.LButtonJustPressed)
                {
                    Press();
                    // Returning here consumes the click, so base.HandleInput does not run for it.
                    return true;
                }
            }
            else
            {
                if (over && mouse.LButtonJustPressed)
                {
                    mPressed = true;
                    Send(mOnPressedMessage);
                    return true;
                }
                // The release is noticed wherever the mouse is. A press dragged off the button is
                // therefore cleared without sending the released message.
                if (mPressed && !mouse.LButtonHeld)
                {
                    // Released: only counts as a click over the button
                    mPressed = false;
                    if (over)
                        Send(mOnReleasedMessage);
                    return true;
                }
            }

            base.HandleInput(keys, mouse);
            // A held plain button keeps claiming input even with the mouse off it, until the
            // release above clears mPressed.
            return over || mPressed;
        }

        public override void Draw()
        {
            UpdateWorldPosition();
            Rectangle rect = WorldRect;

            GraphicBox box = Manager.BaseButtonImage;
            // The pressed skin wins. The highlight needs an unpressed button, a recorded mouse
            // state and the mouse over the button. Otherwise the base skin is used, including for
            // a pressed button when there is no pressed skin.
            if (mPressed && Manager.BaseButtonPressedImage != null)
                box = Manager.BaseButtonPressedImage;
            else if (!mPressed && Manager.BaseButtonHighlightImage != null &&
                Manager.MouseState != null && Contains(Manager.MouseState.Position))
                box = Manager.BaseButtonHighlightImage;

            if (box != null)
                box.DrawInside(rect, new ColorF(1, 1, 1, 1));

            if (mImage != null)
            {
                if (mImageSprite == null)
                    mImageSprite = new GLSprite(new SdlDotNet.Graphics.Surface(mImage));

                // For example, a 100x40 rect with a border of 4 gives a 92x32 picture area
                // starting 4 pixels in. With no skin, the picture fills the whole rect.
                int border = box != null ? box.Border : 0;
                Rectangle inner = new Rectangle(rect.X + border, rect.Y + border, rect.Width - 2 * border, rect.Height - 2 * border);
                mImageSprite.Draw(new Rectangle(0, 0, mImageSprite.Surface.Width, mImageSprite.Surface.Height), inner, Color.White, false, false, 0);
            }

            if (!string.IsNullOrEmpty(mText))
            {
                // The text is centred over the whole rect, not the inset area. It is drawn after
                // the picture, so it lies on top.
                Manager.Font.Draw(mText, rect, BitmapFont.HorizontalJustification.Centre,
                    BitmapFont.VerticalJustification.Centre, 0, mTextColour, mTextSize, false);
            }

            base.Draw();
        }
    }
}
