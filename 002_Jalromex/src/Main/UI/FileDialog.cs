using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Jalromex.Maths;

namespace Jalromex.UI
{
    /// <summary>
    /// Sent by a FileDialog to its notify target when the user has chosen a file.
    /// </summary>
    public class FileDialogSelect : UiEventArgs
    {
        private string mFilename;

        internal FileDialogSelect(string filename)
        {
            mFilename = filename;
        }

        /// <summary>
        /// The chosen file: its name joined to the dialog's BasePath.
        /// </summary>
        public string Filename
        {
            get
            {
                return mFilename;
            }
        }
    }

    /// <summary>
    /// A window listing the files in BasePath that match FileMask. Clicking a file puts its
    /// name in the name box, where a name can also be typed; OK (or Return in the box) sends
    /// a FileDialogSelect to the notify target (without one, through the UI to its OnMessageEvent) and closes the dialog.
    /// </summary>
    public class FileDialog : Window
    {
        // Messages from the dialog's own buttons
        private class PickFileArgs : UiEventArgs
        {
        }

        private class OkArgs : UiEventArgs
        {
        }

        private Widget mNotifyTarget;
        private string mBasePath = null;
        private string mFileMask = "*";
        private int mTextSpacing = 0;

        private List<Button> mFileButtons = new List<Button>();
        private ScrollBarY mScrollBar;
        private TextEntryWidget mNameEntry;

        public FileDialog(UI ui, Widget parent, Widget notifyTarget, Rectangle rect)
            : base(ui, parent, rect)
        {
            mNotifyTarget = notifyTarget;

            int entryHeight = ui.LineHeight + 8;

            Button ok = new Button(ui, Pane, new Rectangle(0, 0, 48, entryHeight));
            ok.Text = "OK";
            ok.AnchorH = AnchorH.Right;
            ok.AnchorV = AnchorV.Bottom;
            ok.OnReleasedMessage = new OkArgs().WithDestinationWidget(this);
            Pane.AddWidget(ok);

            mNameEntry = new TextEntryWidget(ui, Pane, new Rectangle(0, 0, 0, entryHeight), true, true, true);
            mNameEntry.AnchorH = AnchorH.Fill;
            mNameEntry.AnchorOffsetRight = 52;
            mNameEntry.AnchorV = AnchorV.Bottom;
            Pane.AddWidget(mNameEntry);

            mScrollBar = new ScrollBarY(ui, Pane, new Rectangle(0, 0, 16, 0));
            mScrollBar.AnchorH = AnchorH.Right;
            mScrollBar.AnchorV = AnchorV.Fill;
            mScrollBar.AnchorOffsetBottom = (uint)(entryHeight + 4);
            Pane.AddWidget(mScrollBar);
        }

        public string BasePath
        {
            get
            {
                return mBasePath;
            }
            set
            {
                mBasePath = value;
                Populate();
            }
        }

        public string FileMask
        {
            get
            {
                return mFileMask;
            }
            set
            {
                mFileMask = value;
                Populate();
            }
        }

        /// <summary>
        /// Extra pixels between the lines of the list.
        /// </summary>
        public int TextSpacing
        {
            get
            {
                return mTextSpacing;
            }
            set
            {
                mTextSpacing = value;
            }
        }

        /// <summary>
        /// Puts the file's name (without its folder: the dialog's folder is BasePath) in the name box.
        /// </summary>
        public void SetFilename(string filename)
        {
            mNameEntry.Text = Path.GetFileName(filename);
        }

        private int RowHeight
        {
            get
            {
                return Manager.LineHeight + mTextSpacing;
            }
        }

        // One button a file
        private void Populate()
        {
            foreach (Button b in mFileButtons)
            {
                Pane.RemoveWidget(b);
            }
            mFileButtons.Clear();

            if (mBasePath == null || !Directory.Exists(mBasePath))
                return;

            string[] files = Directory.GetFiles(mBasePath, mFileMask);
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                Button b = new Button(Manager, Pane, new Rectangle(0, 0, 0, 0));
                b.Text = Path.GetFileName(file);
                b.OnReleasedMessage = new PickFileArgs().WithDestinationWidget(this);
                Pane.AddWidget(b);
                mFileButtons.Add(b);
            }
        }

        public override void Update()
        {
            base.Update();

            // Lay the list out down the pane, scrolled, showing only the lines that fit
            int rowHeight = RowHeight;
            int listHeight = mScrollBar.Height;
            mScrollBar.DataHeight = mFileButtons.Count * rowHeight;

            int y = -mScrollBar.StartY;
            foreach (Button b in mFileButtons)
            {
                b.LocalPosition = new Vector2i(0, y);
                b.Width = Math.Max(0, Pane.Width - mScrollBar.Width - 4);
                b.Height = rowHeight;
                if (y < 0 || y + rowHeight > listHeight)
                    b.Hide();
                else
                    b.Show();
                y += rowHeight;
            }

            if (mNameEntry.Finished)
                Select();
        }

        public override bool ReceiveMessage(Widget source, UiEventArgs message)
        {
            if (message is PickFileArgs)
            {
                mNameEntry.Text = ((Button)source).Text;
                Manager.FocusWidget = mNameEntry;
                return true;
            }

            if (message is OkArgs)
            {
                Select();
                return true;
            }

            return base.ReceiveMessage(source, message);
        }

        private void Select()
        {
            string name = mNameEntry.Text;
            if (string.IsNullOrEmpty(name))
            {
                mNameEntry.Reset();
                return;
            }

            FileDialogSelect select = new FileDialogSelect(mBasePath != null ? Path.Combine(mBasePath, name) : name);
            Manager.RemoveWindow(this);
            if (mNotifyTarget != null)
                mNotifyTarget.ReceiveMessage(this, select);
            else
                Manager.DeliverMessage(this, select);
        }
    }
}
