/*
 * Models an asteroid: it holds one agent list per faction, its structures and the surface root
 * nodes they stand on. It also tracks core health, which enemy agents drain to capture it and
 * friendly agents restore. Setup runs in order: the constructor builds shared name fragments,
 * Initialise creates the agent lists, a name and a default radius of 200, and Activate sizes the
 * radius and send distance. FindNeighbours then links nearby asteroids before PostInitialise
 * widens the send distance. Each frame Update applies deferred agent removals, regrows core
 * health, and updates structures, surface nodes and the looping sound. Render picks outline, rings
 * and sprites by on-screen size.
 */
using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;
using System.Drawing;

namespace Dyson
{
    class Asteroid : GameEntity
    {
        /// <summary>
        /// Caps the outline polygon's sections and sizes the shared vertex buffer at 96 * 4 = 384
        /// entries.
        /// </summary>
        const int mMaxNumSectionsToDraw = 96;
        /// <summary>
        /// Agent cap checked by CanAddAgent, against all agents of a faction, locked or not.
        /// </summary>
        const int mAgentCap = 500;
        /// <summary>
        /// Spawn cap checked by CanSpawnAgent. GetSurfaceNode also uses it as the number of angles
        /// to try.
        /// </summary>
        const int mSpawnCap = 32;

        private bool mInitialised;
        public bool Moveable { get { return mMoveable; } set { mMoveable = value; } }
        public bool Initialised { get { return mInitialised; } }
        private bool mMoveable = true;
        private string mName;
        public string Name { get { return mName; } }

        private DeferredList<Asteroid> mNeighbours = new DeferredList<Asteroid>();
        public DeferredList<Asteroid> Neighbours { get { return mNeighbours; } }

        /// <summary>
        /// One list per faction; the lists stay null until Initialise runs, so agent queries before
        /// that fail.
        /// </summary>
        private DeferredList<Agent>[] mPresentAgents = new DeferredList<Agent>[ColonyGame.NumFactions];
        public DeferredList<Agent> Agents(int faction) { return mPresentAgents[faction]; }
        /// <summary>
        /// Counts every agent of the other factions, locked ones included, unlike GetNumAgents.
        /// </summary>
        public int GetNumAgentsExcluding(int faction)
        {
            int numAgents = 0;
            for (int f = 0; f < ColonyGame.NumFactions; ++f)
            {
                if (f != faction)
                {
                    numAgents+=mPresentAgents[f].Count;
                }
            }
            return numAgents;
        }
        /// <summary>
        /// Counts only this faction's agents whose Locked() is false, the ones that can be sent or
        /// spent on a structure.
        /// </summary>
        public int GetNumAgents(int faction)
        {
            int numAgents = 0;
            for (int n = 0; n < mPresentAgents[faction].Count; ++n)
            {
                if (!mPresentAgents[faction][n].Locked())
                {
                    ++numAgents;
                }
            }
            return numAgents;
        }


        private List<Structure> mStructures = new List<Structure>();
        public List<Structure> Structures { get { return mStructures; } }

        /// <summary>
        /// Nodes can outlive their structures; GetFreeSurfaceNode reuses any node that no structure
        /// points at.
        /// </summary>
        private List<RootNode> mSurfaceNodes = new List<RootNode>();


        float mRotation;
        /// <summary>
        /// Starts at 1; Activate sets the cap to 0.5 + Energy, and Update clamps health to that cap
        /// each frame.
        /// </summary>
        float mCoreHealth = 1.0f;
        int mOwner = 0;

        public float Rotation { get { return mRotation; } }
        public float CoreHealth { get { return mCoreHealth; } }
        public float MaxCoreHealth = 1.0f;
        public int Owner { get { return mOwner; } set { mOwner = value; } }
        /// <summary>
        /// Countdown in seconds. A pending battle warning is shown only when it runs out, so at
        /// most once every mWarningFrequency seconds.
        /// </summary>
        float mWarningTimer = 0.0f;
        float mWarningFrequency = 2;
        bool mSendWarning = false;
        public bool SendBattleWarning { set { mSendWarning = value; } }


        /// <summary>
        /// -1 means no sound channel is held; SoundLoopUpdate takes and releases the channel.
        /// </summary>
        int mLoopChannel = -1;
        int mLoopSample = -1;
        int leftpan;
        int rightpan;
        float mTargetVolume;
        float mCurrentVolume;

        /// <summary>
        /// Static, so the name fragments are built once by the first asteroid constructed and
        /// shared by all.
        /// </summary>
        static List<string>[] mFragments = null;
        int mSprayTimer = 0;


