using Jalromex.Drawing;
using SdlDotNet.Graphics.Sprites;
using Jalromex.Filing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using Jalromex.Input;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Maths;
using Jalromex.Core;
using System.Collections.Generic;

namespace Jalromex.UI
{
    /// <summary>
    /// Owns the root widget, whose children are the windows with the bottom one first. It passes
    /// mouse and keyboard input to them and carries messages that no widget dealt with.
    /// </summary>
    public class UI
    {
        public MouseStateRecorder
        MouseState
        {
            get
            {
                return mMouseState;
            }
        }

        public KeyboardStateRecorder
        KeyState
        {
            get
            {
                return mKeyState;
            }
        }

        public Blitter
        Blitter
        {
            get
            {
                return mBlitter;
            }
        }

        public CWidget_Rectangle RootWidget
        {
            get
            {
                return mRootWidget;
            }
        }


        public bool
        Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                // Only on a change from enabled to disabled are held keys and buttons cleared, so
                // nothing stays pressed while the UI is off.
                if(mEnabled == true && value == false)
                {
                    if(mKeyState != null)
                        mKeyState.FlushState();
                    if(mMouseState != null)
                        mMouseState.FlushButtonData();
                }
                
                mEnabled = value;
            }
        }



        protected MouseStateRecorder
        mouseState
        {
            get
            {
                return mMouseState;
            }
            set
            {
                mMouseState = value;
            }
        }

        protected KeyboardStateRecorder
        keyState
        {
            get
            {
                return mKeyState;
            }
            set
            {
                mKeyState = value;
            }
        }



        MouseStateRecorder mMouseState = null;
        KeyboardStateRecorder mKeyState = null;

        // The batch used in all the UI drawing (so that it would appear on top of other stuff)
        Blitter mBlitter = null;

        CWidget_Rectangle mRootWidget = null;

        // Are we enabled?
        bool mEnabled = true;

        BitmapFont mFont = null;

        // Tooltip text of the widget under the mouse
        string mTooltip = null;
        Widget mTooltipWidget = null;

        // Windows to add at the start of the next Update
        List<Window> mDeferredWindows = new List<Window>();

        // The widget that takes the typing
        Widget mFocusWidget = null;

        // The window the left button went down in keeps the mouse until the button is released
        Widget mCaptureWindow = null;

        // Skins
        GraphicBox mBaseWindowImage = null;
        GraphicBox mBaseResizeableWindowImage = null;
        GraphicBox mBaseButtonImage = null;
        GraphicBox mBaseButtonPressedImage = null;
        GraphicBox mBaseButtonHighlightImage = null;
        ColorF mWindowColour = new ColorF(1, 1, 1, 1);

        public BitmapFont
        Font
        {
            get
            {
                return mFont;
            }
        }

        public Rectangle
        Rect
        {
            get
            {
                return mRootWidget.LocalRect;
            }
            set
            {
                mRootWidget.LocalPosition = new Vector2i(value.X, value.Y);
                mRootWidget.Width = value.Width;
                mRootWidget.Height = value.Height;
            }
        }

        public Widget
        FocusWidget
        {
            get
            {
                return mFocusWidget;
            }
            set
            {
                mFocusWidget = value;
            }
        }

        public string
        Tooltip
        {
            get
            {
                return mTooltip;
            }
        }

        /// <summary>
        /// The innermost widget under the mouse that has a tooltip, or null
        /// </summary>
        public Widget
        TooltipWidget
        {
            get
            {
                return mTooltipWidget;
            }
        }

        public delegate void MessageEventHandler(object sender, UiEventArgs m);

        /// <summary>
        /// Raised with a message that no widget dealt with, and its sender
        /// </summary>
        public event MessageEventHandler OnMessageEvent;

        public ColorF
        WindowColour
        {
            get
            {
                return mWindowColour;
            }
        }

        public GraphicBox
        BaseWindowImage
        {
            get
            {
                return mBaseWindowImage;
            }
        }

        public GraphicBox
        BaseButtonImage
        {
            get
            {
                return mBaseButtonImage;
            }
        }

        public GraphicBox
        BaseButtonPressedImage
        {
            get
            {
                return mBaseButtonPressedImage;
            }
        }

        internal GraphicBox
        BaseResizeableWindowImage
        {
            get
            {
                return mBaseResizeableWindowImage;
            }
        }

        internal GraphicBox
        BaseButtonHighlightImage
        {
            get
            {
                return mBaseButtonHighlightImage;
            }
        }

        // Height of a line of text
        internal int
        LineHeight
        {
            get
            {
                return mFont.LineHeight;
            }
        }

        public void
        SetBaseWindowImage(GraphicBox box)
        {
            mBaseWindowImage = box;
        }

        public void
        SetBaseResizeableWindowImage(GraphicBox box)
        {
            mBaseResizeableWindowImage = box;
        }

        public void
        SetBaseButtonImage(GraphicBox box)
        {
            mBaseButtonImage = box;
        }

        public void
        SetBaseButtonPressedImage(GraphicBox box)
        {
            mBaseButtonPressedImage = box;
        }

        public void
        SetBaseButtonHighlightImage(GraphicBox box)
        {
            mBaseButtonHighlightImage = box;
        }

        public
        UI(MouseStateRecorder mouseState, KeyboardStateRecorder keyState)
        {
            mMouseState = mouseState;
            mKeyState = keyState;
           
            // Sized to the SDL screen once, here; it needs the video mode to be set already.
            mRootWidget = new CWidget_Rectangle(this, null, new System.Drawing.Rectangle(0, 0, Video.Screen.Width, Video.Screen.Height));
        }

        /// <summary>
        /// Leaves the mouse and keyboard state null until the first Update hands them in.
        /// </summary>
        public
        UI(Rectangle screenRect, BitmapFont font)
        {
            mFont = font;

            // The root widget holds the windows, bottom one first
            mRootWidget = new CWidget_Rectangle(this, null, screenRect);
        }

        /// <summary>
        /// Adds a window on top of the others (below the always-on-top ones unless it is one);
        /// a window already added is moved to the top.
        /// </summary>
        public void
        AddWindow(Window window)
        {
            List<Widget> windows = mRootWidget.Children;
            // Removing first means adding a window that is already there moves it instead of
            // listing it twice.
            windows.Remove(window);

            int index = windows.Count;
            if(!window.AlwaysOnTop)
            {
                // Every child of the root must be a Window or this cast throws. The loop steps
                // below the always-on-top windows: with [A, B, T1, T2], where the T windows are on
                // top, a normal window goes in at index 2.
                while(index > 0 && ((Window)windows[index - 1]).AlwaysOnTop)
                    index--;
            }
            windows.Insert(index, window);
            // The Parent is set here directly because the window is inserted without AddWidget.
            window.Parent = mRootWidget;
        }

        /// <summary>
        /// Adds the window at the start of the next Update, so that it can be called while the windows are updated or drawn.
        /// </summary>
        public void
        AddWindowDeferred(Window window)
        {
            mDeferredWindows.Add(window);
        }

        /// <summary>
        /// Hidden windows count too; the first name that matches is enough.
        /// </summary>
        public bool
        ContainsWindow(string name)
        {
            foreach(Widget window in mRootWidget.Children)
            {
                if(window.Name == name)
                    return true;
            }
            return false;
        }

        public void
        RemoveWindow(Window window)
        {
            mRootWidget.Children.Remove(window);

            if(mCaptureWindow == window)
                mCaptureWindow = null;

            // Typing no longer goes to a widget of a window that is gone
            for(Widget w = mFocusWidget; w != null; w = w.Parent)
            {
                if(w == window)
                {
                    mFocusWidget = null;
                    break;
                }
            }
        }

        public void
        MoveWindowToTop(Window window)
        {
            // Only moves a window that is already in the UI; unlike AddWindow, it never adds one.
            if(mRootWidget.Children.Contains(window))
                AddWindow(window);
        }

        /// <summary>
        /// Updates every window, hidden ones too (a hidden window such as a tooltip may show itself from its Update),
        /// and gives the mouse and keyboard to the window under the mouse.
        /// Returns true when the UI took the mouse buttons, i.e. the left or right one is down or just released over a window
        /// or a window took a drag of the middle one, or the keys, i.e. a text entry has the focus.
        /// </summary>
        public bool
        Update(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            mKeyState = keys;
            mMouseState = mouse;

            // Windows deferred during the last Update or Draw are added before anything runs, so
            // they take part in this frame.
            foreach(Window window in mDeferredWindows)
            {
                AddWindow(window);
            }
            mDeferredWindows.Clear();

            // A copy is walked so that a window's Update may add or remove windows.
            foreach(Widget window in mRootWidget.Children.ToArray())
            {
                window.Update();
            }
            // Done after all updates so that the hit tests below use this frame's layout.
            foreach(Widget window in mRootWidget.Children)
            {
                window.UpdateWorldPositions();
            }

            // Cleared each frame, so a tooltip lasts only while the mouse is over its widget.
            mTooltip = null;
            mTooltipWidget = null;
            if(!Enabled)
            {
                // No capture survives while the UI is disabled.
                mCaptureWindow = null;
                return false;
            }

            Widget hovered = WindowAt(mouse.Position);
            if(hovered != null)
            {
                Widget tip = TooltipWidgetAt(hovered, mouse.Position);
                if(tip != null)
                {
                    mTooltip = tip.Tooltip;
                    mTooltipWidget = tip;
                }
            }

            Widget target = mCaptureWindow;
            // A captured window that has since been hidden or removed gives way to the window
            // under the mouse.
            if(target == null || target.Hidden || !mRootWidget.Children.Contains(target))
                target = hovered;
            // Capture starts on the frame of the left press and is kept until the left button is
            // no longer held.
            if(mouse.LButtonJustPressed)
                mCaptureWindow = target;

            bool taken = false;
            if(target != null)
            {
                // Saved before HandleInput: if the position differs afterwards, a window has set
                // it, which is how a middle-button drag is seen as taken.
                Vector2i position = mouse.Position;
                target.HandleInput(keys, mouse);
                // the middle button only when the window took its drag: it puts the mouse back (as the map editor's palettes pan)
                taken = mouse.LButtonHeld || mouse.RButtonHeld || mouse.LButtonJustReleased || mouse.RButtonJustReleased ||
                    (mouse.MButtonHeld && mouse.Position != position);
            }

            // Cleared only after input is handled, so the frame of the release still goes to the
            // captured window.
            if(!mouse.LButtonHeld)
                mCaptureWindow = null;

            TextEntryWidget typing = mFocusWidget as TextEntryWidget;
            // A focused TextEntryWidget keeps the keys until it is Finished.
            return taken || (typing != null && !typing.Finished);
        }

        /// <summary>
        /// Cuts a title down, ending it with "...", so that it fits in the given width.
        /// </summary>
        public string
        ShrinkTitle(string title, int width)
        {
            // A null title, or one that already fits, comes back unchanged.
            if(title == null || mFont.GetStringWidth(title) <= width)
                return title;

            string shrunk = title;
            // Drops one character at a time from the end until the text plus "..." fits. If even
            // "..." alone is wider than the width, the result is just "...".
            while(shrunk.Length > 0 && mFont.GetStringWidth(shrunk + "...") > width)
                shrunk = shrunk.Substring(0, shrunk.Length - 1);

            return shrunk + "...";
        }

        /// <summary>
        /// Hands a message to its destination widget or, without one, to the sender's parents in turn until one deals with it,
        /// and then to OnMessageEvent if none did.
        /// </summary>
        internal void
        DeliverMessage(Widget source, UiEventArgs message)
        {
            // With a destination, the message goes only there: its result is ignored and it never
            // bubbles up or reaches OnMessageEvent.
            if(message.DestinationWidget != null)
            {
                message.DestinationWidget.ReceiveMessage(source, message);
                return;
            }

            // Starts at the sender's parent, so the sender never receives its own message.
            for(Widget w = source.Parent; w != null; w = w.Parent)
            {
                if(w.ReceiveMessage(source, message))
                    return;
            }

            // No widget dealt with it: it is the program's
            if(OnMessageEvent != null)
                OnMessageEvent(source, message);
        }

        // The topmost visible window under the point
        Widget
        WindowAt(Vector2i point)
        {
            List<Widget> windows = mRootWidget.Children;
            // Walks from the end because the last child is drawn on top.
            for(int i = windows.Count - 1; i >= 0; i--)
            {
                if(!windows[i].Hidden && windows[i].Contains(point))
                    return windows[i];
            }
            return null;
        }

        // The innermost visible widget under the point that has a tooltip
        static Widget
        TooltipWidgetAt(Widget widget, Vector2i point)
        {
            // The widget itself counts only if its tooltip is non-empty. A deeper match, or a
            // later child (drawn over earlier ones), replaces an earlier find.
            Widget found = string.IsNullOrEmpty(widget.Tooltip) ? null : widget;
            foreach(Widget child in widget.Children)
            {
                if(!child.Hidden && child.Contains(point))
                {
                    Widget inner = TooltipWidgetAt(child, point);
                    if(inner != null)
                        found = inner;
                }
            }
            return found;
        }

        public void
        Initialise()
        {
            
            // Needs the font, so this works only after the constructor that takes one. The Blitter
            // uses the font's first texture with the default of 4096 quads.
            mBlitter = new Blitter(Font.GetBlitter(0).TextureHandle);
        }

        public bool
        HandleInput()
        {

            // The true returned below means input was passed to the root, not that any widget used
            // it.
            if(!Enabled)
            {
                return false;
            }

            if(MouseState == null)
            {
                return false;
            }


            if (mRootWidget != null)
                mRootWidget.HandleInput(mKeyState, mMouseState);
            
            return true;
        }


        public bool
        Draw()
        {
            
            if (mRootWidget != null)
                mRootWidget.Draw();

            return true;

        }

        public bool
        GlDraw()
        {            
            // Saves the projection so that it can be restored after the UI is drawn.
            Gl.glMatrixMode(Gl.GL_PROJECTION);
	        Gl.glPushMatrix();

            //Set the ortho to the screen resolution
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            
            // Origin at the bottom left with y going up to the screen height. A near of 100 and a
            // far of -100 keep z from -100 to 100.
            Gl.glOrtho(0.0f, Video.Screen.Width , 0.0f, Video.Screen.Height, 100, -100);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            

            if(Draw())
            {
                // FLUSH THE QUADS
                Blitter.Flush();


                

                Gl.glMatrixMode(Gl.GL_PROJECTION);
                // Only the projection is restored; the modelview is left as identity.
                Gl.glPopMatrix();
                
                Gl.glMatrixMode(Gl.GL_MODELVIEW);

                return true;
            }

            return false;
        }
    }
}
