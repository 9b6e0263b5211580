/*
 * Handles the player's mouse interaction with asteroids and other entities. Each Update call finds
 * the entity nearest the cursor among the spatial buckets around the visible screen. It then turns
 * clicks, drags and releases into selection, sending agents between asteroids, or creating a
 * structure. The state Update leaves behind (highlighted asteroid, drag flags, send count,
 * distance check, flash timer) is what RenderWorld reads to draw world-space rings and arrows, and
 * what RenderScreen reads to draw the info panel, counts and tooltip, so both renders show
 * whatever the latest Update computed. A separate window, toggled with F1, lists details of a
 * clicked non-asteroid entity, and Shutdown removes it from the UI.
 */
using System;
using System.Drawing;
using Jalromex.Drawing;
using Jalromex.Maths;
using SdlDotNet.Input;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.UI;

namespace ProcGenGame
{
	class AsteroidMenu
	{
		/// <summary>
		/// Top-left of the info panel in screen pixels, recomputed in Update while an asteroid is
		/// selected.
		/// </summary>
		Vector3f mMenuPosition = new Vector3f();
		Asteroid mSelectedAsteroid;
		/// <summary>
		/// Reset to null at the start of every Update and set only when the cursor is close enough
		/// to an asteroid at the current zoom.
		/// </summary>
		Asteroid mHighlightedAsteroid = null;

		/// <summary>
		/// mSpyHighlight is the nearest non-asteroid entity under the cursor this frame; mSpyEntity
		/// is the one last clicked, shown in the spy window until it goes inactive or Deselect
		/// runs.
		/// </summary>
		GameEntity mSpyHighlight = null;
		GameEntity mSpyEntity = null;

		float mMenuWidth = 200;
		float mMenuHeight = 200;
		float mMenuAlpha = 0.95f;

		Window mSpyWindow;
		TextWidget mSpyText;

		/// <summary>
		/// A float so holding the right button can grow it smoothly by mSendVel * time; it is
		/// truncated to int when agents are sent or shown, and clamped to mNumAvailableAgents every
		/// Update.
		/// </summary>
		float mSendNumber = 0;
		float mSendVel = 0;
		/// <summary>
		/// mFlashTime is set to 1 on each send and counts down by frame time; mFlash counts
		/// RenderScreen calls to blink the sent number at mFlashPos.
		/// </summary>
		int mFlash = 0;
		float mFlashTime = 0;
		int mLastSendNumber = 0;
		Vector3f mFlashPos = new Vector3f();

		bool mOverButton = false;
		/// <summary>
		/// Latches a press on the PLANT button; the structure is only created when both mouse
		/// buttons are released.
		/// </summary>
		bool mButtonPressed = false;
		bool mButtonEnabled = true;

		bool mAnyAgents = false;
		/// <summary>
		/// mDragged marks a left-button drag, which sends every available agent on release;
		/// mRightDragged marks a right-button drag, which sends one agent or enters send mode.
		/// </summary>
		bool mDragged = false;
		bool mRightDragged = false;

		/// <summary>
		/// True when the current press itself selected the asteroid, so releasing over it does not
		/// immediately deselect it.
		/// </summary>
		bool mSelectedThisDrag = false;

		int mNumAvailableAgents = 0;

		/// <summary>
		/// Entered by releasing a right drag on the selected asteroid; right clicks then raise the
		/// count, and the next left click on a reachable asteroid sends that many agents.
		/// </summary>
		bool mSendMode = false;
		bool mDistCheckPassed = false;
		/// <summary>
		/// Cached send reach, used by RenderWorld for the red ring.
		/// </summary>
		float mSendDist = 10;

		/// <summary>
		/// The timer restarts whenever the mouse moves; the tooltip only fades in once it has run
		/// out.
		/// </summary>
		float mAsteroidTooltipTimer = 0;
		float mAsteroidTooltipAlpha = 0;

		public AsteroidMenu()
		{
			// Builds a 250x100 window with one text widget and registers it with the UI; Shutdown
			// removes it again.
			mSpyWindow = new Window(Game.UI, null, new Rectangle(0, 0, 250, 100));
			mSpyWindow.Title = "Entity details - show/hide with f1";
			mSpyWindow.Resizeable = false;
			mSpyWindow.HasCloseButton = false;
			mSpyText = new TextWidget(Game.UI, mSpyWindow, new Rectangle(0,0,250,100));
			mSpyText.TextColour = new ColorF(1, 1, 1, 1);
			mSpyWindow.Pane.AddWidget(mSpyText);

			Game.UI.AddWindow(mSpyWindow);
}

