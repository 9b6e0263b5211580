/*
 * Debug window whose buttons post Debug messages back to itself. Faction buttons mask and unmask
 * factions, and two toggles flip the camera limit and the selection distance limit. Each Update
 * scans the spatial buckets around the camera view for the selectable entity nearest the mouse and
 * rings it. A middle click makes that entity the spied one, and its type, energy and attributes
 * are shown in a corner text widget. The codes placed in Data[0] by AddButton and AddFactionButton
 * must match the switch cases in ReceiveMessage.
 */
using System;
using System.Drawing;
using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Maths;

namespace ProcGenGame
{
	class DebugWindow : Window
	{
        /// <summary>
        /// Entity picked by middle click; kept across frames until it goes inactive.
        /// </summary>
        GameEntity mSpyEntity;
        /// <summary>
        /// Entity under the mouse this frame; cleared at the start of every Update.
        /// </summary>
        GameEntity mSpyHighlight;
        TextWidget mSpyText;

        public DebugWindow(UI manager, Widget parent, Rectangle rect)
            :base(manager, parent, rect)
		{
			// setup checkbox grid buttons for the debug window
			for (int i = 0; i < ColonyGame.NumFactions; ++i)
			{
				AddFactionButton(manager, i);
			}
            // Message IDs 2 and 3 are handled by the matching cases in ReceiveMessage.
            AddButton(1, 2, 0, "limit camera");
            AddButton(1, 3, 1, "limit sending");

            mSpyText = new TextWidget(Manager, Pane, new Rectangle(0, 0, 125, 64));
            mSpyText.TextColour = new ColorF(1, 1, 1, 1);
            mSpyText.AnchorH = AnchorH.RIGHT;
            mSpyText.AnchorV = AnchorV.BOTTOM;
            Pane.AddWidget(mSpyText);

            Title = "Debug Window - show/hide with F4 - click middle mouse on an entity to spy";
            HasCloseButton = false;
            Resizeable = true;
		}

        /// <summary>
        /// Simple toggle button which enables higher 
        /// debug info, such as faction visibilities, 
        /// different colony graph views, etc.
        /// </summary>
        private void AddButton(int column, int messageID, int y, string txt)
        {
            Button button = new Button(Manager, Pane, new Rectangle(0, 0, 120, 20));
            button.Text = txt;
            button.OnReleasedMessage = new Message();
            button.OnReleasedMessage.Type = MessageType.Debug;
            button.OnReleasedMessage.Data[0] = messageID;
            button.AnchorH = AnchorH.CENTRE;
            // Columns are 122 pixels apart, a 120-wide button plus a 2-pixel gap: column 1 gives
            // 102 and column 2 gives 224. Rows are 22 apart for 20-high buttons.
            button.AnchorOffsetLeft = (uint)(102 + (column - 1) * 122);
            button.AnchorV = AnchorV.BOTTOM;
            button.AnchorOffsetTop = (uint)(y * 22);
            Pane.AddWidget(button);
        }

		/// <summary>
		/// Sticky toggle: pressing sends code 0 (unmask) and releasing sends code 1 (mask), with
		/// the faction index in Data[1]. Rows are stacked 20 pixels apart by index.
		/// </summary>
		private void AddFactionButton(UI manager, int i)
		{
			Button button = new Button(manager, Pane, new Rectangle(0, 0, 100, 20));
			button.Text = "faction " + i.ToString();
			button.Sticky = true;
			button.OnPressedMessage = new Message();
			button.OnPressedMessage.Type = MessageType.Debug;
			button.OnPressedMessage.Data[0] = 0;	// semantic
			button.OnPressedMessage.Data[1] = i;	// faction index
			button.OnReleasedMessage = new Message();
			button.OnReleasedMessage.Type = MessageType.Debug;
			button.OnReleasedMessage.Data[0] = 1;	// semantic
			button.OnReleasedMessage.Data[1] = i;	// faction index
			button.AnchorOffsetTop = (uint)(i * 20);
			button.AnchorH = AnchorH.CENTRE;
			button.AnchorV = AnchorV.BOTTOM;
			Pane.AddWidget(button);

			// Faction 1 starts in the pressed state.
			if (i == 1)
				button.Press();
		}

