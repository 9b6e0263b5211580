using Jalromex.Drawing;
using SdlDotNet.Graphics.Sprites;
using Jalromex.Filing;
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using Jalromex.Input;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Maths;

namespace Jalromex.UI
{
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
                if(mEnabled == true && value == false)
                {
                    mKeyState.FlushState();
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

        public
        UI(MouseStateRecorder mouseState, KeyboardStateRecorder keyState)
        {
            mMouseState = mouseState;
            mKeyState = keyState;
           
            mRootWidget = new CWidget_Rectangle(this, null, new System.Drawing.Rectangle(0, 0, Video.Screen.Width, Video.Screen.Height));
        }

        public void
        Initialise()
        {
            
            mBlitter = new Blitter(Manager.Font.TextureHandle);
        }

        public bool
        HandleInput()
        {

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
            Gl.glMatrixMode(Gl.GL_PROJECTION);
	        Gl.glPushMatrix();

            //Set the ortho to the screen resolution
            Gl.glMatrixMode(Gl.GL_PROJECTION);
            Gl.glLoadIdentity();
            
            Gl.glOrtho(0.0f, Video.Screen.Width , 0.0f, Video.Screen.Height, 100, -100);
            Gl.glMatrixMode(Gl.GL_MODELVIEW);
            Gl.glLoadIdentity();
            

            if(Draw())
            {
                // FLUSH THE QUADS
                Blitter.Flush();


                

                Gl.glMatrixMode(Gl.GL_PROJECTION);
                Gl.glPopMatrix();
                
                Gl.glMatrixMode(Gl.GL_MODELVIEW);

                return true;
            }

            return false;
        }
    }
}