        public Asteroid(Vector3f position)
        {
            Position = position;
            if (mFragments == null)
            {
                mFragments = new List<string>[3];
                string[] first =  {"AS", "GANY", "ELO", "DORI", "ENO", "BET", "AL", 
                                   "TI", "KOR", "ITO", "FRE", 
                                   "A-", "B-", "C-"};
                mFragments[0] = new List<string>(); mFragments[0].AddRange(first);

                string[] second = {"TER", "DOS", "MEG", "MED", "SED", "PAE", "VIT", 
                                    "TRO", "ART", "BEN", "JUN", "PAL", "BUN", "RAN"};
                mFragments[1] = new List<string>(); mFragments[1].AddRange(second);
                string[] third= { "A", "AL", "E", "ER", "ET", "I", "IN", "O", "ON", "OR"};

                mFragments[2] = new List<string>(); mFragments[2].AddRange(third);
                // Adds ten numeric tags to the last fragment list. Next(1223, 6990) never returns
                // 6990, and Next(10) adds a suffix only for 0, 1 or 2, so three times in ten.
                for (int i = 0; i < 10; ++i)
                {
                    string id = "-" + Game.LevelRandom.Next(1223, 6990);
                    switch (Game.LevelRandom.Next(10))
                    {
                        case 0:
                            id += "_X";
                            break;
                        case 1:
                            id += "_Z";
                            break;
                        case 2:
                            id += "_Y";
                            break;
                    }

                    mFragments[2].Add(id);
                }
            }
        }

        /// <summary>
        /// Radius comes from the attributes: a weighted sum divided by the radius span, clamped to
        /// 0..1, raised to RadiusPower, then mapped onto MinRadius..MaxRadius. For example, a
        /// fraction of 0.5 with power 2 gives MinRadius + 0.25 of the span.
        /// </summary>
        public override void Activate(Attributes a)
        {
 	        base.Activate(a);
            MaxCoreHealth = 0.5f + Attribs.Energy;
            float times = a.Energy * Globals.Asteroids.SizeFromEnergy
                + a.Strength * Globals.Asteroids.SizeFromStrength
                + a.Speed * Globals.Asteroids.SizeFromSpeed;
            float diff = Globals.Asteroids.MaxRadius - Globals.Asteroids.MinRadius;
            times /= diff;
            Utils.Clamp(ref times, 0, 1);
            float rad = Globals.Asteroids.MinRadius + ((float)Math.Pow(times, Globals.Asteroids.RadiusPower)) * diff;

            if (rad > Globals.Asteroids.MaxRadius) rad = Globals.Asteroids.MaxRadius;
            SetRadius(rad);

            // The radius as a fraction of the span, 0 to 1. It drives the send distance the same
            // way, so bigger asteroids send farther.
            float radiusTimes = (Radius - Globals.Asteroids.MinRadius) / diff;
            float timesToMaxSendDist = Globals.Asteroids.MinSendDist + ((float)Math.Pow(radiusTimes, Globals.Asteroids.SendDistPower)) * (Globals.Asteroids.MaxSendDist - Globals.Asteroids.MinSendDist);
            mSendDistance = timesToMaxSendDist;
        }

        float mSendDistance = 0;
        /// <summary>
        /// Call after FindNeighbours. If the send distance is below the nearest neighbour's
        /// distance, itself capped at MAXASTEROIDNEIGHBOURDIST, it becomes that distance + 100. For
        /// example, send 300 with the nearest neighbour at 450 gives 550.
        /// </summary>
        public void PostInitialise()
        {
            float dist = Globals.G.MAXASTEROIDNEIGHBOURDIST;
            foreach (Asteroid a in mNeighbours)
            {
                dist = Math.Min(dist, (Position - a.Position).Length);
            }

            if (mSendDistance < dist)
            {
                mSendDistance = dist + 100;
            }
        }

        public void SetRadius(float radius)
        {
            mRadius = radius;
        }

        /// <summary>
        /// The name joins one random pick from each fragment list, in list order.
        /// </summary>
        public void Initialise()
        {
            mInitialised = true;
            mName = "";
            for (int f = 0; f < mFragments.Length; ++f)
            {
                mName += mFragments[f][Game.LevelRandom.Next(mFragments[f].Count)];
            }

            for (int f = 0; f < ColonyGame.NumFactions; ++f)
            {
                mPresentAgents[f] = new DeferredList<Agent>();
            }
            mSelectable = true;
            mMinSelectableZoom = 0;
            mMaxSelectableZoom = 10;
            mType = EntityType.Asteroid;
            // Default radius; Activate's SetRadius overwrites it only if Activate runs after this.
            mRadius = 200;
            mRotation = (float)(Game.LevelRandom.NextDouble() * 2 * Math.PI);
        }