		public void Shutdown()
		{
			Game.UI.RemoveWindow(mSpyWindow);
		}

		public void Update(float time)
		{
			if (mFlashTime > 0)
			{
				mFlashTime -= time;
			}
			// Cleared every frame so an asteroid the cursor has left is not kept highlighted.
			mHighlightedAsteroid = null;

			ColonyGame colony = Game.Instance.ColonyGame;

			// The same button rectangle RenderScreen draws, minus its press offset: a 24 px strip
			// starting 30 px above the panel bottom, inset 6 px each side; a panel at (588, 388)
			// gives a button from y 558 to 582, x 594 to 782.
			RectangleF menuRect = new RectangleF((int)mMenuPosition.X, (int)mMenuPosition.Y, mMenuWidth, mMenuHeight);
			RectangleF buttonRect = menuRect;
			buttonRect.Y += mMenuHeight;
			buttonRect.Y -= 30; // adjust for font
			buttonRect.Height = 24;
			buttonRect.X += 6;
			buttonRect.Width -= 12;

			mOverButton = false;
			mAnyAgents = false;
			mNumAvailableAgents = 0;

			if (mSelectedAsteroid != null)
			{
				// The button is disabled when the asteroid has no structure space, when the player
				// has fewer agents there than TreeCost, or when the player does not own it.
				mButtonEnabled = true;

				mNumAvailableAgents = mSelectedAsteroid.GetNumAgents(Globals.Game.PlayerFaction);
				if (mNumAvailableAgents > 0)
					mAnyAgents = true;

				if (!mSelectedAsteroid.AvailableStructureSpace())
					mButtonEnabled = false;
				else if (mNumAvailableAgents < Globals.Structures.TreeCost || mSelectedAsteroid.Owner != Globals.Game.PlayerFaction)
					mButtonEnabled = false;

				if (buttonRect.Contains(Game.Mouse.X, Game.Mouse.Y) && mButtonEnabled)
				{
					mOverButton = true;
				}
			}

			// F1 toggles the spy window between hidden and shown.
			if (Game.Keys.KeyJustPressed(Key.F1))
			{
				if (mSpyWindow.Hidden)
					mSpyWindow.Show();
				else
					mSpyWindow.Hide();
			}
			// The spy text is rebuilt from scratch every frame.
			mSpyText.Clear();

			// An entity that has gone inactive is dropped before its fields are read.
			if (mSpyEntity != null && !mSpyEntity.Active)
				mSpyEntity = null;

			if (mSpyEntity != null)
			{
				mSpyText.AddString("Type: " + mSpyEntity.Type);
				mSpyText.AddString("Energy: " + mSpyEntity.CurrentEnergy.ToString("##.00") + " / " + mSpyEntity.MaxEnergy.ToString("##.00"));
				mSpyText.AddString("Attribs: " + mSpyEntity.Attribs.Energy.ToString("0.0") + " : " + mSpyEntity.Attribs.Strength.ToString("0.0") + " : " + mSpyEntity.Attribs.Speed.ToString("0.0"));

			}

			Vector3f mousePos = colony.Camera.GetMouseWorldPos();
			RectangleF screenRect = colony.Camera.GetScreenRect();

			// The column range comes from the screen's Left/Right and the row range from
			// Top/Bottom, despite the variable names; each start is padded one bucket lower and
			// each exclusive end two buckets higher, then clamped to 0 and NumBuckets. If Left
			// maps to bucket 0 and Right to bucket 7, columns 0 through 8 are scanned.
			int startBucket_X = colony.GetBucket(screenRect.Left) - 1;
			if (startBucket_X < 0)
				startBucket_X = 0;
			int startBucket_Y = colony.GetBucket(screenRect.Right) + 2;
			if (startBucket_Y >= colony.NumBuckets)
				startBucket_Y = colony.NumBuckets;
			int endBucket_X = colony.GetBucket(screenRect.Top) - 1;
			if (endBucket_X < 0)
				endBucket_X = 0;
			int endBucket_Y = colony.GetBucket(screenRect.Bottom) + 2;
			if (endBucket_Y >= colony.NumBuckets)
				endBucket_Y = colony.NumBuckets;


			// Camera scale gates selection: an entity counts only when the scale lies strictly
			// between its MinZoomSelect and MaxZoomSelect.
			float scale = colony.Camera.Scale;

			float minDist = Globals.Menu.AsteroidSelectRadius;

			// prevDist is passed by reference to every TrySelect call and is not reset between
			// entities; a hit is accepted only if the result is below minDist and the zoom test
			// passes, and minDist then shrinks to it, so later entities must be closer still.
			float prevDist = minDist;
			mSpyHighlight = null;
			for (int x = startBucket_X; x < startBucket_Y; x++)
			{
				for (int y = endBucket_X; y < endBucket_Y; y++)
				{
					foreach (GameEntity e in colony.Buckets[x, y])
					{
						if (e.Selectable && e.TrySelect(mousePos, ref prevDist))
						{
							if (prevDist < minDist)
							{
								if (e.MinZoomSelect < scale && e.MaxZoomSelect > scale)
								{
									// Asteroids and other entities go into separate slots but
									// share minDist, and a later, closer hit of one kind does not
									// clear an earlier hit of the other.
									if (e.Type == GameEntity.EntityType.Asteroid)
									{
										mHighlightedAsteroid = (Asteroid)e;
									}
									else
									{
										mSpyHighlight = e;
									}

									minDist = prevDist;
								}
							}
						}
					}
				}
			}

			// See if we clicked the mouse
			if (Game.Mouse.LButtonJustPressed || (Game.Mouse.RButtonJustPressed && !mSendMode))
			{
				// In send mode a right press skips this block and only raises the count further
				// down; a press on the enabled button just latches mButtonPressed.
				if (mOverButton)
				{
					mButtonPressed = true;
				}
				else
				{
					// Set when this click sent agents, so the target does not then become the new
					// selection.
					bool hasAttachedAgents = false;

					// Clicking a non-asteroid entity pins it in the spy window; clicking elsewhere
					// keeps the previous one.
					if (mSpyHighlight != null)
					{
						mSpyEntity = mSpyHighlight;
					}

					if (mSelectedAsteroid != null)
					{
						// check to see if we want to send ships
						if (mHighlightedAsteroid != mSelectedAsteroid && mAnyAgents && mSendMode)
						{
							if (mHighlightedAsteroid != null)
							{
								// Reach is MaxSendDist scaled by the source radius over MaxRadius,
								// raised to at least MinimumNeighbourDistance; the target passes
								// if its centre distance is below reach plus its radius. With
								// radius 5, MaxRadius 10 and MaxSendDist 400, reach is 200, or 250
								// if the minimum is 250, so a target of radius 8 must be closer
								// than 258.
								float r = mSelectedAsteroid.Radius / Globals.Asteroids.MaxRadius;
								float dist = Globals.Menu.MaxSendDist * r;

								if (dist < mSelectedAsteroid.MinimumNeighbourDistance)
									dist = mSelectedAsteroid.MinimumNeighbourDistance;

								if (mHighlightedAsteroid.DistanceTo(mSelectedAsteroid) < dist + mHighlightedAsteroid.Radius)
								{
									// The count is truncated, so a send number of 3.7 sends 3
									// agents.
									mSelectedAsteroid.SendAgentsToTarget(Globals.Game.PlayerFaction, (int)mSendNumber, mHighlightedAsteroid);
									// Channel 0 is stopped before the send sound is played.
									Game.Instance.SendSounds.KillChannel(0);
									Game.Instance.SendSounds.PlaySound("send", Globals.Menu.SendVolume);

									hasAttachedAgents = true;

									// Shows the sent count blinking over the target for one second
									// of Update time.
									mFlashTime = 1;
									mLastSendNumber = (int)mSendNumber;
									mFlashPos = mHighlightedAsteroid.Position;
								}
							}
						}
						else
						{
							// Pressing the already selected asteroid starts a drag; a right press
							// also resets the count to 1.
							mSelectedThisDrag = false;
							if (mHighlightedAsteroid == mSelectedAsteroid)
							{
								// start a drag operation
								if (Game.Mouse.RButtonJustPressed)
								{
									mRightDragged = true;
									mSendNumber = 1;
								}
								else
								{
									mDragged = true;
								}
							}

							// Deselect
							if (mHighlightedAsteroid == null)
							{
								// Deselect also clears the spy entity, so clicking a non-asteroid
								// entity here unpins it straight away.
								Deselect();
							}
						}
					}

					// See if we highlighted on an asteroid (but not the currently selected asteroid)
					if (!hasAttachedAgents)
					{
						// A different asteroid under the cursor becomes the selection and a drag
						// starts from it at once.
						if (mHighlightedAsteroid != null)
						{
							if (mHighlightedAsteroid != mSelectedAsteroid)
							{
								mSelectedAsteroid = mHighlightedAsteroid;

								mNumAvailableAgents = mSelectedAsteroid.GetNumAgents(Globals.Game.PlayerFaction);
								mSelectedAsteroid.Select();
								mSelectedThisDrag = true;

								// start a drag operation
								if (Game.Mouse.RButtonJustPressed)
								{
									mRightDragged = true;
									mSendNumber = 1;
								}
								else
								{
									mDragged = true;
								}

								mSendNumber = 1;
							}
						}
					}
				}
				// Any click handled here leaves send mode, whether or not it sent agents.
				mSendMode = false;
			}

			if (Game.Mouse.RButtonJustPressed && mSendMode)
			{
				// Each right click in send mode adds one; holding the button adds mSendVel * time,
				// with mSendVel growing by 0.1 per Update, so after 10 held frames it adds 1.0 *
				// time per frame.
				mSendNumber++;
			}

			if (Game.Mouse.RButtonHeld && mSendMode)
			{
				mSendVel += 0.1f;
				mSendNumber += mSendVel * time;	
			}
			else
			{
				mSendVel = 0;
			}

			// With nothing selected mNumAvailableAgents is 0, so this sets the count to 0.
			if (mSendNumber > mNumAvailableAgents)
				mSendNumber = mNumAvailableAgents;

			// See if we released the mouse buttons
			if (!Game.Mouse.LButtonHeld && !Game.Mouse.RButtonHeld)
			{
				// On release a left drag is always resolved; a right drag is resolved unless the
				// press landed on the enabled button.
				if (mDragged || (mRightDragged && (!mButtonPressed || !mButtonEnabled)))
				{
					if (mHighlightedAsteroid != null)
					{
						// Releasing on the source: a left drag that did not just select it
						// deselects, so a plain click toggles selection off; a right drag enters
						// send mode with a count of 1.
						if (mHighlightedAsteroid == mSelectedAsteroid)
						{
							if (!mSelectedThisDrag && !mRightDragged)
								Deselect();
							else if (mRightDragged)
							{
								mSendMode = true;
								mSendNumber = 1;
							}
						}
						else
						{
							// Releasing on another asteroid in reach sends every available agent
							// for a left drag or one for a right drag, using the same reach rule
							// as the click send.
							float r = mSelectedAsteroid.Radius / Globals.Asteroids.MaxRadius;
							float dist = Globals.Menu.MaxSendDist * r;

							if (dist < mSelectedAsteroid.MinimumNeighbourDistance)
								dist = mSelectedAsteroid.MinimumNeighbourDistance;

							if (mNumAvailableAgents > 0 && mHighlightedAsteroid.DistanceTo(mSelectedAsteroid) < dist + mHighlightedAsteroid.Radius)
							{
								int num = 1;
								if (mDragged)
									num = mNumAvailableAgents;

								mSelectedAsteroid.SendAgentsToTarget(Globals.Game.PlayerFaction, num, mHighlightedAsteroid);
								Game.Instance.SendSounds.KillChannel(0);
								Game.Instance.SendSounds.PlaySound("send", Globals.Menu.SendVolume);
								mFlashTime = 1;
								mLastSendNumber = num;
								mFlashPos = mHighlightedAsteroid.Position;
							}
							// A press that both selected the source and released on another
							// asteroid ends with nothing selected.
							if (mSelectedThisDrag)
								Deselect();
						}
					}
					else if (!mSelectedThisDrag)
						Deselect();
				}
				// Drag flags clear on every frame where neither button is held.
				mRightDragged = false;
				mDragged = false;

				// create structure if needed
				if (mButtonPressed && mButtonEnabled)
				{
					mSelectedAsteroid.CreateStructureFromAgents(Globals.Game.PlayerFaction);
				}
				mButtonPressed = false;
			}


			// Update menu position
			if (mSelectedAsteroid != null)
			{
				// The panel sits 12 px in from the bottom-right corner; a 200x200 panel on an
				// 800x600 screen lands at (588, 388).
				float spacing = 12;

				float x = Game.Instance.ScreenWidth - spacing;
				float y = Game.Instance.ScreenHeight - spacing;

				mMenuPosition.X = x - mMenuWidth;
				mMenuPosition.Y = y - mMenuHeight;


				// With a highlighted target the reach-plus-radius test is used; without one, the
				// cursor's world position must lie within the reach itself.
				mDistCheckPassed = false;

				float r = mSelectedAsteroid.Radius / Globals.Asteroids.MaxRadius;
				float dist = Globals.Menu.MaxSendDist * r;

				if (dist < mSelectedAsteroid.MinimumNeighbourDistance)
					dist = mSelectedAsteroid.MinimumNeighbourDistance;

				mSendDist = dist;

				if (mHighlightedAsteroid != null)
				{
					mDistCheckPassed = mHighlightedAsteroid.DistanceTo(mSelectedAsteroid) < dist + mHighlightedAsteroid.Radius;
					
				}
				else
				{
					Vector3f worldMouse = colony.Camera.GetMouseWorldPos();
					Vector3f diff = worldMouse - mSelectedAsteroid.Position;

					mDistCheckPassed = diff.Length < dist;
				}
			}

			// update the tooltip
			mAsteroidTooltipTimer -= time;
			// After the wait, alpha moves 20% of the way toward 1 per Update (0, 0.2, 0.36...);
			// otherwise it decays by 20% per Update.
			if(mAsteroidTooltipTimer < 0 && mHighlightedAsteroid != null && mHighlightedAsteroid.IsVisible())
			{
				mAsteroidTooltipAlpha += (1 - mAsteroidTooltipAlpha) * 0.2f;
			}
			else
			{
				mAsteroidTooltipAlpha *= 0.8f;
			}

			if(Game.Mouse.Movement.X != 0 || Game.Mouse.Movement.Y != 0)
			{
				// Any mouse movement restarts the tooltip wait.
				mAsteroidTooltipTimer = Globals.P.ToolTipWait;
			}
		}

