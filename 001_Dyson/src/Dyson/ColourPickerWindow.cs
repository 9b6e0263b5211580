/*
 * Shows a ring of colour spots around a seedling preview and lets the player pick one. Update
 * places the window from the screen size, fades the ring in while the mouse is near it and tracks
 * which spot is hovered. On a click it stores the choice, re-randomises team colours and sets new
 * target colours for the preview. Draw renders the preview with the eased colours and each spot
 * with its hover highlight, a ring on the selected spot and a question mark on spot 0.
 */
using System;
using Jalromex.UI;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using System.Drawing;

namespace Dyson
{
    class ColourPickerWindow : Window
    {
        public ColourPickerWindow(UI manager)
            : base(manager, null, new Rectangle(240, 200, 0, 0))
        {
            Moveable = false;
            Resizeable = false;
            HasCloseButton = false;
            
            // One spot per static team colour, plus spot 0, which selects player colour -1.
            mSizes = new float[ColonyGame.GetNumStaticTeamColours() + 1];
            for (int i = 0; i < mSizes.Length; i++)
            {
                mSizes[i] = mInnerSpotSize;
            }

            // Each preview colour has a current value and a destination; Update moves the current
            // one a tenth of the way each frame, so colour changes fade in.
            mColourDestination1 = mColour1 = ColonyGame.GetFactionColour(1, 0);
            mColourDestination3 = mColour3 = ColonyGame.GetFactionColour(1, 2);
            mColourDestination4 = mColour4 = ColonyGame.GetFactionColour(1, 3);
            mColourDestination5 = mColour5 = ColonyGame.GetFactionColour(1, 4);
        }

        private bool mMouseIn;
        private float mAlpha;
        float mInnerDistance = 128;
        float mOuterDistance = 160;
        float mInnerSpotDistance = 16;
        float mOuterSpotDistance = 24;
        float mInnerSpotSize = 16;
        float mOuterSpotSize = 24;
        private float[] mSizes;

        ColorF mColour1;
        ColorF mColour3;
        ColorF mColour4;
        ColorF mColour5;

        ColorF mColourDestination1;
        ColorF mColourDestination3;
        ColorF mColourDestination4;
        ColorF mColourDestination5;

        int mOverSpot = -1;

        public override void Update()
        {
            // Recomputed every update so the window follows screen size changes, sitting about 30
            // percent across and a third of the way down.
            X = (int)(Game.Instance.ScreenWidth / 3.33f);
            Y = Game.Instance.ScreenHeight / 3;

            //Circle parameters: 128 inner and 160 outer radius 
            //Size parameters: 16 inner and 24 outer radius
            Vector2i offset = Game.Mouse.Position;
            offset -= WorldPosition;

            float mouseDistToCenter = offset.Length;

            // Hysteresis: the ring activates inside 128 pixels but only deactivates beyond 160, so
            // it does not flicker at a single edge.
            if (mMouseIn && mouseDistToCenter > mOuterDistance)
            {
                mMouseIn = false;
            }

            if(mMouseIn == false && mouseDistToCenter < mInnerDistance)
            {
                mMouseIn = true;
            }

            // Alpha closes 10 percent of its gap per update, toward 0.8 when active and toward 0
            // otherwise.
            if(mMouseIn)
            {
                mAlpha += (0.8f - mAlpha) * 0.1f;
            }
            else
            {
                mAlpha += (0.0f - mAlpha) * 0.1f;
            }

            float spotIncrement = (float)(Math.PI * 2 / (ColonyGame.GetNumStaticTeamColours() + 1));

            for (int i = 0; i < mSizes.Length; i++)
            {
                // Spot i sits 96 pixels out at angle i*spotIncrement, shifted by (12, -12) from
                // the window position. Draw uses the same placement, so hit tests match the
                // visuals.
                Vector3f spotPos = new Vector3f(i * spotIncrement) * 96;
                spotPos.X += X + 12;
                spotPos.Y += Y - 12;

                Vector3f offset2 = new Vector3f(Game.Mouse.Position.X, Game.Mouse.Position.Y, 0);
                offset2 -= spotPos;

                // Each spot uses the same hysteresis: hover starts inside 16 pixels and ends
                // beyond 24, and only one spot is tracked at a time.
                if (mOverSpot == i && offset2.Length > mOuterSpotDistance)
                {
                    mOverSpot = -1;
                }

                if(mOverSpot != i && offset2.Length < mInnerSpotDistance)
                {
                    mOverSpot = i;
                }

                if (mOverSpot == i)
                {
                    float newSize = mOuterSpotSize;

                    // A held button shrinks the hovered spot's target size to 80 percent, which is
                    // 19.2 pixels.
                    if (Game.Mouse.LButtonHeld)
                    {
                        newSize *= 0.8f;
                    }

                    if (Game.Mouse.LButtonJustPressed)
                    {
                        // Spot i maps to colour index i - 1. The team colours are re-randomised
                        // and the preview's destinations reloaded, so the preview fades to the new
                        // faction 1 colours.
                        Globals.P.PlayerColour = i - 1;
                        ColonyGame.RandomiseTeamColours();

                        mColourDestination1 = ColonyGame.GetFactionColour(1, 0);
                        mColourDestination3 = ColonyGame.GetFactionColour(1, 2);
                        mColourDestination4 = ColonyGame.GetFactionColour(1, 3);
                        mColourDestination5 = ColonyGame.GetFactionColour(1, 4);
                    }
                    mSizes[i] += (newSize - mSizes[i]) * 0.1f;
                }
                else
                {
                    // Spots that are not hovered ease back to 16 pixels.
                    mSizes[i] += (mInnerSpotSize - mSizes[i]) * 0.1f;
                }
            }

            //Update colour

            mColour1 += (mColourDestination1 - mColour1) * 0.1f;
            mColour3 += (mColourDestination3 - mColour3) * 0.1f;
            mColour4 += (mColourDestination4 - mColour4) * 0.1f;
            mColour5 += (mColourDestination5 - mColour5) * 0.1f;

            base.Update();
        }

