/*
 * Base of a tree of rectangular UI elements, plus a rectangle subclass that can clip its children.
 * Each widget keeps a rectangle local to its parent and a cached world position. Only
 * UpdateWorldPosition recomputes that position; Draw, Update and UpdateWorldPositions call it on a
 * parent before its children, so a child always adds a current parent position. Update places each
 * child by its anchors and then recurses into the visible ones, while Draw and HandleInput recurse
 * into visible children only. A CWidget_Rectangle with Stencil set flushes the UI's shared Blitter
 * and writes its world rectangle to the stencil buffer, so only its children's pixels inside that
 * rectangle are drawn.
 */
using System.Collections.Generic;

using System.Drawing;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.Filing;
using Jalromex.Input;
using Jalromex.Core;

using Tao.OpenGl;
using SdlDotNet;


namespace Jalromex.UI
{
    public class Widget
    {
        public int Height
        {
            get
            {
                return mLocalRect.Height;
            }
            set
            {
                mLocalRect.Height = value;
            }
        }
        public int Width
        {
            get
            {
                return mLocalRect.Width;
            }
            set
            {
                mLocalRect.Width = value;
            }
        }

        public Vector2i Size
        {
            get
            {
                return new Vector2i(mLocalRect.Width, mLocalRect.Height);
            }
            set
            {
                mLocalRect.Width = value.X;
                mLocalRect.Height = value.Y;
            }

        }

        /// <summary>
        /// Reads and writes the same local rectangle as LocalPosition. Changing it does not move
        /// WorldPosition until the next UpdateWorldPosition.
        /// </summary>
        public int X
        {
            get
            {
                return LocalPosition.X;
            }
            set
            {
                mLocalRect.X = value;
            }
        }
        public int Y
        {
            get
            {
                return LocalPosition.Y;
            }
            set
            {
                mLocalRect.Y = value;
            }
        }

        public Vector2i LocalPosition
        {
            get
            {
                return new Vector2i(mLocalRect.X, mLocalRect.Y);
            }
            set
            {
                mLocalRect.X = value.X;
                mLocalRect.Y = value.Y;
            }
        }

        /// <summary>
        /// Cached value from the last Draw, Update or UpdateWorldPositions call; it is (0, 0)
        /// before any of them has run.
        /// </summary>
        public Vector2i WorldPosition
        {
            get
            {
                return mWorldPosition;
            }
        }

        public Rectangle LocalRect
        {
            get
            {
                return mLocalRect;
            }
        }
        /// <summary>
        /// Built from the cached world position, so Contains and the hit tests in UI use the
        /// position from the last layout pass.
        /// </summary>
        public Rectangle WorldRect
        {
            get
            {
                return new Rectangle(WorldPosition.X, WorldPosition.Y, mLocalRect.Width, mLocalRect.Height);
            }
        }

        /// <summary>
        /// When set on a parent, each child's local position becomes an offset from the spot that
        /// centres the child in this widget (see UpdateWorldPosition).
        /// </summary>
        public bool 
        CentreDrawing
        {
            get
            {
                return mCentreDrawing;
            }
            set
            {
                mCentreDrawing = value;
            }
        }

        public UI
        UI
        {
            get
            {
                return mUI;
            }
        }

        /// <summary>
        /// Returns the same UI object as the UI property.
        /// </summary>
        public UI
        Manager
        {
            get
            {
                return mUI;
            }
        }


        // Widget hierarchy
        public Widget 
        Parent
        {
            get
            {
                return mParent;
            }
            set
            {
                mParent = value;
            }
        }
        /// <summary>
        /// The live list is returned, so UI.AddWindow and others reorder and insert into it
        /// directly. Its order is the drawing and input order, first to last.
        /// </summary>
        public List<Widget> 
        Children
        {
            get
            {
                return mChildren;
            }
        }

        public bool 
        Selected
        {
            get
            {
                return mSelected;
            }
            set
            {
                mSelected = value;
            }
        }
        public bool 
        Hidden
        {
            get
            {
                return mHidden;
            }
            set
            {
                mHidden = value;
            }
        }

        public string
        Name
        {
            get
            {
                return mName;
            }
            set
            {
                mName = value;
            }
        }

        public string
        Tooltip
        {
            get
            {
                return mTooltip;
            }
            set
            {
                mTooltip = value;
            }
        }

        // Layout within the parent, applied on Update and on an OnResizeEventArgs
        public AnchorH
        AnchorH
        {
            get
            {
                return mAnchorH;
            }
            set
            {
                mAnchorH = value;
            }
        }
        public AnchorV
        AnchorV
        {
            get
            {
                return mAnchorV;
            }
            set
            {
                mAnchorV = value;
            }
        }

