/*
 * Builds the title screen as a window holding a column of buttons. When a button is released, it
 * sends a TitleMenuResultArgs carrying its choice to the window. ReceiveMessage stores that choice
 * in Result for the caller to read. Update keeps the window vertically centred near the right edge
 * and shows the help button in red until SeenHelp becomes non-zero.
 */
using Jalromex.UI;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    public class TitleMenuResultArgs: UiEventArgs
    {
        private TitleMenuResult mResult;

        internal TitleMenuResult Result
        {
            get { return mResult; }
        }

        public TitleMenuResultArgs(TitleMenuResult result)
        {
            mResult = result;
        }
    }

    class TitleMenuNew: Window
    {
        public TitleMenuResult Result;
        private Button mHelpButton;

        /// <summary>
        /// Number of buttons added so far; AddButton uses it to place each new button below the
        /// last.
        /// </summary>
        private int mButtonIndex = 0;

        public TitleMenuNew()
            :base(Game.UI, null, new System.Drawing.Rectangle(0, 0, 350, 16))
        {
            HasCloseButton = false;
            mHelpButton = AddButton("HOW TO PLAY",      TitleMenuResult.ShowHelp);
            AddButton("PLAY LEVEL 1", TitleMenuResult.Play);
            AddButton("PLAY LEVEL 2", TitleMenuResult.Play2);
            AddButton("PLAY LEVEL 3", TitleMenuResult.Play3);
            AddButton("PLAY LEVEL 4",     TitleMenuResult.Play4);
            AddButton("PLAY LEVEL 5",   TitleMenuResult.Play5);
            AddButton("PLAY LEVEL 6",   TitleMenuResult.Play6);
            AddButton("OPTIONS",        TitleMenuResult.Options);
            AddButton("CHECK FOR A NEW VERSION OF DYSON",        TitleMenuResult.VersionCheck);
            AddButton("QUIT",           TitleMenuResult.Quit);

            // Update once so that the button positions are set
            Update();
        }

        public void Activate()
        {
            // Make this window the topmost if it isn't
            Manager.AddWindow(this);
        }

        public void Deactivate()
        {
            Manager.RemoveWindow(this);
        }

        public override void  Update()
        {
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;
            // The right margin is 50 pixels plus 2% of the screen width. At 1280 wide that is 75,
            // which puts the 350-wide window at X 855.
            X = Game.Instance.ScreenWidth - Width - (50 + (int)(Game.Instance.ScreenWidth * 0.02f));

            if (Globals.P.SeenHelp == 0)
            {
                mHelpButton.TextColour = new ColorF(0.8f, 0, 0, 1);
            }
            else
                mHelpButton.TextColour = new ColorF(0, 0, 0, 1);
 	        base.Update();
        }

        /// <summary>
        /// Each button is 48 high and sits 8 + 48 × index from the top, and the window grows by 48
        /// per button. Ten buttons on the initial height of 16 give 496.
        /// </summary>
        Button AddButton(string label, TitleMenuResult result)
        {
            int sgh = 48;
            Button b = new Button(Manager, this, new System.Drawing.Rectangle(0, 0, Width - 8, sgh));
            b.AnchorH = AnchorH.Left;
            b.AnchorOffsetTop = (uint)(mButtonIndex * sgh + 8);
            b.AnchorV = AnchorV.Top;
            b.Text = label;
            b.TextSize = 2;
            b.OnReleasedMessage = new TitleMenuResultArgs(result).WithDestinationWidget(this);
            AddWidget(b);
            mButtonIndex++;
            Height += sgh;

            return b;
        }

        public override void Draw()
        {
            base.Draw();
        }

        /// <summary>
        /// Stores the choice and returns true to mark the message handled. Result keeps the last
        /// choice until another button release overwrites it.
        /// </summary>
        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is TitleMenuResultArgs)
            {
                TitleMenuResultArgs res = (TitleMenuResultArgs)message;

                Result = res.Result;

                return true;
            }

            return base.ReceiveMessage(SourceWidget, message);
        }

    }
}
