/*
 * A debug window that toggles faction masking, camera limiting and selection distance limiting,
 * and spies on a game entity. Its buttons send messages back to the window itself, and
 * ReceiveMessage applies them. Each frame, Update searches the spatial buckets around the visible
 * screen for the selectable entity closest to the mouse. A middle click makes that entity the spy
 * target. Its type, energy and attributes are then listed in the text widget, and rings are drawn
 * round it and round the current highlight while the window is shown.
 */
using System;
using Jalromex.Core;
using Jalromex.UI;
using System.Drawing;
using Jalromex.Maths;

namespace Dyson
{
    public class DebugWindowArgs : UiEventArgs
    {
        /// <summary>
        /// Carries the messageID given to AddButton: 2 toggles camera limiting and 3 toggles the
        /// selection distance limit.
        /// </summary>
        public int Result;

        public DebugWindowArgs(int result)
        {
            Result = result;
        }
    }

    public class DebugWindowFactionArgs : UiEventArgs
    {
        public int Faction;
        /// <summary>
        /// True when the sticky faction button was pressed, which unmasks the faction. False when
        /// it was released, which masks it.
        /// </summary>
        public bool On;

        public DebugWindowFactionArgs(int faction, bool on)
        {
            Faction = faction;
            On = on;
        }
    }

    class DebugWindow : Window
    {
        public DebugWindow(Jalromex.UI.UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
            // One sticky button is made for each faction, stacked down the left side.
            for (int i = 0; i < ColonyGame.NumFactions; i++)
            {
                AddFactionButton(manager, i);
            }

            AddButton(1, 2, 0, "limit camera");
            AddButton(1, 3, 1, "limit sending");

            // The spy readout is anchored to the top right of the pane.
            mSpyText = new TextWidget(Manager, Pane, new Rectangle(0, 0, 125, 64));
            mSpyText.TextColour = new ColorF(1f, 1f, 1f, 1f);
            mSpyText.AnchorH = AnchorH.Right;
            mSpyText.AnchorV = AnchorV.Top;
            Pane.AddWidget(mSpyText);

            Title = "Debug Window - show/hide with F4 - click middle mouse on an entity to spy";

            HasCloseButton = false;
            Resizeable = true;

        }

        private void AddButton(int column,int messageID,int y,string txt)
        {
            Button b= new Button(Manager,Pane,new Rectangle(0, 0, 120, 20));
            b.Text = txt;
            b.OnReleasedMessage = new DebugWindowArgs(messageID).WithDestinationWidget(this);
            b.AnchorH = AnchorH.Left;
            // Buttons sit to the right of the 100-pixel faction column. Column 1 starts at x = 102
            // and column 2 at x = 224, and rows are 22 pixels apart.
            b.AnchorOffsetLeft = (uint)((2 + 100) + ((column - 1) * 122));
            b.AnchorV = AnchorV.Top;
            b.AnchorOffsetTop = (uint)(y * 22);

            Pane.AddWidget(b);
        }

        void AddFactionButton(Jalromex.UI.UI manager, int i)
        {
            Button faction = new Button(manager, Pane, new Rectangle(0, 0, 100, 20));
            faction.Text = "faction " + i;
            faction.Sticky = true;

            faction.OnPressedMessage = new DebugWindowFactionArgs(i, true).WithDestinationWidget(this);
            faction.OnReleasedMessage = new DebugWindowFactionArgs(i, false).WithDestinationWidget(this);
            

            // Faction buttons are stacked 20 pixels apart, one per faction index.
            faction.AnchorOffsetTop = (uint)((20) * i);
            faction.AnchorH = AnchorH.Left;
            faction.AnchorV = AnchorV.Top;

            Pane.AddWidget(faction);
            // Faction 1's button starts in the pressed state.
            if (i == 1)
            {
                faction.Press();
            }
        }

        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            if (message is DebugWindowArgs)
            {
                DebugWindowArgs param = (DebugWindowArgs)message;
                if (param.Result == 2)
                {
                    Game.Instance.ColonyGame.LimitCamera = !Game.Instance.ColonyGame.LimitCamera;
                    return true;
                }
                if (param.Result == 3)
                {
                    SelectionWindow.EnableDistanceLimit = !SelectionWindow.EnableDistanceLimit;
                    return true;
                }

            } else if (message is DebugWindowFactionArgs)
            {
                DebugWindowFactionArgs fm = message as DebugWindowFactionArgs;

                if (fm.On) 
                {
                    ColonyGame.UnmaskFaction(fm.Faction);
                } else 
                {
                    ColonyGame.MaskFaction(fm.Faction);
                }
                return true;
            }

