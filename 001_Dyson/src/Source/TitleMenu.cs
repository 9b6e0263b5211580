/*
 * Title-screen window holding nine stacked buttons: help, levels 1–5, options, version check and
 * quit. The window starts 16 pixels tall and grows by one button height per button added. A button
 * press stores the matching `TitleMenuResult` in `Result` for other code to read. `Update` keeps
 * the window vertically centred 100 pixels from the right edge. It also colours the help button
 * red until the player has seen the help.
 */
using System;
using Jalromex.Core;
using Jalromex.UI;
using Jalromex.Input;
using SdlDotNet.Input;
using Tao.OpenGl;
using Jalromex.Drawing;
using Jalromex.Maths;
using System.Drawing;

namespace ProcGenGame
{
    /// <summary>
    /// The enum's order differs from the button order, since help is the first button. The mapping
    /// lives in `ReceiveMessage`.
    /// </summary>
    enum TitleMenuResult
    {
        None,
        Play,
        Play2,
        Play3,
        Play4,
        Play5,
        Options,
        VersionCheck,
        ShowHelp,
        Quit
    }

    class TitleMenuNew : Window
    {
        /// <summary>
        /// Holds the last pressed button's result. Nothing in this class resets it to `None`.
        /// </summary>
        public TitleMenuResult Result;
        Button mHelpButton;
		private int mButtonIndex;


        /// <summary>
        /// Nine 48-pixel buttons raise the starting height of 16 to 448.
        /// </summary>
        public TitleMenuNew()
            : base(Game.UI, null, new Rectangle(0, 0, 380, 16))
        {
            HasCloseButton = false;

            mHelpButton = AddButton("HOW TO PLAY");
            AddButton("PLAY LEVEL 1");
            AddButton("PLAY LEVEL 2");
            AddButton("PLAY LEVEL 3");
            AddButton("PLAY LEVEL 4");
            AddButton("PLAY LEVEL 5");
            AddButton("OPTIONS");
            AddButton("CHECK FOR A NEW VERSION OF DYSON");
            AddButton("QUIT");

            // Called once here so the window is positioned and the help colour is set before the
            // first frame.
            Update();
        }

        public void Activate()
        {
            Manager.AddWindow(this);
        }

        public void Deactivate()
        {
            Manager.RemoveWindow(this);
        }

        public override void Update()
        {
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;
            X = Game.Instance.ScreenWidth - Width - 100;

            // A `SeenHelp` value of zero means the help has not been opened, so the button is
            // shown in red.
            if (Globals.P.SeenHelp == 0)
            {
                mHelpButton.TextColour = new ColorF(.8f, 0, 0, 1);
            }
            else
            {
                mHelpButton.TextColour = new ColorF(0, 0, 0, 1);
            }

            base.Update();
        }

        private Button AddButton(string label)
        {
            int size = 48;
            Button button = new Button(Manager, this, new Rectangle(0, 0, Width - 8, size));
            button.AnchorH = AnchorH.Centre;
            // The 8-pixel offset clears the top edge. The third button (index 2), for example,
            // sits at 2 × 48 + 8 = 104.
            button.AnchorOffsetTop = (uint)(mButtonIndex * size + 8);
            button.AnchorV = AnchorV.Top;
            button.Text = label;
            button.TextSize = 2.0f;
            button.OnReleasedMessage = new Message();
			button.OnReleasedMessage.Type = MessageType.ButtonPressed;
			button.OnReleasedMessage.Data[0] = mButtonIndex;
            AddWidget(button);
			mButtonIndex++;
            // Growing the window as each button is added keeps every button inside it.
            Height += size;
            return button;
        }


		public override void Draw ()
		{
			base.Draw ();
		}

        public override bool ReceiveMessage(Widget SourceWidget, Message message)
        {
            if (message.Type == MessageType.ButtonPressed)
            {
				// Maps the button index to its result. Index 0 is help, 1–5 are levels, and 6–8
				// are options, version check and quit.
				switch(message.Data[0])
				{
                    case 0:
                        Result = TitleMenuResult.ShowHelp;
						break;
                    case 1:
                        Result = TitleMenuResult.Play;
						break;
                    case 2:
                        Result = TitleMenuResult.Play2;
						break;
                    case 3:
                        Result = TitleMenuResult.Play3;
						break;
                    case 4:
                        Result = TitleMenuResult.Play4;
						break;
                    case 5:
                        Result = TitleMenuResult.Play5;
						break;
                    case 6:
                        Result = TitleMenuResult.Options;
						break;
                    case 7:
                        Result = TitleMenuResult.VersionCheck;
						break;
                    case 8:
                        Result = TitleMenuResult.Quit;
						break;
				}                
            }
            return base.ReceiveMessage(SourceWidget, message);
        }
    }
}
