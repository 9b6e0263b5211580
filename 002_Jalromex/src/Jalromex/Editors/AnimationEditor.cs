/*
 * An interactive frame editor for sprite animations, driven by an outside loop that calls
 * LoadResources once and then Update and Draw each tick. A top bar of 32-pixel buttons switches
 * the edit mode, kept in mEditMode. While a mode is active, OnButtonUpdate turns mouse drags into
 * changes to the current Frame: its source rectangle on the texture, its handle, its movement
 * vector or its utility rectangles. Draw renders the same state, along with a preview strip of
 * every frame. Screen positions become frame units by subtracting a draw origin and dividing by
 * mZoom, and are snapped back by the reverse.
 */
using System;
using System.Xml;

using SdlDotNet.Graphics;
using SdlDotNet.Core;
using SdlDotNet.Input;

using System.Drawing;

using Jalromex;
using Jalromex.Animationery;
using Jalromex.Drawing;
using Jalromex.Debugging;
using Jalromex.UI;
using Jalromex.UI.Legacy;
using Jalromex.Input;

namespace Jalromex.Editors
{
	/// <summary>
	/// Draws to and reads the mouse against a fixed 800x600 screen, with the button bar in the top
	/// 32 rows.
	/// </summary>
	public class AnimationEditor
	{
		/// <summary>
		/// Values are indices into mButtonPressed and mButtonTooltips and slot numbers in the
		/// button bar; Select (-1) means no mode is active and is never used as an index.
		/// </summary>
		public enum ButtonID
		{
			Select = -1,
			LoadAnim = 0,
			SaveAnim,
			LoadTexture,
			CreateUVBox,
			CreateHandle,
			CreateUtilityBox,
			CreateMovement,
			SetDuration,
			AddFrame,
			DeleteThisFrame,
			CopyToEnd,
			CopyToNext,
			MoveUp,
			MoveDown,
			blank14,
			blank15,
			blank16,
			blank17,
			blank18,
			blank19,
			blank20,
			blank21,
			Play,
			Loop
			
		}
		
		//resources
		private BitmapFont mFont = null;
		/// <summary>
		/// Button sheet: column 0 holds the button background (row 0 up, row 32 pushed) and column
		/// index+1 holds each button's icon.
		/// </summary>
		private GLSprite mButtons = null;
		/// <summary>
		/// Pushed state per ButtonID; Draw reads entries 0 to 30, so the tooltip file must list at
		/// least 31 tooltips.
		/// </summary>
		bool[] mButtonPressed = null;
		string[] mButtonTooltips = null;
		
		//control stuff
		KeyboardStateRecorder mKeys = new KeyboardStateRecorder();
		MouseStateRecorder mMouse = new MouseStateRecorder();
		
		//file manager, metadata
		FileList mFileList = null;
		/// <summary>
		/// Path of the last loaded animation; it is shown on screen and its file name pre-fills the
		/// save dialog.
		/// </summary>
		string mAnimFilenameString = null;
		
		//resources for actions
		TextEntryDialog mTextEntry = null;
		GraphicBox mTooltipBox = null;
		
		//selection state
		ButtonID mEditMode = ButtonID.Select;
		/// <summary>
		/// Frame drawn around mDragRect and the preview highlight.
		/// </summary>
		GraphicBox mDragBox = null;
		
		//The animation being changed
		Animation mAnimation = null;
		Surface mSurface;
		/// <summary>
		/// Texture shown in UV mode and used to draw frames; frame drawing is skipped while it is
		/// null.
		/// </summary>
		GLSprite mTexture;
		
		//Zoom level
		int mZoom = 1;
		/// <summary>
		/// Screen-space rectangle of the current drag, re-snapped to the zoom grid after each move.
		/// </summary>
		Rectangle mDragRect;
		
		//Set texture draw origin
		int mTextureDrawCentreX = 0;
		/// <summary>
		/// Offset of the texture's centre from screen centre (400,300) in UV mode, changed by
		/// space-dragging.
		/// </summary>
		int mTextureDrawCentreY = 0;
		
		//Set handle of frame to draw for editing
		int mHandleDrawCentreX = 400;
		/// <summary>
		/// Screen position of the frame origin, the point handle, movement and utility rects are
		/// measured from; CheckDragGrid keeps it within 0..799, 0..599.
		/// </summary>
		int mHandleDrawCentreY = 300;
		
		//Utility rect currently selected for editing
		int mCurrentUtilityBoxSelected = 0;
		
		//Debounce
		bool mDebounceMouseLButton = false;
		
		//Other states
		bool mDrawInstructions = true;
		
		/// <summary>
		/// Zoomed texture placed around (400,300) plus the pan offset, e.g. a 64x32 texture at zoom
		/// 2 with no offset gives (336,268,128,64).
		/// </summary>
		private Rectangle mTextureRect
		{
			get
			{
				if(mTexture != null)
				{
					int w = mTexture.Surface.Width * mZoom;
					int h = mTexture.Surface.Height * mZoom;
					return new Rectangle(400 - w / 2 + mTextureDrawCentreX, 300 - h / 2 + mTextureDrawCentreY, w, h);
				}
				else
				{
					return new Rectangle(0, 0, 0, 0);
				}
			}
		}
		
		/// <summary>
		/// Button states from the end of the last Update, used to find the tick a button goes down.
		/// </summary>
		bool mlButtonPrev = false, mrButtonPrev = false;
		/// <summary>
		/// Screen point where the current drag started; modes move it to carry leftovers or follow
		/// panning.
		/// </summary>
		int mClickX, mClickY = 0;
		int mNumButtons = 0;
		
