using System;
using System.Drawing;

namespace Jalromex.UI
{
    public class TabPane : Pane
    {
        #region data members
        private string mTitle = null;
        private int mTabWidth = 64;
        private bool mSelected = false; // whether tab is selected or not
        private int mTabX = 0; // X position of the tabs left-hand edge (local)
        #endregion

        #region public properties
        public int TabWidth { get { return mTabWidth; } set { mTabWidth = value; } }
        public string Title { get { return mTitle; } set { mTitle = value; } }
        public bool Selected { get { return mSelected; } set { mSelected = value; } }
        public int TabX { get { return mTabX; } set { mTabX = value; } }
        /// <summary>
        /// A rectangle describing the usable pane interior (world coordinates)
        /// </summary>
        public Rectangle ViewPane
        {
            get
            {
                // Inset by Border + 1 on every side. With a border of 4, a pane 100 wide gives an
                // interior 90 wide.
                return new Rectangle(WorldPosition.X + Manager.BaseWindowImage.Border + 1,
                    WorldPosition.Y + Manager.BaseWindowImage.Border + 1, 
                    Width - (Manager.BaseWindowImage.Border + 1) * 2,
                    Height - (Manager.BaseWindowImage.Border + 1) * 2);
            }
        }
        /// <summary>
        /// A rectangle describing the tab zone. Local coordinates. 
        /// This is what is drawn.
        /// </summary>
        public Rectangle TabRectLocal
        {
            get
            {
                // Starts one line height above the pane top and is LineHeight + 2 * Border tall,
                // so it overlaps the pane by 2 * Border.
                Rectangle r = new Rectangle(mTabX, -Manager.Font.LineHeight, TabWidth, Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);
                return r;
            }
        }
        /// <summary>
        /// A rectangle describing the tab zone. World coordinates. 
        /// Used for intersections.
        /// </summary>
        public Rectangle TabRectWorld
        {
            get
            {
                // Built from LocalRect plus the tab offset. DrawTab adds the parent's world
                // position to place it on screen.
                Rectangle r = new Rectangle(LocalRect.X + mTabX,
                                            LocalRect.Y - Manager.Font.LineHeight,
                                            TabWidth, Manager.Font.LineHeight + Manager.BaseWindowImage.Border * 2);
                return r;
            }
        }
        #endregion

        #region constructor
        /// <summary>
        /// Creates a rectangular pane widget with the given rectangle. 
        /// </summary>
        /// <param name="rect">The rectangle describing the shape of the widget.</param>
        public TabPane(UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
        }
        #endregion

        #region private methods
        /// <summary>
        /// Draws the tab for this tab pane
        /// </summary>
        private void DrawTab(Jalromex.Maths.Vector2i location, Jalromex.Core.ColorF color, bool selected)
        {
            Rectangle r;
            // most wimp themes use custom graphics for tabs, so check if we have a BaseWindowImage first 
            if (Manager.BaseWindowImage != null)
            {
                
                r = TabRectWorld; // tab area
                r.X += location.X;
                r.Y += location.Y;

                // if we're not selected we don't draw the bottom border (it's joined with the pane)
                if (!selected) r.Height -= Manager.BaseWindowImage.Border;

                Manager.BaseWindowImage.DrawTabInside(r, color);
            }

            string title = Title;
            // Shortens the title to fit within TabWidth.
            title = Manager.ShrinkTitle(title, TabWidth);
            // The text starts Border to the right of the tab edge and one line height above the
            // pane top, which matches the tab rectangle.
            Manager.Font.PrintString(title, LocalPosition.X + mTabX + location.X + Manager.BaseWindowImage.Border,
                LocalPosition.Y + location.Y - Manager.Font.LineHeight,
                Color.White, true);
        }
        #endregion

        #region public methods
        /// <summary>
        /// Draw the widget.
        /// </summary>
        public override void Draw()
        {
            // Only the selected pane draws its body. Every tab is drawn, so unselected tabs stay
            // visible.
            if (Selected)
            {
                Rectangle rect = WorldRect;

                if (Manager.BaseWindowImage != null)
                {
                    // draw background
                    Manager.BaseWindowImage.DrawInside(rect, Manager.WindowColour);
                }
            }
            
            DrawTab(Parent.WorldPosition, Manager.WindowColour, Selected);


            // Drawn after the background and tab so child widgets appear on top.
            base.Draw();
        }

        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            bool inside = base.HandleInput(keys, mouse);

            if (!inside)
            {
                Rectangle pane = ViewPane;

                // Rebuilt from the local rectangle plus this pane's world position, rather than
                // using TabRectWorld.
                Rectangle tabRectWorld = TabRectLocal;
                tabRectWorld.X += WorldPosition.X;
                tabRectWorld.Y += WorldPosition.Y;
                tabRectWorld.Height += 3; // just overlap the pane a little so when we move 
                // out of the tab and into another tab it still seems to be inside this tab.

                // handle selection when the mouse intersects the tab
                if (mouse.LButtonJustPressed)
                {
                    // A click on the tab is reported as handled. Selected is not changed here.
                    if (tabRectWorld.Contains((Point)mouse.Position))
                    {
                        return true;
                    }
                }

                if (Selected && mouse.LButtonHeld && Contains(mouse.Position))
                {
                    // don't do anything but return true to say we're intersecting the tab, so we don't move things around
                    // by mouse clicks in the middle of the clicking the pane then moving around.
                    inside = true;
                }
            }

            return inside;
        }
        #endregion

    }
}
