/*
 * Shows a list of strings as lines of text inside the widget's rectangle, drawn with the UI
 * manager's bitmap font. Strings are added with AddString or AddStrings and removed with Clear.
 * Draw lays them out top to bottom from Offset and stops at the first line that would not fit.
 * WordWrap chooses which PrintString overload of the font is used, and Mask wraps the drawing in
 * Widget's StartMask and EndMask.
 */
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Maths;
using Jalromex.Input;
using Jalromex.Core;

using Tao.OpenGl;
using SdlDotNet.Graphics;

namespace Jalromex.UI
{
    public class TextWidget : Widget
    {
        public bool WordWrap
        {
            get
            {
                return mWordWrap;
            }
            set
            {
                mWordWrap = value;
            }
        }
        private bool mWordWrap = false;

        public int LineSpacing
        {
            get
            {
                return mLineSpacing;
            }
            set
            {
                mLineSpacing = value;
            }
        }
        private int mLineSpacing = 0;


        public ColorF TextColour
        {
            get
            {
                return mTextColour;
            }
            set
            {
                mTextColour = value;
            }
        }
        private ColorF mTextColour = new ColorF(0, 0, 0, 1);


        public float TextScale
        {
            get
            {
                return mTextScale;
            }
            set
            {
                mTextScale = value;
            }
        }
        private float mTextScale = 1f;


        public Vector2i Offset
        {
            get
            {
                return mOffset;
            }
            set
            {
                mOffset = value;
            }
        }
        public int OffsetX
        {
            get
            {
                return mOffset.X;
            }
            set
            {
                mOffset.X = value;
            }
        }
        public int OffsetY
        {
            get
            {
                return mOffset.Y;
            }
            set
            {
                mOffset.Y = value;
            }
        }
        private Vector2i mOffset = new Vector2i(0, 0);

        public bool Mask = true;

        /// <summary>
        /// One entry per line; a null entry prints nothing but still moves the following lines down
        /// by one line.
        /// </summary>
        protected List<string> mText = new List<string>();

        public
        TextWidget(UI ui, Widget parent, Rectangle localRect)
            : base(ui, parent, localRect)
        {

        }

        public void
        AddStrings(IEnumerable<string> collection)
        {
            foreach (string s in collection)
            {
                mText.Add(s);
            }
        }

        public void
        AddString(string str)
        {
            mText.Add(str);
        }

        public void 
        Clear()
        {
            mText.Clear();
        }

        /// <summary>
        /// Counts the newline characters in str: a string with two of them returns 2, and an empty
        /// string returns 0.
        /// </summary>
        protected int
        GetNumNewlines(string str)
        {
            int ret = 0;
            foreach(char c in str)
            {
                if(c == '\n')
                    ret++;
            }

            return ret;
        }

        public override bool 
        HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
        {
            return base.HandleInput(keys, mouse);
        }

        public override void 
        Draw()
        {
            base.Draw();

            if(Mask)
                StartMask();

            Vector2i dontCare = new Vector2i(0, 0);
           
            int accumulated_height = 0;

            for(int i = 0; i < mText.Count; i++)
            {
                string str = mText[i];
                if(str != null)
                {
                    // Worked example: LineHeight 16, TextScale 1.5 and LineSpacing 2 move each
                    // line down by (int)24 + 2 = 26. With OffsetY -30 the lines start at -30, -4
                    // and 22, so only the third is printed.
                    int text_y = accumulated_height + mOffset.Y;

                    // Stops at the first line whose top is below Height minus one scaled line.
                    // With Height 100 and a 24-pixel line the limit is 76, so a line at 78 ends
                    // the loop and later entries are never reached.
                    if(text_y > this.Height - (Manager.Font.LineHeight * mTextScale))
                    {
                        break;
                    }

                    dontCare.X = mOffset.X;
                    dontCare.Y = text_y;
                    Rectangle wr = WorldRect;

                    if(text_y >= 0)
                    {
                        // The wrapping overload gets the world rectangle and the pen position
                        // relative to it. The Y it returns is added to the running height, so the
                        // following lines move down by that amount.
                        if(mWordWrap)
                        {
                            dontCare = Manager.Font.PrintString(str, wr, dontCare, TextColour.GetColor(), mTextScale);
                        }
                        else
                        {
                            dontCare = Manager.Font.PrintString(str, wr.X + dontCare.X, wr.Y + dontCare.Y, TextColour.GetColor(), mTextScale);
                        }

                        accumulated_height += dontCare.Y;

                    }
                }

                // Every entry moves the next line down by one scaled line, whether or not it was
                // drawn. The cast truncates, so a 24.6-pixel line counts as 24.
                accumulated_height += (int)(Manager.Font.LineHeight * mTextScale) + LineSpacing;
            }

            if(Mask)
                EndMask();
        }
    }
}
