/*
 * Shows a small hover panel for the asteroid nearest the mouse once the cursor has rested for a
 * set wait. Update runs the timing, searches the colony game's spatial buckets and stores the
 * winner in mSelectedAsteroid. It then places the window near the cursor. Draw reads that same
 * field and renders either a single hidden-state label or the name, three attribute bars and
 * counts. Moving the mouse, or hovering the pause menu or info box, clears the field and hides the
 * window, so a new search runs only after another full wait.
 */
using System.Drawing;

using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.UI;

namespace Dyson
{
    class AsteroidToolTip : Window
    {
        /// <summary>
        /// The asteroid currently shown. While it is non-null the panel stays visible and no new
        /// search runs until it is cleared.
        /// </summary>
        Asteroid mSelectedAsteroid = null;
        /// <summary>
        /// Counts down the seconds the mouse has rested; a search runs only once it drops below
        /// zero.
        /// </summary>
        float mAsteroidTooltipTimer = 0.0f;

        public AsteroidToolTip()
            : base(Game.UI, null, new Rectangle(0, 0, 250, 100))
        {
            HasCloseButton = false;
            Moveable = false;
            Resizeable = false;
        }

        public override void Update()
        {
            if (Game.Instance.ColonyGame == null)
            {
                return;
            }

            // The size is forced here every frame, overriding the 250 by 100 rectangle given to
            // the constructor.
            Width = 184;
            Height = 46;

            mAsteroidTooltipTimer -= Game.TickArgs.SecondsElapsed;

            Vector2i offset = Game.Mouse.Movement;
            // Any mouse motion, or hovering the visible pause menu or info box, restarts the wait
            // and drops a tooltip that is already shown.
            if (offset.X != 0 || Game.Mouse.Movement.Y != 0 ||
                    (!Game.Instance.ColonyGame.PauseMenu.Hidden && Game.Instance.ColonyGame.PauseMenu.Contains(Game.Mouse.Position)) ||
                    (!Game.Instance.ColonyGame.InfoBox.Hidden) && Game.Instance.ColonyGame.InfoBox.Contains(Game.Mouse.Position))
            {
                mAsteroidTooltipTimer = Globals.P.ToolTipWaitUI;

                if (mSelectedAsteroid != null)
                {
                    mSelectedAsteroid = null;
                    Hide();
                }
            }

            // A wait of zero or less in Globals.P.ToolTipWaitUI switches the search off entirely,
            // and a tooltip already on screen also blocks new searches.
            if (mAsteroidTooltipTimer < 0.0f && Globals.P.ToolTipWaitUI > 0.0f && mSelectedAsteroid == null)
            {
                ColonyGame cg = Game.Instance.ColonyGame;
                if (cg != null)
                {
                    Vector3f mouseWorld = cg.Camera.GetMouseWorldPos();
                    RectangleF screenRect = cg.Camera.GetScreenRect();

                    // The bucket range covers the visible rectangle widened by one bucket before
                    // it and, since the end is exclusive, one bucket after it. Example: left edge
                    // in bucket 3 and right edge in bucket 7 give startX 2 and endX 9, so buckets
                    // 2 through 8 are scanned, clamped to 0..NumBuckets.
                    int startX = cg.GetBucket(screenRect.Left) - 1;
                    if (startX < 0) { startX = 0; }
                    int endX = cg.GetBucket(screenRect.Right) + 2;
                    if (endX >= cg.NumBuckets) { endX = cg.NumBuckets; }
                    int startY = cg.GetBucket(screenRect.Top) - 1;
                    if (startY < 0) { startY = 0; }
                    int endY = cg.GetBucket(screenRect.Bottom) + 2;
                    if (endY >= cg.NumBuckets) { endY = cg.NumBuckets; }
                    float scale = cg.Camera.Scale;

                    float maxDist = Globals.Asteroids.AsteroidSelectRadius;

                    // retDist is passed by reference to TrySelect. An asteroid wins only if
                    // TrySelect succeeds with a distance under maxDist, and maxDist then shrinks
                    // so later candidates must be closer still, leaving the nearest one selected.
                    float retDist = maxDist;

                    for (int i = startX; i < endX; ++i)
                    {
                        for (int j = startY; j < endY; ++j)
                        {
                            foreach (GameEntity g in cg.Buckets[i, j])
                            {
                                if (g is Asteroid)
                                {
                                    Asteroid asteroid = (Asteroid)g;

                                    // The asteroid already shown in the info box is skipped, so
                                    // the tooltip never duplicates it.
                                    if (g.TrySelect(mouseWorld, ref retDist) &&
                                            retDist < maxDist && cg.InfoBox.SelectedAsteroid != asteroid)
                                    {
                                        mSelectedAsteroid = asteroid;
                                        maxDist = retDist;
                                    }
                                }
                            }
                        }
                    }
                }

                if (mSelectedAsteroid != null)
                {
                    // The panel sits 16 pixels below the cursor and is pulled left to stay on
                    // screen. It flips above the cursor if it would come within 64 pixels of the
                    // bottom. Example: screen height 720 and mouse Y 650 give Y 666; 666 + 46
                    // exceeds 656, so Y becomes 650 - 46 - 8 = 596.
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

            // base.Update runs every frame, even while the timer is still counting down.
            base.Update();
        }

        public override void Draw()
        {
            if (Game.Instance.ColonyGame == null)
            {
                return;
            }

            // Drawing is skipped until the colony game has had its first update.
            if (Game.Instance.ColonyGame.NeverUpdated)
            {
                return;
            }

            // The window frame is drawn first, so the text and bars batched at z 10 sit on top of
            // it.
            base.Draw();

            if (mSelectedAsteroid != null)
            {
                const float levelAlpha = 0.95f;

                ColorF text;
                ColorF textTransparent = new ColorF(1.0f, 1.0f, 1.0f, 0.9f * levelAlpha);

                const int width = 90;
                const float z = 10.0f;

                // Offsets inside the window: the left column starts at x 8 and the right column at
                // x 90, with rows at y 4, 12, 20 and 28.
                Vector3f position = new Vector3f(8 + WorldPosition.X, 4 + WorldPosition.Y, z);
                Vector3f position2 = new Vector3f(8 + WorldPosition.X, 18 + WorldPosition.Y, z);
                Vector3f position3 = new Vector3f(width + WorldPosition.X, 4 + WorldPosition.Y, z);
                Vector3f position4 = new Vector3f(width + WorldPosition.X, 20 + WorldPosition.Y, z);
                Vector3f position5 = new Vector3f(width + WorldPosition.X, 12 + WorldPosition.Y, z);

                // An asteroid that is not yet visible reveals nothing beyond this label.
                if (!mSelectedAsteroid.IsVisible())
                {
                    Game.Font.BatchString("UNDISCOVERED", position, textTransparent, false, 1.0f);
                }
                else
                {
                    Game.Font.BatchString(mSelectedAsteroid.Name, position, textTransparent, false, 1.0f);

                    // Each bar is the attribute value times 50 pixels; for example, Energy 0.8
                    // gives a 40-pixel bar.
                    float barMultiplier = 50.0f;
                    float pEnergyBarLength = mSelectedAsteroid.Attribs.Energy * barMultiplier;
                    float pStrengthBarLength = mSelectedAsteroid.Attribs.Strength * barMultiplier;
                    float pSpeedBarLength = mSelectedAsteroid.Attribs.Speed * barMultiplier;

                    int yBase = (int)position2.Y;

                    text = new ColorF(1, 1, 0.5f, 0.9f * levelAlpha);

                    string tEnergy = "EN: ";
                    string tStrength = "ST: ";
                    string tSpeed = "SP: ";

                    float scale = 1.0f;

                    int barHeight = 8;
                    // Each label sits 6 pixels above its bar line, and each row moves down 8
                    // pixels.
                    float textY = yBase - 6;

                    // The bars start after the widest of the three labels, so all three line up.
                    float start = System.Math.Max(Game.Font.GetStringWidth(tEnergy, scale),
                                                    Game.Font.GetStringWidth(tStrength, scale));
                    start = System.Math.Max(start, Game.Font.GetStringWidth(tSpeed, scale));

                    start += position2.X;

                    Game.Font.BatchString(tEnergy, new Vector3f(position2.X, textY, z), text, false, scale);
                    Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f(start, yBase, z), new Vector3f((int)(start + pEnergyBarLength), yBase, z), 2.0f, text);
                    yBase += barHeight;
                    textY += barHeight;

                    text = new ColorF(1, 0.5f, 0.5f, 0.9f * levelAlpha);
                    Game.Font.BatchString(tStrength, new Vector3f(position2.X, textY, z), text, false, scale);
                    Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f(start, yBase, z), new Vector3f((int)(start + pStrengthBarLength), yBase, z), 2.0f, text);
                    yBase += barHeight;
                    textY += barHeight;

                    text = new ColorF(0.5f, 0.5f, 1, 0.9f * levelAlpha);
                    Game.Font.BatchString(tSpeed, new Vector3f(position2.X, textY, z), text, false, scale);
                    Game.DrawTexturedLine(Game.TextureIndex.Pixel, new Vector3f(start, yBase, z), new Vector3f((int)(start + pSpeedBarLength), yBase, z), 2.0f, text);

                    // Core health is shown as a truncated percentage; for example, 0.456 becomes
                    // 45.
                    Game.Font.BatchString("CORE ENERGY: " + ((int)(mSelectedAsteroid.CoreHealth * 100.0f)).ToString(),
                        position3, textTransparent, false, scale);
                    Game.Font.BatchString("TREES: " + mSelectedAsteroid.Structures.Count +
                        " / " + Globals.Asteroids.MaxNumStructures, position5, textTransparent, false, scale);
                    Game.Font.BatchString("SEEDLINGS: " + mSelectedAsteroid.GetNumAgents(Colony.FACTION_HUMAN).ToString(),
                        position4 + new Vector3f(0, 0), textTransparent, false, scale);

                    int numCompFactions = ColonyGame.NumFactions;

                    int numEnemyAgents = 0;

                    // The enemy count is the sum of agents from every faction other than the human
                    // one.
                    for (int i = 0; i < numCompFactions; ++i)
                    {
                        if (i != Colony.FACTION_HUMAN)
                        {
                            numEnemyAgents += mSelectedAsteroid.GetNumAgents(i);
                        }
                    }

                    Game.Font.BatchString("ENEMIES: " + numEnemyAgents.ToString(), position4 + new Vector3f(0, 8), textTransparent, false, scale);
                }

                // Flushes the batched strings and lines so they are drawn now, after the window
                // frame.
                Batcher.Instance.Flush();
            }
        }
    }
}