        /// <summary>
        /// Queues removal of agents now on another asteroid. RemoveDeferred is used because the
        /// list is being enumerated; Update's ProcessDeferred applies the change.
        /// </summary>
        public void CheckAgents()
        {
            for (int f = 0; f < ColonyGame.NumFactions; ++f)
            {
                foreach (Agent a in mPresentAgents[f])
                {
                    if (a.CurrentAsteroid != this)
                    {
                        mPresentAgents[f].RemoveDeferred(a);
                    }
                }
            }
        }

        public override void Update(float time)
        {
            // Counts frames, not seconds: PerformCaptureFanfare sets 200. Particles, two per
            // frame, are made only while visible and on screen.
            if (mSprayTimer > 0 )
            {
                mSprayTimer--;
                if(IsVisible() && OnScreen)
                {
                    for(int i = 0; i < 2; ++i)
                    {
                        // Random direction, with speed up to half the radius, coloured with one of
                        // five faction shades.
                        float rot1 = 2*(float)Math.PI*(float)Game.GameRandom.NextDouble();

                        float dist1 = Radius/2;
                        ColorF c = ColonyGame.GetFactionColour(Owner,Game.GameRandom.Next(0,5));
                        mGame.Particle(ParticleType.Circle,Position,new Vector3f(rot1)*dist1*(float)Game.GameRandom.NextDouble(),c,c);
                    }
                }
            }

            mWarningTimer -= time;
            // When the timer expires it restarts whether or not a warning was pending; a flag set
            // meanwhile waits for the next expiry.
            if (mWarningTimer < 0)
            {
                if (mSendWarning)
                {
                    mSendWarning = false;

                    ColorF c = new ColorF(1, 0, 0, 1);
                    mGame.Particle(ParticleType.Warning,Position,new Vector3f(0,0,0),c,c);
                }
                mWarningTimer = mWarningFrequency;
            }


            // Regrows 0.01 per second, so going from 0.5 to a cap of 1.0 takes 50 seconds.
            mCoreHealth += time * 0.01f;
            if (mCoreHealth > MaxCoreHealth)
            {
                mCoreHealth = MaxCoreHealth;
            }

            // Applies queued adds and removes, including those from CheckAgents, once per frame.
            for (int f = 0; f < ColonyGame.NumFactions; ++f)
            {
                mPresentAgents[f].ProcessDeferred();
            }

            // Wraps the angle back by one turn so it stays near 0..2π.
            if (mRotation > 2 * Math.PI)
            {
                mRotation -= (float)(2 * Math.PI);
            }

            foreach (Structure s in mStructures)
            {
                s.Update(time);
            }

            foreach (RootNode r in mSurfaceNodes)
            {
                r.SurfaceNodeUpdate(time);
            }

            SoundLoopUpdate();

            base.Update(time);
        }

        /// <summary>
        /// Sends up to number agents. Only unlocked agents still on this asteroid qualify, with no
        /// target or this asteroid as target. Agents whose TryTravel fails are not counted, so
        /// fewer than asked may go; returns how many left.
        /// </summary>
        public int SendAgentsToTarget(int faction, int number, Asteroid asteroid)
        {
            if (number > mPresentAgents[faction].Count)
            {
                number = mPresentAgents[faction].Count;
            }
            int numSent = 0;
            for(int n = 0; n < mPresentAgents[faction].Count; n++)
            {
                if (mPresentAgents[faction][n].CurrentAsteroid == this && !mPresentAgents[faction][n].Locked())
                {
                    if(mPresentAgents[faction][n].TargetAsteroid == null || mPresentAgents[faction][n].TargetAsteroid == this)
                    {
                        if (mPresentAgents[faction][n].TryTravel(asteroid))
                        {
                            numSent++;
                        }
                        if(numSent >= number)
                        {
                            break;
                        }
                    }
                }
            }
            return numSent;
        }

        /// <summary>
        /// The same radius is returned for any angle, so the outline is a regular polygon.
        /// </summary>
        private float GetGroundHeight(float angle)
        {
            return mRadius;
        }

