using System;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Input;

namespace Jalromex.UI
{
    /// <summary>
    /// A horizontal scroll bar over data DataWidth wide, of which the bar's own width is in view.
    /// Drag the thumb, or click the bar to centre the thumb there.
    /// </summary>
    public class ScrollBarX : Widget
    {
        private int mDataWidth = 0;
        private float mPosition = 0.0f;   // thumb position along the bar, 0 to 1
        private bool mDragging = false;
        private int mGrabOffset = 0;

        public ScrollBarX(UI ui, Widget parent, Rectangle rect)
            : base(ui, parent, rect)
        {
        }

        public int DataWidth
        {
            get
            {
                return mDataWidth;
            }
            set
            {
                mDataWidth = value;
            }
        }

        /// <summary>
        /// How far the view is scrolled: the data left of the view.
        /// </summary>
        public int StartX
        {
            get
            {
                return (int)Math.Round(mPosition * Math.Max(0, mDataWidth - Width));
            }
        }

        /// <summary>
        /// Where the thumb is, in data units from 0 to DataWidth.
        /// </summary>
        public int AbsoluteX
        {
            get
            {
                return (int)Math.Round(mPosition * mDataWidth);
            }
        }

        /// <summary>
        /// Puts the thumb at this fraction of the way along (0 to 1).
        /// </summary>
        public void Scroll(float fraction)
        {
            mPosition = Math.Max(0.0f, Math.Min(1.0f, fraction));
        }

        private int ThumbLength
        {
            get
            {
                if (mDataWidth <= Width)
                    return Width;
                return Math.Max(Math.Min(Height, Width), Width * Width / mDataWidth);
            }
        }

        private Rectangle ThumbRect
        {
            get
            {
                Rectangle r = WorldRect;
                int length = ThumbLength;
                r.X += (int)(mPosition * (Width - length));
                r.Width = length;
                return r;
            }
        }

        private void DragTo(int mouseX)
        {
            int travel = Width - ThumbLength;
            if (travel > 0)
                Scroll((float)(mouseX - mGrabOffset - WorldPosition.X) / travel);
        }

        public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            if (mDragging)
            {
                if (mouse.LButtonHeld)
                    DragTo(mouse.X);
                else
                    mDragging = false;
                return true;
            }

            if (mouse.LButtonJustPressed && Contains(mouse.Position))
            {
                Rectangle thumb = ThumbRect;
                mGrabOffset = thumb.Contains(mouse.X, mouse.Y) ? mouse.X - thumb.X : thumb.Width / 2;
                mDragging = true;
                DragTo(mouse.X);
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
