/*
 * Shows a vertical list of text lines where the line under the mouse is highlighted and a left
 * click selects it. HandleInput recomputes the highlight on each input pass, and Draw paints a
 * translucent bar behind the highlighted and selected lines before the base text drawing. Both
 * methods walk the lines with the same row layout, so any change to spacing or clipping must be
 * made in both.
 */
using System;
using System.Drawing;
using Tao.OpenGl;
using Jalromex;
using Jalromex.Input;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using SdlDotNet;

namespace Jalromex.UI
{
    public class TextListWidget : TextWidget
    {
        private int mHighlight = -1;
		private int mSelected = -1;
		private bool mInteractive = true;

        public TextListWidget( UI ui, Widget parent, Rectangle localRect ) : base( ui, parent, localRect )
        {
        }

		public int SelectedItem { get { return mSelected; } }

		public bool Interactive
		{
			get {return mInteractive;}
			set {mInteractive = value;}
		}

		public void Deselect()
		{
			mSelected = -1;
		}

		/// <summary>
		/// Returns null when nothing is selected or when the list has shrunk below the selected
		/// index.
		/// </summary>
		public string Result { get { if (mSelected == -1 || mSelected >= mText.Count) return null; else return mText[mSelected]; } }

		/// <summary>
		/// Pixel offset of the selected row from the list's top, before scrolling; with line height
		/// 16 and spacing 4, item 3 gives 3 * 20 = 60.
		/// </summary>
		public int ResultY { get { if (mSelected == -1) return 0; else return mSelected * (LineSpacing + Manager.Font.LineHeight); } }

		public string GetItem(int index)
		{
			return mText[ index ];
		}

		public void SetItem(int index, string s)
		{
			mText[ index ] = s;
		}

        public override bool HandleInput(KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
			if (!Interactive)
				return false;

            // Cleared on each call so the highlight follows the mouse and disappears once it
            // leaves every row.
            mHighlight = -1;

            int textY = 0;
            int x = WorldPosition.X + Offset.X;
            int y;
            Rectangle rect = new Rectangle();
            rect.X = x;
            rect.Height = Manager.Font.LineHeight;

            for (int i = 0; i < mText.Count; ++i)
            {
                string t = mText[i];
                if (t != null)
                {
                    y = textY + Offset.Y;
                    // Only rows lying fully inside the widget's height are hit-tested, matching
                    // the rows that Draw highlights.
                    if (y >= 0 && y <= LocalRect.Height - Manager.Font.LineHeight)
                    {
						rect.Y = y + WorldPosition.Y;
						rect.Width = Manager.Font.GetStringWidth(t);

                        if (rect.Contains( mouse.Position ))
                        {
                            mHighlight = i;

							if (mouse.LButtonJustPressed)
							{
								mSelected = i;
							}
                        }
                    }
                }
                // Null entries still take up a row, so the lines after them keep their positions.
                textY += Manager.Font.LineHeight + LineSpacing;
            }

			return base.HandleInput(keys, mouse);            
        }

        public override void Draw()
        {
            int textY = 0;
            int x = WorldPosition.X + Offset.X;
            int y;
            Rectangle rect = new Rectangle();
            rect.X = x;
            rect.Height = Manager.Font.LineHeight;
            ColorF c;
            ColorF hc = new ColorF(1, 1, 1, 1);
            for (int i = 0; i < mText.Count; ++i)
            {
                string t = mText[i];
                if (t != null)
                {
                    y = textY + Offset.Y;
                    if (y >= 0 && y <= LocalRect.Height - Manager.Font.LineHeight)
                    {
                        if (i == mHighlight || i == mSelected)
                        {
							// Hover uses 20% white; the selected line overrides it with 40% so it
							// stays distinct when it is also hovered.
							c = new ColorF( hc.R, hc.G, hc.B, 0.2f );
							if (i == mSelected)
								c = new ColorF(hc.R, hc.G, hc.B, 0.4f);
                            
                            rect.Y = y + WorldPosition.Y;
                            rect.Width = Manager.Font.GetStringWidth(t);
                            Manager.BaseButtonImage.Draw(rect, c);
                        }
                    }
                }
                textY += Manager.Font.LineHeight + LineSpacing;
            }

            base.Draw();
        }
    }
}
