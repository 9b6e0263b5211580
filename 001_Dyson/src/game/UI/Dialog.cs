/*
 * Shows a centred message window with OK and/or Cancel buttons and records which one was pressed
 * in Result for callers to poll. Multi-line messages go into a TextWidget, while a single string
 * is drawn directly in Draw. Both sizing constructors set the width and height first and then call
 * Init, which adds the buttons, centres the window on screen and lays it out. A button release
 * sends a DialogResultOK or DialogResultCancel message back to the dialog. Only a dialog built
 * with the one-argument constructor removes itself on OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.UI;
using SdlDotNet.Input;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Graphics;

using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;

namespace Dyson
{
    /// <summary>
    /// Carries no data; ReceiveMessage recognises it by its type alone.
    /// </summary>
    public class DialogResultOK : UiEventArgs
    {
        public DialogResultOK() : base() { }
    }

    public class DialogResultCancel : UiEventArgs
    {
        public DialogResultCancel() : base() { }
    }

    class Dialog : Window
    {
        public enum DialogResult
        {
            NotFinished,
            OK,
            Cancel
        }

        /// <summary>
        /// Stays NotFinished until a button message arrives.
        /// </summary>
        public DialogResult Result = DialogResult.NotFinished;

        TextWidget mMessage;
        string mSingleMessage;
        bool mCloseOnOK;

        #region Constructor

        /// <summary>
        /// Chains to the single-string constructor with only an OK button, then enables closing on
        /// OK, which that constructor leaves off.
        /// </summary>
        public Dialog(string message) : this(message, true, false)
        {
            mCloseOnOK = true;
        }

        /// <summary>
        /// The width is the widest line at text scale 2 plus a 32-pixel margin, at least 300; past
        /// 600 it is measured again at scale 1. A 400-wide line gives 432 and is kept, while a
        /// 700-wide line gives 732 and forces scale 1.
        /// </summary>
        public Dialog(List<string> message, bool OK, bool Cancel ) : base( Game.UI, null, new Rectangle(0, 0, 300, 128) )
        {
            float TextSize = 2;
            foreach (string orig_line in message)
            {
                this.Width = Math.Max(this.Width, Game.Font.GetStringWidth(orig_line, TextSize) + 32);
                this.Width = Math.Max(300, this.Width);
            }

            if (this.Width > 600)
            {
                TextSize = 1;
                this.Width = 300;
                foreach (string orig_line in message)
                {
                    this.Width = Math.Max(this.Width, Game.Font.GetStringWidth(orig_line, TextSize) + 32);
                    this.Width = Math.Max(300, this.Width);
                }
            }

            // At this point Height is still the base rectangle's 128, so the text area is 64 plus
            // one line height per message line at the chosen scale.
            mMessage = new TextWidget(this.Manager, this, new Rectangle(8, 8, Width - 16, Height - 64 + (int)(message.Count * Game.Font.LineHeight * TextSize)));

            mMessage.AddStrings(message);
            mMessage.TextScale = TextSize;
            mMessage.TextColour = new ColorF(1, 1, 1, 1);
            mMessage.Mask = false;

            this.AddWidget(mMessage);

            // The window grows by the same amount as the text area, leaving 64 more pixels below
            // it for the buttons.
            Height = 128 + (int)(message.Count * Game.Font.LineHeight * TextSize);

            Init(OK, Cancel);
        }

        public Dialog(string message, bool OK, bool Cancel)
            :
            base(Game.UI, null, new Rectangle(0, 0, 300, 128))
        {
            float TextSize = 2;
            Width = Math.Max(300, Game.Font.GetStringWidth(message, TextSize) + 32);
            if (this.Width > 600)
            {
                TextSize = 1;
                Width = Math.Max(300, Game.Font.GetStringWidth(message, TextSize) + 32);
            }

            mSingleMessage = message;
            mMessage = null;

            // The message height is measured wrapped to Width - 32 and at the same scale 2 that
            // Draw passes, and added to the base height of 128.
            Height += (int)Manager.Font.GetStringHeight(mSingleMessage,
                new System.Drawing.RectangleF(0, 0, Width - 32, Manager.Rect.Height), 2);

            Init(OK, Cancel);
        }

        private void Init(bool OK, bool Cancel)
        {
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;

            int ButtonWidth = 96;
            int Margin = 8;

            // A dialog with neither button would have no way to report a result, so it gets an OK
            // button.
            if (OK == false && Cancel == false)
            {
                OK = true;
            }

            Button b = null;
            if (OK)
            {
                b = new Button(Manager, Pane, new Rectangle(0, 0, ButtonWidth, 64));
                b.OnReleasedMessage = new DialogResultOK().WithDestinationWidget(this);
                b.Text = "OK";
                b.TextSize = 2;
                b.AnchorV = AnchorV.Bottom;
                // With both buttons, each is centred and offset by (96 + 8) / 2 = 52 on opposite
                // sides so they sit apart; a button on its own is anchored to the right.
                b.AnchorH = Cancel ? AnchorH.Centre : AnchorH.Right;
                b.AnchorOffsetBottom = 4;
                if (Cancel)
                {
                    b.AnchorOffsetRight = (uint)(ButtonWidth + Margin) / 2;
                }
                Pane.AddWidget(b);
            }

            Button b2 = null;
            if (Cancel)
            {
                b2 = new Button(Manager, Pane, new Rectangle(0, 0, ButtonWidth, 64));
                b2.OnReleasedMessage = new DialogResultCancel().WithDestinationWidget(this);
                b2.Text = "CANCEL";
                b2.TextSize = 2;
                b2.AnchorV = AnchorV.Bottom;
                b2.AnchorH = OK ? AnchorH.Centre : AnchorH.Right;
                b2.AnchorOffsetBottom = 4;
                if (OK)
                {
                    b2.AnchorOffsetLeft = (uint)(ButtonWidth + Margin) / 2;
                }
                Pane.AddWidget(b2);
            }

            // Centring uses the final Width and Height, so it must come after the constructors
            // have sized the window.
            X = Game.Instance.ScreenWidth / 2 - Width / 2;
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;

            // Sends a resize message to the window and each button, then updates them, so the
            // anchored layout is applied before the first draw.
            UiEventArgs r = new OnResizeEventArgs().WithDestinationWidget(this);
            this.ReceiveMessage(this, r);
            this.Update();

            if (b != null)
            {
                b.ReceiveMessage(this, r);
                b.Update();
            }

            if (b2 != null)
            {
                b2.ReceiveMessage(this, r);
                b2.Update();
            }
        }

        #endregion

        #region Abstract method overrides

        public override void Draw()
        {
            base.Draw();

            // Only single-string dialogs draw here; multi-line text is drawn by its TextWidget.
            if (mSingleMessage != null)
            {
                RectangleF r = WorldRect;
                r.Width -= 32;
                r.X += 16;
                r.Y += 16;
                // The text is inset 16 pixels on each side and at the top, and 72 pixels are held
                // back at the bottom for the buttons.
                r.Height -= 72;

                Manager.Font.Draw(mSingleMessage, r,
                    BitmapFont.HorizontalJustification.HCentered,
                    BitmapFont.VerticalJustification.VCentered, 0, new ColorF(1, 1, 1, 1), 2, true);

                // Flushes the batched text so it is drawn now, on top of the window drawn by the
                // base class.
                Jalromex.Drawing.Batcher.Instance.Flush();
            }
        }

        /// <summary>
        /// Every window has to be able to handle one message: OnCommand
        /// </summary>
        /// <param name="SourceWidget">Source widget</param>
        /// <param name="message">Received message</param>
        /// <returns>Result</returns>
        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is DialogResultOK)
            {
                Result = DialogResult.OK;
                // Only the one-argument constructor sets mCloseOnOK, so other dialogs stay open
                // after OK.
                if (mCloseOnOK)
                {
                    Manager.RemoveWindow(this);
                }
                return true;
            }
            else if (message is DialogResultCancel)
            {
                // Cancel records the result but leaves the window open.
                Result = DialogResult.Cancel;
                return true;
            }

            // Any other message goes to the base Window.
            return base.ReceiveMessage(SourceWidget, message);
        }

        #endregion
    }
}