		/// <summary>
		/// Clears selection, spy state and all drag and send state; mButtonPressed and the flash
		/// are left as they are.
		/// </summary>
		void Deselect()
		{
			mSpyEntity = null;
			mSpyHighlight = null;

			mSelectedAsteroid = null;
			mSendMode = false;
			mDragged = false;
			mRightDragged = false;
			mSelectedThisDrag = false;
			mNumAvailableAgents = 0;
			mSendMode = false;
		}

		/// <summary>
		/// Draws in world space; widths and lengths are divided by scale so they keep a steady size
		/// on screen.
		/// </summary>
		public void RenderWorld(float scale)
		{
			// The pinned entity gets an opaque ring, the hovered one a half-transparent ring.
			if (mSpyEntity != null)
			{
				Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyEntity.Position, mSpyEntity.Radius, 3, new ColorF(0.4f, 0.5f, 0.4f, 1f));
			}
			if (mSpyHighlight != null)
			{
				Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyHighlight.Position, mSpyHighlight.Radius, 3, new ColorF(0.5f, 0.6f, 0.5f, 0.5f));
			}

			// Draw pointer
			if (mHighlightedAsteroid != null && !mDragged && !mRightDragged && mSendMode)
			{
				// The arrow is drawn only in send mode, when releasing here would be accepted as a
				// send target.
				if (mSelectedAsteroid != null && mSelectedAsteroid != mHighlightedAsteroid && !mOverButton && mAnyAgents && mDistCheckPassed)
				{
					Game.DrawLine(mSelectedAsteroid.Position, mHighlightedAsteroid.Position, new ColorF(0.9f, 0f, 0f, 0.9f), 3 / scale);

					// Arrowheads are two 30/scale segments at the line's angle plus and minus 0.75
					// pi, starting 1.5/scale back from the tip.
					Vector3f diff = mHighlightedAsteroid.Position - mSelectedAsteroid.Position;
					diff.Normalize();
					float angle = diff.Direction;

					// work out arrows
					Vector3f arrow = new Vector3f(angle + MathsHelper.Pi * 0.75f);
					arrow *= 30 / scale;

					Vector3f pos = mHighlightedAsteroid.Position - diff * (1.5f / scale);
					Game.DrawLine(pos, pos + arrow, new ColorF(0.9f, 0f, 0f, 0.9f), 3 / scale);

					arrow = new Vector3f(angle - MathsHelper.Pi * 0.75f);
					arrow *= 30 / scale;

					Game.DrawLine(pos, pos + arrow, new ColorF(0.9f, 0f, 0f, 0.9f), 3 / scale);
				}
			}

