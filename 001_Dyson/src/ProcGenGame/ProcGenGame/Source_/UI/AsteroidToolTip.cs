/*
 * Shows a small hover panel for the asteroid under a still mouse. Update restarts a ToolTipWait
 * countdown, and hides the panel, whenever the mouse moves or rests over the visible pause menu or
 * info box. Once the countdown runs out, it searches the spatial buckets covering the screen for
 * the nearest asteroid in select range, skipping the one the info box already shows. It then
 * places itself by the cursor and shows. Draw lays out the asteroid's name, three attribute bars,
 * core energy, tree count and agent counts, or only "UNDISCOVERED" if the asteroid is not visible.
 */
using System;

using Jalromex.UI;
using Jalromex.Maths;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;

namespace ProcGenGame
{
    class AsteroidToolTip : Window
    {
        /// <summary>
        /// Non-null only while the panel is showing; it also blocks a new search until the mouse
        /// moves again.
        /// </summary>
        Asteroid mSelectedAsteroid;
        float mAsteroidTooltipTimer;

        public AsteroidToolTip()
            : base(Game.UI, null, new System.Drawing.Rectangle(0,0,250,100))
        {
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
        }


        public override void Update()
        {
            // With no ColonyGame, Update returns before base.Update runs.
            if (Game.Instance.ColonyGame == null)
            {
                return;
            }

            // Size is forced to 184 by 46 every frame, overriding the 250 by 100 given to the
            // constructor.
            Width = 92 * 2;
            Height = 23 * 2;

            mAsteroidTooltipTimer -= Game.TickArgs.SecondsElapsed;
            

            if (Game.Mouse.Movement.X != 0
                || Game.Mouse.Movement.Y != 0
                || (Game.Instance.ColonyGame != null &&
                (Game.Instance.ColonyGame.PauseMenu.Hidden == false &&
                 Game.Instance.ColonyGame.PauseMenu.Contains(Game.Mouse.Position))
                 || (Game.Instance.ColonyGame.InfoBox.Hidden == false &&
                 Game.Instance.ColonyGame.InfoBox.Contains(Game.Mouse.Position))))
            {
                mAsteroidTooltipTimer = Globals.P.ToolTipWait;
                if (mSelectedAsteroid != null)
                {
                    mSelectedAsteroid = null;
                    Hide();
                }
            }

            
            // A ToolTipWait of zero or less disables the panel, since the search then never runs.
            if (mAsteroidTooltipTimer < 0f
                && Globals.P.ToolTipWait > 0f
                && mSelectedAsteroid == null)
            {
                ColonyGame colonyGame = Game.Instance.ColonyGame;
                if (colonyGame != null)
                {
                    Vector3f worldMousePos = colonyGame.Camera.GetMouseWorldPos();

                    RectangleF screenRect = colonyGame.Camera.GetScreenRect();
                    // The range is widened by one bucket before and two after the visible area,
                    // then clamped to [0, NumBuckets]. The loop bounds are exclusive, so
                    // NumBuckets itself is never indexed. With 10 buckets and the right edge in
                    // bucket 9, 11 clamps to 10 and columns up to 9 are visited. The same
                    // GetBucket and NumBuckets serve both axes.
                    int leftBucketX = colonyGame.GetBucket(screenRect.Left) - 1;
                    if (leftBucketX < 0)
                        leftBucketX = 0;
                    int rightBucketX = colonyGame.GetBucket(screenRect.Right) + 2;
                    if (rightBucketX >= colonyGame.NumBuckets)
                        rightBucketX = colonyGame.NumBuckets;
                    int topBucketY = colonyGame.GetBucket(screenRect.Top) - 1;
                    if (topBucketY < 0)
                        topBucketY = 0;
                    int bottomBucketY = colonyGame.GetBucket(screenRect.Bottom) + 2;
                    if (bottomBucketY >= colonyGame.NumBuckets)
                        bottomBucketY = colonyGame.NumBuckets;

                    float selectTargetDist = Globals.Menu.AsteroidSelectRadius;
                    // TrySelect receives this running value by ref; it starts equal to
                    // AsteroidSelectRadius.
                    float selectTargetDistSquared = selectTargetDist;

                    for (int x = leftBucketX; x < rightBucketX; ++x)
                    {
                        for (int y = topBucketY; y < bottomBucketY; ++y)
                        {
                            foreach (GameEntity entity in colonyGame.Buckets[x, y])
                            {
                                if (entity is Asteroid)
                                {
                                    Asteroid asteroid = (Asteroid)entity;
                                    // An asteroid wins only if TrySelect succeeds and leaves a
                                    // value below the current bound. The bound then drops to that
                                    // value, so each later asteroid must beat the best so far.
                                    if (entity.TrySelect(worldMousePos, ref selectTargetDistSquared)
                                        && selectTargetDistSquared < selectTargetDist
                                        && colonyGame.InfoBox.SelectedAsteroid != asteroid)
                                    {
                                        mSelectedAsteroid = asteroid;
                                        selectTargetDist = selectTargetDistSquared;
                                    }
                                }
                            }
                        }
                    }
                }

                if (mSelectedAsteroid != null)
                {
                    // The panel sits 16 px below the cursor and is pulled left to keep its right
                    // edge on screen. If its bottom would come within 64 px of the screen bottom,
                    // it flips above the cursor. With a 720 px screen, height 46 and mouse Y 680,
                    // Y is 696 and 696 + 46 exceeds 656, so Y becomes 680 - 46 - 8 = 626.
                    X = Game.Mouse.X;
                    Y = Game.Mouse.Y + 16;
                    if (X + Width > Game.Instance.ScreenWidth)
                    {
                        X = Game.Instance.ScreenWidth - Width;
                    }
                    if (Y + Height > Game.Instance.ScreenHeight - 64)
                    {
                        Y = Game.Mouse.Y - Height - 8;
                    }
                    Show();
                }
            }

            base.Update();
        }