		/// <summary>
		/// Tooltip "button" attributes are 1-based, so a tooltip with button="1" lands in slot 0.
		/// </summary>
		public void LoadResources()
		{
			mButtons = new GLSprite(new Surface("Resources/Bitmaps/UI/AnimEditorButtons.png"));
			
			XmlDocument tltiplist = new XmlDocument();
			tltiplist.Load("Resources/XML/Editors/AnimationEditorButtonTooltips.xml");
			
			XmlNodeList templist = tltiplist.GetElementsByTagName("tooltip");
			mButtonTooltips = new string[templist.Count];
			mButtonPressed = new bool[templist.Count];
			mNumButtons = templist.Count;
			
			for(int i = 0; i < mButtonPressed.Length; i++)
			{
				mButtonPressed[i] = false;
			}
			
			foreach (XmlElement e in templist)
			{
				mButtonTooltips[int.Parse(e.GetAttribute("button")) - 1] = e.GetAttribute("text");
			}
			
			// The editor always starts with one blank frame, so GetCurrentFrame has something to
			// return.
			mAnimation = new Animation();
			mAnimation.AddFrame(new Frame());
			
			mFont = new BitmapFont("Resources/fonts/debugfont.fnt");
			
			mTooltipBox = new GraphicBox("Resources/bitmaps/ui/raisedbox.png", 3);
			mDragBox = new GraphicBox("Resources/bitmaps/ui/lineborder.png", 2);
		}
		
		/// <summary>
		/// Recorders are updated first so KeyJustPressed and PrevX/PrevY refer to this tick.
		/// </summary>
		public void Update()
		{
			mKeys.Update();
			mMouse.Update();
			
			if (!Mouse.IsButtonPressed(MouseButton.PrimaryButton))
				mDebounceMouseLButton = false;
			
			// A fixed step of 15 is passed on each call, so preview speed follows how often Update
			// is called.
			mAnimation.DevUpdate();
			mAnimation.Update(15);
			
			// The active mode's update runs before the bar click below, so a mode sees this tick's
			// press before any mode switch.
			if (mEditMode != ButtonID.Select)
			{
				OnButtonUpdate(mEditMode);
			}
			
			if (Mouse.MousePosition.Y < 32)
			{
				// Only the tick the button goes down counts as a click, since mlButtonPrev still
				// holds last tick's state.
				if (Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mlButtonPrev)
				{
					int index = GetMouseOverButtonIndex();
					OnButtonPressed((ButtonID)index);
				}
			}
			
			if (mEditMode == ButtonID.Select)
			{
				CheckDragGrid();
			}
			
			// Frame, zoom and help keys are ignored while a file list or text dialog is open, so
			// typing into a dialog does not trigger them.
			if (mFileList == null && mTextEntry == null)
			{
				//previous frame
				if(mKeys.KeyJustPressed(Key.One))
				{
					mAnimation.PrevFrame(true);
				}
				
				//play/pause
				if(!Mouse.IsButtonPressed(MouseButton.PrimaryButton))
				{
					if(mKeys.KeyJustPressed(Key.Four))
					{
						OnButtonPressed(ButtonID.Play);
					}
				}
				
				//zoom
				if (mKeys.KeyJustPressed(Key.W) && mZoom > 1) mZoom--;
				// Zoom stays in 1..10.
				if (mKeys.KeyJustPressed(Key.E) && mZoom < 10) mZoom++;
				
				//help text
				if (mKeys.KeyJustPressed(Key.H)) mDrawInstructions = !mDrawInstructions;
				
				//next frame
				if(mKeys.KeyJustPressed(Key.Two))
				{
					mAnimation.NextFrame(true);
				}
			}
			
			if (mFileList != null)
			{
				mFileList.Update();
			}
			
			if (mTextEntry != null)
			{
				mTextEntry.Update(mKeys);
			}
			
			// Index 23 is Loop; its pushed look is taken from the animation each tick, whatever
			// OnButtonPressed or OnButtonUpdate set.
			mButtonPressed[23] = mAnimation.IsLooping();
			
			// Must be the last step so the next Update compares against this tick.
			mlButtonPrev = Mouse.IsButtonPressed(MouseButton.PrimaryButton);
			mrButtonPrev = Mouse.IsButtonPressed(MouseButton.SecondaryButton);
		}
		