        /// <summary>
        /// Static scratch buffers shared by every asteroid's Render; mDrawVerts keeps the outline
        /// for the point polygon drawn later in the same call.
        /// </summary>
        static Vector3f[] mDrawVerts = new Vector3f[mMaxNumSectionsToDraw * 4];
        static Vector3f[] mDrawVerts2 = new Vector3f[3];
        public override void Render(float scale)
        {
            base.Render(scale);

            // Radius in pixels; the level-of-detail fades below are keyed to this value.
            float screenRadius = mRadius * scale;
            // the limit is 20px per section radius

            if (IsVisible())
            {
                ColorF c;
                

                c = ColonyGame.GetFactionColour(Owner, 2);
                float alpha = 0.1f;
                // Below scale 0.12 the atmosphere goes from alpha 1 at scale 0 to 0.1 at 0.12.
                // Scale 0.06 gives 1 - 0.45 = 0.55.
                if(scale < 0.12f)
                {
                    alpha = 1 - ((scale / 0.12f ) * 0.9f);
                }
                c.A = alpha;
                Game.DrawSprite(Game.TextureIndex.Atmosphere, Position, Radius * 2.5f, 1, c);
            }
            int minNumSectionsToDraw = 8;
            int maxNumSectionsToDraw = mMaxNumSectionsToDraw;
            // Screen circumference split into one section per 20 pixels, clamped to 8..96. A
            // 100-pixel radius gives 628 / 20 = 31 sections.
            float totalAngle = (float)(Math.PI * 2 * screenRadius);

            float maxSectionAngle = 20;

            int lenDrawVerts = (int)(totalAngle / maxSectionAngle);
            if (lenDrawVerts < minNumSectionsToDraw)
                lenDrawVerts = minNumSectionsToDraw;
            if (lenDrawVerts > maxNumSectionsToDraw)
                lenDrawVerts = maxNumSectionsToDraw;

            float sectionAngle = (float)(Math.PI * 2);
            sectionAngle /= lenDrawVerts;
            float drawAngle = mRotation;
            float angleCount = 0;
            int numSide = 0;
            float gh = GetGroundHeight(0);
            // Builds the outline a vertex at a time. Each new vertex forms a triangle with the
            // previous vertex and the centre, drawn into the mask.
            for (int i =0;i < lenDrawVerts; ++i)
            {
                float nextGH = GetGroundHeight(angleCount + sectionAngle);
                mDrawVerts[numSide] = Position;
                mDrawVerts[numSide].X += (float)Math.Cos(drawAngle) * gh;
                mDrawVerts[numSide].Y += (float)Math.Sin(drawAngle) * gh;
                drawAngle += sectionAngle;
                angleCount += sectionAngle;

                if (numSide > 0 && numSide <= lenDrawVerts)
                {
                    int second = numSide - 1;
                    int first = numSide;
                    if(first == lenDrawVerts)
                    {
                        first = 0;
                    }
                    
                    mDrawVerts2[0] = mDrawVerts[first];
                    mDrawVerts2[1] = mDrawVerts[second];
                    mDrawVerts2[2] = Position;

                    Game.MaskBlitter.Draw(mDrawVerts2, null, new ColorF(1, 1, 1, 1));
                }

                ++numSide;
                gh = nextGH;


            }
            // Closing triangle: numSide now equals lenDrawVerts, so first wraps to vertex 0 and
            // joins the last vertex to the first.
            if (numSide > 0 && numSide <= lenDrawVerts)
            {
                int second = numSide - 1;
                int first = numSide;
                if (first == lenDrawVerts)
                {
                    first = 0;
                }

                mDrawVerts2[0] = mDrawVerts[first];
                mDrawVerts2[1] = mDrawVerts[second];
                mDrawVerts2[2] = Position;

                Game.MaskBlitter.Draw(mDrawVerts2, null, new ColorF(1, 1, 1, 1));
                
            }
            // Point size in world units shrinks as scale grows, so the outline points keep a
            // steady on-screen size.
            float pointSize = 1 / (scale * 2.5f);
            float minDist = 10;
            float minMax = 20;
            float maxMax = 40;
            float lMaxMax = 80;
            
            // Thick ring below 20 px: ringAlpha runs from 0 at 10 px to 1 at 20 px, and it is
            // drawn at 1 - ringAlpha. At 15 px it is half opaque.
            if (screenRadius < minMax)
            {
                float ringAlpha = 0;
                if(screenRadius > minDist)
                {
                    float screenDiff = minMax - minDist;
                    ringAlpha = (screenRadius - minDist) / screenDiff;
                }

                Game.DrawSprite(Game.TextureIndex.ThickRing, Position, mRadius* 1.35f, 1, new ColorF(0, 0, 0, 1-ringAlpha));
            }
            // Thin ring between 10 and 80 px: it fades in from 10 to 20 px, is fully opaque from
            // 20 to 40 px, and fades out from 40 to 80 px. At 60 px its alpha is 0.5.
            if(screenRadius > minDist && screenRadius < lMaxMax)
            {
                float ringAlpha = 0;
                if(screenRadius < minMax)
                {
                    float sceeenDiff = minMax - minDist;
                    ringAlpha = 1 - ((screenRadius - minDist) / sceeenDiff);
                }

                if(screenRadius > maxMax)
                {
                    float screenDiff = lMaxMax - maxMax;
                    ringAlpha = (screenRadius - maxMax) / screenDiff;
                }
                Game.DrawSprite(Game.TextureIndex.Ring, Position, mRadius * 1.05f, 1, new ColorF(0, 0, 0, 1 - ringAlpha));
            }
            // Above 40 px the outline points fade in, reaching full alpha at 80 px; 60 px gives
            // 0.5.
            if (screenRadius > maxMax)
            {
                float pointAlpha2 = 1;
                if(screenRadius < lMaxMax)
                {
                    float screenDiff = lMaxMax - maxMax;
                    pointAlpha2 = (screenRadius - maxMax) / screenDiff;
                }
                Game.DrawPolygon(Game.TextureIndex.Point, mDrawVerts, numSide, new ColorF(0, 0, 0, pointAlpha2), pointSize);
            }

            if (IsVisible())
            {
                float minAlpha = 0.16f;
                float maxAlpha = 0.20f;
                // Between scale 0.16 and 0.20 the surface nodes fade in linearly; above 0.20 they
                // are fully opaque.
                if (scale > minAlpha)
                {
                    float edgeAlpha = 1;
                    if (scale < maxAlpha)
                    {
                        edgeAlpha = (scale - minAlpha) / (maxAlpha - minAlpha);
                    }
                    else
                    {
                        edgeAlpha = 1;
                    }
                    foreach (RootNode rn in mSurfaceNodes)
                    {
                        ColorF ci = ColonyGame.GetFactionColour(rn.Owner);                        
                        ci.A = edgeAlpha;
                        rn.Render(ci);
                    }
                }
                minAlpha = 0.07f;
                maxAlpha = 0.16f;
                // Second pass from scale 0.07, fading up to 0.9 alpha at 0.16. It draws the nodes
                // again plus three faction spots: one at the asteroid radius and two of fixed size
                // 50 and 80.
                if (scale > minAlpha)
                {
                    ColorF ci;
                    float edgeAlpha;
                    if (scale > minAlpha)
                    {
                        edgeAlpha = 1;
                        if (scale < maxAlpha)
                        {
                            edgeAlpha = (scale - minAlpha) / (maxAlpha - minAlpha);
                        }
                        else
                        {
                            edgeAlpha = 1;
                        }
                        edgeAlpha *= 0.9f;
                        foreach (RootNode rn in mSurfaceNodes)
                        {

                            ci = ColonyGame.GetFactionColour(rn.Owner);
                            ci.A = edgeAlpha;
                            rn.Render(ci);
                        }

                        ci = ColonyGame.GetFactionColour(Owner, 1);
                        ci.A = edgeAlpha;
                        Game.DrawSprite(Game.TextureIndex.Spot, Position, Radius, 1, ci);
                        ci = ColonyGame.GetFactionColour(Owner, 1);
                        ci.A = edgeAlpha;
                        Game.DrawSprite(Game.TextureIndex.Spot, Position, 50, 1, ci);
                        ci = ColonyGame.GetFactionColour(Owner, 1);
                        ci.A = edgeAlpha;
                        Game.DrawSprite(Game.TextureIndex.Spot, Position, 80, 1, ci);
                    }
                }
            }
            else
            {
                // Not visible: only a faint grey filled disc is drawn.
                Game.DrawSprite(Game.TextureIndex.CircleFill, Position, mRadius, 1.1f, new ColorF(0.5f, 0.5f, 0.5f, 0.3f));
            }

            // Debug level 2 draws a line to each neighbour, with width 1/scale to stay about one
            // pixel on screen.
            if (mGame != null && mGame.DebugInfo == 2)
            {
                foreach (Asteroid n in mNeighbours)
                {
                    Game.DrawLine(Position, n.Position, new ColorF(0, 0.6f, 0.2f, 0.2f), 1/scale);
                }
            }
        }

