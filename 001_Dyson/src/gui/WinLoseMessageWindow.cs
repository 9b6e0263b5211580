/*
 * Defines the end-of-game message window, which is fixed in place and kept on top, and the
 * argument type its OK button sends. The constructor picks a win or a lose text, adds the button,
 * and centres the window on screen. When the button's WinLoseMessageWindowArgs comes back through
 * ReceiveMessage, the colony game quits and the window removes itself from the UI manager.
 */
using System;
using System.Drawing;
using Jalromex.UI;
using Jalromex.Core;

namespace Dyson
{
    public class WinLoseMessageWindowArgs : Jalromex.UI.UiEventArgs
    {
        public int Result;
        public bool Option;

        public WinLoseMessageWindowArgs(int result)
        {
            Result = result;
        }

        public WinLoseMessageWindowArgs(int result, bool option)
        {
            Result = result;
            Option = option;
        }
    }

	class WinLoseMessageWindow : Jalromex.UI.Window
	{
		TextWidget mMessage;

        public WinLoseMessageWindow(bool win)
            : base(Game.UI, null, new Rectangle(0, 0, 300, 230))
        {
            HasCloseButton = false;
            HasHideButton = false;
            Resizeable = false;
            Hidden = false;
            Moveable = false;
            AlwaysOnTop = true;
            // Create a text widget in the centre

            mMessage = new TextWidget(Manager, this, new Rectangle(8, 8, Pane.Width, Pane.Height));
            AddWidget(mMessage);

            mMessage.TextColour = new ColorF(1.0f, 1.0f, 1.0f, 1.0f);
            mMessage.WordWrap = true;
            mMessage.TextScale = 2.0f;
            if(win)
            {
                mMessage.AddString("Congratulations.".ToUpper());
                mMessage.AddString("");
                mMessage.AddString("Your kind has prevailed against all others. The belt is secured.".ToUpper());
            }
            else
            {
                mMessage.AddString("Your kind has been eradicated.".ToUpper());
                mMessage.AddString("");
                mMessage.AddString("It will be another that becomes dominant in this belt.".ToUpper());
            }
            // The OK button is 96 by 64 and anchored to the pane's bottom-right corner, so its
            // position follows the pane rather than these zero coordinates.
            int height = 64;
            Button b = new Button(Manager, Pane, new Rectangle(0, 0, 96, height));
            b.AnchorH = AnchorH.Right;
            b.AnchorV = AnchorV.Bottom;
            b.Text = "OK";
            b.TextSize = 2.0f;
            // The handler reacts to the type of this message, not its value, so the result 0 is
            // never read.
            b.OnReleasedMessage = new WinLoseMessageWindowArgs(0);
            Pane.AddWidget(b);

            // Set initial position in screen centre
            X = Game.Instance.ScreenWidth / 2 - Width / 2;
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;

            // Update and resize window based on contents
            Update();
        }

		/// <summary>
		/// Any WinLoseMessageWindowArgs ends the game and removes the window, and every message is
		/// still passed on to the base handler.
		/// </summary>
		public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
			if (message is WinLoseMessageWindowArgs)
            {
                Game.Instance.ColonyGame.Quit();
               	Manager.RemoveWindow(this);
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
	}
}
