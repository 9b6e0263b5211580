/*
 * Renders text from a bitmap font whose glyph metrics, texture pages and kerning pairs are read
 * from an XML description when the font is constructed. Draw drives everything: it calls
 * DrawProcessText repeatedly to measure wrapped lines, shrinking the scale until the text fits,
 * applies vertical justification, then runs DrawProcessText once more with drawing on, which hands
 * each line to DrawLineOfText. ReadWord and ReadWhiteSpace measure the text, and inline codes in
 * braces change colour and jitter through the shared mFormattingInfo, so both measuring and
 * drawing mutate that state in text order. Glyphs go either to each page's own Blitter, flushed at
 * the end of Draw, or to the shared Batcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using Jalromex;
using Jalromex.Filing;
using Jalromex.Maths;
using Jalromex.Core;
using System.Drawing;
using Tao.OpenGl;

namespace Jalromex.Drawing
{
	public class BitmapFont
	{
		/// <summary>
		/// Current inline-formatting state: a colour whose alpha is pinned to the default colour's
		/// alpha, and a jitter range with the Random that produces per-glyph offsets.
		/// </summary>
		public class FormattingInfo
		{
			/// <summary>
			/// Copies field by field; Random is a reference type, so the copy and the source draw
			/// from the same generator until one of them calls SetJitter or SeedJitter.
			/// </summary>
			public FormattingInfo( FormattingInfo from )
			{
				mJitterAmount = from.mJitterAmount;
				mJitterMoving = from.mJitterMoving;
				mRandom = from.mRandom;
				mColour = from.mColour;
				mDefaultColour = from.mDefaultColour;
			}

			/// <summary>
			/// Field initialisers run before this body, so Reset sets the colour to the opaque
			/// white default and clears jitter.
			/// </summary>
			public FormattingInfo()
			{
				Reset(); 
			}

			public void Reset()
			{
				ResetJitter();
				ResetColour();
			}

			internal void ResetColour()
			{
				mColour = mDefaultColour;
			}
			internal void SetDefaultColour( System.Drawing.Color colour )
			{
				mDefaultColour = colour;
			}
			internal void SetColour( System.Drawing.Color colour )
			{
				// Takes RGB from the code but keeps the default colour's alpha, so a colour code
				// inside faded text stays equally faded; e.g. default alpha 128 with code ff0000
				// gives (128,255,0,0).
				mColour = System.Drawing.Color.FromArgb( mDefaultColour.A, colour );
			}
			internal System.Drawing.Color GetColour()
			{
				return mColour;
			}
			internal void ResetJitter()
			{
				mJitterAmount = 0;
				mJitterMoving = false;
			}
			internal int GetJitterRange()
			{
				return mJitterAmount;
			}
			internal bool IsJitterMoving()
			{
				return mJitterMoving;				
			}
			/// <summary>
			/// Creates a fresh time-seeded Random on every call; for lower-case codes
			/// EvaluateFormattingCode replaces it straight away with a seeded one.
			/// </summary>
			internal void SetJitter( int jitterAmount, bool moving )
			{
				mJitterAmount = jitterAmount;
				mJitterMoving = moving;
				mRandom = new Random();
			}
			internal void SeedJitter( int seed )
			{
				mRandom = new Random( seed );
			}
			internal int GetJitter()
			{
				// Random.Next(n) returns 0 to n-1, so the offset lies in [-range, range-1]; e.g.
				// range 5 gives Next(10) minus 5, from -5 to 4.
				return mRandom.Next( GetJitterRange()*2 ) - GetJitterRange();
			}
			
			private int mJitterAmount;
			private bool mJitterMoving;
			internal System.Random mRandom = new System.Random();
			private System.Drawing.Color mColour = new System.Drawing.Color();
			/// <summary>
			/// Draw overwrites this with the caller's colour before any text is processed.
			/// </summary>
			private System.Drawing.Color mDefaultColour = System.Drawing.Color.FromArgb(255,255,255,255);
		}

		/// <summary>
		/// Multiplier applied on top of every scale or zoom passed to Draw, GetStringHeight, the
		/// width methods and the line-height getters.
		/// </summary>
		public float NormalScale
		{
			set
			{
				mNormalScale = value;
			}
			get
			{
				return mNormalScale;
			}
		}

		public int LineHeight
		{
			get
			{
				// Truncates toward zero; e.g. line height 19 at NormalScale 1.5 gives 28 rather
				// than 28.5.
				return (int)(mCommon.mLineHeight * mNormalScale);
			}
		}

		public float GetLineHeight(float scale)
		{
			return mCommon.mLineHeight * mNormalScale * scale;
		}

		/// <summary>
		/// One blitter per texture page, in the order the pages appear in the font file.
		/// </summary>
		public int NumBlitters
		{
			get { return mPages.Count; }
		}

		public Blitter GetBlitter(int index)
		{
			return mPages[index].mBlitter;
		}

		/// <summary>
		/// Indexed by a glyph's page attribute, so that attribute must match the page's position in
		/// the pages element, not its id.
		/// </summary>
		private List<Page> mPages = new List<Page>();

		/// <summary>
		/// Values from the info element; of these only mSize is read elsewhere in this class, as
		/// the fallback width of a space.
		/// </summary>
		internal struct FontInfo
		{
			public string mFace;
			public int mSize; 
			public bool mBold; 
			public bool mItalic; 
			public string mCharset; 
			public bool mUnicode; 
			public int mStretchH; 
			public bool mSmooth; 
			public bool mAntiAliased;
			public System.Drawing.Rectangle mPadding; 
			public Vector2i mSpacing; 
			public int mOutline;
		};
		/// <summary>
		/// Values from the common element; mLineHeight is the one the layout code reads.
		/// </summary>
		private struct Common
		{
			public int mLineHeight; 
			public int mBase; 
			public int mScaleW; 
			public int mScaleH; 
			public int Pages; 
			public int Packed; 
		}
		/// <summary>
		/// mCRC copies the texture handle's crc, the key under which the Batcher keeps its shared
		/// blitters for this texture.
		/// </summary>
		private struct Page
		{
			public int mID; 
			public string mFile;
			public Blitter mBlitter;
			public long mCRC;
		}
		/// <summary>
		/// Glyph metrics in font pixels: source rectangle on its page, draw offset from the pen
		/// position and horizontal advance; every use multiplies them by the current scale.
		/// </summary>
		private struct Char
		{
			public int mID; 
			public int mX; 
			public int mY; 
			public int mWidth; 
			public int mHeight; 
			public int mXoffset; 
			public int mYoffset; 
			public int mXadvance;
			public int mPageIndex; 
			public int mChnl; 
		}
		/// <summary>
		/// Key for kerning lookups, compared by both character ids.
		/// </summary>
		private struct IntPair
		{
			public int mFirstCharacter; 
			public int mSecondCharacter;

			public static bool operator ==(IntPair lhs, IntPair rhs)
			{
				return (lhs.mFirstCharacter == rhs.mFirstCharacter) && (lhs.mSecondCharacter == rhs.mSecondCharacter);
			}

			public static bool operator !=(IntPair lhs, IntPair rhs)
			{
				return (lhs.mFirstCharacter != rhs.mFirstCharacter) || (lhs.mSecondCharacter != rhs.mSecondCharacter);
			}

			public override bool Equals(object obj)
			{
				if(obj is IntPair)
				{
					IntPair other = (IntPair)obj;
					return (this == other);
				}
				else
					return false;
			}

			public override int GetHashCode()
			{
				// Uses only the low byte of each id, so pairs that differ above 255 share a hash
				// bucket; Equals still tells them apart.
				return (mFirstCharacter & 255) + ((mSecondCharacter & 255) << 16);
			}
		}
		private struct Kerning
		{
			public IntPair mCharacters;
			public int mAmount;
		}

		/// <summary>
		/// Keyed by character code; a char from the string is looked up by its UTF-16 value.
		/// </summary>
		private Dictionary<int, Char> mChars = new Dictionary<int, Char>();
		/// <summary>
		/// The amount is in font pixels and is added to the second glyph's width when measuring and
		/// to its advance when drawing.
		/// </summary>
		private Dictionary<IntPair, Kerning> mKerning = new Dictionary<IntPair, Kerning>();

		private FontInfo mInfo;
		private Common mCommon;
		
		/// <summary>
		/// Mutated while both measuring and drawing; DrawLineOfText replaces it with a copy of the
		/// state captured at the start of each line.
		/// </summary>
		private FormattingInfo mFormattingInfo = new FormattingInfo();

		private float mNormalScale = 1.0f;
		
		public enum HorizontalJustification
		{
			Left, Right, Justified, Centre, Middle = Centre, HCentered = Centre
		};
		public enum VerticalJustification
		{
			/// <summary>
			/// Only Bottom, Centre and Justified change the layout, and only when the bounds have a
			/// positive height.
			/// </summary>
			Top, Bottom, Justified, Centre, Middle = Centre, VCentered = Centre
		};
		
		/// <summary>
		/// Defaults to true, so widths, offsets and line heights are truncated to whole pixels and
		/// shrink-to-fit stays off until SetPixelFont(false) is called.
		/// </summary>
		private bool mIsPixelFont = true;

		/// <summary>
		/// Walks fixed sibling positions: the first node must be the XML declaration, and the
		/// root's children must be info, common, pages, chars and then an optional kerning element;
		/// otherwise a cast throws or the wrong element is parsed.
		/// </summary>
		public BitmapFont(string Filename)
		{
			// Page texture files are resolved relative to the font file's directory.
			string directory = Path.GetDirectoryName(Filename);
			XmlDocument doc = new XmlDocument();
			doc.Load(Filename);
			XmlDeclaration decl = (XmlDeclaration)doc.FirstChild;
			XmlNode root=decl.NextSibling;
			XmlElement InfoElement = (XmlElement)root.FirstChild;
			ParseInfo(InfoElement);
			XmlElement CommonElement = (XmlElement)InfoElement.NextSibling;
			ParseCommon(CommonElement);
			XmlNode PagesNode = CommonElement.NextSibling;
			ParsePages(directory, PagesNode);
			XmlNode CharsNode = PagesNode.NextSibling;
			ParseChars(CharsNode);
			// NextSibling is null when there is no kerning element, which ParseKerning accepts.
			XmlNode KerningNode = CharsNode.NextSibling;
			ParseKerning(KerningNode);
		}

		/// <summary>
		/// Besides switching between nearest and linear filtering, the flag drives whole-pixel
		/// truncation in every measurement and turns off shrink-to-fit in Draw.
		/// </summary>
		public void SetPixelFont( bool isPixelFont )
		{
			mIsPixelFont = isPixelFont;
			for(int i=0; i<NumBlitters; ++i)
			{
				TextureHandle handle = GetBlitter(i).TextureHandle;
				if( mIsPixelFont )
				{
					GetBlitter(i).GlMagFilter = Gl.GL_NEAREST;
					GetBlitter(i).GlMinFilter = Gl.GL_NEAREST;
					// The Batcher keeps its own blitter and alpha blitter per texture crc, so
					// filtering is set on those too for batched text to match.
					Batcher.Instance.Blitter(handle.crc).GlMagFilter = Gl.GL_NEAREST;
					Batcher.Instance.Blitter(handle.crc).GlMinFilter = Gl.GL_NEAREST;
					Batcher.Instance.AlphaBlitter(handle.crc).GlMagFilter = Gl.GL_NEAREST;
					Batcher.Instance.AlphaBlitter(handle.crc).GlMinFilter = Gl.GL_NEAREST;

				}
				else
				{
					GetBlitter(i).GlMagFilter = Gl.GL_LINEAR;
					GetBlitter(i).GlMinFilter = Gl.GL_LINEAR;
					Batcher.Instance.Blitter(handle.crc).GlMagFilter = Gl.GL_LINEAR;
					Batcher.Instance.Blitter(handle.crc).GlMinFilter = Gl.GL_LINEAR;
					Batcher.Instance.AlphaBlitter(handle.crc).GlMagFilter = Gl.GL_LINEAR;
					Batcher.Instance.AlphaBlitter(handle.crc).GlMinFilter = Gl.GL_LINEAR;
				}
			}
		}
		
		/// <summary>
		/// mChars.Add throws if two char elements share an id; a missing attribute reads as an
		/// empty string, which makes int.Parse throw.
		/// </summary>
		private void ParseChars(XmlNode CharsNode)
		{
			XmlNodeList CharNodes = CharsNode.ChildNodes;

			foreach(XmlNode charnode in CharNodes)
			{
				XmlElement element = (XmlElement)charnode;
				Char c = new Char();
				c.mID = int.Parse(element.GetAttribute("id"));
				c.mX = int.Parse(element.GetAttribute("x"));
				c.mY = int.Parse(element.GetAttribute("y"));
				c.mWidth = int.Parse(element.GetAttribute("width"));
				c.mHeight = int.Parse(element.GetAttribute("height"));
				c.mXoffset = int.Parse(element.GetAttribute("xoffset"));
				c.mYoffset = int.Parse(element.GetAttribute("yoffset"));
				c.mXadvance = int.Parse(element.GetAttribute("xadvance"));
				c.mPageIndex = int.Parse(element.GetAttribute("page"));
				c.mChnl = int.Parse(element.GetAttribute("chnl"));

				mChars.Add(c.mID, c);
			}


		}

		private void ParsePages(string path, XmlNode PagesNode)
		{
			XmlNodeList PageNodes = PagesNode.ChildNodes;
			foreach(XmlNode pagenode in PageNodes)
			{
				XmlElement element = (XmlElement)pagenode;
				Page page = new Page();

				page.mFile = element.GetAttribute("file");
				page.mID = int.Parse(element.GetAttribute("id"));
				// Each page texture is loaded once here, and the Blitter wraps its handle for
				// unbatched drawing.
				TextureHandle handle = TextureLoader.Instance.Load(Path.Combine(path, page.mFile));
				page.mCRC = handle.crc;
				page.mBlitter = new Blitter(handle, 256);
				// Depth writes, depth testing and alpha testing are turned off on the page blitter
				// and on both Batcher blitters for the same texture, so glyph quads are not
				// rejected by the depth buffer or an alpha threshold.
				page.mBlitter.GlWriteToDepthBuffer = false;
				page.mBlitter.GlDepthTest = false;
				page.mBlitter.GlAlphaTest = false;
				Batcher.Instance.Blitter(handle.crc).GlWriteToDepthBuffer = false;
				Batcher.Instance.Blitter(handle.crc).GlDepthTest = false;
				Batcher.Instance.Blitter(handle.crc).GlAlphaTest = false;
				Batcher.Instance.AlphaBlitter(handle.crc).GlWriteToDepthBuffer = false;
				Batcher.Instance.AlphaBlitter(handle.crc).GlDepthTest = false;
				Batcher.Instance.AlphaBlitter(handle.crc).GlAlphaTest = false;

				mPages.Add(page);
			}

		}

		/// <summary>
		/// Of these values, layout reads only lineHeight.
		/// </summary>
		private void ParseCommon(XmlElement CommonElement)
		{
			mCommon.mLineHeight = int.Parse(CommonElement.GetAttribute("lineHeight"));
			mCommon.mBase = int.Parse(CommonElement.GetAttribute("base"));
			mCommon.mScaleW = int.Parse(CommonElement.GetAttribute("scaleW"));
			mCommon.mScaleH = int.Parse(CommonElement.GetAttribute("scaleH"));
			mCommon.Pages = int.Parse(CommonElement.GetAttribute("pages"));
			mCommon.Packed = int.Parse(CommonElement.GetAttribute("packed"));
		}

		private void ParseInfo(XmlElement InfoElement)
		{
			mInfo.mFace = InfoElement.GetAttribute("face");
			mInfo.mSize = int.Parse(InfoElement.GetAttribute("size"));
			mInfo.mBold = int.Parse(InfoElement.GetAttribute("bold"))==1;
			mInfo.mItalic = int.Parse(InfoElement.GetAttribute("italic"))==1;
			mInfo.mCharset = InfoElement.GetAttribute("charset");
			mInfo.mUnicode = int.Parse(InfoElement.GetAttribute("unicode"))==1;
			mInfo.mStretchH = int.Parse(InfoElement.GetAttribute("stretchH"));
			mInfo.mSmooth = int.Parse(InfoElement.GetAttribute("smooth"))==1;
			mInfo.mAntiAliased = int.Parse(InfoElement.GetAttribute("aa"))==1;
			// Padding must hold four comma-separated ints and spacing two; fewer values throw on
			// indexing.
			string padding = InfoElement.GetAttribute("padding");
			string[] paddingList = padding.Split(',');

			mInfo.mPadding = new System.Drawing.Rectangle(
				int.Parse(paddingList[0]), 
				int.Parse(paddingList[1]), 
				int.Parse(paddingList[2]), 
				int.Parse(paddingList[3]));

			string spacing = InfoElement.GetAttribute("spacing");
			string[] spacingList = spacing.Split(',');

			mInfo.mSpacing = new Vector2i(
				int.Parse(spacingList[0]),
				int.Parse(spacingList[1]));

			mInfo.mOutline = int.Parse(InfoElement.GetAttribute("outline"));
			

		}

		/// <summary>
		/// A repeated first/second pair makes Add throw.
		/// </summary>
		private void ParseKerning(XmlNode KerningNode)
		{
			if(KerningNode == null)
				return;
			XmlNodeList KerningNodes = KerningNode.ChildNodes;
			foreach(XmlNode kerningnode in KerningNodes)
			{
				XmlElement element = (XmlElement)kerningnode;
				Kerning kerning = new Kerning();

				kerning.mCharacters.mFirstCharacter = int.Parse(element.GetAttribute("first"));
				kerning.mCharacters.mSecondCharacter = int.Parse(element.GetAttribute("second"));
				kerning.mAmount = int.Parse(element.GetAttribute("amount"));

				mKerning.Add(kerning.mCharacters, kerning);
			}

		}

		/// <summary>
		/// Bounds with zero width and height mean no wrapping, no height limit and no shrinking; a
		/// positive width wraps words, and a positive height enables vertical justification and,
		/// for non-pixel fonts, shrink-to-fit. batch routes glyphs to the Batcher instead of the
		/// page blitters.
		/// </summary>
		public void Draw(string text, RectangleF bounds, HorizontalJustification hjustify, VerticalJustification vjustify, float z, ColorF colour, float scale, bool batch)
		{
			scale *= mNormalScale;
			
			bool shrinkToFitVertical = true;

			// Shrinking is tried when either dimension is positive; with only a width,
			// DrawProcessText fails only when a single word is wider than the line, so that alone
			// triggers shrinking.
			if(bounds.Width <= 0 && bounds.Height <= 0)
				shrinkToFitVertical = false;

			bool stillTryShrinking = true;

			if(mIsPixelFont)
				stillTryShrinking = false;

			if(!shrinkToFitVertical)
				stillTryShrinking = false;

			// Process text without drawing it until we don't need to shrink our font any further
			mFormattingInfo.Reset();
			// Reset restores the colour to this default, so a '/' code in the text returns to the
			// caller's colour rather than to white.
			mFormattingInfo.SetDefaultColour( colour.GetColor() );
			mFormattingInfo.SetColour( colour.GetColor() );
			Vector2f cursorPosition = new Vector2f( bounds.X, bounds.Y );
			// Each attempt lowers the scale by 10% of the starting value. Since scale-scaleStep*20
			// equals -scale, minScale is 0.1 for any positive scale; e.g. from 3.0 the loop tries
			// 3.0, 2.7 ... 0.3, and when the next value drops below 0.1 it settles on 0.3.
			float scaleStep = scale * 0.1f;
			float minScale = Math.Max(0.1f, scale-scaleStep*20 ); // min 10% scale, to avoid lockup
			float lineHeight = mCommon.mLineHeight * scale;
			int numLines = 0;
			while( stillTryShrinking )
			{
				// Recomputed per attempt and truncated for pixel fonts, matching what the final
				// pass uses.
				lineHeight = mCommon.mLineHeight * scale;
				if( mIsPixelFont )
					lineHeight = (int)lineHeight;
				bool fits = DrawProcessText(text, bounds, hjustify, lineHeight, z, scale, out cursorPosition, out numLines, false, batch);
				if( fits )
					stillTryShrinking = false;
				else
				{
					scale -= scaleStep;
					if( scale < minScale )
					{
						// Falls back to one scale step and stops, drawing even though the text
						// still does not fit.
						scale = scaleStep;
						stillTryShrinking = false;
					}
				}
			}

			// Now we can draw the text at the correct scale

			// Apply vertical justification to start position

			lineHeight = mCommon.mLineHeight * scale;
			if( mIsPixelFont )
				lineHeight = (int)lineHeight;
			// A measuring pass at the final scale yields numLines, which counts line breaks, so
			// the text has numLines+1 lines; e.g. height 100, line height 20 and three lines leave
			// 40 spare: Bottom moves down 40, Centre 20, and Justified adds 40/3 to each line's
			// height.
			if( bounds.Height > 0 )
			{
				DrawProcessText(text, bounds, hjustify, lineHeight, z, scale, out cursorPosition, out numLines, false, batch);
				if( vjustify == VerticalJustification.Bottom )
					bounds.Y += bounds.Height - (numLines+1) * lineHeight;
				if( vjustify == VerticalJustification.Centre )
					bounds.Y += (bounds.Height - (numLines+1) * lineHeight) / 2;
				if( vjustify == VerticalJustification.Justified )
					lineHeight += (bounds.Height - (numLines+1) * lineHeight) / (numLines+1); 
			}

			// Draw the text using the chosen scaling
			mFormattingInfo.Reset();
			// The Reset just before this keeps colour and jitter codes consumed by the measuring
			// passes from carrying into the drawing pass; the default colour set above survives
			// it.
			DrawProcessText(text, bounds, hjustify, lineHeight, z, scale, out cursorPosition, out numLines, true, batch );
			// Unbatched glyphs are queued on each page's blitter and flushed here; batched glyphs
			// are not flushed by this method.
			if( !batch )
				for(int i=0; i<NumBlitters; ++i)
				{
					GetBlitter(i).Flush();
				}

		} // end of function Draw

		/// <summary>
		/// Lays text out line by line and only measures when draw is false. Returns false when a
		/// word is wider than bounds.Width on an otherwise empty line, or when the lines do not fit
		/// strictly inside a positive bounds.Height. cursorPosition ends at the top of the last
		/// line and numLines counts line advances.
		/// </summary>
		private bool DrawProcessText(string text, RectangleF bounds, HorizontalJustification hjustify, float lineHeight, float z, float scale, out Vector2f cursorPosition, out int numLines, bool draw, bool batch)
		{
			

			numLines = 0;
			float currLineWidth = 0.0f;
			int currWordCount = 0;
			cursorPosition = new Vector2f( bounds.X, bounds.Y );
			FormattingInfo formatInfoAtStartOfLine = new FormattingInfo(mFormattingInfo); 
			int startChar = 0;
			float spaceWidth;
			Char nullChar = new Char();
			nullChar.mID = 0;
			Char ch;

			if(mChars.TryGetValue((int)' ', out ch))
			{
				float temp = ch.mXadvance * scale;
				if(mIsPixelFont)
					temp=(int)temp;
				spaceWidth = temp;
			}
			else
			{
				float temp = mInfo.mSize * scale;
				if(mIsPixelFont)
					temp=(int)temp;
				spaceWidth = temp;
			}

			int currentStartCharacter = 0;
			bool drawingWholeText = true;

			while(drawingWholeText)
			{
				currWordCount = 0;
				currLineWidth = 0;
				cursorPosition.X = bounds.X;
				// Snapshot taken before ReadWord applies this line's codes, so DrawLineOfText can
				// replay them from the same starting state.
				formatInfoAtStartOfLine = new FormattingInfo(mFormattingInfo);
				bool lineFeed = false;
				bool readingWords = true;
				while(readingWords)
				{
					// Get a word
					bool hasLineFeed;
					
					int newCurrentStartCharacter;
					bool endOfText;
					float wordWidth = ReadWord(text, scale, currentStartCharacter, out newCurrentStartCharacter, out endOfText, out hasLineFeed);
					// ReadWord stops on the '\n' without consuming it; stepping past it here makes
					// the next read start on the following line.
					if(hasLineFeed)
						newCurrentStartCharacter++;
					
					lineFeed = hasLineFeed;
					
					bool wordFitsOnLine = true;
					if(bounds.Width > 0)
					{
						// An overflowing word ends the line without advancing
						// currentStartCharacter, so the next line starts by re-reading it.
						if(currLineWidth + wordWidth > bounds.Width)
						{
							// Word doesn't fit on line

							if(currWordCount == 0)
							{
								// if it didn't fit and there are no words already on the line
				
								// Failed to fit
								return false;
							}

							wordFitsOnLine = false;
							readingWords = false;
							lineFeed = false;
						}
					}

					// If we reached the end of the text and still haven't printed a line...
					if( endOfText && wordFitsOnLine)
					{
						readingWords = false;
						drawingWholeText = false;
					}

					if(wordFitsOnLine)
					{
						// Read word into line
						currLineWidth += wordWidth;
						currWordCount++;
						currentStartCharacter = newCurrentStartCharacter;

						// Read following white space
						int tempNewCurrentStartCharacter;
						float whiteSpaceWidth = ReadWhiteSpace(text, scale, currentStartCharacter, out tempNewCurrentStartCharacter, out endOfText);
						// Whitespace after a word counts toward the line only while the line is
						// still open; when the text ends, trailing spaces are neither measured nor
						// consumed.
						if(readingWords)
						{
							currLineWidth += whiteSpaceWidth;
							currentStartCharacter = tempNewCurrentStartCharacter;
						}
					}

					if(!endOfText && hasLineFeed)
					{
						// A line feed ends the line
						readingWords = false;
					}
				}		

				// Justified lines that end the text or end with a line feed are drawn
				// left-aligned, so only wrapped lines are stretched to the full width.
				if(draw)
					DrawLineOfText(text, scale, new Vector3f( cursorPosition.X, cursorPosition.Y, z ), new Vector2f(bounds.Width, bounds.Height), currLineWidth, currWordCount, ((drawingWholeText==false || lineFeed==true)&&hjustify==HorizontalJustification.Justified)?HorizontalJustification.Left:hjustify, batch, formatInfoAtStartOfLine, startChar, currentStartCharacter);
			
				// The last line does not advance the cursor, which is why callers add one to
				// numLines.
				if(drawingWholeText)
				{
					++numLines;
					cursorPosition.Y += lineHeight;
					startChar = currentStartCharacter;
				}
			}

			// Example: bounds.Y 10, height 60, line height 20; with two lines the cursor ends at
			// 30 and 30+20-10 = 40 < 60 fits, while three lines give 60, which is not less than
			// 60, so it fails. A non-positive height always fits.
			return (cursorPosition.Y + lineHeight - bounds.Y) < bounds.Height || bounds.Height <= 0;

		} // end of function DrawProcessText

		/// <summary>
		/// Measures one word from startCharacter, stopping before a space, tab or '\n' and skipping
		/// '\r'. Formatting codes are evaluated on the way, mutating mFormattingInfo. Glyphs
		/// missing from the font add no width and break the kerning chain, and each glyph width is
		/// truncated for pixel fonts before summing.
		/// </summary>
		private float ReadWord(string text, float scale, int startCharacter, out int endCharacter, out bool endOfText, out bool lineFeed)
		{
			lineFeed = false;
			int pos = startCharacter;
			float len = 0.0f;
			bool prevCharacterExists = false;
			Char prevCharacter = new Char(); prevCharacter.mID = 0;

			while(pos < text.Length)
			{
				// Codes can sit anywhere in a word, so they are consumed before each character; a
				// code at the very end leaves pos at text.Length.
				pos = TryEvaluateFormattingCode(text, pos);

				if(pos == text.Length)
					break;

				char c = text[pos];

				if( c == '\r' )
				{
					pos++; continue;
				}
				if(c == ' ')
				{
					break;
				}
				if(c == '\t')
				{
					break;
				}
				if(c == '\n')
				{
					lineFeed = true;
					break;
				}

				float thisCharWidth = 0.0f;
				Char ch;
				if(mChars.TryGetValue((int)c, out ch))
				{
					float charWidth = ch.mXadvance;

					// The kerning for the pair (previous, current) is added to the current glyph's
					// width; DrawLineOfText adds the same pair amount to the current glyph's
					// advance.
					if(c > 0 && prevCharacterExists)
					{
						// Apply kerning amount to width of prev char and current char.
						
						IntPair kerningPair = new IntPair();
						kerningPair.mFirstCharacter = prevCharacter.mID;
						kerningPair.mSecondCharacter = ch.mID; 

						Kerning kern;
						if( mKerning.TryGetValue(kerningPair, out kern) )
						{
							charWidth += kern.mAmount;
						}
					}
					
					thisCharWidth = charWidth * scale; 
					if(mIsPixelFont)
						thisCharWidth=(int)thisCharWidth;

					prevCharacter = ch;
					prevCharacterExists = true;
				}
				else
				{
					prevCharacterExists = false;
				}

				len += thisCharWidth;
				pos++;
			}

			// endCharacter points at the terminating space, tab or '\n', or at text.Length.
			endCharacter = pos;
			endOfText	 = pos==text.Length;
			return len;
		}
		/// <summary>
		/// Measures a run of spaces and tabs from startCharacter, skipping '\r'; a tab counts as
		/// four spaces. A space is the space glyph's advance, or the font size if the font has no
		/// space glyph; e.g. advance 5 at scale 2 gives 10 per space and 40 per tab.
		/// </summary>
		private float ReadWhiteSpace(string text, float scale, int startCharacter, out int endCharacter, out bool endOfText)
		{
			int pos = startCharacter;
			float len = 0.0f;
			float spaceWidth;
			Char ch;
			if(mChars.TryGetValue((int)' ', out ch))
			{
				float temp = ch.mXadvance * scale;
				if(mIsPixelFont)
					temp=(int)temp;
				spaceWidth = temp;
			}
			else
			{
				float temp = mInfo.mSize * scale;
				if(mIsPixelFont)
					temp=(int)temp;
				spaceWidth = temp;
			}


			while( pos < text.Length )
			{
				if( text[pos] == '\r' )
				{
					pos++; continue;
				}

				int wsMultiplier = 0;

				if(text[pos] == ' ')
					wsMultiplier = 1;

				if(text[pos] == '\t')
					wsMultiplier = 4; // 4 consecutive spaces for tab

				if(wsMultiplier == 0)
				{
					break;
				}
				else
				{
					len += spaceWidth * wsMultiplier;
					pos = pos + 1;					
				}
			}

			endCharacter = pos;
			endOfText = pos == text.Length;
			return len;
		}
		/// <summary>
		/// Draws the characters from startCharacter up to finalCharacter at drawPos, replaying
		/// formatting codes from the state saved at the line's start. bounds.X here is the box
		/// width, so with width 0 Right alignment ends the line at drawPos.X and Centre centres it
		/// there.
		/// </summary>
		private void DrawLineOfText( string text, float scale, Vector3f drawPos, Vector2f bounds, float lineWidth, int numWords, HorizontalJustification hjustify, bool batch, FormattingInfo formatInfoAtStartOfLine, int startCharacter, int finalCharacter )
		{
			float additionalSpace = 0.0f;
			if(hjustify == HorizontalJustification.Justified && numWords > 1)
			{
				additionalSpace = (bounds.X - lineWidth) / (numWords - 1);
			}
			if(hjustify == HorizontalJustification.Right)
				drawPos.X += bounds.X - lineWidth;
			if(hjustify == HorizontalJustification.Centre)
				drawPos.X += (bounds.X - lineWidth) / 2;

			bool prevCharacterExists = false;
			Char ch, prevCharacter = new Char(); prevCharacter.mID = 0;

			// Replaces the shared state, so when the line ends mFormattingInfo holds the state at
			// finalCharacter, which the next line's snapshot starts from.
			mFormattingInfo = new FormattingInfo(formatInfoAtStartOfLine);

			int pos = startCharacter;

			while(pos < finalCharacter)
			{
				pos = TryEvaluateFormattingCode(text, pos);

				// A formatting code at the end of the text moves pos past the last character.
				if(pos >= text.Length)
					return;

				char c = text[pos];

				bool isNewline = (c == '\n');
				bool isSpace = (c == ' ');
				bool isTab = (c == '\t');
				if(isTab) 
					isSpace = true;

				if(c == '\r')
				{
					pos++; continue;
				}

				// Tabs are drawn with the space glyph and advance four times as far.
				if(mChars.TryGetValue((int)(isTab ? ' ' : c), out ch))
				{
					// This is a valid ('drawable') character.
					System.Drawing.Rectangle source = new System.Drawing.Rectangle(ch.mX, ch.mY, ch.mWidth, ch.mHeight);					
					// The source rectangle is in texture pixels on the glyph's page, and the
					// offsets place the quad relative to the pen.
					float xOffset = ch.mXoffset * scale;
					float yOffset = ch.mYoffset * scale;
					// Separate random offsets for x and y, scaled like the glyph; a range of zero
					// or less draws no jitter.
					if(mFormattingInfo.GetJitterRange() > 0)
					{
						xOffset += mFormattingInfo.GetJitter() * scale;
						yOffset += mFormattingInfo.GetJitter() * scale;
					}

					if(mIsPixelFont)
						xOffset=(int)xOffset;

					if(mIsPixelFont)
						yOffset=(int)yOffset;

					int page = ch.mPageIndex;

					float width = ch.mWidth * scale;
					float height = ch.mHeight * scale;
					if(mIsPixelFont)
						width=(int)width;
					if(mIsPixelFont)
						height=(int)height;

					// Corners go top-left, top-right, bottom-right, bottom-left, with y increasing
					// downward as lines do, and the uvs follow the same order.
					Vector3f[] verts = new Vector3f[4];
					verts[0] = drawPos + new Vector3f(xOffset, yOffset, 0.0f);
					verts[1] = drawPos + new Vector3f(xOffset + width, yOffset, 0.0f);
					verts[2] = drawPos + new Vector3f(xOffset + width, yOffset+height, 0.0f);
					verts[3] = drawPos + new Vector3f(xOffset, yOffset+height, 0.0f);

					Vector2f[] uvs = new Vector2f[4];
					uvs[0] = new Vector2f((float)source.Left, (float)source.Top);
					uvs[1] = new Vector2f((float)source.Right, (float)source.Top);
					uvs[2] = new Vector2f((float)source.Right, (float)source.Bottom);
					uvs[3] = new Vector2f((float)source.Left, (float)source.Bottom);

					// The Batcher is addressed by texture handle; otherwise the page's own blitter
					// queues the quad until Draw flushes it.
					if( batch )
					{		
						Batcher.Instance.Draw(mPages[page].mBlitter.TextureHandle, verts, uvs, new ColorF(mFormattingInfo.GetColour()));
					}
					else
					{
						mPages[page].mBlitter.Draw(verts, uvs, new ColorF(mFormattingInfo.GetColour()));
					}

					float charAdvance = ch.mXadvance;

					// The pair amount is added to this glyph's advance, so it shifts the next
					// glyph; the previous glyph may be a space, since spaces are drawn glyphs
					// here.
					if(pos > 0 && prevCharacterExists)
					{
						// Apply kerning amount to width of prev char and current char.
						
						IntPair kerningPair = new IntPair();
						kerningPair.mFirstCharacter = prevCharacter.mID;
						kerningPair.mSecondCharacter = ch.mID; 

						Kerning kern = new Kerning(); kern.mAmount = 0;
						bool foundKerning = mKerning.TryGetValue(kerningPair, out kern);
						if( foundKerning )
						{
							charAdvance += kern.mAmount;
						}
					}

					float advance= charAdvance * scale;
					if(mIsPixelFont)
						advance=(int)advance;
					// Multiplied after truncation, so a pixel-font tab is exactly four truncated
					// spaces.
					if(isTab) advance *= 4;
					drawPos.X +=  advance;

					if(isSpace)
					{
						int multiplier = 1;
						if(isTab) multiplier = 4;
						drawPos.X += additionalSpace * multiplier;
					}

					prevCharacterExists = true;
				}
				else
				{
					// A character other than '\n' that has no glyph throws here even though
					// measuring gave it zero width; a space also throws when the font lacks a
					// space glyph.
					if(!isNewline)
					{
						throw new DrawingException("Character not found in font");
					}

					prevCharacterExists = false;
				}

				if(prevCharacterExists)
				{
					prevCharacter = ch;
				}

				pos++;
			}

		} // end of function DrawLineOfText

		/// <summary>
		/// Measures with the same layout as Draw but without shrinking, so bounds.Width controls
		/// wrapping; returns lines times line height, e.g. three lines at height 20 give 60.
		/// Formatting codes in the text still update mFormattingInfo.
		/// </summary>
		public float GetStringHeight(string text, System.Drawing.RectangleF bounds, float scale)
		{
			scale *= mNormalScale;
			float lineHeight = mCommon.mLineHeight * scale;
			if( mIsPixelFont )
				lineHeight = (int)lineHeight;
			Vector2f cursorPosition;
			int numLines;
			DrawProcessText(text, bounds, HorizontalJustification.Left, lineHeight, 0.0f, scale, out cursorPosition, out numLines, false, false);
			return (lineHeight * (numLines + 1));
		}

		/// <summary>
		/// '}' closes every formatting code; ReadInt and ReadColour split on it.
		/// </summary>
		private static string delimStr = "}";
		private static char[] delimiter = delimStr.ToCharArray();

		/// <summary>
		/// Returns the text with formatting codes, newlines and glyphs missing from the font
		/// removed; e.g. "{c00ff00}ab" becomes "ab". Codes are evaluated, not just skipped, so they
		/// change mFormattingInfo.
		/// </summary>
		public string Deformat(string text)
		{
			string result = "";

			for(int i=0; i<text.Length; ++i)
			{
				char ch = text[i];

				if(ch == '{')
				{
					++i;
					// EvaluateFormattingCode returns the index of the closing '}', which the loop
					// increment then steps over; for the example above i goes 0, 1, then 8, then
					// 9.
					i = EvaluateFormattingCode(text, i);
				}
				else if(ch == '\n')
				{
					//newline
				}
				else if(mChars.ContainsKey((int)ch))
				{
					result += ch;
				}
			}

			return result;
		}
		public Vector2i PrintString(string text, int x, int y, System.Drawing.Color color)
		{
			return PrintString(text, x, y, color, false, 1.0f, false);
		}
		public Vector2i PrintString(string text, int x, int y, System.Drawing.Color color, float zoom)
		{
			return PrintString(text, x, y, color, false, zoom, false);
		}
		public Vector2i PrintString(string text, int x, int y, System.Drawing.Color color, bool dropShadow)
		{
			return PrintString(text, x, y, color, dropShadow, 1.0f, false);
		}
		/// <summary>
		/// Zero-size bounds mean no wrapping, shrinking or vertical justification. The shadow is
		/// drawn first, offset by zoom pixels right and down in black with the colour's alpha, so
		/// the main text lands on top of it. The returned vector is always zero.
		/// </summary>
		public Vector2i PrintString(string text, int x, int y, System.Drawing.Color color, bool dropShadow, float zoom, bool batcher = false)
		{
			if(text == null || text == "")
				return new Vector2i(0, 0);

			if( dropShadow )
			{
				Draw( text,
					new System.Drawing.RectangleF( x + zoom, y + zoom, 0, 0 ), 
					HorizontalJustification.Left, VerticalJustification.Top, 
					0.0f, new ColorF(0.0f,0.0f,0.0f,color.A/255f), zoom, 
					batcher );
			}

			Draw( text, 
				new System.Drawing.RectangleF( x, y, 0, 0 ), 
				HorizontalJustification.Left, VerticalJustification.Top, 
				0.0f, new ColorF(color), zoom, 
				batcher );

			return new Vector2i(0, 0);
		}
		

		public Vector2i PrintString(string text, System.Drawing.Rectangle box, Vector2i offset, System.Drawing.Color color)
		{
			return PrintString( text, box, offset, color, false, 1.0f, false );
		}
		public Vector2i PrintString(string text, System.Drawing.Rectangle box, Vector2i offset, System.Drawing.Color color, bool dropShadow)
		{
			return PrintString( text, box, offset, color, dropShadow, 1.0f, false );
		}
		public Vector2i PrintString(string text, System.Drawing.Rectangle box, Vector2i offset, System.Drawing.Color color, float zoom)
		{
			return PrintString( text, box, offset, color, false, zoom, false );
		}
		/// <summary>
		/// Wraps to box.Width, limits to box.Height and positions at the box corner plus offset;
		/// the shadow's alpha comes from the converted colour.
		/// </summary>
		public Vector2i PrintString(string text, System.Drawing.Rectangle box, Vector2i offset, System.Drawing.Color color, bool dropShadow, float zoom, bool batcher)
		{			
			ColorF colorf = new ColorF(color);

			if( dropShadow )
			{
				Draw( text,
					new System.Drawing.RectangleF( box.X + offset.X + zoom, box.Y + offset.Y + zoom, box.Width, box.Height), 
					HorizontalJustification.Left, VerticalJustification.Top, 
					0.0f, new ColorF(0.0f,0.0f,0.0f,colorf.A), zoom, 
					batcher );
			}

			Draw(text, 
					new System.Drawing.RectangleF( box.X + offset.X, box.Y + offset.Y, box.Width, box.Height), 
					HorizontalJustification.Left, VerticalJustification.Top, 
				0.0f, colorf, zoom, 
					batcher);

			return new Vector2i(0, 0);
		}

		/// <summary>
		/// Always batched; position.Z becomes the depth of every glyph quad.
		/// </summary>
		public void BatchString(string text, Vector3f position, ColorF colorf, bool dropShadow = false, float zoom = 1.0f)
		{
			if(text == null || text == "")
				return;

			if( dropShadow )
			{
				Draw( text,
					new System.Drawing.RectangleF( position.X + zoom, position.Y + zoom, 0, 0 ), 
					HorizontalJustification.Left, VerticalJustification.Top, 
					position.Z, new ColorF(0.0f,0.0f,0.0f,colorf.A), zoom, 
					true );
			}

			Draw( text, 
				new System.Drawing.RectangleF( position.X, position.Y, 0, 0 ), 
				HorizontalJustification.Left, VerticalJustification.Top, 
				position.Z,  colorf, zoom, 
				true );
		}
		public int GetStringWidth(string text)
		{
			return GetStringWidth(text, 1.0f);
		}

		/// <summary>
		/// Sums raw glyph advances over every character, ignoring kerning, formatting codes and
		/// line breaks, so brace codes count as glyphs if the font has them; a space without a
		/// glyph counts as the font size. Truncates once at the end, not per glyph.
		/// </summary>
		public int GetStringWidth(string text, float zoom)
		{
			zoom *= mNormalScale;
			float strLength = 0;
			char ch;
			Char ch2;
			string tempStr = text;

			for(int i=0; i < tempStr.Length; ++i)
			{
				ch = tempStr[i];
				if(mChars.TryGetValue((int)ch, out ch2))
				{
					strLength += ch2.mXadvance * zoom;
				}
				else
				{
					if(ch == ' ')
					{
						strLength += mInfo.mSize * zoom;
					}
				}
			}
			return (int)strLength;
		}

		public int GetStringWidthNoFormatting(string text)
		{
			return GetStringWidthNoFormatting( text, 1.0f );
		}
		/// <summary>
		/// Skips formatting codes and returns the widest line, restarting the running width at each
		/// '\n'; characters without a glyph, a space included, add nothing. Codes are evaluated, so
		/// mFormattingInfo changes.
		/// </summary>
		public int GetStringWidthNoFormatting(string text, float zoom)
		{
			zoom *= mNormalScale;
			float strLength = 0;
			float maxLength = 0;

			for(int i=0; i < text.Length; ++i)
			{
				char ch = text[i];
				if(ch == '{')
				{
					++i;
					i = EvaluateFormattingCode(text, i);
				}
				else if(ch == '\n')
				{
					//newline
					strLength = 0;
				}
				else if(mChars.ContainsKey((int)ch))
				{
					Char ch2;
					if(mChars.TryGetValue((int)ch, out ch2))
					{
						strLength += ch2.mXadvance * zoom;
						if( maxLength < strLength )
							maxLength = strLength;
					}
					else
					{
						if(ch == ' ')
						{
							strLength += mInfo.mSize * zoom;
							if(maxLength < strLength )
								maxLength = strLength;
						}
					}
				
				}
			}
			return (int)maxLength;
		}
		/// <summary>
		/// Consumes any run of consecutive codes and returns the index just past the last '}'; e.g.
		/// in "{c112233}{J2}x" from 0 it returns 13, the 'x'.
		/// </summary>
		private int TryEvaluateFormattingCode(string text, int inputIndex)
		{
			while(inputIndex < text.Length && text[inputIndex] == '{')
			{	
				inputIndex = EvaluateFormattingCode( text, inputIndex + 1 ) + 1;
			}

			return inputIndex;
		}

		/// <summary>
		/// Applies one code whose type character is at inputIndex and returns the index of its
		/// closing '}': '/' resets colour and jitter, J or j takes an integer jitter range, C or c
		/// takes six hex digits.
		/// </summary>
		private int EvaluateFormattingCode(string text, int inputIndex)
		{
			char type = text[inputIndex];

			if(inputIndex >= text.Length)
			{
				throw new DrawingException("Badly formatted string");
			}

			/* 
				
				Print formatting codes are delimited on their right hand side only by '}' chars

				e.g 
				"The quick {c00ff00}brown {/}fox {J5}jumped..."
			*/
			switch( type )
			{
			case '/':				
				{
					mFormattingInfo.Reset();
					inputIndex += 1; // skip the '/'; the delimiter '}' is skipped by the caller
					break;
				}
			case 'J':
			case 'j':
				{
					++inputIndex; // skip the type char;
					int jitterAmount;
					inputIndex = ReadInt(text, inputIndex, out jitterAmount);
					bool moving = (type == 'J'); // upper case type char means moving jitter
					mFormattingInfo.SetJitter(jitterAmount, moving);
					if(!moving)
					{
						// Seeding from the whole text's hash gives lower-case jitter the same
						// offsets each time the same string is replayed, while 'J' keeps the
						// time-seeded generator.
						mFormattingInfo.SeedJitter( text.GetHashCode() - type );
					}
					break;
				}
			case 'C':
			case 'c':
				{
					++inputIndex; // skip the type char;
					System.Drawing.Color colour;
					inputIndex = ReadColour(text, inputIndex, out colour);
					mFormattingInfo.SetColour( colour );
					break;
				}
			default:
				// Unknown type characters throw, so any '{' in drawn text must start a valid code.
				throw new DrawingException("Unknown formatting code");
			}

			return inputIndex;

		}
		/// <summary>
		/// Parses everything up to the first '}', or the rest of the text if there is none, and
		/// returns the index of that '}'; non-numeric content makes int.Parse throw.
		/// </summary>
		private int ReadInt(string text, int inputIndex, out int jitterAmount)
		{
			string tempString = text.Substring(inputIndex);
			string[] valueStrings = tempString.Split(delimiter,2);
			jitterAmount = int.Parse(valueStrings[0]);
			return inputIndex + valueStrings[0].Length;
		}
		/// <summary>
		/// Reads the first six characters before '}' as rrggbb, in either case; e.g. "FF8000" gives
		/// 255, 128, 0. Always advances exactly six characters, landing on the '}' of a well-formed
		/// code; fewer than six characters throw on indexing.
		/// </summary>
		private int ReadColour(string text, int inputIndex, out System.Drawing.Color colour)
		{
			string tempString = text.Substring(inputIndex);
			string[] valueStrings = tempString.Split(delimiter,2);
			string hexVals = valueStrings[0];
			hexVals = hexVals.ToLower();

			int r = ConvertTo255( hexVals[0],hexVals[1] );
			int g = ConvertTo255( hexVals[2],hexVals[3] );
			int b = ConvertTo255( hexVals[4],hexVals[5] );
			// This alpha is discarded by SetColour, which substitutes the default colour's alpha.
			colour = System.Drawing.Color.FromArgb(255, r, g, b);

			return inputIndex + 6; // move 6 chars on by rgb Hex format specifier.
		}
		/// <summary>
		/// Example: '8' and '0' give 8*16+0 = 128.
		/// </summary>
		private int ConvertTo255(char sixteens, char ones)
		{
			return ( HexToDec(sixteens) * 16 ) + HexToDec(ones);
		}

		/// <summary>
		/// Accepts only 0-9 and a-f; any other character throws.
		/// </summary>
		private int HexToDec( char hexVal )
		{
			if( hexVal >= '0' && hexVal <= '9' )
			{
				return hexVal - '0';
			}
			else if( hexVal >= 'a' && hexVal <= 'f' ) // assume is lower since string has been lowered
			{
				return hexVal - 'a' + 10;
			}

			throw new DrawingException("Bad characters int Hex number make it stop");
		}
	}
}