		public void Draw()
		{
			int drawCentreX, drawCentreY;
			
			// Every mode except UV editing shows the frame around the handle origin.
			switch(mEditMode)
			{
				default:
					drawCentreX = mHandleDrawCentreX;
					drawCentreY = mHandleDrawCentreY;
					DrawGrid(drawCentreX, drawCentreY);
					DrawCurrentFrame(drawCentreX, drawCentreY);
					// Movement is stored in frame units relative to the handle origin, so both
					// ends are scaled by mZoom and offset from the draw centre.
					DrawMovementArrow(drawCentreX + mAnimation.GetCurrentFrame().movement.X * mZoom,
					                  drawCentreY + mAnimation.GetCurrentFrame().movement.Y * mZoom,
					                  drawCentreX + mAnimation.GetCurrentFrame().movement.X * mZoom + mAnimation.GetCurrentFrame().movement.Width * mZoom,
					                  drawCentreY + mAnimation.GetCurrentFrame().movement.Y * mZoom + mAnimation.GetCurrentFrame().movement.Height * mZoom);
					DrawCurrentFrameUtilityBoxes(drawCentreX, drawCentreY);
				break;
				
				case ButtonID.CreateUVBox:
					if(mTexture != null)
					{
						Rectangle textureDrawRect = mTextureRect;
						drawCentreX = textureDrawRect.X;
						drawCentreY = textureDrawRect.Y;
						
						byte gridAlpha = 0;
						byte gridSubLineAlpha = 64;
						// Grid lines are fainter at low zoom, where they are packed closer
						// together.
						if (mZoom == 1) gridSubLineAlpha = 16;
						if (mZoom == 2) gridSubLineAlpha = 32;
						// One vertical line per texel column, brighter every 8th and again every
						// 16th.
						for (int i = 0; i < mTexture.Surface.Width; i++)
						{
							gridAlpha = gridSubLineAlpha;
							if (i%8 == 0) gridAlpha += gridSubLineAlpha;
							if (i%16 == 0) gridAlpha += gridSubLineAlpha;
							VectorRenderer.DrawLine(drawCentreX, drawCentreY, drawCentreX, drawCentreY + textureDrawRect.Height, Color.FromArgb(gridAlpha, 128, 128, 0));
							drawCentreX += mZoom;
						}
						drawCentreX = textureDrawRect.X;
						for (int i = 0; i < mTexture.Surface.Width; i++)
						{
							gridAlpha = gridSubLineAlpha;
							if (i%8 == 0) gridAlpha += gridSubLineAlpha;
							if (i%16 == 0) gridAlpha += gridSubLineAlpha;
							drawCentreY += mZoom;
						}
						mTexture.Draw(new Rectangle(0, 0, mTexture.Surface.Width, mTexture.Surface.Height),
						              textureDrawRect, Color.White);
						VectorRenderer.DrawRect(textureDrawRect, Color.Yellow);
						
						// The frame's source rectangle in texture pixels, scaled and moved onto
						// the drawn texture.
						Rectangle currentFrameDrawRect = mAnimation.GetCurrentFrame().frame;
						currentFrameDrawRect.Width *= mZoom;
						currentFrameDrawRect.Height *= mZoom;
						currentFrameDrawRect.X *= mZoom;
						currentFrameDrawRect.Y *= mZoom;
						currentFrameDrawRect.X += textureDrawRect.X;
						currentFrameDrawRect.Y += textureDrawRect.Y;
						VectorRenderer.DrawRect(currentFrameDrawRect, Color.Yellow);
					}
					
					mDragBox.Draw(mDragRect, new Core.ColorF(1,1,1,1));
				break;
			}
			if(mEditMode == ButtonID.CreateUtilityBox)
			{
				// Palette row at y=32 starting at x=160, one blank button per utility rect,
				// matching the hit test in OnButtonUpdate; the first four colours match
				// DrawCurrentFrameUtilityBoxes.
				for(int i=0;i<Frame.numUtilityRects;i++)
				{
					Color c;
					switch(i)
					{
					case 0: c = Color.FromArgb(255, 255, 0, 0); break;
					case 1: c = Color.FromArgb(255, 0, 255, 0); break;
					case 2: c = Color.FromArgb(255, 0, 0, 255); break;
					case 3: c = Color.FromArgb(255, 255, 0, 255); break;
					default: c = Color.White; break;
					}
					
					DrawBlankButton(160+i*32, 32, mCurrentUtilityBoxSelected == i, c);
				}
				if (Mouse.IsButtonPressed(MouseButton.PrimaryButton))
				{
					mDragBox.Draw(mDragRect, new Core.ColorF(1,1,1,1));
				}
			}
			
			//if texture is loaded
			if(mTexture != null)
			{
				//draw animated preview
				if (mAnimation.GetNumFrames() > 0)
				{
					// Frames are laid out 48 px apart, shifted so the current frame sits at x=400;
					// e.g. current frame 2 puts frame 0 at x=304.
					drawCentreX = 400 - mAnimation.CurrentFrame * 48;
					
					for(int i=0;i<mAnimation.GetNumFrames();i++)
					{
						mAnimation.Draw(drawCentreX, 500, i, false);
						mFont.PrintString(string.Format("{0}", mAnimation.GetFrame(i).duration), drawCentreX, 580, Color.White, true);
						
						if(i == mAnimation.CurrentFrame)
						{
							Rectangle r = mAnimation.GetFrame(i).frame;
							r.X = drawCentreX + mAnimation.GetFrame(i).handle.X;
							// Outline is drawn unzoomed, with the handle point as the bottom-left
							// of the frame, the same rule DrawCurrentFrame uses.
							r.Y = 500 + mAnimation.GetFrame(i).handle.Y - r.Height;
							mDragBox.Draw(r, new Core.ColorF(0.5f, 0.5f, 0.5f, 0.5f));
						}
						
						VectorRenderer.DrawLine(drawCentreX - 16, 500, drawCentreX + 16, 500, Color.FromArgb(100, 255, 255, 255));
						VectorRenderer.DrawLine(drawCentreX, 484, drawCentreX, 516, Color.FromArgb(100, 255, 255, 255));
						
						drawCentreX += 48;
					}
				}
			}
			
			string frameCountString = string.Format("Frame {0}/{1}", mAnimation.CurrentFrame + 1, mAnimation.GetNumFrames());
			// Right-aligned so the text ends at x=400.
			mFont.PrintString(frameCountString, 400 - mFont.GetStringWidth(frameCountString), 38, Color.White);
			
			for(int i=0;i<31;i++)
			{
				DrawButton(i, mButtonPressed[i]);
			}
			
			if (Mouse.MousePosition.Y < 32)
			{
				// Tooltip for the bar slot under the cursor, offset so it sits below and right of
				// the pointer.
				int index = GetMouseOverButtonIndex();
				Rectangle r = new Rectangle(Mouse.MousePosition.X + 16, Mouse.MousePosition.Y + 16,
					mFont.GetStringWidth(mButtonTooltips[index]) + 4, mFont.LineHeight + 4);
				
				mTooltipBox.Draw(r, new Core.ColorF(0.5f, 0.5f, 0.5f, 0.6f));
				mFont.PrintString(mButtonTooltips[index], Mouse.MousePosition.X + 18, Mouse.MousePosition.Y + 18, Color.White);
			}
			
			if(mFileList != null)
			{
				mFileList.Draw();
			}
			
			if(mTextEntry != null)
			{
				mTextEntry.Draw(mTooltipBox, mFont, new Rectangle(250, 250, 300, 64));
			}
			
			if(mAnimFilenameString != null)
			{
				mFont.PrintString(mAnimFilenameString, 4, 36, Color.Black, true);
			}
			DrawInstructions();
		}
		
