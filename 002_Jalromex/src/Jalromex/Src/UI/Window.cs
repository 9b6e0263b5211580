/*
 * A top-level UI window whose frame, title bar and client pane are sized from the manager's window
 * skin border and line height. The constructor adds a Pane child, and LayoutPane keeps it inside
 * the border and below the title bar; this layout reruns on every Update and on each resize
 * message. HandleInput first continues any drag in progress, measuring it from the point and
 * rectangle saved when it began. Otherwise it tests the close box, the hide box, the resize edges
 * and then the title bar before passing input to the base. Draw paints the frame, then the title
 * bar, then the children.
 */
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.Maths;

namespace Jalromex.UI
{
    public enum AnchorH
    {
        Free,
        Fill,
        Left,
        Right,
        Centre,
    }

    public enum AnchorV
    {
        Free,
        Fill,
        Top,
        Bottom,
        Centre,
    }

    public enum MessageType
    {
        None,
        WindowDragStart,
        WindowDragEnd,
        Close,
        Hide,
        User,
        OnResize,
        OpenFile,
        SaveFile,
    }

    /// <summary>
    /// A top-level window: a frame drawn with the UI's window skin, an optional title bar
    /// (title, close and hide boxes) that moves the window when dragged, edges that resize it,
    /// and a Pane holding the client area below the title bar.
    /// </summary>
    public class Window : Widget
    {
        // Smallest client area a resize leaves
        private const int MinClientSize = 16;

        /// <summary>
        /// Holds the client area. Its position is local to the window.
        /// </summary>
        private Pane mPane;
        private string mTitle = null;
        private bool mHasCloseButton = true;
        private bool mHasHideButton = false;
        private bool mResizeable = false;
        private bool mMoveable = true;
        private bool mAlwaysOnTop = false;

        // A drag in progress: moving by the title bar, or resizing by the right and/or bottom edge
        private bool mDragging = false;
        private bool mResizingX = false;
        private bool mResizingY = false;
        private Vector2i mGrabPoint;
        /// <summary>
        /// LocalRect at the start of the drag. Each move or resize is applied to this saved
        /// rectangle rather than added step by step, so the window does not drift.
        /// </summary>
        private Rectangle mGrabRect;

        public Window(UI ui, Widget parent, Rectangle rect)
            : base(ui, parent, rect)
        {
            mPane = new Pane(ui, this, new Rectangle(0, 0, 0, 0));
            AddWidget(mPane);
            LayoutPane();
        }

        public Pane Pane
        {
            get
            {
                return mPane;
            }
        }

        public string Title
        {
            get
            {
                return mTitle;
            }
            set
            {
                mTitle = value;
            }
        }

        public bool HasCloseButton
        {
            get
            {
                return mHasCloseButton;
            }
            set
            {
                mHasCloseButton = value;
            }
        }

        public bool HasHideButton
        {
            get
            {
                return mHasHideButton;
            }
            set
            {
                mHasHideButton = value;
            }
        }

        public bool Resizeable
        {
            get
            {
                return mResizeable;
            }
            set
            {
                mResizeable = value;
            }
        }

        public bool Moveable
        {
            get
            {
                return mMoveable;
            }
            set
            {
                mMoveable = value;
            }
        }

        public bool AlwaysOnTop
        {
            get
            {
                return mAlwaysOnTop;
            }
            set
            {
                mAlwaysOnTop = value;
            }
        }

        private int Border
        {
            get
            {
                // Without a window skin the border is 0.
                return Manager.BaseWindowImage != null ? Manager.BaseWindowImage.Border : 0;
            }
        }

        private bool HasTitleBar
        {
            get
            {
                // The bar appears if there is a title or either box. A window with none of these
                // has no bar, and its pane starts right at the border.
                return !string.IsNullOrEmpty(mTitle) || mHasCloseButton || mHasHideButton;
            }
        }

        private int TitleBarHeight
        {
            get
            {
                // For example, a LineHeight of 12 gives a 16-pixel bar. The boxes are squares of
                // this size.
                return HasTitleBar ? Manager.LineHeight + 4 : 0;
            }
        }

        // Window-local rectangles of the title bar and its boxes
        private Rectangle TitleBarRect
        {
            get
            {
                return new Rectangle(Border, Border, Width - 2 * Border, TitleBarHeight);
            }
        }

        private Rectangle CloseButtonRect
        {
            get
            {
                int size = TitleBarHeight;
                // For example, width 200, border 4 and size 16 put the close box at x = 180.
                return new Rectangle(Width - Border - size, Border, size, size);
            }
        }

        private Rectangle HideButtonRect
        {
            get
            {
                int size = TitleBarHeight;
                int x = Width - Border - size;
                // The hide box sits left of the close box when there is one: x = 164 in the same
                // example.
                if (mHasCloseButton)
                    x -= size;
                return new Rectangle(x, Border, size, size);
            }
        }

        /// <summary>
        /// Fits the pane to the client area: inside the frame, below the title bar.
        /// </summary>
        private void LayoutPane()
        {
            int border = Border;
            int title = TitleBarHeight;
            // For example, border 4, title bar 16 and a 200x150 window put the pane at (4,20) with
            // size 192x126.
            mPane.LocalPosition = new Vector2i(border, border + title);
            // Max keeps the pane's size at 0 or more when the window is smaller than its frame.
            mPane.Width = System.Math.Max(0, Width - 2 * border);
            mPane.Height = System.Math.Max(0, Height - 2 * border - title);
        }

        public override void Update()
        {
            // Layout runs before base.Update so children see the current client size, including
            // changes from the property setters.
            LayoutPane();
            base.Update();
        }

