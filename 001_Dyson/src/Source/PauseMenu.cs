/*
 * Pause window, hidden when created and re-centred on screen every update. Its four stacked
 * buttons each send a `ButtonPressed` message carrying their index, and `ReceiveMessage` maps that
 * index to resume, options, help or quit. Quit opens a confirmation dialog instead of quitting at
 * once. While the dialog is open the menu ignores input, and `Update` polls the dialog's result to
 * either quit the colony game or discard the dialog.
 */
using System;
using Jalromex.Core;
using Jalromex.UI;
using Jalromex.Input;
using System.Drawing;

namespace ProcGenGame
{
    class PauseMenuNew : Window
    {
        Dialog mReallyQuit;

        /// <summary>
        /// A height of 350 − 44 = 306 fits four 64-pixel buttons (256) below the title.
        /// </summary>
        public PauseMenuNew()
            : base(Game.UI, null, new Rectangle(0, 0, 200, 350-44))
        {
            HasCloseButton = false;
            HasHideButton = false;
            Title = "PAUSED";
            Resizeable = false;
            Hidden = true;
            Moveable = false;
            AlwaysOnTop = false;

            AddButton(0, "RESUME");
            AddButton(1, "OPTIONS");
            AddButton(2, "HOW TO PLAY");
            AddButton(3, "QUIT");
        }

        /// <summary>
        /// The button index sets both its vertical slot (i × 64 from the top) and the `Data[0]`
        /// value that `ReceiveMessage` switches on.
        /// </summary>
        private Button AddButton(int i, string label)
        {
            int size = 64;
            Button button = new Button(Manager, Pane, new Rectangle(0, 0, Width - 8, size));
            button.AnchorH = AnchorH.Centre;
            button.AnchorOffsetTop = (uint)(i * size);
            button.AnchorV = AnchorV.Top;
            button.Text = label;
            button.TextSize = 2.0f;
            button.OnReleasedMessage = new Message();
            button.OnReleasedMessage.Type = MessageType.ButtonPressed;
            button.OnReleasedMessage.Data[0] = i;
            Pane.AddWidget(button);
            return button;
        }

        public override void Update()
        {
            base.Update();

            // Re-centring every update keeps the window centred after the screen size changes.
            X = Game.Instance.ScreenWidth / 2 - Width / 2;
            Y = Game.Instance.ScreenHeight / 2 - Height / 2;

            // The confirmation dialog is polled rather than calling back. Until it has a result of
            // OK or Cancel it stays open and the menu keeps ignoring input.
            if (mReallyQuit != null)
            {
                if (mReallyQuit.Result == Dialog.DialogResult.OK)
                {
                    Game.Instance.ColonyGame.Quit();
                    Game.UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                    return;
                }
                else if (mReallyQuit.Result == Dialog.DialogResult.Cancel)
                {
                    Game.UI.RemoveWindow(mReallyQuit);
                    mReallyQuit = null;
                }
            }
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            if (mReallyQuit != null)
            {
                /* don't do anything */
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
        /// The options window is hidden as well, so it does not stay on screen after resuming.
        /// </summary>
        public void Unpause()
        {
            Game.Instance.OptionsWindow.Hide();
            Hide();
        }

        public void Pause()
        {
            Show();
        }

        public override bool ReceiveMessage(Widget SourceWidget, Message message)
        {
            if (message.Type == MessageType.ButtonPressed)
            {
                switch (message.Data[0])
                {
                    case 0:
                        Unpause();
                        return true;
                    case 1:
                        // Centres the options window only when it is being opened from hidden, so
                        // one that is already open keeps its position.
                        if (Game.Instance.OptionsWindow.Hidden)
                        {
                            Game.Instance.OptionsWindow.X = Game.Instance.ScreenWidth / 2 - Game.Instance.OptionsWindow.Width / 2;
                            Game.Instance.OptionsWindow.Y = Game.Instance.ScreenHeight / 2 - Game.Instance.OptionsWindow.Height / 2;
                        }
                        Game.Instance.OptionsWindow.Show();
                        return true;
                    case 2:
                        Game.Instance.ColonyGame.OpenHelp();
                        return true;
                    case 3:
                        // The null check stops repeated presses from stacking more than one
                        // confirmation dialog.
                        if (mReallyQuit == null)
                        {
                            mReallyQuit = new Dialog("REALLY QUIT?", true, true);
                            Game.UI.AddWindow(mReallyQuit);
                        }
                        return true;
                }
            }
            // Messages this menu does not handle are passed on to the base window.
            return base.ReceiveMessage(SourceWidget, message);
        }
    }    
}