			// Draw dragging
			if (mDragged || mRightDragged)
			{
				if (mSelectedAsteroid != null && mSelectedAsteroid.Owner == Globals.Game.PlayerFaction)
				{
					ColonyGame col = Game.Instance.ColonyGame;
					Vector3f worldMouse = col.Camera.GetMouseWorldPos();
					// The drag line is hidden while the cursor is inside the source asteroid or
					// beyond reach.
					if ((worldMouse - mSelectedAsteroid.Position).Length > mSelectedAsteroid.Radius && mDistCheckPassed)
					{
						Game.DrawLine(mSelectedAsteroid.Position, worldMouse, new ColorF(0.9f, 0f, 0f, 0.9f), 3 / scale);

						Vector3f diff = worldMouse - mSelectedAsteroid.Position;
						diff.Normalize();
						float angle = diff.Direction;

						// work out arrows
						Vector3f arrow = new Vector3f(angle + MathsHelper.Pi * 0.75f);
						arrow *= 30 / scale;

						Vector3f pos = worldMouse - diff * (1.5f / scale);
						Game.DrawLine(pos, pos + arrow, new ColorF(0.9f, 0f, 0f, 0.9f), 3 / scale);

						arrow = new Vector3f(angle - MathsHelper.Pi * 0.75f);
						arrow *= 30 / scale;

						Game.DrawLine(pos, pos + arrow, new ColorF(0.9f, 0f, 0f, 0.9f), 3 / scale);
					}
				}
			}