        public override void DrawInfo(float alpha, float scale)
        {
            Vector2f p2 = mGame.GetScreenCoords(Position);
            
            // The pan values are printed only while a loop channel is held, since they are reset
            // to 0 when it is released.
            if (mLoopChannel != -1)
            {
                Game.Font.PrintString(leftpan.ToString()+", "+rightpan.ToString(), (int)p2.X, (int)p2.Y, Color.White, true, 1, true);
            }
        }

        public override void MenuMessage(int result)
        {

        }

        public bool CanAddAgent(int faction)
        {
            return mPresentAgents[faction].Count < mAgentCap;
        }
        public bool CanSpawnAgent(int faction)
        {
            return mPresentAgents[faction].Count < mSpawnCap;
        }
        /// <summary>
        /// No cap is checked here and the result is always true; CanAddAgent is the separate test.
        /// </summary>
        public bool Add(Agent agent)
        {
            mPresentAgents[agent.Owner].Add(agent);
            return true;
        }

        /// <summary>
        /// Removes at once, unlike CheckAgents, which defers the removal to the next Update.
        /// </summary>
        public void Leaving(Agent agent)
        {
            mPresentAgents[agent.Owner].Remove(agent);
        }

        public override void Select()
        {
        }

        public int FreeSlots()
        {
            return Globals.Asteroids.MaxNumStructures - mStructures.Count;
        }
        public bool AvailableStructureSpace()
        {
            return mStructures.Count < Globals.Asteroids.MaxNumStructures;
        }