		/// <summary>
		/// Help text stacks lines down from y=34, one font line height apart, with an extra section
		/// in handle mode.
		/// </summary>
		private void DrawInstructions()
		{
			int l1 = 34;
			int x = 4;
			if(!mDrawInstructions)
			{
				mFont.PrintString("[h] for help", x, l1, Color.White);
			}
			else
			{
				mFont.PrintString("[h] Help:", x, l1, Color.White);
				l1 += mFont.LineHeight;
				
				mFont.PrintString("----", x, l1, Color.White);
				l1 += mFont.LineHeight;
				
				mFont.PrintString("w / e: Zoom", x, l1, Color.White);
				l1 += mFont.LineHeight;
				
				mFont.PrintString("Space: Scroll view", x, l1, Color.White);
				l1 += mFont.LineHeight;
				
				mFont.PrintString("----", x, l1, Color.White);
				l1 += mFont.LineHeight;
				
				switch(mEditMode)
				{
					case ButtonID.CreateHandle:
						mFont.PrintString("Handle setting", x, l1, Color.White);
						l1 += mFont.LineHeight;
						
						mFont.PrintString("----", x, l1, Color.White);
						l1 += mFont.LineHeight;
						
						mFont.PrintString("Left click: drag frame", x, l1, Color.White);
						l1 += mFont.LineHeight;
					break;
				}
				
			}
		}
		
		/// <summary>
		/// If another mode is active, it is cancelled first and its dialogs are dropped, so only
		/// one mode runs at a time.
		/// </summary>
		private void OnButtonPressed(ButtonID button)
		{
			bool actionFinished = true;
			
			if (mEditMode != ButtonID.Select && mEditMode != button)
			{
				OnButtonDepressed(mEditMode, true);
				mButtonPressed[(int)mEditMode] = false;
				if (mFileList != null)
					mFileList = null;
				mTextEntry = null;
			}
			
			switch(button)
			{
				// The pushed flag is overwritten here and by the actionFinished step, but Update
				// then takes it from IsLooping each tick.
				case ButtonID.Loop:
					if(mButtonPressed[(int)button])
					{
						mButtonPressed[(int)button] = false;
						mAnimation.SetLooping(false);
					}
					else
					{
						mButtonPressed[(int)button] = true;
						mAnimation.SetLooping(true);
					}
				break;
				
				case ButtonID.Play:
					if(mAnimation.Playback == Animation.PlaybackType.Forwards)
					{
						mAnimation.Playback = Animation.PlaybackType.Paused;
					}
					else
					{
						mAnimation.Playback = Animation.PlaybackType.Forwards;
					}
				break;
				
				case ButtonID.LoadAnim:
					// A second press while the list is open closes it and leaves mEditMode and the
					// pushed flag as they are.
					if(mFileList == null)
					{
						mFileList = new FileList("Resources/Animations/", "*.xml", mTooltipBox, mFont, new Rectangle(220, 220, 220, 220), "Resources/Bitmaps/UI/raisedboxbar.png");
					}
					else
					{
						mFileList = null;
						actionFinished = false;
					}
				break;
				
				case ButtonID.LoadTexture:
					if(mFileList == null)
					{
						mFileList = new FileList("Resources/Bitmaps/", "*", mTooltipBox, mFont, new Rectangle(220, 220, 220, 220), "Resources/Bitmaps/UI/raisedboxbar.png");
					}
					else
					{
						mFileList = null;
						actionFinished = false;
					}
				break;
				
				case ButtonID.SaveAnim:
					if(mTextEntry == null)
					{
						mTextEntry = new TextEntryDialog("Save animation. Please type a filename", true, true, true);
						// Pre-fills only the part after the last slash or backslash; a name with
						// no separator is not pre-filled.
						if (mAnimFilenameString != null && (mAnimFilenameString.Contains(@"\") || mAnimFilenameString.Contains("/")))
						{
							mTextEntry.Result = mAnimFilenameString.Substring(mAnimFilenameString.LastIndexOfAny(new char[2]{'\\', '/'}) + 1);
						}
					}
					else
					{
						mTextEntry = null;
						actionFinished = false;
					}
				break;
				
				case ButtonID.CreateUVBox:
					// Pressing an already active drawing mode switches it off and returns to
					// Select.
					if(mButtonPressed[(int)button])
					{
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						actionFinished = false;
					}
				break;
				
				case ButtonID.CreateUtilityBox:
					if(mButtonPressed[(int)button])
					{
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						actionFinished = false;
					}
				break;
				
				case ButtonID.CreateMovement:
					if(mButtonPressed[(int)button])
					{
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						actionFinished = false;
					}
				break;
				
				case ButtonID.CreateHandle:
					if(mButtonPressed[(int)button])
					{
						mButtonPressed[(int)button] = false;
						mEditMode = ButtonID.Select;
						actionFinished = false;
					}
				break;
				
				case ButtonID.SetDuration:
					if(mTextEntry == null)
					{
						mTextEntry = new TextEntryDialog("Set duration of frame (in ms).", false, true, false);
					}
				break;
			}
			
			// Every other case, frame commands included, becomes the active mode; frame commands
			// then act on release in OnButtonUpdate and OnButtonDepressed.
			if(actionFinished)
			{
				mButtonPressed[(int)button] = true;
				mEditMode = button;
			}
		}
		/// <summary>
		/// Runs every tick while a mode is active; when it reports done it clears the mode back to
		/// Select.
		/// </summary>
		private void OnButtonUpdate(ButtonID button)
		{
			bool done = true;
			switch(button)
			{
				// Momentary buttons, such as frame commands, Play and Loop, end as soon as the
				// primary button is released.
				default:
					if(!Mouse.IsButtonPressed(MouseButton.PrimaryButton))
					{
						done = true;
					}
					else done = false;
				break;
				
				case ButtonID.CreateHandle:
					done = false;
					// The first pressed tick below the bar records where the drag starts.
					if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mlButtonPrev && Mouse.MousePosition.Y >= 32)
					{
						mClickX = Mouse.MousePosition.X;
						mClickY = Mouse.MousePosition.Y;
					}
					else if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && Mouse.MousePosition.Y >= 32)
					{
						Frame f = mAnimation.GetCurrentFrame();
						// Moves the handle one texel for each mZoom screen pixels and keeps the
						// rest in mClickX; e.g. zoom 3 and 7 px to the right gives handle +2,
						// mClickX +6, with 1 px carried over.
						while(Math.Abs(Mouse.MousePosition.X - mClickX) >= mZoom)
						{
							f.handle.X += Math.Sign(Mouse.MousePosition.X - mClickX);
							mClickX += Math.Sign(Mouse.MousePosition.X - mClickX) * mZoom;
						}
						while(Math.Abs(Mouse.MousePosition.Y - mClickY) >= mZoom)
						{
							f.handle.Y += Math.Sign(Mouse.MousePosition.Y - mClickY);
							mClickY += Math.Sign(Mouse.MousePosition.Y - mClickY) * mZoom;
						}
						mAnimation.DevUpdate();
					}
					else if(CheckDragGrid())
					{
						
					}
				break;
				
				case ButtonID.CreateMovement:
					done = false;
					if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mlButtonPrev && Mouse.MousePosition.Y >= 32)
					{
						mClickX = Mouse.MousePosition.X;
						mClickY = Mouse.MousePosition.Y;
					}
					
					Rectangle r = mAnimation.GetCurrentFrame().movement;
					
					// The arrow runs from the click point to the cursor, so a drag's direction and
					// length become the movement.
					if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && Mouse.MousePosition.Y >= 32)
					{
						r.Width = Mouse.MousePosition.X - mClickX;
						r.Height = Mouse.MousePosition.Y - mClickY;
						r.X = mClickX;
						r.Y = mClickY;
						
						// Holding space moves the start point by the mouse delta, panning the
						// whole arrow rather than stretching it.
						if(mKeys.KeyHeld(Key.Space))
						{
							mClickX += Mouse.MousePosition.X - mMouse.PrevX;
							mClickY += Mouse.MousePosition.Y - mMouse.PrevY;
						}
						
						// Screen to frame units: subtract the handle origin and divide by zoom;
						// integer division rounds toward zero.
						Rectangle tempRect = r;
						tempRect.Width /= mZoom;
						tempRect.Height /= mZoom;
						tempRect.X -= mHandleDrawCentreX;
						tempRect.Y -= mHandleDrawCentreY;
						tempRect.X /= mZoom;
						tempRect.Y /= mZoom;
						
						mAnimation.GetCurrentFrame().movement = tempRect;
					}
					else if(CheckDragGrid())
					{
						
					}
				break;
				
				case ButtonID.CreateUtilityBox:
					done = false;
					if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mlButtonPrev && Mouse.MousePosition.Y >= 32)
					{
						// A press on the palette strip (x 161..159+32n, y 32..63) picks a rect,
						// e.g. x=200 gives (200-160)/32 = 1.
						if(Mouse.MousePosition.X > 160 && Mouse.MousePosition.X < Frame.numUtilityRects * 32 + 160)
						{
							if(Mouse.MousePosition.Y < 64)
							{
								// Stops the same press from also drawing a rect; Update clears
								// this once the button is released.
								mDebounceMouseLButton = true;
								int choice = (Mouse.MousePosition.X - 160) / 32;
								mCurrentUtilityBoxSelected = choice;
							}
						}
						
						mClickX = Mouse.MousePosition.X;
						mClickY = Mouse.MousePosition.Y;
					}
					
