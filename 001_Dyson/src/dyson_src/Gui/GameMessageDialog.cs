/*
 * Shows the game's variable tree (Game.Vada) as a row of columns you can click through, edit leaf
 * values in place, and save or load that tree as a variable or level file. mRoute is the shared
 * state. Its first entry is a placeholder for the root, and each later entry names the child
 * picked in the column before it. HandleInput, Update and Draw each walk mRoute with the same
 * layout arithmetic, so hit-testing, the position of the text entry and the drawn boxes line up.
 * ReceiveMessage handles the four buttons, the file dialog's choice, and the overwrite question
 * that can come between them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Jalromex.Core;
using Jalromex.Input;
using Jalromex.Maths;
using Jalromex.UI;

namespace Dyson
{
	/// <summary>
	/// Message for the overwrite OK button; it is also sent directly when the target file does not
	/// exist yet.
	/// </summary>
	public class VarDirWindowSaveArgs : UiEventArgs
	{
		public string Filename;
		
		public VarDirWindowSaveArgs(string filename)
		{
			Filename = filename;
		}
	}
	
	class NewVarDirWindow : Jalromex.UI.Window
	{
		/// <summary>
		/// Not null while the "FILE EXISTS; OVERWRITE?" window is open; HandleInput blocks this
		/// window's input until it goes.
		/// </summary>
		Window mConfirmWindow;
		/// <summary>
		/// Save path with its extension added; it is kept between the file choice and the confirmed
		/// save, then cleared.
		/// </summary>
		string mTargetFilename;
		ScrollBarY mScrollY;
		ScrollBarX mScrollX;
		TextEntryWidget mTextEntry;
		/// <summary>
		/// 0 writes a variable file (.xml) and 1 writes a level file (.level); ReceiveMessage reads
		/// it when it saves.
		/// </summary>
		int mSaveType;
		/// <summary>
		/// Tells a FileDialogSelect whether the chosen file is a save target or a file to load.
		/// </summary>
		bool mSaving;
		public NewVarDirWindow(UI ui, Widget parent, Rectangle pos) :
		base(ui, parent, pos)
		{
			Resizeable = true;
			Title = "VAR DIR - HIDE/SHOW WITH F2";
			HasCloseButton = false;
			int bi = 0;
			AddButton("SAVE", bi++);
			AddButton("LOAD", bi++);
			AddButton("SAVE LEVEL", bi++);
			AddButton("LOAD LEVEL", bi++);
			// Both scrollbars are 16 px thick, and each is offset by 16 from the other's edge so
			// they do not overlap in the corner.
			mScrollY = new ScrollBarY(Manager, Pane, new Rectangle(0, 0, 0, 0));
			mScrollY.AnchorH = AnchorH.Right;
			mScrollY.AnchorV = AnchorV.Fill;
			mScrollY.AnchorOffsetBottom = 16;
			mScrollY.Width = 16;
			Pane.AddWidget(mScrollY);
			
			mScrollX = new ScrollBarX(Manager, Pane, new Rectangle(0, 0, 0, 0));
			mScrollX.AnchorH = AnchorH.Fill;
			mScrollX.AnchorV = AnchorV.Bottom;
			mScrollX.AnchorOffsetRight = 16;
			mScrollX.Height = 16;
			Pane.AddWidget(mScrollX);
			mScrollX.DataWidth = Width;
			mScrollY.DataHeight = Height;
			
			// The root placeholder is never used to index the tree, because every walk starts at
			// Game.Vada and skips index 0.
			mRoute.Add("Root");
			List<int> chars = new List<int>();
			chars.Add('0');
			chars.Add('1');
			chars.Add('2');
			chars.Add('3');
			chars.Add('4');
			chars.Add('5');
			chars.Add('6');
			chars.Add('7');
			chars.Add('8');
			chars.Add('9');
			chars.Add('.');
			chars.Add('-');
			// The entry starts with numeric characters and stays hidden until a leaf value is
			// clicked; HandleInput swaps its allowed characters by value type.
			mTextEntry = new TextEntryWidget(ui, Pane, new Rectangle(0, 0, 100, 25), chars);
			mTextEntry.TextColour = new ColorF(0, 0, 0, 1);
			mTextEntry.Hide();
		}
		
		Button AddButton(string text, int i)
		{
			//weird calculation to get Save, Load, SaveLevel, LoadLevel
			//	in equally-spaced positions, momentarily
			int width = 60;
			Button saveButton = new Button(Manager, this, new Rectangle(0, 0, width, 20));
			saveButton.Text = text;
			saveButton.AnchorH = AnchorH.Right;
			saveButton.AnchorV = AnchorV.Top;
			saveButton.AnchorOffsetTop = 5;
			// Buttons are anchored right, 60 px apart: index 0 (SAVE) sits 7 px from the right
			// edge and index 3 (LOAD LEVEL) sits 187 px from it.
			saveButton.AnchorOffsetRight = (uint)(7 + width * i);
			// ReceiveMessage treats Result 0 to 3 as SAVE, LOAD, SAVE LEVEL and LOAD LEVEL, the
			// same order as the indices passed here.
			saveButton.OnPressedMessage = new VarDirWindowArgs(i).WithDestinationWidget(this);
			AddWidget(saveButton);
			return saveButton;
		}
		
		int mColumnWidth = 140;
		int mRowHeight = 32;
		List<string> mRoute = new List<string>();
		int mHighlightDepth = -1;
		int mHighlightIndex = -1;
		
		public override void Update()
		{
			// Each route entry takes one 140 px column, so a route of 4 needs 560 px before
			// horizontal scrolling is needed.
			mScrollX.DataWidth = Math.Max(Pane.Width, mRoute.Count * mColumnWidth);
			VarDir cur = Game.Vada;
			int y = 0;
			int maxheight = cur.Count * mRowHeight;
			int maxheightWithText = maxheight;
			
			Vector2i pos = new Vector2i(16 - mScrollX.StartX, 16 - mScrollY.StartY);
			//for each item in route
			for(int i = 0; i < mRoute.Count; i++)
			{
				if(i > 0)
					cur = cur[mRoute[i]];
				//max height between all columns
				int calcheight = (y + cur.Count) * mRowHeight;
				maxheightWithText = Math.Max(maxheightWithText, calcheight);
				
				//get dirnames in cur
				List<string> dirnames = cur.GetDirNames();
				for(int j = 0; j < dirnames.Count; j++)
				{
					float x2 = pos.X + 0;
					float y2 = pos.Y + mRowHeight * j;
					
					if(
						i + 1 < mRoute.Count &&
						mRoute[i + 1] == dirnames[j]
					)
					{
						// The total row offset builds up across columns, so each next column
						// starts level with the row selected in the column before it.
						y += j;
						// Folders (type None) have no text entry, so only a selected leaf moves
						// the entry beside its row.
						if(cur[dirnames[j]].Type == VarValType.None)
							continue;
							
						mTextEntry.LocalPosition = new Vector2i(
							(int)(x2 + mColumnWidth),
							(int)y2);
						
						// When editing finishes, the typed text is written to the leaf. Its name
						// is then dropped from the route, which also makes the outer loop stop one
						// column sooner.
						if(!mTextEntry.Hidden && mTextEntry.Finished)
						{
							cur[dirnames[j]].AutoSet(mTextEntry.Text);
							
							//no next child to be drawn, remove this thing
							mRoute.RemoveAt(mRoute.Count - 1);
							mTextEntry.Hide();
						}
					}
				}
				
				pos.X += mColumnWidth;
				//position needs to increment IF y>0
				pos.Y = 16 - mScrollY.StartY + y * mRowHeight;
			}
			// The extra 120 px lets the deepest column scroll a little past its last row.
			mScrollY.DataHeight = Math.Max(Pane.Height, maxheightWithText + 120);
			base.Update();
		}
		
		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			if(mConfirmWindow != null)
			{
				if(Manager.ContainsWindow(mConfirmWindow.Name))
					return false;
				// CANCEL or the close box took the question away: nothing is saved
				mConfirmWindow = null;
				mTargetFilename = null;
			}
			bool used = false;
			
			// Input outside the pane goes to the base window first (buttons, title bar, resizing).
			// Pane input goes to the base only after the columns have had their chance.
			if(!Pane.WorldRect.Contains(mouse.Position.X, mouse.Position.Y))
				used = base.HandleInput(keys, mouse);
			
			if(!used)
			{
				if(mTextEntry.Contains(mouse.Position) && mouse.LButtonJustPressed)
				{
					Manager.FocusWidget = mTextEntry;
				}
				if(mouse.RButtonJustPressed)
				{
					if(mRoute.Count > 1)
					{
						//remove last item in mRoute
						mRoute.RemoveAt(mRoute.Count - 1);
						mTextEntry.Hide();
					}
				}
				// Hover is worked out again on every call; a depth of -1 means no row is hovered,
				// and Draw compares against i + 1.
				mHighlightIndex = -1;
				mHighlightDepth = -1;
				Vector2i pos = new Vector2i(16 - mScrollX.StartX, 16 - mScrollY.StartY);
				VarDir dir = Game.Vada;
				
				for(int i = 0; i < mRoute.Count; i++)
				{
					if(i > 0)
						dir = dir[mRoute[i]];
					List<string> dirnames = dir.GetDirNames();
					int nextrepeat = 0;
					for(int j = 0; j < dirnames.Count; j++)
					{
						// Same geometry as Draw, in world coordinates: column i starts at i × 140
						// px, and row j is 32 px below the column's start.
						float x = WorldPosition.X + Pane.X + pos.X;
						float y = WorldPosition.Y + Pane.Y + pos.Y + mRowHeight * j;
						RectangleF r = new RectangleF(
							x, y,
							mColumnWidth, mRowHeight);
						
						if(r.Contains(mouse.X, mouse.Y))
						{
							mHighlightIndex = j;
							mHighlightDepth = i + 1;
							if(mouse.LButtonJustPressed)
							{
								// Clicking in column i throws away any deeper selection. For
								// example, with route Root/A/B/C, a click on X in column 1 gives
								// Root/A/X.
								if(mRoute.Count > i + 1)
									mRoute.RemoveRange(i + 1, mRoute.Count - (i + 1));
								mRoute.Add(dirnames[j]);
								
								// A leaf opens the text entry over the value column, filled with
								// the current value and at least one column wide.
								if(dir[dirnames[j]].Type != VarValType.None)
								{
									Manager.FocusWidget = mTextEntry;
									mTextEntry.Show();
									mTextEntry.Reset();
									mTextEntry.LocalPosition = new Vector2i(
										(int)(x + mColumnWidth),
										(int)y);
									mTextEntry.Height = mRowHeight;
									string text = dir[dirnames[j]].String;
									mTextEntry.Text = text;
									mTextEntry.Width = Math.Max(mColumnWidth, Game.Font.GetStringWidth(mTextEntry.Text, 1));
									switch(dir[dirnames[j]].Type)
									{
									case VarValType.Int:
									case VarValType.Float:
									{
										List<int> chars = new List<int>();
										chars.Add('0');
										chars.Add('1');
										chars.Add('2');
										chars.Add('3');
										chars.Add('4');
										chars.Add('5');
										chars.Add('6');
										chars.Add('7');
										chars.Add('8');
										chars.Add('9');
										chars.Add('.');
										chars.Add('-');
										mTextEntry.SetValidChars(chars);
										break;
									}
									case VarValType.String:
									{
										List<int> chars = new List<int>();
										// String values accept letters, digits and the punctuation
										// listed here; numbers accept only digits, '.' and '-'.
										char[] a = "0123456789.ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_-[]{}.,()\"'!£$%^&*+=:;#<>?\\/".ToCharArray();
											for(int k = 0; k < a.Length; k++)
											{
												chars.Add(a[k]);
											}
										mTextEntry.SetValidChars(chars);
										break;
									}
									case VarValType.None:
										break;
									}
									
									//gotta re-add the text widget to bump it up to front of draw list
									Pane.RemoveWidget(mTextEntry);
									Pane.AddWidget(mTextEntry);
								}
								else
								{
									mTextEntry.Hide();
								}
								
								used = true;
							}
						}
						
						if(
							i + 1 < mRoute.Count && 
							mRoute[i + 1] == dirnames[j]
						)
						{
							// The selected row's index becomes the start offset of the next
							// column, the same as the y total in Update.
							nextrepeat = j;
						}
					}
					// For example, if row 3 is selected in column 0, column 1 starts 96 px lower.
					pos.X += mColumnWidth;
					//position needs to increment IF y>0
					pos.Y += nextrepeat * mRowHeight;
				}
				// A click that hit no row still reaches the pane's children, such as the
				// scrollbars and the text entry.
				if(!used)
				{
					if(Pane.WorldRect.Contains(mouse.Position.X, mouse.Position.Y))
						used = base.HandleInput(keys, mouse);
				}
			}
			
			return used;
		}
		
		public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
		{
			if(message is VarDirWindowArgs)
			{
				VarDirWindowArgs m = (VarDirWindowArgs)message;
				if(m.Result == 1)//load
				{
					FileDialog load = new FileDialog(
						Manager, null, this, new Rectangle(
														X + Width / 2 - 200, Y + Height / 2 - 200,
														400, 400));
					
					load.AlwaysOnTop = true;
					load.HasCloseButton = true;
					load.Moveable = true;
					load.Resizeable = true;
					load.TextSpacing = 6;
					load.FileMask = "*.xml";
					load.BasePath = Game.RootDocsDirectory;
					// Drops the last character of the documents directory before it is used as the
					// dialog's starting path.
					load.BasePath = load.BasePath.Remove(load.BasePath.Length - 1);
					
					load.Title = "OPEN VAR DIR";
					Manager.AddWindow(load);
					// Both load buttons end in Game.Vada.Load; only the file mask and the title
					// differ.
					mSaving = false;
				}
				else if(m.Result == 0)//save
				{
					FileDialog save = new FileDialog(
						Manager, null, this, new Rectangle(
														X + Width / 2 - 200, Y + Height / 2 - 200,
														400, 400));
					
					save.AlwaysOnTop = true;
					save.HasCloseButton = true;
					save.Moveable = true;
					save.Resizeable = true;
					save.TextSpacing = 6;
					save.FileMask = "*.xml";
					save.BasePath = Game.RootDocsDirectory;
					save.BasePath = save.BasePath.Remove(save.BasePath.Length - 1);
					
					save.Title = "SAVE VAR DIR";
					Manager.AddWindow(save);
					mSaveType = 0;
					mSaving = true;
				}
				else if(m.Result == 2)//save level
				{
					FileDialog save = new FileDialog(
						Manager, null, this, new Rectangle(
														X + Width / 2 - 200, Y + Height / 2 - 200,
														400, 400));
					
					save.AlwaysOnTop = true;
					save.HasCloseButton = true;
					save.Moveable = true;
					save.Resizeable = true;
					save.TextSpacing = 6;
					save.FileMask = "*.level";
					save.BasePath = Game.RootDocsDirectory;
					save.BasePath = save.BasePath.Remove(save.BasePath.Length - 1);
					
					save.Title = "SAVE LEVEL";
					Manager.AddWindow(save);
					mSaveType = 1;
					mSaving = true;
				}
				else if(m.Result == 3)//load level
				{
					FileDialog load = new FileDialog(
						Manager, null, this, new Rectangle(
														X + Width / 2 - 200, Y + Height / 2 - 200,
														400, 400));
					
					load.AlwaysOnTop = true;
					load.HasCloseButton = true;
					load.Moveable = true;
					load.Resizeable = true;
					load.TextSpacing = 6;
					load.FileMask = "*.level";
					load.BasePath = Game.RootDocsDirectory;
					load.BasePath = load.BasePath.Remove(load.BasePath.Length - 1);
					
					load.Title = "LOAD LEVEL";
					Manager.AddWindow(load);
					mSaving = false;
				}
			}
			if(message is VarDirWindowSaveArgs)
			{
				VarDirWindowSaveArgs m = (VarDirWindowSaveArgs)message;
				// Runs after OK on the overwrite question, or directly when no file was in the
				// way. The confirm window may already be null, and the save goes to
				// mTargetFilename, not to the message's Filename.
				Manager.RemoveWindow(mConfirmWindow);
				mConfirmWindow = null;
				try
				{
					if(mSaveType == 0)//var
					{
						Game.Vada.Save(mTargetFilename);
					}
					else//level
					{
						// Level saves also pass Globals.G.Dir to the save.
						Game.Vada.Save(Globals.G.Dir, mTargetFilename);
					}
				}
				catch(Exception exception)
				{
					Window errorWindow = new Window(Manager, null, new Rectangle(Manager.Rect.Width / 2 - 200, Manager.Rect.Height / 2 - 200, 400, 400));
					errorWindow.Title = "ERROR";
					errorWindow.HasCloseButton = true;
					Manager.AddWindow(errorWindow);
					TextWidget errorText = new TextWidget(Manager, errorWindow.Pane, new Rectangle(0, 0, 0, 0));
					errorText.AnchorH = AnchorH.Fill;
					errorText.AnchorV = AnchorV.Fill;
					errorText.AddString("An error occurred:");
					// Every message down the inner-exception chain gets its own line, so wrapped
					// errors show their cause.
					while(exception != null)
					{
						errorText.AddString(exception.Message);
						exception = exception.InnerException;
					}
					errorWindow.Pane.AddWidget(errorText);
				}
				// Cleared even if the save fails, so the next file choice starts over.
				mTargetFilename = null;
			}
			if(message is FileDialogSelect)
			{
				FileDialogSelect m = (FileDialogSelect)message;
				if(mSaving)
				{
					// An existing target is kept, so a second selection while the question is open
					// does not replace the name being confirmed.
					if(mTargetFilename == null)
						mTargetFilename = m.Filename;
					string extension = mSaveType == 0 ? ".xml" : ".level";
					// The check ignores case: "slot.XML" is kept as it is, and "slot" becomes
					// "slot.xml".
					if(!mTargetFilename.EndsWith(extension, StringComparison.OrdinalIgnoreCase))
						mTargetFilename += extension;
					// The test uses the name with its extension added, so choosing "slot" still
					// detects an existing "slot.xml".
					if(mConfirmWindow == null &&
					System.IO.File.Exists(mTargetFilename))
					{
						Window confirmWindow = new Window(
							Manager, this, new Rectangle(
							Game.Instance.ScreenWidth / 2 - 100,
							Game.Instance.ScreenHeight / 2 - 100,
							200, 100));
						confirmWindow.AlwaysOnTop = true;
						// HandleInput finds this window by the name "confirm" to notice when
						// CANCEL or the close box has removed it.
						confirmWindow.Name = "confirm";
						confirmWindow.Title = "FILE EXISTS; OVERWRITE?";
						
						Button okButton = new Button(Manager, Pane, new Rectangle(0, 0, 90, 50));
						okButton.Text = "OK";
						okButton.AnchorH = AnchorH.Left;
						okButton.AnchorV = AnchorV.Centre;
						okButton.OnReleasedMessage = new VarDirWindowSaveArgs(m.Filename).WithDestinationWidget(this);
						confirmWindow.Pane.AddWidget(okButton);
						
						Button cancelButton = new Button(Manager, Pane, new Rectangle(0, 0, 90, 50));
						cancelButton.Text = "CANCEL";
						cancelButton.AnchorH = AnchorH.Right;
						cancelButton.AnchorV = AnchorV.Centre;
						// CANCEL only closes the question; HandleInput then clears
						// mTargetFilename.
						cancelButton.OnReleasedMessage = new CloseEventArgs();
						confirmWindow.Pane.AddWidget(cancelButton);
						
						Manager.AddWindow(confirmWindow);
						mConfirmWindow = confirmWindow;
					}
					else
					{
						// No conflict, so it saves at once through the same path as the OK button;
						// this inner call also passes the message on to the base.
						ReceiveMessage(this, new VarDirWindowSaveArgs(m.Filename).WithDestinationWidget(this));
					}
				}
				else
				{
					try
					{
						Game.Vada.Load(m.Filename);
					}
					catch(Exception exception)
					{
						Window errorWindow = new Window(Manager, null, new Rectangle(Manager.Rect.Width / 2 - 100, Manager.Rect.Height / 2 - 100, 200, 200));
						errorWindow.Title = "ERROR";
						errorWindow.HasCloseButton = true;
						Manager.AddWindow(errorWindow);
						TextWidget errorText = new TextWidget(Manager, errorWindow.Pane, new Rectangle(0, 0, 0, 0));
						errorText.WordWrap = true;
						errorText.TextColour = new ColorF(1, 0, 0, 1);
						errorText.AnchorH = AnchorH.Fill;
						errorText.AnchorV = AnchorV.Fill;
						errorText.AddString("An error occurred:");
						while(exception != null)
						{
							errorText.AddString(exception.Message);
							exception = exception.InnerException;
						}
						errorWindow.Pane.AddWidget(errorText);
					}
				}
			}
			return base.ReceiveMessage(SourceWidget, message);
		}
		
		public override void Draw()
		{
			base.Draw();
			// The clip leaves out the 16 px scrollbar strips, so scrolled boxes do not draw over
			// them.
			StartMask(new Rectangle(
				Pane.WorldPosition.X,
				Pane.WorldPosition.Y,
				Pane.Width - 16,
				Pane.Height - 16
			));
			//draw text
			Vector2i pos = new Vector2i(16 - mScrollX.StartX, 16 - mScrollY.StartY);
			VarDir dir = Game.Vada;
			
			for(int i = 0; i < mRoute.Count; i++)
			{
				if(i > 0)
					dir = dir[mRoute[i]];
				List<string> dirnames = dir.GetDirNames();
				int nextrepeat = 0;
				for(int j = 0; j < dirnames.Count; j++)
				{
					float x2 = WorldPosition.X + Pane.X + pos.X;
					float y2 = WorldPosition.Y + Pane.Y + pos.Y + mRowHeight * j;
					// Base alpha 0.25, plus 0.25 when hovered and 0.5 when on the route, so a
					// hovered selected row is fully opaque.
					float alpha = 0.25f;
					bool isSolid = false;
					if(mHighlightDepth == i + 1 && mHighlightIndex == j)
						alpha = alpha + 0.25f;
					if(
						i + 1 < mRoute.Count && 
						mRoute[i + 1] == dirnames[j]
					)
					{
						nextrepeat = j;
						alpha = alpha + 0.5f;
						isSolid = true;
					}
					
					Game.DrawBox(Game.TextureIndex.UIButton,
					8,
					new RectangleF(x2 + 8, y2 + 8, mColumnWidth - 16, mRowHeight - 16),
					new ColorF(1f, 1f, 1f, alpha));
					Game.Font.BatchString(dirnames[j], new Vector3f(x2 + 10, y2 + 10, 0), new ColorF(1, 1, 1, 1));
					
					// The value column goes beside the deepest folder column. When the text entry
					// is open, the last route entry is the leaf being edited, so the depth moves
					// one column back.
					int depth = (mRoute.Count - 1);
					if(!mTextEntry.Hidden)
						depth--;
					// The selected row is skipped so that the open text entry is not drawn over
					// its own value.
					if(i == depth && !isSolid && dir[dirnames[j]].Type != VarValType.None)
					{
						string text = dir[dirnames[j]].String;
						
						//draw answer column
						int w = Math.Max(mColumnWidth, Game.Font.GetStringWidth(text, 1));
						
						Game.DrawBox(Game.TextureIndex.UIButton,
						8,
						new RectangleF(x2 + mColumnWidth + 8, y2 + 8, w - 16, mRowHeight - 16),
						new ColorF(1f, 1f, 1f, alpha));
						Game.Font.BatchString(text, new Vector3f(x2 + mColumnWidth + 10, y2 + 10, 0), new ColorF(1, 1, 1, 1));
					}
				}
				pos.X += mColumnWidth;
				//position needs to increment IF y>0
				pos.Y += nextrepeat * mRowHeight;
			}
			// Queued strings are flushed before the mask ends, so they are clipped like the boxes.
			Jalromex.Drawing.Batcher.Instance.Flush();
			EndMask();
		}
	}
	
	/// <summary>
	/// Holds no state or behaviour; its constructor does nothing.
	/// </summary>
	class GameMessageDialog
	{
		public GameMessageDialog()
		{
		}
	}
}