        /// <summary>
        /// Distances in pixels from the parent's edges, used by UpdateAnchoring. Left and right
        /// also shift a horizontally centred widget, and top and bottom shift a vertically centred
        /// one.
        /// </summary>
        public uint AnchorOffsetLeft
        {
            get
            {
                return mAnchorOffsetLeft;
            }
            set
            {
                mAnchorOffsetLeft = value;
            }
        }
        public uint AnchorOffsetRight
        {
            get
            {
                return mAnchorOffsetRight;
            }
            set
            {
                mAnchorOffsetRight = value;
            }
        }
        public uint AnchorOffsetTop
        {
            get
            {
                return mAnchorOffsetTop;
            }
            set
            {
                mAnchorOffsetTop = value;
            }
        }
        public uint AnchorOffsetBottom
        {
            get
            {
                return mAnchorOffsetBottom;
            }
            set
            {
                mAnchorOffsetBottom = value;
            }
        }

        /// <summary>
        /// Another name for the same children list.
        /// </summary>
        protected List<Widget>
        mWidgets
        {
            get
            {
                return mChildren;
            }
        }




        private Widget mParent;
        private List<Widget> mChildren;
        private bool mSelected;
        private bool mHidden;

        protected Rectangle mLocalRect;
        private Vector2i mWorldPosition;
        private UI mUI;
        private bool mCentreDrawing;

        private string mName;
        private string mTooltip;
        private AnchorH mAnchorH = AnchorH.Free;
        private AnchorV mAnchorV = AnchorV.Free;
        private uint mAnchorOffsetLeft;
        private uint mAnchorOffsetRight;
        private uint mAnchorOffsetTop;
        private uint mAnchorOffsetBottom;


        /// <summary>
        /// The widget is not added to the parent's Children here; AddWidget or UI.AddWindow does
        /// that. Its world position stays (0, 0) until the first layout pass.
        /// </summary>
        public
        Widget(UI ui, Widget parent, Rectangle local_rect)
        {
            mParent = parent;
            mChildren = new List<Widget>();
            mHidden = false;

            mLocalRect = local_rect;
            mWorldPosition = new Vector2i(0, 0);

            mUI = ui;
            mCentreDrawing = false;
        }

        /// <summary>
        /// Passes input to every visible child in list order and always returns true; the
        /// children's return values are not looked at.
        /// </summary>
        public virtual bool 
        HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            foreach(Widget child in mChildren)
            {
                if(!child.Hidden)
                    child.HandleInput(keys, mouse);
            }

            return true;
        }


        public virtual void 
        Draw()
        {
            // Recomputed before the children draw, so each child adds the position just set here.
            UpdateWorldPosition();

            // Draw each child if we have any
            foreach(Widget child in mChildren)
            {
                if(!child.Hidden)
                    child.Draw();
            }
        }

        /// <summary>
        /// Lays out the children by their anchors and updates the visible ones.
        /// </summary>
        public virtual void
        Update()
        {
            UpdateWorldPosition();

            // Iterates over a copy, so a child's Update may add or remove siblings without
            // breaking the loop. Anchoring is applied to hidden children too, so they are in place
            // when shown, but only visible children are updated.
            foreach(Widget child in mChildren.ToArray())
            {
                child.UpdateAnchoring();
                if(!child.Hidden)
                    child.Update();
            }
        }

        /// <summary>
        /// Handles a message sent to this widget; returns true if it was dealt with.
        /// An OnResizeEventArgs makes the widget lay itself out again in its parent.
        /// </summary>
        public virtual bool
        ReceiveMessage(Widget source, UiEventArgs message)
        {
            // Returns false even after the new layout, so UI.DeliverMessage keeps passing a resize
            // up to the next parent.
            if(message is OnResizeEventArgs)
                UpdateAnchoring();

            return false;
        }

        public virtual void
        Show()
        {
            mHidden = false;
        }

        public virtual void
        Hide()
        {
            mHidden = true;
        }

        /// <summary>
        /// Sets the parent link before adding. RemoveWidget does not clear that link, so a removed
        /// widget still points at its old parent.
        /// </summary>
        public void
        AddWidget(Widget widget)
        {
            widget.Parent = this;
            mChildren.Add(widget);
        }

        public void
        RemoveWidget(Widget widget)
        {
            mChildren.Remove(widget);
        }

        public bool
        Contains(Vector2i point)
        {
            return WorldRect.Contains(point.X, point.Y);
        }