        public void RemoveSurfaceNode(RootNode node)
        {
            mSurfaceNodes.Remove(node);
        }

        /// <summary>
        /// Reuses a node with no structure if there is one. Otherwise it tries 32 angles 2π/32
        /// (11.25°) apart, from a random start on the rim. A spot is rejected if it lies within
        /// squared distance 200, about 14 units, of an existing node. Returns null if every try
        /// fails.
        /// </summary>
        public RootNode GetSurfaceNode()
        {
            RootNode rn = GetFreeSurfaceNode();
            if (rn == null)
            {
                Vector3f potential = Position;
                double rotation = Game.GameRandom.NextDouble() * 2 * Math.PI;

                int tries = mSpawnCap;
                float angIncr = (float)Math.PI * 2 / tries;
                bool okay = false;
                while (tries > 0)
                {
                    potential = Position + (new Vector3f(rotation) * Radius);
                    okay = true;

                    foreach (RootNode n in mSurfaceNodes)
                    {
                        Vector3f diff = n.Position - potential;
                        if (diff.LengthSquared < 200)
                        {
                            okay = false;
                        }
                    }
                    if (okay)
                    {
                        rn = new RootNode(potential, Position, mOwner);
                        mSurfaceNodes.Add(rn);
                        break;
                    }
                    rotation += angIncr;
                    --tries;
                }
            }

            return rn;  
        }

        /// <summary>
        /// A node is free when no structure's SurfaceNode points at it; returns the first in list
        /// order, or null.
        /// </summary>
        public RootNode GetFreeSurfaceNode()
        {
            bool notFree;
            foreach (RootNode n in mSurfaceNodes)
            {
                notFree = false;
                foreach (Structure s in mStructures)
                {
                    if (s.SurfaceNode == n)
                    {
                        notFree = true;
                    }
                }

                if (!notFree)
                {
                    return n;
                }
            }

            return null;
       }

        /// <summary>
        /// Returns null without changes when the structure slots are full. The angle is measured
        /// from the asteroid's rotation, so it is local to the asteroid. Unknown types fall through
        /// to a seeder.
        /// </summary>
        public Structure AddStructure(StructureType type, int owner, bool addGrass)
        {
            Structure s = null;
            
            if (mStructures.Count < Globals.Asteroids.MaxNumStructures)
            {
                RootNode rn = GetSurfaceNode();
                rn.Owner = owner;
                Vector3f spawnPoint = rn.Position;
                float angle = (float)Math.Atan2(spawnPoint.Y - Position.Y, spawnPoint.X - Position.X) - mRotation;
                switch (type)
                {
                    case StructureType.Dyson:
                    default:
                        s = new StructureSeeder(spawnPoint, angle, this, owner, rn);
                        break;
                    case StructureType.Null:
                        s = new StructureNull(spawnPoint, angle, this, owner, rn);
                        break;
                    case StructureType.Defense:
                        s = new StructureDefense(spawnPoint, angle, this, owner, rn);
                        break;
                }            
                mStructures.Add(s);
                if (addGrass)
                {
                    // With addGrass, TreeCost grass pieces are placed 200 units from the structure
                    // at random angles. Pieces are skipped when the pool's Get returns null.
                    int num = Globals.Structures.TreeCost;
                    for (int n = 0; n < num; ++n)
                    {
                        Grass g = Game.Instance.ColonyGame.Grass.Get(Attribs);
                        if (g != null)
                        {
                            spawnPoint = s.Position;
                            Vector3f rand = new Vector3f(Game.GameRandom.NextDouble() * Math.PI * 2);
                            rand *= 200;
                            spawnPoint += rand;
                            g.Reset(s, this, spawnPoint);
                        }
                    }
                }                
            }

            return s;
        }

