/*
 * Vertical counterpart of ScrollBarX, built on one thumb position from 0 to 1. The scroll offset,
 * thumb length and thumb rectangle are all derived from that position. HandleInput starts a drag
 * on a left click anywhere on the bar and moves the thumb through DragTo while the button stays
 * held.
 */
using System;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Input;

namespace Jalromex.UI
{
    /// <summary>
    /// A vertical scroll bar over data DataHeight high, of which the bar's own height is in view.
    /// Drag the thumb, or click the bar to centre the thumb there.
    /// </summary>
    public class ScrollBarY : Widget
    {
        private int mDataHeight = 0;
        private float mPosition = 0.0f;   // thumb position down the bar, 0 to 1
        private bool mDragging = false;
        /// <summary>
        /// Distance from the thumb's top edge to the cursor at the click, kept for the whole drag.
        /// </summary>
        private int mGrabOffset = 0;

        public ScrollBarY(UI ui, Widget parent, Rectangle rect)
            : base(ui, parent, rect)
        {
        }

        public int DataHeight
        {
            get
            {
                return mDataHeight;
            }
            set
            {
                mDataHeight = value;
            }
        }

        /// <summary>
        /// How far the view is scrolled: the data above the view.
        /// </summary>
        public int StartY
        {
            get
            {
                // Example: DataHeight 400, Height 100, position 0.5 gives 0.5 * 300 = 150; data
                // that fits gives 0.
                return (int)Math.Round(mPosition * Math.Max(0, mDataHeight - Height));
            }
        }

        private int ThumbLength
        {
            get
            {
                // Data no taller than the bar makes the thumb fill it, and also keeps the division
                // below from seeing zero.
                if (mDataHeight <= Height)
                    return Height;
                // Example: Height 100, Width 16, DataHeight 400 gives max(16, 10000 / 400 = 25) =
                // 25.
                return Math.Max(Math.Min(Width, Height), Height * Height / mDataHeight);
            }
        }

        private Rectangle ThumbRect
        {
            get
            {
                Rectangle r = WorldRect;
                int length = ThumbLength;
                r.Y += (int)(mPosition * (Height - length));
                r.Height = length;
                return r;
            }
        }

        private void DragTo(int mouseY)
        {
            // Zero travel means the thumb fills the bar, so the position is left unchanged.
            int travel = Height - ThumbLength;
            if (travel > 0)
                mPosition = Math.Max(0.0f, Math.Min(1.0f, (float)(mouseY - mGrabOffset - WorldPosition.Y) / travel));
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            // While a drag is on, every input is taken here, even off the bar; the first call
            // after release ends the drag.
            if (mDragging)
            {
                if (mouse.LButtonHeld)
                    DragTo(mouse.Y);
                else
                    mDragging = false;
                return true;
            }

            if (mouse.LButtonJustPressed && Contains(mouse.Position))
            {
                Rectangle thumb = ThumbRect;
                // A click on the thumb keeps its grab point; a click elsewhere grabs the thumb's
                // middle, so DragTo centres it under the cursor.
                mGrabOffset = thumb.Contains(mouse.X, mouse.Y) ? mouse.Y - thumb.Y : thumb.Height / 2;
                mDragging = true;
                DragTo(mouse.Y);
                return true;
            }

            return base.HandleInput(keys, mouse);
        }

        public override void Draw()
        {
            UpdateWorldPosition();

            if (Manager.BaseButtonPressedImage != null)
                Manager.BaseButtonPressedImage.DrawInside(WorldRect, new ColorF(1, 1, 1, 1));
            if (Manager.BaseButtonImage != null)
                Manager.BaseButtonImage.DrawInside(ThumbRect, new ColorF(1, 1, 1, 1));

            base.Draw();
        }
    }
}