        /// <summary>
        /// Places this widget in its parent's rectangle as its anchors say.
        /// </summary>
        protected void
        UpdateAnchoring()
        {
            // A widget without a parent, such as the UI root, keeps its rectangle unchanged.
            if(mParent == null)
                return;

            int left = (int)mAnchorOffsetLeft;
            int right = (int)mAnchorOffsetRight;
            int top = (int)mAnchorOffsetTop;
            int bottom = (int)mAnchorOffsetBottom;

            // Worked example with parent width 400, own width 100, left 5 and right 10. Left gives
            // X 5; Right gives 400 - 100 - 10 = 290; Centre gives 150 + 5 - 10 = 145; Fill gives X
            // 5 and width 385. Free matches no case and leaves X and width as they are.
            switch(mAnchorH)
            {
                case AnchorH.Left:
                    mLocalRect.X = left;
                    break;
                case AnchorH.Right:
                    mLocalRect.X = mParent.Width - mLocalRect.Width - right;
                    break;
                case AnchorH.Centre:
                    mLocalRect.X = (mParent.Width - mLocalRect.Width) / 2 + left - right;
                    break;
                case AnchorH.Fill:
                    mLocalRect.X = left;
                    // Clamped, so offsets wider than the parent give width 0 rather than a
                    // negative width.
                    mLocalRect.Width = System.Math.Max(0, mParent.Width - left - right);
                    break;
            }

            // The vertical cases mirror the horizontal ones, using top and bottom.
            switch(mAnchorV)
            {
                case AnchorV.Top:
                    mLocalRect.Y = top;
                    break;
                case AnchorV.Bottom:
                    mLocalRect.Y = mParent.Height - mLocalRect.Height - bottom;
                    break;
                case AnchorV.Centre:
                    mLocalRect.Y = (mParent.Height - mLocalRect.Height) / 2 + top - bottom;
                    break;
                case AnchorV.Fill:
                    mLocalRect.Y = top;
                    mLocalRect.Height = System.Math.Max(0, mParent.Height - top - bottom);
                    break;
            }
        }

        /// <summary>
        /// Brings the world positions of this widget and all below it up to date.
        /// </summary>
        internal void
        UpdateWorldPositions()
        {
            // Parent first, then each child, hidden ones included, so every level adds a freshly
            // computed parent position.
            UpdateWorldPosition();
            foreach(Widget child in mChildren)
                child.UpdateWorldPositions();
        }

        #region StencilFunction

        /// <summary>
        /// Walks up to the nearest ancestor that is a CWidget_Rectangle and returns its Stencil
        /// flag. Ancestors of other types are passed over, and the result is false when there is no
        /// such ancestor.
        /// </summary>
        private bool
        HasStencilledParent()
        {
            Widget cur = this;
            while (true)
            {
                if (cur.Parent == null)
                    return false;
                CWidget_Rectangle cwr = cur.Parent as CWidget_Rectangle;
                if (cwr != null)
                    return cwr.Stencil;
                cur = cur.Parent;
            }
        }

        /// <summary>
        /// Climbs while the parent is a CWidget_Rectangle with Stencil set and returns the last
        /// widget reached. That is this widget itself when the direct parent is not such a
        /// rectangle.
        /// </summary>
        private Widget
        GetTopMostStencilledParent()
        {
            Widget ret = this;
            while(true)
            {
                if(ret.Parent == null)
                    return ret;
                CWidget_Rectangle cwr = ret.Parent as CWidget_Rectangle;
                if (cwr == null)
                    return ret;
                if(!cwr.Stencil)
                    return ret;
                ret = ret.Parent;
            }
        }

