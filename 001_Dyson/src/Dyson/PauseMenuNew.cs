/*
 * A centred, fixed-size pause window with four stacked buttons, each of which sends its release
 * message back to this window. ReceiveMessage handles that message by its type: resume, show
 * options, open help, or open a quit confirmation dialog. Update recentres the window every frame
 * and polls the dialog's result, quitting on OK and dropping the dialog on Cancel. While the
 * dialog exists, input is not passed on to the buttons.
 */
using System.Drawing;
using Jalromex;
using Jalromex.UI;

namespace Dyson
{
    class PauseMenuNew : Window
    {
        #region Constructor
        /// <summary>
        /// Starts hidden; Pause or Toggle shows it.
        /// </summary>
        public PauseMenuNew() : base(Game.UI, null, new Rectangle(0, 0, 200, 306))
        {
            HasCloseButton = false;
            HasHideButton = false;
            Title = "PAUSED";
            Resizeable = false;
            Hidden = true;
            Moveable = false;
            AlwaysOnTop = false;

            AddButton(0, "RESUME", new PauseMenuResume().WithDestinationWidget(this));
            AddButton(1, "OPTIONS", new PauseMenuOptions().WithDestinationWidget(this));
            AddButton(2, "HOW TO PLAY", new PauseMenuHelp().WithDestinationWidget(this));
            AddButton(3, "QUIT", new PauseMenuQuit().WithDestinationWidget(this));
        }

        /// <summary>
        /// Each button is 64 high and placed i * 64 below the top, centred at Width - 8 wide; for
        /// example, index 3 sits at offset 192.
        /// </summary>
        private Button AddButton(int i, string label, UiEventArgs args)
        {
            int h = 64;
            Button btn = new Button(Manager, Pane,
                new Rectangle(0, 0, Width - 8, h));
            btn.AnchorH = AnchorH.Centre;
            btn.AnchorOffsetTop = (uint)(i * h);
            btn.AnchorV = AnchorV.Top;
            btn.Text = label;
            btn.TextSize = 2f;
            btn.OnReleasedMessage = args;
            Pane.AddWidget(btn);
            return btn;
        }
        #endregion
        #region Public Methods
        public override void Update()
        {
            base.Update();

            X = Game.Instance.ScreenWidth / 2 - Width / 2;
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;

            // The dialog is polled here rather than through a message, and is removed from the UI
            // once it has a result.
            if (mReallyQuit != null)
            {
                if (mReallyQuit.Result == Dialog.DialogResult.OK)
                {
                    Game.Instance.ColonyGame.Quit();
                    Game.UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                }
                else if (mReallyQuit.Result == Dialog.DialogResult.Cancel)
                {
                    Game.UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                }
            }
        }
        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            // Returning false while the quit dialog is open keeps the pause buttons from reacting
            // underneath it.
            if (mReallyQuit != null)
            {
                return false;
            }
            return base.HandleInput(keys, mouse);
        }
        public void Toggle()
        {
            if (Hidden)
            {
                Pause();
            }
            else
            {
                Unpause();
            }
        }

        /// <summary>
        /// Also drops any open quit dialog and hides the options window, so nothing from the pause
        /// menu stays on screen.
        /// </summary>
        public void Unpause()
        {
            if (mReallyQuit != null)
            {
                Manager.RemoveWindow(mReallyQuit);
                mReallyQuit = null;
            }
            Game.Instance.OptionsWindow.Hide();
            Hide();
        }

        public void Pause()
        {
            Show();
            Manager.MoveWindowToTop(this);
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is PauseMenuResume)
            {
                Unpause();
                return true;
            }
            else if (message is PauseMenuOptions)
            {
                // Recentres the options window only when it is hidden, so an already visible one
                // keeps its position.
                if (Game.Instance.OptionsWindow.Hidden == true)
                {
                    Game.Instance.OptionsWindow.X = Game.Instance.ScreenWidth / 2 - Game.Instance.OptionsWindow.Width / 2;
                    Game.Instance.OptionsWindow.Y = Game.Instance.ScreenHeight / 2 - Game.Instance.OptionsWindow.Height / 2;
                }
                Game.Instance.OptionsWindow.Show();
                return true;
            }
            else if (message is PauseMenuHelp)
            {
                Game.Instance.ColonyGame.OpenHelp();
                return true;
            }
            else if (message is PauseMenuQuit)
            {
                // Creates the dialog only once, so repeated Quit presses do not stack dialogs.
                if (mReallyQuit == null)
                {
                    mReallyQuit = new Dialog("REALLY QUIT?", true, true);
                    Game.UI.AddWindow(mReallyQuit);
                }
                return true;
            }
            return base.ReceiveMessage(SourceWidget, message);
        }

        #endregion
        #region Private Fields
        private Dialog mReallyQuit;
        #endregion
    }
}