					if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && Mouse.MousePosition.Y >= 32 && !mDebounceMouseLButton)
					{
						mDragRect.Width = Mouse.MousePosition.X - mClickX;
						mDragRect.Height = Mouse.MousePosition.Y - mClickY;
						
						// Dragging left or up flips the rectangle so width and height stay
						// positive.
						if(mDragRect.Width < 0)
						{
							mDragRect.X = Mouse.MousePosition.X;
							mDragRect.Width = -mDragRect.Width;
						}
						else
						{
							mDragRect.X = mClickX;
						}
						
						if(mDragRect.Height < 0)
						{
							mDragRect.Y = Mouse.MousePosition.Y;
							mDragRect.Height = -mDragRect.Height;
						}
						else
						{
							mDragRect.Y = mClickY;
						}
						
						if(mKeys.KeyHeld(Key.Space))
						{
							mClickX += Mouse.MousePosition.X - mMouse.PrevX;
							mClickY += Mouse.MousePosition.Y - mMouse.PrevY;
						}
						
						Rectangle tempRect = mDragRect;
						tempRect.Width /= mZoom;
						tempRect.Height /= mZoom;
						tempRect.X -= mHandleDrawCentreX;
						tempRect.Y -= mHandleDrawCentreY;
						tempRect.X /= mZoom;
						tempRect.Y /= mZoom;
						
						// Rectangle is a struct, so the ref local writes straight into the frame's
						// array slot rather than into a copy.
						ref Rectangle destRect = ref mAnimation.GetCurrentFrame().rects[mCurrentUtilityBoxSelected];
						destRect = tempRect;
						
						// Converts back to the screen so the drag box snaps to whole frame units;
						// e.g. zoom 2, origin 400, X=405 gives frame X 2 and screen X 404.
						Rectangle temp = tempRect;
						temp.Width *= mZoom;
						temp.Height *= mZoom;
						temp.X *= mZoom;
						temp.Y *= mZoom;
						temp.X += mHandleDrawCentreX;
						temp.Y += mHandleDrawCentreY;
						
						mDragRect = temp;
					}
					else if(CheckDragGrid())
					{
						
					}
				break;
				