        /// <summary>
        /// Picks required unlocked agents, one per pass, and gives up with null after 21 passes.
        /// Nothing is changed until a structure is actually made. Then the first picked agent dies
        /// and the rest are pointed at the structure with Plant.
        /// </summary>
        public Structure CreateStructureFromAgents(int faction, StructureType type)
        {
            if (AvailableStructureSpace())
            {
                //Check that we have enough agents...
                int required = 0;
                switch (type)
                {
                    case StructureType.Dyson:
                    case StructureType.Null:
                    default:
                        required = Globals.Structures.TreeCost;
                    break;
                    case StructureType.Defense:
                        required = Globals.StructuresDefense.TreeCost;
                    break;
                }

                // Checks the unlocked count first, so the picking loop can normally fill required
                // in exactly required passes.
                int max = GetNumAgents(faction);
                if (max >= required)
                {
                    int num = 0;
                    int sent = 0;
                    List<Agent> toDestroy = new List<Agent>();


                    while (num < required)
                    {

                        for (int n = 0; n < mPresentAgents[faction].Count; ++n)
                        {
                            Agent a = mPresentAgents[faction][n];
                            if (!toDestroy.Contains(a) && !a.Locked())
                            {
                                toDestroy.Add(a);
                                ++num;
                                break;
                            }
                        }

                        ++sent;
                        if (sent > 20)
                        {
                            return null;
                        }
                    }

                    Structure s = AddStructure(type, faction,false);
                    if (s != null)
                    {
                        for (int n = 0; n < toDestroy.Count; ++n)
                        {
                            if (n == 0)
                            {
                                toDestroy[n].Die();
                            }
                            else
                            {
                                toDestroy[n].CurrentTargetStructure = s;
                                toDestroy[n].Plant(s.Position);
                            }
                        }
                        PlayCreateTreeSound();

                        return s;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Nothing plays when the asteroid is not visible. Human-owned asteroids override the
        /// computed volume with the full configured level.
        /// </summary>
        public void PlayCreateTreeSound()
        {
            if (!IsVisible())
            {
                return;
            }
            mMinSoundScale = 0.1f;
            mMaxSoundScale = 1;
            int leftPan = 0;
            int rightPan = 0;
            int volume = 0;
            GetSoundVolumes(ref leftPan, ref rightPan, ref volume, Globals.Structures.SoundVolume);
            if (Owner == Colony.FACTION_HUMAN)
            {
                volume = (int)Globals.Structures.SoundVolume;
            }
            if (volume > 0)
            {
                Game.Instance.TreeSounds.PlaySound("plant", volume, leftPan, rightPan);
            }  
        }

        public float DistanceTo(Asteroid node)
        {
            return (node.Position - Position).Length;
        }

        /// <summary>
        /// Links are made both ways; the other asteroid checks Contains so it does not list this
        /// one twice.
        /// </summary>
        public void FindNeighbours(List<Asteroid> Asteroids)
        {
            float maxDist = Globals.G.MAXASTEROIDNEIGHBOURDIST;
            for (int a = 0; a < Asteroids.Count; ++a)
            {
                if (Asteroids[a] != this && Asteroids[a].DistanceTo(this) < maxDist)
                {
                    mNeighbours.Add(Asteroids[a]);
                    if (Asteroids[a].Neighbours.Contains(this) == false)
                    {
                        Asteroids[a].Neighbours.Add(this);
                    }
                }
            }
        }

        /// <summary>
        /// Enemy hits remove 0.05 + Strength * 0.3; Strength 0.5 takes 0.2 a hit, so from 1.0 the
        /// sixth hit drops it below 0 and captures. Capture resets health to 0.5. Friendly agents
        /// heal 0.05 + Energy * 0.3, up to MaxCoreHealth.
        /// </summary>
        public void AttackCore(Agent a)
        {         
            if (a.Owner != Owner)
            {
                mCoreHealth -= 0.05f + a.Attribs.Strength * 0.3f;
                if (mCoreHealth < 0)
                {
                    int oldOwner = Owner;
                    mCoreHealth = 0.5f;
                    int newOwner = a.Owner;
                    ChangeOwner(newOwner);
                    // A seeder with grass is added only when the new owner is not 0.
                    if (Owner != 0)
                    {
                        AddStructure(StructureType.Dyson, newOwner, true);
                        PlayCreateTreeSound();
                    }

                    PerformCaptureFanfare(oldOwner);
                    
                }
            }
            else
            {
                mCoreHealth += 0.05f + a.Attribs.Energy * 0.3f;
                if (mCoreHealth > MaxCoreHealth)
                {
                    mCoreHealth = MaxCoreHealth;
                }
            }
        }


        /// <summary>
        /// Plays for visible or human-owned asteroids: a random tree0..tree4 sample, or "lose" at
        /// full volume when the human just lost it. Starts the 200-frame particle spray.
        /// </summary>
        public void PerformCaptureFanfare(int prevOwner)
        {
            if (IsVisible() || Owner == Colony.FACTION_HUMAN)
            {
                int leftPan = 0; int rightPan = 0; int volume = 0;
                GetSoundVolumes(ref leftPan, ref rightPan, ref volume, Globals.Asteroids.TakeoverVolume);
                string sample = "tree" + Game.GameRandom.Next(0, 5);

                if (Owner == Colony.FACTION_HUMAN)
                {
                    volume = Globals.Asteroids.TakeoverVolume;
                }
                if (prevOwner == Colony.FACTION_HUMAN)
                {
                    volume = Globals.Asteroids.TakeoverVolume;
                    sample = "lose";
                }
                Game.Instance.TreeSounds.PlaySound(sample, volume, leftPan, rightPan);
                mSprayTimer = 200;
            }
        }

        /// <summary>
        /// Structures follow the new owner here; surface nodes keep their own Owner until
        /// AddStructure reassigns one.
        /// </summary>
        public void ChangeOwner(int newOwner)
        {
 	        Owner = newOwner;
            foreach(Structure s in mStructures)
            {
                s.Owner = newOwner;
            }
        }

        /// <summary>
        /// Eases the volume 1% of the gap per frame; from 0 toward 100 it reaches 1 after one
        /// frame. A channel is taken when volume rises above 0, and a looped sample starts at
        /// volume 0. The channel is released once the truncated volume drops back to 0.
        /// </summary>
        public void SoundLoopUpdate()
        {
            float volume = Globals.Asteroids.MaxVolume;
            int l = 0;
            int r = 0;
            int c = 0;
            GetSoundVolumes(ref l, ref r, ref c, volume);
            mTargetVolume = c;
            mCurrentVolume += (mTargetVolume - mCurrentVolume) * 0.01f;
            int currentVolume = (int)(mCurrentVolume - 0.1f);

            if (currentVolume < 0)
            {
                currentVolume = 0;
            }


            if (mLoopChannel == -1)
            {
                if (currentVolume > 0 || mLoopSample != Owner && currentVolume == 0)
                {
                    mLoopSample = Owner;
                    if (mLoopSample > Game.Instance.SatelliteLoops.NumLoadedSounds)
                    {
                        mLoopSample -= Game.Instance.SatelliteLoops.NumLoadedSounds-2;
                    }

                    bool success = Game.Instance.SatelliteLoops.GetFreeChannel(ref mLoopChannel);
                    if (success)
                    {
                        Game.Instance.SatelliteLoops.PlayLoopedSoundInChannel(mLoopChannel, "loop" + mLoopSample, 0);
                    }
                }
            }
            else
            {
                if (currentVolume == 0)
                {
                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).Stop();
                    mLoopChannel = -1;
                    leftpan = 0;
                    rightpan = 0;
                }
                else
                {
                    // Pan values are stored so DrawInfo can show them, then applied with the
                    // volume to the held channel.
                    leftpan = l;
                    rightpan = r;
                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).SetPanning(leftpan, rightpan);
                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).Volume = currentVolume;
                }
            }
        }


        public float GetSendDistance()
        {
            return mSendDistance;
        }

        /// <summary>
        /// Only the surface nodes are shifted; structures and the asteroid position are not touched
        /// here.
        /// </summary>
        public void MoveRoots(Vector3f offset)
        {
            foreach (RootNode rn in mSurfaceNodes)
            {
                rn.Move(offset);
            }
        }

        public bool ContainsSurfaceNode(RootNode node)
        {
            return mSurfaceNodes.Contains(node);
        }


        /// <summary>
        /// True when there are no structures and no nodes, or when every structure's
        /// IsRootStillGrowing is true. One structure that is done growing makes it non-barren.
        /// </summary>
        public bool IsBarren()
        {
            if (mStructures.Count > 0)
            {
                foreach (Structure s in mStructures)
                {
                    if (!s.IsRootStillGrowing)
                        return false;
                }
            }
            else if(mSurfaceNodes.Count > 0)
            {
                return false;
            }

            return true;
        }
    }
}