        /// <summary>
        /// Only a widget with no stencilled rectangle above it sets stencil state here. It clears
        /// the stencil to 0, turns the test on with an always-pass function, and keeps every
        /// stencil value. Inside a stencilled rectangle, that rectangle's mask is left as it is.
        /// </summary>
        public 
        void 
        StartMask()
        {
            if(!HasStencilledParent())
            {
                Gl.glSampleCoverageARB(1.0f, false);
                Gl.glEnable(Gl.GL_SAMPLE_COVERAGE_ARB);

                Gl.glClearStencil(0);

                Gl.glEnable(Gl.GL_STENCIL_TEST);
                Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);
                Gl.glStencilFunc(Gl.GL_ALWAYS, 1, 1);
                Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);
            }
        }
        
        
        /// <summary>
        /// Limits drawing to the given rectangle (screen coordinates) until EndMask.
        /// </summary>
        public
        void
        StartMask(Rectangle rect)
        {
            // The clear resets the whole stencil buffer, so afterwards the mask holds only this
            // rectangle and not any enclosing one.
            Gl.glEnable(Gl.GL_STENCIL_TEST);
            Gl.glClearStencil(0);
            Gl.glClear(Gl.GL_STENCIL_BUFFER_BIT);
            Gl.glStencilFunc(Gl.GL_ALWAYS, 1, 1);
            Gl.glStencilOp(Gl.GL_REPLACE, Gl.GL_REPLACE, Gl.GL_REPLACE);

            // Write the rectangle into the stencil only
            Gl.glPushAttrib(Gl.GL_ENABLE_BIT | Gl.GL_COLOR_BUFFER_BIT);
            // The push saves the enable flags and the colour write mask, so the pop restores
            // texturing, the alpha and depth tests, and colour writes as they were.
            Gl.glDisable(Gl.GL_TEXTURE_2D);
            Gl.glDisable(Gl.GL_ALPHA_TEST);
            Gl.glDisable(Gl.GL_DEPTH_TEST);
            Gl.glColorMask(false, false, false, false);
            // With colour writes off, the filled rectangle only sets stencil value 1 through
            // REPLACE. For the rectangle (10, 20, 100, 50), x from 10 to 110 and y from 20 to 70
            // become 1.
            Gl.glRecti(rect.Left, rect.Top, rect.Right, rect.Bottom);
            Gl.glPopAttrib();

            // From here on a fragment is drawn only where the stencil holds 1, and KEEP stops
            // later drawing from changing the mask.
            Gl.glStencilFunc(Gl.GL_EQUAL, 1, 1);
            Gl.glStencilOp(Gl.GL_KEEP, Gl.GL_KEEP, Gl.GL_KEEP);
        }
        
        public 
        void
        EndMask()
        {
            // Matches StartMask(): a widget inside a stencilled rectangle leaves the test on, so
            // the rectangle's clipping continues.
            if(!HasStencilledParent())
                Gl.glDisable(Gl.GL_STENCIL_TEST);
        }

        public
        void
        Mask()
        {
            // Worked example: local position (10, 20) and a top-most stencilled parent at world Y
            // 50 with height 200 give a quad from (10, 270) to (10 + Width, 270 + Height).
            Vector2i wp = LocalPosition;
            Vector2i mwp = GetTopMostStencilledParent().WorldPosition;
            wp.Y += (mwp.Y + GetTopMostStencilledParent().Height);

            // The quad is drawn with alpha 0. After that the alpha test passes only fragments with
            // alpha above 0.99, until UnMask turns it off.
            Gl.glColor4f(0, 0, 0, 0);
            Gl.glRecti(wp.X, wp.Y, Width + wp.X, Height + wp.Y);
            Gl.glEnable(Gl.GL_ALPHA_TEST);
            Gl.glAlphaFunc(Gl.GL_GREATER, 0.99f);
        }

        public
        void
        UnMask()
        {
            Gl.glDisable(Gl.GL_ALPHA_TEST);
        }

        #endregion
        public void
        FlushBlitter()
        {
            // Draws whatever the shared UI batch holds so far; does nothing before UI.Initialise
            // has created the batch.
            if (UI.Blitter != null)
            {
                UI.Blitter.Flush();
            }
        }

        /// <summary>
        /// Calculates and sets the window position.
        /// This only needs to be called when the position changes or on load.
        /// </summary>
        protected void
        UpdateWorldPosition()
        {
            // Starts from the local position and adds the parent's cached world position, which
            // must already be current.
            mWorldPosition = LocalPosition;

            // We get automatically added to the parents position.
            if(mParent != null)
            {
                if(mParent.CentreDrawing)
                {
                    // Centred example: a parent at world (100, 50) sized 200 by 100 and a child 40
                    // by 20 at local (0, 0) give (100 + 100 - 20, 50 + 50 - 10) = (180, 90).
                    // Integer division drops halves.
                    mWorldPosition.X += mParent.WorldPosition.X + mParent.Width / 2 - this.Width / 2;
                    mWorldPosition.Y += mParent.WorldPosition.Y + mParent.Height / 2 - this.Height / 2;
                }
                
                else
                {
                    mWorldPosition += mParent.WorldPosition;
                }
            }
        }
    }


    #region WIDGET TYPES
    /// <summary>
    /// Plain rectangle widget. The UI root is one of these, and any of them can clip its children
    /// by setting Stencil.
    /// </summary>
    public class CWidget_Rectangle : Widget
    {
        public bool Stencil
        {
            get
            {
                return mStencil;
            }
            set
            {
                mStencil = value;
            }
        }
        bool mStencil = false;

        public
        CWidget_Rectangle(UI ui, Widget parent, Rectangle local_rect)
            : base(ui, parent, local_rect)
        {
        }

        public override void 
        Draw()
        {
            UpdateWorldPosition();

            if(mStencil)
            {
                // What the UI batched before this rectangle is not clipped
                FlushBlitter();
                StartMask(WorldRect);
            }

            base.Draw();

            // Quads are batched, so clipping affects only what is flushed while the stencil test
            // is on; hence the flush at both ends.
            if(mStencil)
            {
                // Draw what the children batched while the mask holds
                FlushBlitter();
                EndMask();
            }
        }
    }

    #endregion

}