		public override bool ReceiveMessage(Widget SourceWidget, Message message)
		{
			if (message.Type == MessageType.Debug)
			{
				// Data[0] picks the action; only codes 0 and 1 use Data[1]. Unknown codes do
				// nothing here, but the message is still passed to the base.
				switch (message.Data[0])
				{
					case 0:
						ColonyGame.UnmaskFaction(message.Data[1]);
						break;
					case 1:
						ColonyGame.MaskFaction(message.Data[1]);
						break;
					case 2:
						Game.Instance.ColonyGame.LimitCamera = !Game.Instance.ColonyGame.LimitCamera;
						break;
                    case 3:
                        SelectionWindow.EnableDistanceLimit = !SelectionWindow.EnableDistanceLimit;
                        break;
				}
			}
			return base.ReceiveMessage(SourceWidget, message);
		}

        public override void Update()
        {
            base.Update();
            ColonyGame game = Game.Instance.ColonyGame;
            if (game == null)
                return;
            Vector3f w = game.Camera.GetMouseWorldPos();
            RectangleF cameraRect = game.Camera.GetScreenRect();

            // Find bucket boundaries of cameraRect
            int leftBucket = game.GetBucket(cameraRect.Left) - 1;
            if(leftBucket < 0)
                leftBucket = 0;
            int rightBucket = game.GetBucket(cameraRect.Right) + 2;
            if(rightBucket >= game.NumBuckets)
                rightBucket = game.NumBuckets;
            int topBucket = game.GetBucket(cameraRect.Top) - 1;
            if(topBucket < 0)
                topBucket = 0;
            int bottomBucket = game.GetBucket(cameraRect.Bottom) + 2;
            if(bottomBucket >= game.NumBuckets)
                bottomBucket = game.NumBuckets;
            float scale = game.Camera.Scale;

            // A hit must report a distance below closest, which starts at 1000, so the nearest
            // qualifying entity wins.
            float closest = 1000.0f;
            float dist = closest;

            mSpyHighlight = null;

            /// Check entities and see if the mouse is over any of their 'probes'.
            /// This is pretty much the same as the selection code in Selection Window,
            /// but deliberately left seperate for debug purposes as it may need tweaking;
            /// also, it doesn't actually select the entity, just checks it
            for (int x = leftBucket; x < rightBucket; ++x)
            {
                for(int y = topBucket; y < bottomBucket; ++y)
                {
                    foreach (GameEntity entity in game.Buckets[x,y])
                    {
                        if(entity.Selectable)
                        {
                            if (entity.TrySelect(w, ref dist))
                            {
                                // The zoom window is exclusive at both ends.
                                if (dist < closest && scale > entity.MinZoomSelect &&
                                    scale < entity.MaxZoomSelect)
                                {
                                    mSpyHighlight = entity;
                                    closest = dist;
                                }
                            }
                        }
                    }
                }
            }

            if (Game.Mouse.MButtonJustPressed)
            {
                // Clicking where nothing is highlighted keeps the current spy target.
                if (mSpyHighlight != null)
                    mSpyEntity = mSpyHighlight;
            }

            mSpyText.Clear();
            // Drops a target that has gone inactive so its stale stats are not shown.
            if (mSpyEntity != null && !mSpyEntity.Active)
                mSpyEntity = null;
            if (mSpyEntity != null)
            {
                mSpyText.AddString("Type: " + mSpyEntity.Type);
                // The "##.00" format drops the leading zero, so 0.5 prints as ".50".
                mSpyText.AddString("Energy: " + mSpyEntity.CurrentEnergy.ToString("##.00") + " / " + mSpyEntity.MaxEnergy.ToString("##.00"));
                mSpyText.AddString("Attribs: " + mSpyEntity.Attribs.Energy.ToString("0.0") + " : " + mSpyEntity.Attribs.Strength.ToString("0.0") + " : " + mSpyEntity.Attribs.Speed.ToString("0.0"));
            }
            // Rings are drawn only while the window is visible: the spied entity opaque and the
            // hover highlight at half alpha.
            if (!Hidden)
            {
                if (mSpyEntity != null)
                    Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyEntity.Position, mSpyEntity.Radius, 3.0f, new ColorF(.4f, .5f, .4f, 1.0f));
                if (mSpyHighlight != null)
                    Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyHighlight.Position, mSpyHighlight.Radius, 3.0f, new ColorF(.5f, .6f, .5f, .5f));
            }
        }
    }
}