            return base.ReceiveMessage(SourceWidget, message);
        }

        public override void Update()
        {
            base.Update();

            ColonyGame colonyGame = Game.Instance.ColonyGame;
            if (colonyGame == null)
                return;

            Vector3f mouseWorldPos = colonyGame.Camera.GetMouseWorldPos();
            RectangleF screenRect = colonyGame.Camera.GetScreenRect();

            // The bucket range covers the screen plus a margin: one bucket before the first
            // visible one and one after the last, because the loop bounds are exclusive. For
            // example, a screen spanning buckets 3 to 7 scans 2 through 8. The upper bounds are
            // clamped to NumBuckets, which works because the loops stop before the bound.
            int minX = colonyGame.GetBucket(screenRect.Left) - 1;
            if (minX < 0)
            {
                minX = 0;
            }
            int maxX = colonyGame.GetBucket(screenRect.Right)+2;
            if (maxX >= colonyGame.NumBuckets)
            {
                maxX = colonyGame.NumBuckets;
            }
            int minY = colonyGame.GetBucket(screenRect.Top) - 1;
            if (minY < 0)
            {
                minY = 0;
            }
            int maxY = colonyGame.GetBucket(screenRect.Bottom) + 2;
            if (maxY >= colonyGame.NumBuckets)
            {
                maxY = colonyGame.NumBuckets;
            }

            float scale = colonyGame.Camera.Scale;
            // find nearby entities

            float minD = 1000f;
            // minD starts at 1000, so only hits that report a distance below 1000 can become the
            // highlight. dist is passed by reference to each TrySelect call.
            float dist = minD;

            mSpyHighlight = null;
            for (int x = minX; x < maxX; x++)
            {
                for (int y = minY; y < maxY; y++)
                {
                    foreach (GameEntity e in colonyGame.Buckets[x, y])
                    {
						if (e.Selectable)
						{
							if (e.TrySelect(mouseWorldPos, ref dist))
							{
								if (dist < minD)
								{
									// An entity is picked only if the current zoom lies strictly
									// inside its selectable zoom range. This matches what can be
									// selected at that scale.
									if (scale > e.MinZoomSelect && scale < e.MaxZoomSelect)
									{
										mSpyHighlight = e;
										minD = dist;
									}
								}
							}
						}
                    }
                }
            }

            // Middle-clicking promotes the current highlight to the spied entity. A click with
            // nothing highlighted keeps the previous spy target.
            if (Game.Mouse.MButtonJustPressed)
            {
                if (mSpyHighlight != null)
                {
                    mSpyEntity = mSpyHighlight;
                }
            }


            mSpyText.Clear();
            if (mSpyEntity != null)
            {
                // A spy target that has been deactivated is dropped, so its stats stop showing.
                if (!mSpyEntity.Active)
                {
                    mSpyEntity = null;
                }
            }
            if (mSpyEntity != null)
            {
                mSpyText.AddString("Type: " + mSpyEntity.Type);
                // With "##.00", 5.5 prints as "5.50" and 0.25 prints as ".25", since the integer
                // digits are optional.
                mSpyText.AddString("Energy: " + mSpyEntity.CurrentEnergy.ToString("##.00") + " / " + mSpyEntity.MaxEnergy.ToString("##.00"));
                mSpyText.AddString("Attribs: " + mSpyEntity.Attribs.Energy.ToString("0.0") + " : " + mSpyEntity.Attribs.Strength.ToString("0.0") + " : " + mSpyEntity.Attribs.Speed.ToString("0.0"));
            }

            
            // Rings are drawn only while the window is visible. The spied entity gets an opaque
            // ring and the mouse highlight gets a half-transparent one.
            if (!this.Hidden)
            {
                if (mSpyEntity != null)
                {
                    Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyEntity.Position, mSpyEntity.Radius, 3f, new ColorF(0.4f, 0.5f, 0.4f, 1f));
                }

                if (mSpyHighlight != null)
                {
                    Game.DrawSprite(Game.TextureIndex.ThickRing, mSpyHighlight.Position, mSpyHighlight.Radius, 3f, new ColorF(0.5f, 0.6f, 0.5f, 0.5f));                    
                }
            }

        }

        GameEntity mSpyEntity;
        GameEntity mSpyHighlight;
        TextWidget mSpyText;

    }
}