        public override void Draw()
        {
            base.Draw();

            if (mSelectedAsteroid != null)
            {
                // Positions are in pixels from the window's top left, all at depth 10. The left
                // column starts at x + 8, with the name at y + 4 and the bars from y + 18; the
                // right column starts at x + 90.
                float alpha = 0.95f;
                ColorF colour = new ColorF(1f, 1f, 1f, 0.9f * alpha), colourB;

                float depth = 10f;

                int columnR = 90;

                Vector3f columnOne = new Vector3f(8 + WorldPosition.X, 4 + WorldPosition.Y, depth);
                Vector3f columnThree = new Vector3f(8 + WorldPosition.X, 18 + WorldPosition.Y, depth);

                Vector3f columnR1 = new Vector3f(columnR + WorldPosition.X, 4 + WorldPosition.Y, depth);
                Vector3f columnR2 = new Vector3f(columnR + WorldPosition.X, 20 + WorldPosition.Y, depth);

                Vector3f columnRBar = new Vector3f(columnR + WorldPosition.X, 12 + WorldPosition.Y, depth);
                
                if (mSelectedAsteroid.IsVisible() == false)
                {
                    Game.Font.BatchString("UNDISCOVERED", columnOne, colour, false, 1.0f);
                }
                else
                {
                    Game.Font.BatchString(mSelectedAsteroid.Name, columnOne, colour, false, 1.0f);

                    float width = 50;

                    // Each attribute scales a 50 px bar, so a value of 0.5 draws 25 px.
                    float energyBar = mSelectedAsteroid.Attribs.Energy * width;
                    float strengthBar = mSelectedAsteroid.Attribs.Strength * width;
                    float speedBar = mSelectedAsteroid.Attribs.Speed * width;
                    int columnY = (int)columnThree.Y;

                    colourB = new ColorF(1f, 1f, 0.5f, 0.9f * alpha);

                    string val1 = "EN: ", val2 = "ST: ", val3 = "SP: ";
                    float scale = 1f;
                    int column2Dist = 8;
                    float lastColumnY = columnY - 6f;
                    // Bars start after the widest of the three labels, so all three line up; each
                    // label sits 6 px above its bar, and rows are 8 px apart.
                    float barStart = Math.Max(Game.Font.GetStringWidth(val1, scale), Game.Font.GetStringWidth(val2, scale));
                    barStart = Math.Max(barStart, Game.Font.GetStringWidth(val3, scale));
                    barStart += columnThree.X;

                    Game.Font.BatchString(val1, new Vector3f(columnThree.X, lastColumnY, depth), colourB, false, scale);

                    Game.DrawTexturedLine(Game.TextureIndex.Pixel,
                        new Vector3f(barStart, columnY, depth),
                        new Vector3f((int)(barStart + energyBar), columnY, depth),
                        2, colourB);
                    columnY += column2Dist;
                    lastColumnY += column2Dist;

                    colourB = new ColorF(1f, 0.5f, 0.5f, 0.9f * alpha);
                    Game.Font.BatchString(val2, new Vector3f(columnThree.X, lastColumnY, depth), colourB, false, scale);
                    Game.DrawTexturedLine(Game.TextureIndex.Pixel,
                        new Vector3f(barStart, columnY, depth),
                        new Vector3f((int)(barStart + strengthBar), columnY, depth),
                        2, colourB);
                    columnY += column2Dist;
                    lastColumnY += column2Dist;

                    colourB = new ColorF(0.5f, 0.5f, 1f, 0.9f * alpha);
                    Game.Font.BatchString(val3, new Vector3f(columnThree.X, lastColumnY, depth), colourB, false, scale);
                    Game.DrawTexturedLine(Game.TextureIndex.Pixel,
                        new Vector3f(barStart, columnY, depth),
                        new Vector3f((int)(barStart + speedBar), columnY, depth),
                        2, colourB);

                    // CoreHealth times 100, truncated: 0.456 shows 45.
                    Game.Font.BatchString("CORE ENERGY: " + ((int)(mSelectedAsteroid.CoreHealth*100)),
                        columnR1, colour, false, scale);

                    Game.Font.BatchString("TREES: " + mSelectedAsteroid.Structures.Count + " / " + Globals.Asteroids.MaxNumStructures, 
                        columnRBar, colour, false, scale);

                    // Faction 1 is counted as seedlings and left out of the enemy total, which
                    // sums every other faction.
                    Game.Font.BatchString("SEEDLINGS: " + mSelectedAsteroid.GetNumAgents(1), 
                        columnR2 + new Vector3f(0, 0, 0), colour, false, scale);

                    int numFactions = ColonyGame.NumFactions;
                    int numEnemies = 0;
                    for (int f = 0; f < numFactions; f++)
                    {
                        if (f == 1)
                            continue;

                        numEnemies += mSelectedAsteroid.GetNumAgents(f);
                    }

                    Game.Font.BatchString("ENEMIES: " + numEnemies, 
                        columnR2 + new Vector3f(0, 8, 0), colour, false, scale);

                }

                // Flush runs only when an asteroid is selected, after all text for it has been
                // batched.
                Batcher.Instance.Flush();
            }
        }
    }
}
