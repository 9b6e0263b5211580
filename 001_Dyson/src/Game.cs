/*
 * Shows the global variable directory `Game.Vada` as side-by-side columns, where each column lists
 * the children of the entry picked in the column to its left. Typed leaves can be edited in place,
 * and the directory can be saved or loaded as XML or as a level file. `mRoute` is the state shared
 * by the window's parts: `Update`, `HandleInput` and `Draw` each walk it from the root in the same
 * way, so their column and row arithmetic must stay in step. Clicking a typed leaf opens
 * `mTextEntry` beside it, and `Update` later writes the finished text back and pops that leaf.
 * Saving runs through `ReceiveMessage`: a file dialog supplies the name, and an overwrite prompt
 * can resend the same `FileSave` message before the write happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Drawing;

using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.UI;
using Jalromex.Input;
using Jalromex.Drawing.Fonts;
using Jalromex.Drawing.ModelLoaders.MD2;
using Jalromex.Drawing.Particles;
using Jalromex.Core.Dispatches;
using Jalromex.ObjectModel;
using Jalromex.Collide;
using Jalromex.Audio;

namespace ProcGenGame
{
	class NewVarDirWindow : Window
	{
		/// <summary>
		/// Pixel size of one column and one row, used for layout by all three route walks and for
		/// hit testing.
		/// </summary>
		int mColumnWidth = 140;
		int mRowHeight = 32;

		/// <summary>
		/// Element 0 is a placeholder that is never used as a key, because the walks index
		/// `mRoute[i]` only for i &gt; 0. Element i+1 is the name chosen in column i, so `Count` is
		/// the number of columns shown.
		/// </summary>
		List<string> mRoute = new List<string>();
		/// <summary>
		/// Hovered entry as column index + 1 and row index, or -1 for none; `HandleInput` clears
		/// these on every pass and `Draw` reads them.
		/// </summary>
		int mHighlightDepth = -1;
		int mHighlightIndex = -1;

		/// <summary>
		/// Non-null while the overwrite prompt is open; `HandleInput` then consumes nothing.
		/// </summary>
		Window mConfirmWindow;
		/// <summary>
		/// Set by the first `FileSave` message and kept until the save runs or is cancelled,
		/// because the prompt's OK button resends `FileSave` with this window, not a path, as its
		/// data.
		/// </summary>
		string mTargetFilename=null;
		ScrollBarY mScrollY;
		ScrollBarX mScrollX;

		TextEntryWidget mTextEntry;

		/// <summary>
		/// 0 writes `.xml` via `Vada.Save(path)` and 1 writes `.level` via
		/// `Vada.Save(Globals.G.Dir, path)`; it is set when a save dialog is opened.
		/// </summary>
		int mSaveType = 0;

		public NewVarDirWindow(UI ui,Widget parent,Rectangle rect):base(ui,parent,rect)
		{
			Resizeable = true;
			Title = "VAR DIR - HIDE/SHOW WITH F2";
			HasCloseButton = false;

			int iy=0;
			AddButton("SAVE",iy++);
			AddButton("LOAD",iy++);
			AddButton("SAVE LEVEL",iy++);
			AddButton("LOAD LEVEL",iy++);

			mScrollY = new ScrollBarY (Manager,Pane,new Rectangle(0,0,0,0));
			mScrollY.AnchorH = AnchorH.Right;
			mScrollY.AnchorV = AnchorV.Both;
			mScrollY.AnchorOffsetBottom = 16;
			mScrollY.Width = 16;
			Pane.AddWidget(mScrollY);

			mScrollX = new ScrollBarX (Manager,Pane,new Rectangle(0,0,0,0));
			mScrollX.AnchorH = AnchorH.Left;
			mScrollX.AnchorV = AnchorV.Bottom;
			mScrollX.AnchorOffsetRight = 16;
			mScrollX.Height = 16;
			Pane.AddWidget (mScrollX);
		
			mScrollX.DataWidth = Width;
			mScrollY.DataHeight = Height;

			mRoute.Add ("Root");

			// Starts as a numeric-only character set; `HandleInput` replaces it for each selected
			// leaf.
			List<int> validChars = new List<int> ();

			Char[] cs = "0123456789.-".ToCharArray ();
			for (int i = 0; i < cs.Length; i++)
				validChars.Add (cs [i]);
			
			mTextEntry = new TextEntryWidget (ui, Pane, new Rectangle (0, 0, 100, 25), validChars);
			mTextEntry.TextColour = new ColorF (0, 0, 0, 1);
			mTextEntry.Hide ();
		}


		/// <summary>
		/// Buttons are stacked leftward from the top-right corner at offset 7 + 100·i (i = 2 gives
		/// 207). Their `Data[0]` is i, which `ReceiveMessage` switches on, so the order of calls
		/// fixes which action each button runs.
		/// </summary>
		Button AddButton(string text,int i)
		{
			int w = 100;

			Button b = new Button (Manager, this, new Rectangle (0, 0, w, 20));
			b.Text = text;
			b.AnchorH = AnchorH.Right;
			b.AnchorV = AnchorV.Top;
			b.AnchorOffsetTop = 5;
			b.AnchorOffsetRight = (uint)(7 + w * i);

			b.OnPressedMessage = new Message ();
			b.OnPressedMessage.Type = MessageType.Button_Pressed;
			b.OnPressedMessage.Data [0] = i;

			AddWidget (b);
			return b;
		} 

		public override void Update ()
		{
			// Content is as wide as the columns shown: a route of 3 gives 3 × 140 = 420 px, never
			// less than the pane.
			mScrollX.DataWidth = Math.Max (Pane.Width, mRoute.Count * mColumnWidth);

			VarDir vd = Game.Vada;
			int rowOffset=0;

			// Starts from the root column's height, and deeper columns can only raise it.
			int maxChildRows = vd.Count * mRowHeight;
			int maxRows = maxChildRows;

			Vector2i o = new Vector2i (16 - mScrollX.StartX, 16 - mScrollY.StartY);

			for (int i = 0; i < mRoute.Count; i++) {
				if (i > 0) {
					vd = vd [mRoute [i]];
				}

				// A column is drawn starting level with its parent's selected row, so its bottom
				// is (offset + count) rows. For example, offset 2 with 5 children gives 7 × 32 =
				// 224.
				maxChildRows = (rowOffset + vd.Count) * mRowHeight;
				maxRows = Math.Max (maxRows, maxChildRows);

				List<string> childNames = vd.GetDirNames ();
				for (int j = 0; j < childNames.Count; j++) {
					float x = o.X;
					float y = o.Y + mRowHeight * j;

					// Only the entry that continues the route adjusts the offset and the text
					// entry.
					if (i + 1 < mRoute.Count && mRoute [i + 1] == childNames [j]) {
						rowOffset += j;

						if (vd [childNames [j]].Type != VarValType.None) {
							// Keeps the open editor pinned beside its leaf while the view scrolls.
							mTextEntry.LocalPosition = new Vector2i ((int)(x + mColumnWidth), (int)y);

							if (!mTextEntry.Hidden && mTextEntry.Finished) {
								// The value parses the text for its own type. The leaf is then
								// popped from the route and the editor hidden; the outer loop
								// re-reads `Count`, so the shortened route is safe to iterate.
								vd [childNames [j]].AutoSet (mTextEntry.Text);

								mRoute.RemoveAt (mRoute.Count - 1);
								mTextEntry.Hide ();
							}
						}
					}
				}

				o.X += mColumnWidth;

				// Unlike the other walks, `rowOffset` here accumulates, so the next column's top
				// is set absolutely from the summed offset.
				o.Y = 16 - mScrollY.StartY + rowOffset * mRowHeight;
			}


			// Adds 15 × 8 = 120 px of slack below the tallest column.
			mScrollY.DataHeight = Math.Max (Pane.Height, maxRows + 15 * 8);

			base.Update ();
		}

		public override bool HandleInput (KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			// The prompt acts as modal: nothing here reacts while it is open.
			if (mConfirmWindow != null)
				return false;

			bool b = false;

			if(!Pane.WorldRect.Contains(mouse.Position.X,mouse.Position.Y))
				b = base.HandleInput (keys, mouse);

			if (!b) {
				if (mTextEntry.Contains (mouse.Position) && mouse.LButtonJustPressed)
					Manager.FocusWidget = mTextEntry;

				// Right-click backs out one level but never removes the root placeholder.
				if (mouse.RButtonJustPressed && mRoute.Count > 1) {
					mRoute.RemoveAt (mRoute.Count - 1);
					mTextEntry.Hide ();
				}

				mHighlightIndex = -1;
				mHighlightDepth = -1;
				

				Vector2i o = new Vector2i (16 - mScrollX.StartX,16 - mScrollY.StartY);
				VarDir vd = Game.Vada;

				for (int i = 0; i < mRoute.Count; i++) {
					if (i > 0) {
						vd = vd [mRoute [i]];
					}

					List<string> childnames = vd.GetDirNames ();
					int rowOffset = 0;

					for (int j = 0; j < childnames.Count; j++) {

						// Hit boxes are in world coordinates and must match the boxes computed in
						// `Draw`.
						float x = WorldPosition.X + Pane.X + o.X;
						float y = WorldPosition.Y + Pane.Y + o.Y + mRowHeight * j;

						RectangleF r = new RectangleF (x, y, mColumnWidth, mRowHeight);

						if (r.Contains (mouse.X, mouse.Y)) {
							mHighlightIndex = j;
							mHighlightDepth = i + 1;

							if (mouse.LButtonJustPressed) {
								// Clicking in column i drops everything deeper than it, so a click
								// in an earlier column collapses the open path before the new name
								// is appended.
								if (mRoute.Count > i + 1)
									mRoute.RemoveRange (i + 1, mRoute.Count - (i + 1));

								mRoute.Add(childnames [j]);
							
								// Typed leaves open the editor, focused, reset, filled with the
								// current value and at least one column wide; untyped entries are
								// directories and only hide it.
								if (vd [childnames [j]].Type != VarValType.None) {
									Manager.FocusWidget = mTextEntry;

									mTextEntry.Show ();
									mTextEntry.Reset ();

									mTextEntry.LocalPosition = new Vector2i ((int)(x + mColumnWidth), (int)y);
									mTextEntry.Height = mRowHeight;

									string s;

									s = vd [childnames [j]].String;
									mTextEntry.Text = s;

									mTextEntry.Width = Math.Max (mColumnWidth, Game.Font.GetStringWidth (mTextEntry.Text));

									// Numbers get digits, point and minus, and strings get a wider
									// printable set; other types keep whatever set was last
									// applied.
									switch (vd [childnames [j]].Type) {
										case VarValType.Int:
										case VarValType.Float:
											List<int> validChars = new List<int> ();

											Char[] cs = "0123456789.-".ToCharArray ();
											for (int k = 0; k < cs.Length; k++)
												validChars.Add (cs [k]);

											mTextEntry.SetValidChars (validChars);
											break;

										case VarValType.String:
											List<int> validChars2 = new List<int> ();

											Char[] cs2 = "0123456789.ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_-[]{}.,()\"'!£$%^&*+=:;#<>?\\/".ToCharArray ();
											for (int k = 0; k < cs2.Length; k++)
												validChars2.Add (cs2 [k]);

											mTextEntry.SetValidChars (validChars2);
											break;
										}

									Pane.RemoveWidget (mTextEntry);
									Pane.AddWidget (mTextEntry);

								} else {
									mTextEntry.Hide ();
								}

								b = true;
							}
						}

						// The next column starts at the selected row of this one.
						if (i + 1 < mRoute.Count && mRoute [i + 1] == childnames [j])
							rowOffset = j;
					}

					o.X += mColumnWidth;

					o.Y += rowOffset * mRowHeight;
				}


				if (!b) {
					if (Pane.WorldRect.Contains (mouse.Position.X, mouse.Position.Y))
						b = base.HandleInput (keys, mouse);
				}
			}

			return b;
		}

		public override bool ReceiveMessage (Widget SourceWidget, Message message)
		{
			if (message.Type == MessageType.Button_Pressed) {
				// 0 and 2 save XML and level files, 1 and 3 load them; the load cases leave
				// `mSaveType` unchanged.
				switch (message.Data[0]) {
					case 1:	//LOAD
						{
						FileDialog fd = new FileDialog (Manager, null, this, new Rectangle (X + Width / 2 - 200, Y + Height / 2 - 200, 400, 400));
						fd.AlwaysOnTop = true;
						fd.HasCloseButton = true;
						fd.Moveable = true;
						fd.Resizeable = true;
						fd.TextSpacing = 6;
						fd.Message = new Message ();
						fd.Message.DataObject = this;
						fd.Message.Type = MessageType.FileLoad;
						fd.FileMask = "*.xml";
						fd.BasePath = "Resources";
						fd.Title = "OPEN VAR DIR";
						Manager.AddWindow (fd);
						}
						break;

					case 0:	//SAVE
						{
						FileDialog fd = new FileDialog (Manager, null, this, new Rectangle (X + Width / 2 - 200, Y + Height / 2 - 200, 400, 400));
						fd.AlwaysOnTop = true;
						fd.HasCloseButton = true;
						fd.Moveable = true;
						fd.Resizeable = true;
						fd.TextSpacing = 6;
						fd.Message = new Message ();
						fd.Message.DataObject = this;
						fd.Message.Type = MessageType.FileSave;
						fd.FileMask = "*.xml";
						fd.BasePath = "Resources";
						fd.Title = "SAVE VAR DIR";
						Manager.AddWindow (fd);
						mSaveType = 0;
						}
						break;

					case 2:
						{
							FileDialog fd = new FileDialog (Manager, null, this, new Rectangle (X + Width / 2 - 200, Y + Height / 2 - 200, 400, 400));
							fd.AlwaysOnTop = true;
							fd.HasCloseButton = true;
							fd.Moveable = true;
							fd.Resizeable = true;
							fd.TextSpacing = 6;
							fd.Message = new Message ();
							fd.Message.DataObject = this;
							fd.Message.Type = MessageType.FileSave;
							fd.FileMask = "*.level";
							fd.BasePath = "Resources";
							fd.Title = "SAVE LEVEL";
							Manager.AddWindow (fd);
							mSaveType = 1;
						}
						break;

					case 3:
						{
							FileDialog fd = new FileDialog (Manager, null, this, new Rectangle (X + Width / 2 - 200, Y + Height / 2 - 200, 400, 400));
							fd.AlwaysOnTop = true;
							fd.HasCloseButton = true;
							fd.Moveable = true;
							fd.Resizeable = true;
							fd.TextSpacing = 6;
							fd.Message = new Message ();
							fd.Message.DataObject = this;
							fd.Message.Type = MessageType.FileLoad;
							fd.FileMask = "*.level";
							fd.BasePath = "Resources";
							fd.Title = "LOAD LEVEL";
							Manager.AddWindow (fd);
						}
					break;
				}
			}

			if (message.Type == MessageType.FileSave) {
				// Only the first arrival carries a path. The extension chosen by `mSaveType` is
				// appended if missing, so "foo" with type 1 becomes "foo.level".
				if (mTargetFilename == null) {
					mTargetFilename = (string)message.DataObject;
					string ext = mSaveType == 0 ? ".xml" : ".level";
					if (!mTargetFilename.EndsWith (ext, StringComparison.OrdinalIgnoreCase))
						mTargetFilename += ext;
				}

				// With an existing file and no prompt open, this builds the prompt and stops.
				// Otherwise (no file, or OK pressed while the prompt is open) it closes the prompt
				// and writes.
				if (mConfirmWindow == null && System.IO.File.Exists (mTargetFilename)) {
					Window w = new Window (Manager, this, new Rectangle (Game.Instance.ScreenWidth / 2 - 100, Game.Instance.ScreenHeight / 2 - 100, 200, 100));

					w.AlwaysOnTop = true;
					w.Name = "confirm";
					w.Title = "FILE EXISTS; OVERWRITE?";

					Button b = new Button (Manager, Pane, new Rectangle (0, 0, 90, 50));
					b.Text = "OK";
					b.AnchorH = AnchorH.Center;
					b.AnchorV = AnchorV.Center;

					// OK resends `FileSave`, which reaches the write branch because
					// `mConfirmWindow` is then set.
					b.OnReleasedMessage = new Message ();
					b.OnReleasedMessage.Type = MessageType.FileSave;
					b.OnReleasedMessage.DataObject = this;

					w.Pane.AddWidget (b);

					b = new Button (Manager, Pane, new Rectangle (0, 0, 90, 50));
					b.Text = "CANCEL";
					b.AnchorH = AnchorH.Right;
					b.AnchorV = AnchorV.Center;

					b.OnReleasedMessage = new Message ();
					b.OnReleasedMessage.Type = MessageType.Window_Close;

					w.Pane.AddWidget (b);

					Manager.AddWindow (w);
					mConfirmWindow = w;
				} else {
					Manager.RemoveWindow (mConfirmWindow);
					mConfirmWindow = null;

					try {
						if (mSaveType == 0) {
							if (!mTargetFilename.EndsWith (".xml", StringComparison.OrdinalIgnoreCase)) {
								mTargetFilename += ".xml";
							}

							Game.Vada.Save (mTargetFilename);
						}
						else
						{
							if (!mTargetFilename.EndsWith (".level", StringComparison.OrdinalIgnoreCase)) {
								mTargetFilename += ".level";
							}

							Game.Vada.Save (Globals.G.Dir,mTargetFilename);
						}
					} catch (Exception e) {
						Window w = new Window (Manager, null, new Rectangle (Manager.Rect.Width / 2 - 200, Manager.Rect.Height / 2 - 200, 400, 400));
						w.Title = "ERROR";
						w.HasCloseButton = true;

						Manager.AddWindow (w);
						TextWidget tw = new TextWidget (Manager, w.Pane, new Rectangle ());
						tw.AnchorH = AnchorH.Left;
						tw.AnchorV = AnchorV.Both;
						tw.AddString ("An error occurred:");

						for (; e != null; e = e.InnerException)
							tw.AddString (e.Message);

						w.Pane.AddWidget (tw);
					}

					// Cleared so the next save takes its path from a fresh dialog.
					mTargetFilename = null;
				}
			}

			// The Cancel button sends `Window_Close`; while the prompt is open this closes it and
			// forgets the chosen path without writing.
			if (message.Type == MessageType.Window_Close && mConfirmWindow != null) {
				Manager.RemoveWindow (mConfirmWindow);
				mConfirmWindow = null;
				mTargetFilename = null;
			}

			if (message.Type == MessageType.FileLoad) {
				try{
					// Both XML and level loads go through the same single-argument `Load`.
					Game.Vada.Load((string)message.DataObject);
				}catch (Exception e) {
					Window w = new Window (Manager, null, new Rectangle (Manager.Rect.Width / 2 - 100, Manager.Rect.Height / 2 - 100, 200, 200));
					w.Title = "ERROR";
					w.HasCloseButton = true;

					Manager.AddWindow (w);
					TextWidget tw = new TextWidget (Manager, w.Pane, new Rectangle ());
					tw.WordWrap = true;
					tw.TextColour = new ColorF (1, 0, 0, 1);
					tw.AnchorH = AnchorH.Left;
					tw.AnchorV = AnchorV.Both;
					tw.AddString ("An error occurred:");

					for (; e != null; e = e.InnerException)
						tw.AddString (e.Message);

					w.Pane.AddWidget (tw);
				}
			}

			return base.ReceiveMessage (SourceWidget, message);
		}

		public override void Draw ()
		{
			base.Draw ();

			// Clips to the pane minus the 16 px scrollbar strips.
			StartMask (new Rectangle(Pane.WorldPosition.X,Pane.WorldPosition.Y,Pane.Width-16,Pane.Height-16));
			
			Vector2i o = new Vector2i(16 - mScrollX.StartX, 16 - mScrollY.StartY);
			
			VarDir vd = Game.Vada;

			for (int i = 0; i < mRoute.Count; i++) {
				if (i > 0) {
					vd = vd [mRoute [i]];
				}

				List<string> childNames = vd.GetDirNames ();
				int rowOffset=0;

				for (int a = 0; a < childNames.Count; a++) {
					float x = WorldPosition.X + Pane.X + o.X;
					float y = WorldPosition.Y + Pane.Y + o.Y + mRowHeight * a;

					// Base 0.25, plus 0.25 when hovered and 0.5 when on the route, so a hovered
					// selected entry draws fully opaque.
					float opacity = 0.25f;
					bool selected = false;

					if (mHighlightDepth == i + 1 && mHighlightIndex == a) {
						opacity += 0.25f;
					}

					if (i + 1 < mRoute.Count && mRoute [i + 1] == childNames [a]) {
						rowOffset = a;
						opacity += 0.5f;
						selected = true;
					}


					Game.DrawBox (Game.TextureIndex.UIButton, 8, new RectangleF (x + 8, y + 8, mColumnWidth-16, mRowHeight-16), new ColorF (1, 1, 1, opacity));
					Game.Font.BatchString (childNames [a], new Vector3f (x + 10,    y + 10, 0), new ColorF (1, 1, 1, 1), true, 1);

					// `k` is the column whose values are previewed: the deepest one, or one column
					// back while the editor is open. In that case the last route element is the
					// edited leaf, which is skipped because the editor covers its value.
					int k = mRoute.Count - 1;
					if (!mTextEntry.Hidden)
						k--;

					if (i == k && !selected && vd [childNames [a]].Type != VarValType.None) {
						string s = vd [childNames [a]].String;
						int sw = Math.Max (mColumnWidth, Game.Font.GetStringWidth(s));

						Game.DrawBox (Game.TextureIndex.UIButton, 8, new RectangleF (x + mColumnWidth+8, y + 8, sw-16, mRowHeight-16), new ColorF (1, 1, 1, opacity));
						Game.Font.BatchString (s, new Vector3f (x + mColumnWidth + 10, y + 10, 0), new ColorF (1, 1, 1, 1), true, 1);
					}
				}

				o.X += mColumnWidth;
				o.Y += rowOffset * mRowHeight;
			}

			// Batched boxes and text are flushed before the mask ends so they are clipped to it.
			Batcher.Instance.Flush ();
			EndMask ();
		}
	}

}