        public override bool ReceiveMessage(Widget source, UiEventArgs message)
        {
            if (message is CloseEventArgs)
            {
                // A close request removes the window from the manager and is not passed on to the
                // base.
                Manager.RemoveWindow(this);
                return true;
            }

            if (message is OnResizeEventArgs)
            {
                LayoutPane();
                // Iterates over a copy so that a child can change mWidgets while handling the
                // message. The message still reaches the base afterwards.
                foreach (Widget child in mWidgets.ToArray())
                {
                    child.ReceiveMessage(this, message);
                }
            }

            return base.ReceiveMessage(source, message);
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // While a drag is active this window takes all input, wherever the mouse is.
            if (mDragging || mResizingX || mResizingY)
            {
                // Offset since the grab. For example, a grab at (100,50) on a window at X 40, with
                // the mouse now at (130,45), moves the window to X 70 and 5 pixels up.
                Vector2i moved = mouse.Position - mGrabPoint;
                if (mDragging)
                {
                    X = mGrabRect.X + moved.X;
                    Y = mGrabRect.Y + moved.Y;
                }
                else
                {
                    if (mResizingX)
                        Width = System.Math.Max(2 * Border + MinClientSize, mGrabRect.Width + moved.X);
                    if (mResizingY)
                        Height = System.Math.Max(2 * Border + TitleBarHeight + MinClientSize, mGrabRect.Height + moved.Y);
                    // Relays the new pane layout to the children.
                    ReceiveMessage(this, new OnResizeEventArgs());
                }
                UpdateWorldPositions();

                // The drag ends where the button comes up
                if (!mouse.LButtonHeld)
                    mDragging = mResizingX = mResizingY = false;
                return true;
            }

            if (mouse.LButtonJustPressed)
            {
                // Position relative to the window's top-left corner, as the box rectangles use.
                Vector2i local = mouse.Position - WorldPosition;

                // The close box is tested first, so it wins where the resize grip overlaps it,
                // which happens when the border is under 6 pixels.
                if (mHasCloseButton && CloseButtonRect.Contains(local.X, local.Y))
                {
                    ReceiveMessage(this, new CloseEventArgs());
                    return true;
                }

                if (mHasHideButton && HideButtonRect.Contains(local.X, local.Y))
                {
                    Hide();
                    return true;
                }

                if (mResizeable)
                {
                    // The grip is the border or 6 pixels, whichever is larger. Pressing within it
                    // of the right or bottom edge resizes that dimension; in the corner both flags
                    // are set.
                    int grip = System.Math.Max(Border, 6);
                    mResizingX = local.X >= Width - grip;
                    mResizingY = local.Y >= Height - grip;
                }
                // A title-bar drag starts only when no resize started and no visible child is
                // under the mouse, so widgets in the bar still get their clicks.
                if (!mResizingX && !mResizingY && mMoveable && TitleBarRect.Contains(local.X, local.Y) && !OverChild(mouse.Position))
                {
                    mDragging = true;
                }

                if (mDragging || mResizingX || mResizingY)
                {
                    mGrabPoint = mouse.Position;
                    // Saved so that later frames measure the whole drag from here.
                    mGrabRect = LocalRect;
                    return true;
                }
            }

            return base.HandleInput(keys, mouse);
        }

        // Is a visible widget of this window (such as a button in the title bar) under the point?
        private bool OverChild(Vector2i point)
        {
            foreach (Widget child in mWidgets)
            {
                if (!child.Hidden && child.Contains(point))
                    return true;
            }
            return false;
        }

        public override void Draw()
        {
            // Refreshes the world position first so the frame and title bar draw at the current
            // location.
            UpdateWorldPosition();

            GraphicBox frame = Manager.BaseWindowImage;
            // A resizeable window uses the resizeable skin if there is one and otherwise falls
            // back to the base skin. With no skin at all, no frame is drawn.
            if (mResizeable && Manager.BaseResizeableWindowImage != null)
                frame = Manager.BaseResizeableWindowImage;
            if (frame != null)
                frame.DrawInside(WorldRect, Manager.WindowColour);

            if (HasTitleBar)
                DrawTitleBar();

            base.Draw();
        }

        private void DrawTitleBar()
        {
            Rectangle bar = TitleBarRect;
            // Moves the window-local bar into world coordinates.
            bar.Offset(WorldPosition.X, WorldPosition.Y);

            if (mHasCloseButton)
            {
                DrawTitleBox(CloseButtonRect, "X");
                // Narrows the bar by each box so that the title text stops before them.
                bar.Width -= TitleBarHeight;
            }
            if (mHasHideButton)
            {
                DrawTitleBox(HideButtonRect, "_");
                bar.Width -= TitleBarHeight;
            }

            if (!string.IsNullOrEmpty(mTitle))
            {
                // ShrinkTitle gets the bar width less 4, matching the 2-pixel inset on each side
                // of the text.
                Manager.Font.PrintString(Manager.ShrinkTitle(mTitle, bar.Width - 4),
                    bar.X + 2, bar.Y + 2, Color.White, true);
            }
        }

        private void DrawTitleBox(Rectangle localRect, string symbol)
        {
            Rectangle r = localRect;
            r.Offset(WorldPosition.X, WorldPosition.Y);

            // The button skin is optional, and the symbol is drawn centred in black in either
            // case.
            if (Manager.BaseButtonImage != null)
                Manager.BaseButtonImage.DrawInside(r, new ColorF(1, 1, 1, 1));
            Manager.Font.Draw(symbol, r, BitmapFont.HorizontalJustification.Centre,
                BitmapFont.VerticalJustification.Centre, 0, new ColorF(0, 0, 0, 1), 1, false);
        }
    }
}