        public override void Draw()
        {
            // The seedling preview is drawn at the window position with the eased colours.
            Agent.DrawSeedling(new Attributes(0.5f, 0.5f, 0.5f), 3, new Vector3f(X, Y, 0), 1, 0, 0, 1, 2.5f, mColour1, mColour3, mColour4, mColour5);

            float spotIncrement = (float)(Math.PI * 2 / (ColonyGame.GetNumStaticTeamColours() + 1));

            for (int i = 0; i < ColonyGame.GetNumStaticTeamColours() + 1; i++)
            {
                Vector3f spotPos = new Vector3f(i * spotIncrement) * 96;
                spotPos.X += X + 12;
                spotPos.Y += Y - 12;

                ColorF col;
                if (i == 0)
                {
                    col = ColonyGame.GetFactionColour(i, 1);
                }
                else
                {
                    col = ColonyGame.GetStaticTeamColour(i - 1, 1);
                }
                col.A = mAlpha;
                Game.DrawSprite(Game.TextureIndex.CircleFill, spotPos, mSizes[i], 1, col);

                Batcher.Instance.Flush();

                if(mOverSpot == i)
                {
                    col = new ColorF(1, 1, 1, mAlpha);
                    // The highlight size works out to (size - 16) * 2, so it is 0 at rest and 16
                    // when a hovered spot is fully grown.
                    Game.DrawSprite(Game.TextureIndex.Spot, spotPos, (mSizes[i] - mInnerSpotSize) / mOuterSpotSize * mOuterSpotSize * 2, 1, col);
                    Batcher.Instance.Flush();
                }

                // The ring marks the spot whose index minus one equals the stored player colour.
                if(i - 1 == Globals.P.PlayerColour)
                {
                    if (i == 0)
                    {
                        col = ColonyGame.GetFactionColour(i, 0);
                    }
                    else
                    {
                        col = ColonyGame.GetStaticTeamColour(i - 1, 0);
                    }
                    col.A = mAlpha;
                    Game.DrawSprite(Game.TextureIndex.ThickRing, spotPos, mSizes[i] * 1.5f, 1, col);                    
                }

                if(i == 0)
                {
                    Batcher.Instance.Flush();
                    // Spot 0 carries a '?' whose scale grows from 2 to about 2.67 as the spot
                    // grows.
                    Game.Font.Draw("?", new RectangleF(spotPos.X - 16, spotPos.Y - 16, 32, 32), BitmapFont.HorizontalJustification.Middle, BitmapFont.VerticalJustification.Middle, 0, new ColorF(0, 0, 0, mAlpha), 2 + (mSizes[i] - mInnerSpotSize) / mOuterSpotSize * 2, true);
                }
            }
        }
    }
}