				case ButtonID.CreateUVBox:
					done = false;
					Rectangle textureDrawRect = mTextureRect;
					// Pulls the texture back to a screen edge if panning has pushed it fully off
					// the 800x600 view.
					if(textureDrawRect.Left > 800) mTextureDrawCentreX -= textureDrawRect.Left - 800;
					if(textureDrawRect.Right < 0) mTextureDrawCentreX += -textureDrawRect.Right;
					if(textureDrawRect.Top > 600) mTextureDrawCentreY -= textureDrawRect.Top - 600;
					if(textureDrawRect.Bottom < 0) mTextureDrawCentreY += -textureDrawRect.Bottom;
					
					// Read again because the clamping above may have moved it.
					textureDrawRect = mTextureRect;
					if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && !mlButtonPrev && Mouse.MousePosition.Y >= 32)
					{
						mClickX = Mouse.MousePosition.X;
						mClickY = Mouse.MousePosition.Y;
					}
					if(Mouse.IsButtonPressed(MouseButton.PrimaryButton) && Mouse.MousePosition.Y >= 32)
					{
						mDragRect.Width = Mouse.MousePosition.X - mClickX;
						mDragRect.Height = Mouse.MousePosition.Y - mClickY;
						
						if(mDragRect.Width < 0)
						{
							mDragRect.X = Mouse.MousePosition.X;
							mDragRect.Width = -mDragRect.Width;
						}
						else
						{
							mDragRect.X = mClickX;
						}
						
						if(mDragRect.Height < 0)
						{
							mDragRect.Y = Mouse.MousePosition.Y;
							mDragRect.Height = -mDragRect.Height;
						}
						else
						{
							mDragRect.Y = mClickY;
						}
						
						if(mKeys.KeyHeld(Key.Space))
						{
							mClickX += Mouse.MousePosition.X - mMouse.PrevX;
							mClickY += Mouse.MousePosition.Y - mMouse.PrevY;
						}
						
						Rectangle tempRect = mDragRect;
						tempRect.Width /= mZoom;
						tempRect.Height /= mZoom;
						// Texture-space: measured from the drawn texture's top-left, so the result
						// is in texture pixels.
						tempRect.X -= textureDrawRect.X;
						tempRect.Y -= textureDrawRect.Y;
						tempRect.X /= mZoom;
						tempRect.Y /= mZoom;
						
						mAnimation.GetCurrentFrame().frame = tempRect;
						
						Rectangle temp = tempRect;
						temp.Width *= mZoom;
						temp.Height *= mZoom;
						temp.X *= mZoom;
						temp.Y *= mZoom;
						temp.X += textureDrawRect.X;
						temp.Y += textureDrawRect.Y;
						
						mDragRect = temp;
					}
					else
					{
						// Holding space without dragging pans the texture by the mouse delta.
						if(mKeys.KeyHeld(Key.Space))
						{
							mTextureDrawCentreX += Mouse.MousePosition.X - mMouse.PrevX;
							mTextureDrawCentreY += Mouse.MousePosition.Y - mMouse.PrevY;
						}
						else
						{
							
						}
					}
				break;
				
				case ButtonID.LoadTexture:
					done = false;
					if(mFileList == null)
					{
						
					}
					else
					{
						if(mFileList.Finished)
						{
							// Keeps the text before the first '.', trims one leading slash from a
							// "//" prefix and loads the .png of that name; e.g.
							// "Resources/Bitmaps/hero.bmp" becomes "Resources/Bitmaps/hero.png".
							string[] filetemp = mFileList.Result.Split(new char[1]{'.'});
							string filename = filetemp[0];
							if(filename.StartsWith("//")) filename = filename.Substring(1);
							filename += ".png";
							mSurface = new Surface(filename);
							mTexture = new GLSprite(mSurface);
							
							// The animation stores the texture name as well, so a save records it.
							mAnimation.LoadTexture(filename);

							mFileList = null;
							
							done = true;
						}
					}
				break;
				
				case ButtonID.LoadAnim:
					done = false;
					if(mFileList == null)
					{
						
					}
					else
					{
						if(mFileList.Finished)
						{
							mAnimation.Load(mFileList.Result);
							
							// A loaded animation with no texture name keeps the texture currently
							// shown.
							if(mAnimation.GetTextureName() != null)
							{
								string tempFileName = mAnimation.GetTextureName();
								mSurface = new Surface(tempFileName);
								mTexture = new GLSprite(mSurface);
								
								mAnimation.LoadTexture(mAnimation.GetTextureName());
							}
							mAnimFilenameString = mFileList.Result;
							
							mFileList = null;
							
							done = true;
						}
					}
				break;
				
				case ButtonID.SaveAnim:
					done = false;
					if(mTextEntry != null)
					{
						if(mTextEntry.Finished)
						{
							// The name typed by the user is appended to the animations folder
							// path.
							mAnimation.Save("Resources//Animations//" + mTextEntry.Result);
							mTextEntry = null;
							
							done = true;
						}
					}
				break;
				
				case ButtonID.SetDuration:
					done = false;
					if(mTextEntry != null)
					{
						if(mTextEntry.Finished)
						{
							// Text that is not an integer makes int.Parse throw.
							mAnimation.GetCurrentFrame().duration = int.Parse(mTextEntry.Result);
							mTextEntry = null;
							
							done = true;
						}
					}
				break;
			}
			
			if(done)
			{
				// Runs the button's release action before the mode is cleared; OnButtonDepressed
				// reads the mode it is passed.
				OnButtonDepressed(mEditMode, false);
				mButtonPressed[(int)button] = false;
				mEditMode = ButtonID.Select;
				if (mFileList != null)
					mFileList = null;
			}
		}
		
		/// <summary>
		/// Release actions run only if the cursor is still over that button's own bar slot, so
		/// releasing elsewhere cancels.
		/// </summary>
		private void OnButtonDepressed(ButtonID button, bool force)
		{
			bool doAction = false;
			// IsMouseOverButton is only reached when Y<32, so its range check applies only to bar
			// hovers.
			if(Mouse.MousePosition.Y < 32 && IsMouseOverButton(button))
			{
				doAction = true;
			}
			switch(button)
			{
				case ButtonID.LoadTexture:
				case ButtonID.LoadAnim:
				case ButtonID.SaveAnim:
				case ButtonID.CreateUVBox:
				case ButtonID.CreateHandle:
				case ButtonID.CreateUtilityBox:
				case ButtonID.CreateMovement:
				case ButtonID.SetDuration:
				break;
				
				// The new frame is appended and made current.
				case ButtonID.AddFrame:
					if(doAction)
					{
						Frame newFrame = new Frame();
						mAnimation.AddFrame(newFrame);
						mAnimation.CurrentFrame = mAnimation.GetNumFrames() - 1;
					}
				break;
				
				case ButtonID.CopyToEnd:
					if(doAction)
					{
						Frame newFrame = new Frame();
						// The source frame is captured before the append, because the append makes
						// the new frame current.
						Frame currentFrame = mAnimation.GetCurrentFrame();
						mAnimation.AddFrame(newFrame);
						mAnimation.CurrentFrame = mAnimation.GetNumFrames() - 1;
						mAnimation.GetCurrentFrame().CopyFrom(currentFrame);
					}
				break;
				
				case ButtonID.CopyToNext:
					if(doAction)
					{
						Frame newFrame = new Frame();
						Frame currentFrame = mAnimation.GetCurrentFrame();
						mAnimation.InsertFrameBefore(mAnimation.CurrentFrame + 1, newFrame);
						mAnimation.GetCurrentFrame().CopyFrom(currentFrame);
					}
				break;
				
				case ButtonID.MoveUp:
					if(doAction)
					{
						Frame newFrame = new Frame();
						int thisFrame = mAnimation.CurrentFrame;
						Frame currentFrame = mAnimation.GetCurrentFrame();
						// A copy is placed two slots ahead and the original is deleted at its old
						// index, so the frame's content moves one step later.
						mAnimation.InsertFrameBefore(mAnimation.CurrentFrame + 2, newFrame);
						mAnimation.GetCurrentFrame().CopyFrom(currentFrame);
						mAnimation.DeleteFrame(thisFrame);
					}
				break;
				
				case ButtonID.MoveDown:
					if(doAction)
					{
						Frame newFrame = new Frame();
						int thisFrame = mAnimation.CurrentFrame;
						Frame currentFrame = mAnimation.GetCurrentFrame();
						mAnimation.InsertFrameBefore(mAnimation.CurrentFrame - 1, newFrame);
						mAnimation.GetCurrentFrame().CopyFrom(currentFrame);
						// The copy goes in ahead of the original, so the original has moved to
						// thisFrame + 1 and is deleted there.
						mAnimation.DeleteFrame(thisFrame + 1);
					}
				break;
				
				case ButtonID.DeleteThisFrame:
					if(doAction)
					{
						mAnimation.DeleteFrame(mAnimation.CurrentFrame);
						// Deleting the last frame adds a blank one back, keeping at least one
						// frame for GetCurrentFrame.
						if(mAnimation.GetNumFrames() == 0)
						{
							mAnimation.AddFrame(new Frame());
						}
					}
				break;
			}
		}
		
		private void DrawBlankButton(int x, int y, bool pushed, Color color)
		{
			Rectangle src = new Rectangle(0, (pushed?32:0), 32, 32);
			Rectangle dest = new Rectangle(x, y, 32, 32);
			mButtons.Draw(src, dest, color);
		}
		
		/// <summary>
		/// Background and icon share one dest; e.g. index 3 pushed draws the icon from (128,32).
		/// </summary>
		private void DrawButton(int index, bool pushed)
		{
			int srcy = (pushed?32:0);
			
			Rectangle src = new Rectangle(0, srcy, 32, 32);
			Rectangle dest = new Rectangle(index*32, 0, 32, 32);
			mButtons.Draw(src, dest, Color.White);
			
			src = new Rectangle((index+1)*32, srcy, 32, 32);
			mButtons.Draw(src, dest, Color.White);
		}
		
		/// <summary>
		/// Clamps to slot 0 or 31 when the cursor is off the bar horizontally.
		/// </summary>
		private int GetMouseOverButtonIndex()
		{
			if (Mouse.MousePosition.X < 0) return 0;
			else if (Mouse.MousePosition.X >= 1024) return 31;
			else return Mouse.MousePosition.X / 32;
		}
		
		private bool IsMouseOverButton(ButtonID button)
		{
			return IsMouseOverButton((int)button);
		}
		
		private bool IsMouseOverButton(int buttonIndex)
		{
			// Select (-1) and indices past the loaded tooltip count throw.
			if(buttonIndex < 0 || buttonIndex >= mNumButtons) throw new Exception("provide a valid button index");
			if(buttonIndex >= 32) throw new Exception("more than 32 buttons unsupported at this time");
			
			return Mouse.MousePosition.X / 32 == buttonIndex && Mouse.MousePosition.Y < 32;
		}
		
		/// <summary>
		/// 400 lines each way, mZoom pixels apart, covering ±200 units around (x,y); alpha goes
		/// 16/32/48 at zoom 1 and 64/128/192 at zoom 3 and up, so a byte never overflows.
		/// </summary>
		private void DrawGrid(int x, int y)
		{
			byte gridAlpha = 0;
			byte gridSubLineAlpha = 64;
			if(mZoom == 1) gridSubLineAlpha = 16;
			if(mZoom == 2) gridSubLineAlpha = 32;
			for(int i=0;i<400;i++)
			{
				gridAlpha = gridSubLineAlpha;
				if(i%8 == 0) gridAlpha += gridSubLineAlpha;
				if(i%16 == 0) gridAlpha += gridSubLineAlpha;
				
				VectorRenderer.DrawLine(
					x - 200 * mZoom + i * mZoom,
					y - 200 * mZoom,
					x - 200 * mZoom + i * mZoom,
					y + 200 * mZoom,
					Color.FromArgb(gridAlpha, 128, 128, 0));
			}
			for(int i=0;i<400;i++)
			{
				gridAlpha = gridSubLineAlpha;
				if(i%8 == 0) gridAlpha += gridSubLineAlpha;
				if(i%16 == 0) gridAlpha += gridSubLineAlpha;
				
				VectorRenderer.DrawLine(
					x - 200 * mZoom,
					y - 200 * mZoom + i * mZoom,
					x + 200 * mZoom,
					y - 200 * mZoom + i * mZoom,
					Color.FromArgb(gridAlpha, 128, 128, 0));
			}
			
			// Yellow axes mark the handle origin across the whole screen.
			VectorRenderer.DrawLine(x, 0, x, 600, Color.Yellow);
			VectorRenderer.DrawLine(0, y, 800, y, Color.Yellow);
		}
		
		private void DrawCurrentFrame(int x, int y)
		{
			if(mTexture != null)
			{
				Frame frame = mAnimation.GetCurrentFrame();
				
				// The handle is the offset from the origin to the frame's bottom-left corner; e.g.
				// handle (-8,0), frame 16x24, zoom 2, origin (400,300) gives (384,252,32,48).
				Rectangle r = new Rectangle(x + frame.handle.X * mZoom, y + frame.handle.Y * mZoom - frame.frame.Height * mZoom, frame.frame.Width * mZoom, frame.frame.Height * mZoom);
				mTexture.Draw(frame.frame, r, Color.White);
			}
		}
		
		private void DrawCurrentFrameUtilityBoxes(int x, int y)
		{
			if(mTexture == null) return;
			int thingsToDraw = Frame.numUtilityRects;
			Frame f = mAnimation.GetCurrentFrame();
			
			Color currentDrawColor;
			byte alpha = 255;
			// Boxes are more see-through at low zoom.
			if(mZoom == 1) alpha = 128;
			if(mZoom == 2) alpha = 192;
			
			for(int i=0;i<thingsToDraw;i++)
			{
				switch(i)
				{
				case 0: currentDrawColor = Color.FromArgb(alpha, 255, 0, 0); break;
				case 1: currentDrawColor = Color.FromArgb(alpha, 0, 255, 0); break;
				case 2: currentDrawColor = Color.FromArgb(alpha, 0, 0, 255); break;
				case 3: currentDrawColor = Color.FromArgb(alpha, 255, 0, 255); break;
				default: currentDrawColor = Color.FromArgb(alpha, 255, 0, 0); break;
				}
				
				Rectangle r = f.rects[i];
				// A rect with zero width and height counts as unset and is not drawn.
				if(r.Width > 0 || r.Height > 0)
				{
					Rectangle t = new Rectangle(x + r.X * mZoom, y + r.Y * mZoom, r.Width * mZoom, r.Height * mZoom);
					mDragBox.Draw(t, new Core.ColorF(currentDrawColor));
				}
			}
		}
		
		/// <summary>
		/// Returns true when space is held, after panning the handle origin by the mouse delta.
		/// </summary>
		private bool CheckDragGrid()
		{
			if(mKeys.KeyHeld(Key.Space))
			{
				mHandleDrawCentreX += Mouse.MousePosition.X - mMouse.PrevX;
				if(mHandleDrawCentreX < 0)
					mHandleDrawCentreX = 0;
				if(mHandleDrawCentreX >= 800)
					mHandleDrawCentreX = 799;
				
				mHandleDrawCentreY += Mouse.MousePosition.Y - mMouse.PrevY;
				if(mHandleDrawCentreY < 0)
					mHandleDrawCentreY = 0;
				if(mHandleDrawCentreY >= 600)
					mHandleDrawCentreY = 599;
				
				return true;
			}
			else
			return false;
		}
		
		/// <summary>
		/// Line from start to end, a square 2*mZoom wide at the start, and two barbs at the end.
		/// </summary>
		void DrawMovementArrow(int x, int y, int x2, int y2)
		{
			VectorRenderer.DrawLine(x,y,x2,y2, Color.FromArgb(180, 128, 200, 255));
			
			int width = mZoom*2;
			VectorRenderer.DrawRect(new Rectangle(x - width/2,
			                                      y - width/2, width, width),
			                        Color.FromArgb(180, 128, 200, 255));
			
			double dx = x2 - x;
			double dy = y2 - y;
			
			//don't draw arrow if the move is zero
			if(dx == 0 && dy == 0)
				return;
			
			double d = 0;
			// Atan2(dx, dy) takes x first, so Sin(d) follows dx and Cos(d) follows dy in the barb
			// maths below.
			if(dy != 0)
				d = Math.Atan2(dx, dy);
			else if(dx < 0)
			{
				d = -Math.PI/2d;
			}
			else
			{
				d = Math.PI/2d;
			}
			
			{
				// Turning the heading by 0.85π, about 153 degrees, makes each barb point back
				// toward the start; the barbs are 2*mZoom long.
				double d2 = d + Math.PI * 0.85;
				double a = Math.Sin(d2);
				double b = Math.Cos(d2);
			
				VectorRenderer.DrawLine(x2,y2,
				                        x2 + (int)(a*width),
				                        y2 + (int)(b*width),
				                        Color.FromArgb(180, 128, 200, 255));
			}
			
			{
				double d2 = d - Math.PI * 0.85;
				double a = Math.Sin(d2);
				double b = Math.Cos(d2);
				
				VectorRenderer.DrawLine(x2,y2,
				                        x2 + (int)(a*width),
				                        y2 + (int)(b*width),
				                        Color.FromArgb(180, 128, 200, 255));
			}
		}
		
	}
}
