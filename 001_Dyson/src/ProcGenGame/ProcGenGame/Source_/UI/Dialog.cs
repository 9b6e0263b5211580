/*
 * A centred message box with an OK button, a Cancel button or both. Each button sends a
 * BUTTON_MESSAGE whose first data entry is 0 for OK or 1 for Cancel, and ReceiveMessage turns that
 * into Result. Result stays NotFinished until a button is released, so callers poll it. Both
 * constructors size the window to the text, falling back once from text scale 2 to scale 1 when
 * the text would be wider than 600 px.
 */
using System;
using System.Collections.Generic;

using Jalromex.Maths;
using Jalromex.UI;

namespace ProcGenGame
{
    class Dialog : Window
    {
        public enum DialogResult
        {
            NotFinished = 0,
            OK,
            Cancel,
        }

        public DialogResult Result = DialogResult.NotFinished;

        TextWidget mMessage;

        public Dialog(List<string> message, bool OK, bool Cancel)
            : base(Game.UI, null, new System.Drawing.Rectangle(0, 0, 300, 128))
        {
            int messageTextSize = 2;

            foreach (string s in message)
            {
                Width = Math.Max(Width, Game.Font.GetStringWidth(s, messageTextSize) + 32);
                Width = Math.Max(300, Width);
            }

            if (Width > 600)
            {
                messageTextSize = 1;
                Width = 300;
                foreach (string s in message)
                {
                    Width = Math.Max(Width, Game.Font.GetStringWidth(s, messageTextSize) + 32);
                    Width = Math.Max(300, Width);
                }
            }

            // Height is still 128 here, so the text area is 64 px plus the lines' height. The
            // window then grows to match: 3 lines at line height 8 and scale 2 add 48, for a 112
            // px text area in a 176 px window.
            mMessage = new TextWidget(Manager, this, 
                new System.Drawing.Rectangle(8,8,
                    Width - 16, 
                    (Height - 64 + (message.Count * Game.Font.LineHeight * messageTextSize))));

            mMessage.AddStrings(message);

            mMessage.TextScale = messageTextSize;
            mMessage.TextColour = new Jalromex.Core.ColorF(1f, 1f, 1f, 1f);
            mMessage.Mask = false;

            AddWidget(mMessage);

            Height = 128 + message.Count * Game.Font.LineHeight * messageTextSize;

            Init(OK, Cancel);
        }

        public Dialog(string message, bool OK, bool Cancel)
            : base(Game.UI, null, new System.Drawing.Rectangle(0, 0, 300, 128))
        {
            int messageTextSize = 2;

            
                // Same sizing for a single string. At scale 1 the width is not capped, and the
                // window keeps its 128 px height with a 64 px text area.
                Width = Math.Max(300, Game.Font.GetStringWidth(message, messageTextSize) + 32);

                if (Width > 600)
                {
                    messageTextSize = 1;
                    Width = Math.Max(300, Game.Font.GetStringWidth(message, messageTextSize) + 32);
                }

            

            mMessage = new TextWidget(Manager, this, new System.Drawing.Rectangle(8, 8, Width - 16, Height - 64));

            mMessage.AddString(message);

            mMessage.TextScale = messageTextSize;
            mMessage.TextColour = new Jalromex.Core.ColorF(1f, 1f, 1f, 1f);
            mMessage.Mask = false;

            AddWidget(mMessage);

            Init(OK, Cancel);
        }

        void Init(bool OK, bool Cancel)
        {
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;

            int buttonWidth = 96;

            int buttonHGap = 8;

            // With neither flag set, OK is forced on, so there is always at least one button.
            if (!OK && !Cancel)
                OK = true;

            Button mOKButton = null;

            if (OK)
            {
                mOKButton = new Button(Manager, Pane, new System.Drawing.Rectangle(0, 0, buttonWidth, 64));

                mOKButton.OnReleasedMessage = new Message();
                mOKButton.OnReleasedMessage.Type = MessageType.BUTTON_MESSAGE;
                // This value is what ReceiveMessage maps to Result.
                mOKButton.OnReleasedMessage.Data[0] = 0;

                mOKButton.Text = "OK";
                mOKButton.TextSize = 2;
                mOKButton.AnchorV = AnchorV.BOTTOM;
                mOKButton.AnchorH = AnchorH.MIDDLE_LEFT;
                mOKButton.AnchorOffsetBottom = 4;
                // When both buttons exist, each is offset by (96 + 8) / 2 = 52 px from its middle
                // anchor.
                if (Cancel)
                    mOKButton.AnchorOffsetRight = (uint)(buttonWidth + buttonHGap) / 2;

                Pane.AddWidget(mOKButton);
            }

            Button mNoButton = null;

            if (Cancel)
            {
                mNoButton = new Button(Manager, Pane, new System.Drawing.Rectangle(0, 0, buttonWidth, 64));

                mNoButton.OnReleasedMessage = new Message();
                mNoButton.OnReleasedMessage.Type = MessageType.BUTTON_MESSAGE;
                mNoButton.OnReleasedMessage.Data[0] = 1;

                mNoButton.Text = "CANCEL";
                mNoButton.TextSize = 2;
                mNoButton.AnchorV = AnchorV.BOTTOM;
                mNoButton.AnchorH = AnchorH.MIDDLE_RIGHT;
                mNoButton.AnchorOffsetBottom = 4;
                if (OK)
                    mNoButton.AnchorOffsetLeft = (uint)(buttonWidth + buttonHGap) / 2;

                Pane.AddWidget(mNoButton);
            }

            // Centring uses integer division and must follow the constructors' final Width and
            // Height.
            X = Game.Instance.ScreenWidth / 2 - Width / 2;
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;

            Message layoutMsg = new Message();
            layoutMsg.Type = MessageType.LAYOUT_UPDATE;

            // The layout update reaches the window before its buttons, and Update then runs once
            // so positions are set on creation.
            ReceiveMessage(this, layoutMsg);
            if (mOKButton != null)
                mOKButton.ReceiveMessage(this, layoutMsg);
            if (mNoButton != null)
                mNoButton.ReceiveMessage(this, layoutMsg);

            Update();
        }

        public override bool ReceiveMessage(Widget SourceWidget, Message message)
        {
            // A Data[0] other than 0 or 1 leaves Result unchanged; every message is still passed
            // on to the base window.
            if (message.Type == MessageType.BUTTON_MESSAGE)
            {
                // first entry is the result.
                if (message.Data[0] == 0)
                {
                    Result = Dialog.DialogResult.OK;
                    
                }
                else if (message.Data[0] == 1)
                {
                    Result = Dialog.DialogResult.Cancel;
                }
            }

            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