			// draw send radius
			if (mSendMode || mRightDragged || mDragged)
			{
				// The ring radius is the reach computed in Update.
				if (mSelectedAsteroid != null && mSelectedAsteroid.Owner == Globals.Game.PlayerFaction)
				{
					Game.DrawSprite(Game.TextureIndex.Ring, mSelectedAsteroid.Position, mSendDist, 1.05f, new ColorF(0.9f, 0f, 0f, 0.9f));
				}
			}

			
		}

		/// <summary>
		/// Draws in screen space: hover spot, send counts, sent-number flash, the selection panel
		/// and the hover tooltip.
		/// </summary>
		public void RenderScreen()
		{
			ColorF backgroundColour = new ColorF(0.3f, 0.3f, 0.3f, 0.8f);
			ColonyGame col = Game.Instance.ColonyGame;

			if (mHighlightedAsteroid != null)
			{
				Vector2f pos = col.GetScreenCoords(mHighlightedAsteroid.Position);
				Game.DrawSprite(Game.TextureIndex.Spot, new Vector3f(pos.X, pos.Y, 0), 64, 1, new ColorF(1, 1, 1, 0.75f));

				// The count shows over the target only when every send-mode condition matches the
				// arrow drawn in RenderWorld.
				if (mSelectedAsteroid != null && mSelectedAsteroid.Owner == Globals.Game.PlayerFaction && mSelectedAsteroid != mHighlightedAsteroid && !mOverButton && mAnyAgents && !mDragged && !mRightDragged && mSendMode && mDistCheckPassed)
				{
					Game.Font.PrintString(((int)mSendNumber).ToString(), (int)pos.X - 10, (int)pos.Y - 40, Color.DarkRed, false, 3, true);
				}
			}
			// Since && binds tighter than ||, this is true when nothing is highlighted, or when
			// the highlight is the player's own selected asteroid.
			if ((mHighlightedAsteroid == null || mHighlightedAsteroid == mSelectedAsteroid && mSelectedAsteroid != null && mSelectedAsteroid.Owner == Globals.Game.PlayerFaction))
			{
				if (mSendMode && mDistCheckPassed)
				{
					Game.Font.PrintString(((int)mSendNumber).ToString(), Game.Mouse.X - 10, Game.Mouse.Y - 40, Color.DarkRed, false, 3, true);
				}
			}
			if (mDragged || mRightDragged)
			{
				if (mSelectedAsteroid != mHighlightedAsteroid && mDistCheckPassed && mSelectedAsteroid.Owner == Globals.Game.PlayerFaction)
				{
					// A right drag shows the send count capped by available agents; a left drag
					// shows all available agents.
					int num = (int)Math.Min(mSendNumber, mNumAvailableAgents);

					if (mDragged)
						num = mNumAvailableAgents;
					Game.Font.PrintString(num.ToString(), Game.Mouse.X - 10, Game.Mouse.Y - 40, Color.DarkRed, false, 3, true);
				}
			}

			if (mFlashTime > 0)
			{
				mFlash++;

				// The number is visible on 3 of every 5 calls, giving a blink.
				if (mFlash % 5 < 3)
				{
					Vector2f pos = col.GetScreenCoords(mFlashPos);
					Game.Font.BatchString(mLastSendNumber.ToString(), new Vector3f(pos.X - 10, pos.Y - 40, 10), new ColorF(Color.DarkRed), false, 3);
				}
			}

			if (mSelectedAsteroid != null)
			{
				ColorF fontColour = new ColorF(1, 1, 1, 0.9f * mMenuAlpha);
				RectangleF menuRect = new RectangleF((int)mMenuPosition.X, (int)mMenuPosition.Y, mMenuWidth, mMenuHeight);

				backgroundColour.A = mMenuAlpha;

				Vector2f asteroidPos = col.GetScreenCoords(mSelectedAsteroid.Position);
				Vector3f screenPos = new Vector3f(asteroidPos.X, asteroidPos.Y, 0);
				Game.DrawSprite(Game.TextureIndex.CircleFill, screenPos, 5, 1, backgroundColour);

				Game.DrawBox(Game.TextureIndex.CircleFill, 8, menuRect, backgroundColour);
				// Connects the asteroid's screen spot to a point 5 px left of the panel's top-left
				// corner.
				Game.DrawLine(screenPos, new Vector3f(mMenuPosition.X - 5, mMenuPosition.Y, 0), backgroundColour, 2);

				int buttonOffsetY = 0;
				// The button is drawn 2 px lower while pressed.
				if (mButtonPressed)
					buttonOffsetY = 2;

				ColorF buttonBackground = fontColour;
				// The button fades to alpha 0.1 while disabled or during a drag.
				if (!mButtonEnabled || mDragged || mRightDragged)
					buttonBackground.A = 0.1f;
				RectangleF buttonRect = menuRect;
				buttonRect.Y += mMenuHeight;
				buttonRect.Y -= 30 - buttonOffsetY; // adjust for font
				buttonRect.Height = 24;
				buttonRect.X += 6;
				buttonRect.Width -= 12;

				Game.DrawBox(Game.TextureIndex.CircleFill, 7, buttonRect, buttonBackground);

				Batcher.Instance.Flush();
				float textZ = 10;

				int yPos = (int)(mMenuPosition.Y - 9); // -9 for text offset
				Game.Font.BatchString(mSelectedAsteroid.Name, new Vector3f(mMenuPosition.X, (int)yPos, textZ), fontColour, false, 2);

				// Undiscovered asteroids show only their name and a label.
				if (!mSelectedAsteroid.IsVisible())
				{
					Game.Font.BatchString("UNDISCOVERED", new Vector3f(mMenuPosition.X, (int)yPos + 28, textZ), fontColour, false, 2);
				}
				else
				{
					// Render strength, speed, attribs
					float bar_X = mMenuPosition.X;
					// Three bars are laid end to end, each attribute times a third of the panel
					// width; an energy of 0.5 gives about 33 px.
					float barSize = mMenuWidth / 3;

					float attribWidth;

					attribWidth = mSelectedAsteroid.Attribs.Energy * barSize;
					Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f((int)bar_X, (int)mMenuPosition.Y + 18, textZ), new Vector3f((int)(bar_X + attribWidth), (int)mMenuPosition.Y + 18, textZ), 4, new ColorF(1, 1, 0.5f, 0.9f * mMenuAlpha));
					bar_X += attribWidth;
					attribWidth = mSelectedAsteroid.Attribs.Strength * barSize;
					Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f((int)bar_X, (int)mMenuPosition.Y + 18, textZ), new Vector3f((int)(bar_X + attribWidth), (int)mMenuPosition.Y + 18, textZ), 4, new ColorF(1, 0.5f, 0.5f, 0.9f * mMenuAlpha));
					bar_X += attribWidth;
					attribWidth = mSelectedAsteroid.Attribs.Speed * barSize;
					Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f((int)bar_X, (int)mMenuPosition.Y + 18, textZ), new Vector3f((int)(bar_X + attribWidth), (int)mMenuPosition.Y + 18, textZ), 4, new ColorF(0.5f, 0.5f, 1, 0.9f * mMenuAlpha));

					// CoreHealth is shown as a truncated percentage.
					Game.Font.BatchString("CORE ENERGY: " + (int)(mSelectedAsteroid.CoreHealth * 100), new Vector3f(mMenuPosition.X, yPos + 28, textZ), fontColour, false, 2);

					yPos += 55;

					int numFactions = ColonyGame.NumFactions;

					int xPos = 0;
					int height = yPos;

					ColorF temp;

					// Starts at faction 1, so faction 0 gets no row; rows are drawn only for the
					// player and discovered enemies, 16 px apart, and after faction 5 the layout
					// moves to the panel's right half back at the first row.
					for (int i = 1; i < numFactions; i++)
					{
						if(i == Globals.Game.PlayerFaction || col.EnemyDiscovered(i))
						{
							temp = ColonyGame.GetFactionColour(i, 2);
							temp.A = fontColour.A;
							Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f((int)mMenuPosition.X + xPos, (int)yPos, textZ), new Vector3f((int)mMenuPosition.X + xPos + 16, (int)yPos, textZ), 4, temp);
							Game.Font.BatchString(mSelectedAsteroid.GetNumAgents(i).ToString(), new Vector3f(mMenuPosition.X + 30 + xPos, (int)yPos - 13, textZ), temp, false, 2);

							yPos += 16;
						}

						if(i == 5)
						{
							xPos += (int)(mMenuWidth / 2);
							yPos = height;
						}
					}

					string buttonText = "PLANT";
					int buttonTextWidth = Game.Font.GetStringWidth(buttonText, 2);

					ColorF buttonTextColour = new ColorF(0, 0, 0, mButtonEnabled ? 0.8f * mMenuAlpha : 0.2f * mMenuAlpha);
					// The label is centred horizontally and follows the button's press offset.
					Game.Font.BatchString(buttonText, new Vector3f(mMenuPosition.X + mMenuWidth / 2 - buttonTextWidth / 2, mMenuPosition.Y + mMenuHeight + buttonOffsetY - 30, textZ), buttonTextColour, false, 2);
				}

				Batcher.Instance.Flush();
			}

			if(mHighlightedAsteroid != null && mHighlightedAsteroid.IsVisible())
			{
				float textZ = 10;
				ColorF fontColour = new ColorF(1, 1, 1, 0.9f * mAsteroidTooltipAlpha);
				backgroundColour = new ColorF(0.3f, 0.3f, 0.3f, 0.8f * mAsteroidTooltipAlpha);

				int height = 40;
				// The tooltip is 100x40 px; width / 3 is integer division, so each attribute
				// scales 33 px.
				int width = (int)mMenuWidth / 2;
			
				int xPos = Game.Mouse.X + 16;
				int yPos = Game.Mouse.Y - height + 16;
				RectangleF menuRect = new RectangleF(xPos, yPos, width, height);

				Game.DrawBox(Game.TextureIndex.CircleFill, 8, menuRect, backgroundColour);
				Batcher.Instance.Flush();

				int textScale = 1;
				int lineHeight = 10 * textScale;

				yPos += 4;

				// Print attributes
				float bar_X = xPos;
				float attribWidth;

				attribWidth = mHighlightedAsteroid.Attribs.Energy * (width / 3);
				Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f((int)bar_X, (int)yPos, textZ), new Vector3f((int)(bar_X + attribWidth), (int)yPos, textZ), 4, new ColorF(1, 1, 0.5f, 0.9f * mAsteroidTooltipAlpha));
				bar_X += attribWidth;
				attribWidth = mHighlightedAsteroid.Attribs.Strength * (width / 3);
				Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f((int)bar_X, (int)yPos, textZ), new Vector3f((int)(bar_X + attribWidth), (int)yPos, textZ), 4, new ColorF(1, 0.5f, 0.5f, 0.9f * mAsteroidTooltipAlpha));
				bar_X += attribWidth;
				attribWidth = mHighlightedAsteroid.Attribs.Speed * (width / 3);
				Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f((int)bar_X, (int)yPos, textZ), new Vector3f((int)(bar_X + attribWidth), (int)yPos, textZ), 4, new ColorF(0.5f, 0.5f, 1, 0.9f * mAsteroidTooltipAlpha));

				yPos += 8;

				Game.Font.BatchString("TREES: " + mHighlightedAsteroid.Structures.Count + " / " + Globals.Asteroids.MaxNumStructures, new Vector3f(xPos, yPos, textZ), fontColour, false, textScale);
				yPos += lineHeight;
				Game.Font.BatchString("FRIENDS: " + mHighlightedAsteroid.GetNumAgents(Globals.Game.PlayerFaction), new Vector3f(xPos, yPos, textZ), fontColour, false, textScale);
				yPos += lineHeight;

				// Foes include faction 0, which the panel's faction loop skips.
				int foeCount = 0;
				for(int i = 0; i < ColonyGame.NumFactions; i++)
				{
					if(i != Globals.Game.PlayerFaction)
					{
						foeCount += mHighlightedAsteroid.GetNumAgents(i);
					}
				}

				Game.Font.BatchString("FOES: " + foeCount, new Vector3f(xPos, yPos, textZ), fontColour, false, textScale);
			}

			Batcher.Instance.Flush();
		}
	}
}
