/*
 * Models one asteroid in the colony game. It keeps a list of agents for each faction, the
 * structures built on its surface, a root network, a core health that regrows over time, and an
 * owning faction that changes when enemy agents drain the core below zero. A new asteroid is set
 * up in three steps: the constructor, then Initialise, which picks the name and creates the agent
 * lists and root network, and only then Activate, whose SetRadius call writes into that root
 * network. Update advances timers, core regrowth, deferred agent-list changes, structures, roots
 * and the looping ambient sound. Render draws the atmosphere, a filled polygon body, rings or an
 * outline depending on zoom, then the roots and core. Agents arrive through Add and leave through
 * Leaving; CreateStructureFromAgents spends them to place structures on nodes found by
 * GetSurfaceNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

using SdlDotNet;

using Jalromex;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Networks;
using Jalromex.Sound;
using Jalromex.Helpers;

namespace ProcGenGame
{
    /// <summary>
    /// Position, Radius, Attribs, visibility checks and GetSoundVolumes are used here without being
    /// declared, so they come through GameEntity; this class adds faction ownership, core combat
    /// and surface structures on top of them.
    /// </summary>
    class Asteroid : GameEntity
    {

        public bool Moveable
        {
            set
            {
                mMoveable = value;
            }
            get
            {
                return mMoveable;
            }
        }

        bool mMoveable = true;

        /// <summary>
        /// Name fragment tables shared by every asteroid; a name takes one entry from index 0, then
        /// 1, then 2. The first constructor call builds them and every later asteroid reuses them.
        /// </summary>
        static List<string>[] mFragments = null;

        /// <summary>
        /// Becomes true once Initialise has created the agent lists and root network.
        /// </summary>
        bool mInitialised = false;
        public bool Initialised
        {
            get { return mInitialised; }
        }

        protected string mName;
        public string Name
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// Asteroids within linking range, filled from both ends of each link by FindNeighbours.
        /// FindNearestNeighbour reads it, and so do the debug lines in Render.
        /// </summary>
        DeferredList<Asteroid> mNeighbours = new DeferredList<Asteroid>();
        public DeferredList<Asteroid> Neighbours
        {
            get
            {
                return mNeighbours;
            }
        }

        /// <summary>
        /// One agent list per faction, indexed from 0 to ColonyGame.NumFactions - 1. The slots stay
        /// null until Initialise fills them, so no agent method may run before it.
        /// </summary>
        DeferredList<Agent>[] mPresentAgents = new DeferredList<Agent>[ColonyGame.NumFactions];
        
        public DeferredList<Agent> Agents(int faction)
        {
            return mPresentAgents[faction];
        }

        /// <summary>
        /// Totals every agent of every other faction, locked or not, unlike GetNumAgents.
        /// </summary>
        public int GetNumAgentsExcluding(int faction)
        {
            int excluding = 0;
            for(int i=0; i < ColonyGame.NumFactions; ++i)
            {
                if (i != faction)
                {
                    excluding += mPresentAgents[i].Count;
                }
            }
            return excluding;
        }

        /// <summary>
        /// Counts only agents whose Locked() is false. CreateStructureFromAgents uses this to check
        /// that enough agents can be spent.
        /// </summary>
        public int GetNumAgents(int faction)
        {
            int num = 0;
            for (int i = 0; i < mPresentAgents[faction].Count; ++i)
            {
                if (!mPresentAgents[faction][i].Locked())
                {
                    ++num;
                }
            }
            return num;
        }

        /// <summary>
        /// Structures on the surface; AddStructure keeps their count at most
        /// Globals.Asteroids.MaxNumStructures.
        /// </summary>
        List<Structure> mStructures = new List<Structure>();
        public List<Structure> Structures
        {
            get
            {
                return mStructures;
            }
        }

        /// <summary>
        /// Angle in radians that offsets the drawn outline and the stored structure angles.
        /// Initialise randomises it and Update wraps it back once it passes 2π.
        /// </summary>
        protected float mRotation = 0.0f;
        public float Rotation
        {            
            get
            {
                return mRotation;
            }
        }

        RootNetwork mRoots;
        public RootNetwork Roots
        {
            get
            {
                return mRoots;
            }
        }

        /// <summary>
        /// Falls when enemy agents hit the core in AttackCore and regrows in Update and through
        /// friendly hits, capped at MaxCoreHealth. Dropping below zero hands the asteroid to the
        /// attacker's faction.
        /// </summary>
        float mCoreHealth = 1.0f;
        public float CoreHealth
        {
            get
            {
                return mCoreHealth;
            }
        }

        /// <summary>
        /// Upper bound on polygon sections in Render; it also sizes the shared vertex buffer.
        /// </summary>
        const int mMaxNumSectionsToDraw = 96;

        /// <summary>
        /// Faction index of the owner. Owner 0 gets no starting structure on capture, and owner 1
        /// always hears tree and takeover sounds at full configured volume.
        /// </summary>
        int mOwner = 0;
        public int Owner
        {
            get
            {
                return mOwner;
            }
            set
            {
                mOwner = value;
            }
        }

        /// <summary>
        /// Counts down in Update. Each time it passes zero, a pending battle warning is shown and
        /// the timer restarts at mWarningFrequency, so warnings appear at most once per that many
        /// time units.
        /// </summary>
        float mWarningTimer = 0.0f;
        const int mAgentCap = 500; // maximum number of an agent faction that can enter a planet
        /// <summary>
        /// Cap used by CanSpawnAgent; GetSurfaceNode also reuses it as its number of placement
        /// attempts.
        /// </summary>
        const int mSpawnCap = 32;
        bool mSendWarning = false;
        float mWarningFrequency = 2.0f;

        /// <summary>
        /// Set in Activate to 0.5 plus the Energy attribute.
        /// </summary>
        public float MaxCoreHealth = 1.0f;

        /// <summary>
        /// Write-only request for a warning particle; Update consumes it at the next timer expiry.
        /// </summary>
        public bool SendBattleWarning
        {
            set
            {
                mSendWarning = value;
            }
        }

        /// <summary>
        /// Only stores the position and, on the very first construction, builds the shared name
        /// tables; the rest of the setup waits for Initialise and Activate.
        /// </summary>
        public Asteroid(Vector3f position)
        {
            Position = position;
            // The tables are static, so this block runs once. It draws from Game.LevelRandom,
            // which shifts every later value taken from that generator.
            if (mFragments == null)
            {
                mFragments = new List<string>[3];                

                {
                    string[] fragments = { "AS", "GANY", "ELO", "DORI", "ENO", "BET", "AL", "TI", "KOR", "ITO", "FRE", "A-", "B-", "C-" };
                    mFragments[0] = new List<string>();
                    mFragments[0].AddRange(fragments);
                }

                {
                    string[] fragments = { "TER", "DOS", "MEG", "MED", "SED",
                                             "PAE", "VIT", "TRO", "ART", "BEN",
                                             "JUN", "PAL", "BUN", "RAN"};
                    mFragments[1] = new List<string>();
                    mFragments[1].AddRange(fragments);
                }

                {
                    string[] fragments = { "A", "AL", "E", "ER", "ET", "I", "IN", "O", "ON", "OR" };
                    mFragments[2] = new List<string>();
                    mFragments[2].AddRange(fragments);
                    // Adds ten generated end fragments. Each is a dash and a number from 1223 to
                    // 6989, then one of three letter suffixes with a 1-in-10 chance each, or none
                    // 7 times in 10, giving forms such as -4071_Z.
                    for (int i = 0; i < 10; ++i)
                    {
                        string newFragment = "-" + Game.LevelRandom.Next(1223, 6990);
                        switch (Game.LevelRandom.Next(10))
                        {
                            case 0:
                                newFragment += "_X";
                                break;
                            case 1:
                                newFragment += "_Z";
                                break;
                            case 2:
                                newFragment += "_Y";
                                break;
                            default:
                                break;
                        }
                        mFragments[2].Add(newFragment);
                    }
                }
            }
        }

        /// <summary>
        /// Derives size, core capacity and send range from the attributes.
        /// </summary>
        public override void Activate(Attributes a)
        {
            base.Activate(a);

            // An Energy of 0.3 gives a maximum core health of 0.8.
            MaxCoreHealth = 0.5f + Attribs.Energy;

            // Radius grows linearly with each attribute from MinRadius and is then clamped to
            // MaxRadius.
            float radius =  Globals.Asteroids.MinRadius 
                          + a.Energy * Globals.Asteroids.SizeFromEnergy 
                          + a.Strength * Globals.Asteroids.SizeFromStrength 
                          + a.Speed * Globals.Asteroids.SizeFromSpeed;

            if (radius > Globals.Asteroids.MaxRadius)
            {
                radius = Globals.Asteroids.MaxRadius;
            }

            SetRadius(radius);

            // The send range is the nearest-neighbour distance plus a share of
            // Globals.Menu.MaxSendDist proportional to size; an asteroid at half MaxRadius gets
            // half of MaxSendDist extra. MinimumNeighbourDistance is still the global separation
            // constant unless FindNearestNeighbour ran before this.
            float sendDist = Radius / Globals.Asteroids.MaxRadius;
            float sendDistance = MinimumNeighbourDistance + Globals.Menu.MaxSendDist * sendDist;
            mSendDistance = sendDistance;
        }

        /// <summary>
        /// Starts at the global minimum separation; FindNearestNeighbour replaces it with the
        /// distance to the closest neighbour.
        /// </summary>
        float mMinimumNeighbourDistance = Globals.G.MINASTEROIDSEPARATION;
        public float MinimumNeighbourDistance
        {
            get
            {
                return mMinimumNeighbourDistance;
            }
        }

        /// <summary>
        /// Keeps the root network's radius in step with the asteroid's, so mRoots must already
        /// exist.
        /// </summary>
        public void SetRadius(float radius)
        {
            mRadius = radius;
            mRoots.Radius = radius;
        }

        /// <summary>
        /// Must run before Activate and before any agent method, because it creates the per-faction
        /// lists and the root network. The name joins one random fragment from each table, in table
        /// order.
        /// </summary>
        public void Initialise()
        {
            mInitialised = true;

            mName = "";
            for (int i = 0; i < mFragments.Length; ++i)
            {
                mName += mFragments[i][Game.LevelRandom.Next(mFragments[i].Count)];
            }

            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {
                mPresentAgents[i] = new DeferredList<Agent>();
            }

            mSelectable = true;
            mMinSelectableZoom = 0.0f;
            mMaxSelectableZoom = 10.0f;

            mType = EntityType.Asteroid;
            // A starting radius of 200 for the new root network; Activate later replaces it
            // through SetRadius.
            mRadius = 200;
            mRotation = (float)(Game.LevelRandom.NextDouble() * 2.0 * Math.PI);

            mRoots = new RootNetwork(Position, mRadius);
        }

        /// <summary>
        /// Drops agents whose CurrentAsteroid no longer points here. Removal goes through
        /// RemoveDeferred because the list is being enumerated; Update later calls ProcessDeferred
        /// on these lists.
        /// </summary>
        public void CheckAgents()
        {
            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {
                foreach (Agent a in mPresentAgents[i])
                {
                    if (a.CurrentAsteroid != this)
                    {
                        mPresentAgents[i].RemoveDeferred(a);
                    }
                }
            }
        }

        /// <summary>
        /// The spray timer counts Update calls, not elapsed time, so the length of its 200-count
        /// spray from AttackCore depends on the frame rate.
        /// </summary>
        public override void Update(float time)
        {
            if (mSprayTimer > 0)
            {
                --mSprayTimer;
                if (IsVisible() && OnScreen)
                {
                    // Emits two particles per call in the owner's colours, each with a random
                    // direction and a speed of up to half the radius.
                    for (int i = 0; i < 2; ++i)
                    {
                        float angle = (float)(Math.PI * 2.0f * Game.GameRandom.NextDouble());
                        float radius = mRadius * 0.5f;
                        ColorF colour = ColonyGame.GetFactionColour(Owner, Game.GameRandom.Next(0, 5));
                        mGame.Particle(ParticleType.Circle, Position, new Vector3f(angle) * radius * (float)Game.GameRandom.NextDouble(), colour, colour);
                    }
                }
            }

            mWarningTimer -= time;
            if (mWarningTimer < 0.0f)
            {
                if (mSendWarning)
                {
                    mSendWarning = false;
                    ColorF cf = new ColorF(1.0f, 0, 0, 1.0f);
                    mGame.Particle(ParticleType.Warning, Position, new Vector3f(0, 0, 0), cf, cf);
                }

                // The timer restarts on every expiry, whether or not a warning was pending.
                mWarningTimer = mWarningFrequency;
            }

            // Regrows 0.01 health per time unit, so refilling from 0 to a maximum of 1.0 takes 100
            // units.
            mCoreHealth += time * 0.01f;
            if (mCoreHealth > MaxCoreHealth)
            {
                mCoreHealth = MaxCoreHealth;
            }
            // Processes each faction list's deferred changes, including removals queued by
            // CheckAgents.
            for (int i = 0; i < ColonyGame.NumFactions; ++i)
            {                
                mPresentAgents[i].ProcessDeferred();
            }
            if (mRotation > 2 * Math.PI)
            {
                mRotation -= MathConstants.TwoPiRadians;
            }

            foreach (Structure s in mStructures)
            {
                s.Update(time);
            }
            mRoots.Update(time);

            SoundLoopUpdate();

            base.Update(time);
        }

        /// <summary>
        /// Orders up to number agents of the faction to travel to the given asteroid. Only agents
        /// that are on this asteroid and have no target, or target this one, are ordered; others
        /// are skipped without counting, so fewer than number may leave.
        /// </summary>
        public void SendAgentsToTarget(int faction, int number, Asteroid asteroid)
        {
            if (number > mPresentAgents[faction].Count)
            {
                number = mPresentAgents[faction].Count;
            }

            int sent = 0;
            for (int i = 0; i < mPresentAgents[faction].Count; ++i)
            {
                if (mPresentAgents[faction][i].CurrentAsteroid == this)
                {
                    if (mPresentAgents[faction][i].TargetAsteroid == null ||
                        mPresentAgents[faction][i].TargetAsteroid == this)
                    {
                        mPresentAgents[faction][i].TryTravel(asteroid);
                        ++sent;
                        if (sent >= number)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same height at every angle, so Render draws a regular polygon.
        /// </summary>
        float GetGroundHeight(float angle)
        {
            return mRadius;
        }
        
        /// <summary>
        /// Shared by every asteroid's Render. mDrawVerts collects the outline vertices that
        /// DrawPolygon reuses later in the same call, and mDrawVerts2 holds one fan triangle at a
        /// time.
        /// </summary>
        static Vector3f[] mDrawVerts = new Vector3f[mMaxNumSectionsToDraw * 4];        
        static Vector3f[] mDrawVerts2 = new Vector3f[3];
        /// <summary>
        /// Draws in layers: the atmosphere sprite, the body as a triangle fan, rings or an outline
        /// chosen by scaleToZoom (radius times scale), then roots, core and optional debug lines.
        /// </summary>
        public override void Render(float scale)
        {
            base.Render(scale);

            float scaleToZoom = mRadius * scale;

            if (IsVisible())
            {
                ColorF atmosphereColour = ColonyGame.GetFactionColour(Owner, 2);
                // Alpha rises as the view zooms out: at scale 0.06 it is 1 - 0.9 × 0.5 = 0.55, and
                // it meets the fixed 0.1 at scale 0.12.
                float atmosphereAlpha = 0.1f;
                if (scale < 0.12f)
                {
                    atmosphereAlpha = 1.0f - 0.9f * (scale / 0.12f);
                }
                atmosphereColour.A = atmosphereAlpha;
                Game.DrawSprite(Game.TextureIndex.Atmosphere, Position, Radius * 2.5f, 1.0f, atmosphereColour);
            }

            float angle = mRotation;
            float angleIncrement = 0.0f;
            int numSections = 8;
            int maxNumSections = mMaxNumSectionsToDraw;            

            // Section count is the circumference at this zoom divided by 20, clamped to 8..96.
            // Radius 200 at scale 1 gives 1256.6 / 20 = 62 sections; at scale 0.1 the result is 6,
            // which is raised to 8.
            float angleSize = MathConstants.TwoPiRadians * scaleToZoom;
            float sectionSize = 20.0f;
            int newMaxNumSections = (int)(angleSize / sectionSize);
            if (newMaxNumSections < numSections)
            {
                newMaxNumSections = numSections;
            }
            if (newMaxNumSections > maxNumSections)
            {
                newMaxNumSections = maxNumSections;
            }
            maxNumSections = newMaxNumSections;

            float maxAngle = MathConstants.TwoPiRadians;
           
            // Angle step between vertices, for example π/4 with 8 sections.
            maxAngle /= maxNumSections;

            int i;

            int vertsAdded = 0;
            float prevDist = GetGroundHeight(0.0f);

            // Each pass writes vertex i at the current angle and, from the second pass on, fills
            // the triangle between vertex i, vertex i-1 and the centre.
            for (i = 0; i < maxNumSections; ++i)
            {
                float dist = GetGroundHeight(angleIncrement + maxAngle);
                mDrawVerts[vertsAdded] = Position;
                mDrawVerts[vertsAdded].X += (float)Math.Cos(angle) * prevDist;
                mDrawVerts[vertsAdded].Y += (float)Math.Sin(angle) * prevDist;

                angle += maxAngle;
                angleIncrement += maxAngle;

                if (vertsAdded > 0 && vertsAdded <= maxNumSections)
                {
                    int previ = vertsAdded - 1;
                    int current = vertsAdded;
                    if (current == maxNumSections)
                    {
                        current = 0;
                    }

                    mDrawVerts2[0] = mDrawVerts[current];
                    mDrawVerts2[1] = mDrawVerts[previ];
                    mDrawVerts2[2] = Position;

                    Game.MaskBlitter.Draw(mDrawVerts2, null, new ColorF(1, 1, 1, 1));
                        
                    } 

                ++vertsAdded;               
                prevDist = dist;
            }

            // After the loop vertsAdded equals the section count, so current wraps to 0 and this
            // closes the fan with the triangle from the last vertex to the first.
            if (vertsAdded > 0 && vertsAdded <= maxNumSections)
            {
                int previ = vertsAdded - 1;
                int current = vertsAdded;
                if (current == maxNumSections)
                {
                    current = 0;
                }
                mDrawVerts2[0] = mDrawVerts[current];
                mDrawVerts2[1] = mDrawVerts[previ];
                mDrawVerts2[2] = Position;                

                Game.MaskBlitter.Draw(mDrawVerts2, null, new ColorF(1, 1, 1, 1));                    
            }

            // Passed as DrawPolygon's last argument; it grows as scale shrinks.
            float minimumRender = 1.0f / (scale * 2.5f);

            // Bands of scaleToZoom: below 10 only the opaque thick ring; from 10 to 20 it
            // cross-fades into the thin ring; from 20 to 40 the thin ring alone; from 40 to 80 it
            // cross-fades into the polygon outline; above 80 only the outline.
            float bigRingMax = 10.0f;
            float thickRingMin = 20.0f;
            float thickRingMax = 40.0f;
            float ringMax = 80.0f;

            if (scaleToZoom < thickRingMin)
            {
                float alph = 0.0f;
                if (scaleToZoom > bigRingMax)
                {
                    float range = thickRingMin - bigRingMax;
                    // At scaleToZoom 15 this gives 0.5, so both the thick ring and the thin ring
                    // are drawn at alpha 0.5.
                    alph = (scaleToZoom - bigRingMax) / range;
                }
                Game.DrawSprite(Game.TextureIndex.ThickRing, Position, mRadius * 1.35f, 1.0f, new ColorF(0.0f, 0.0f, 0.0f, 1.0f - alph));


            }
    
            if (scaleToZoom > bigRingMax && scaleToZoom < ringMax)
            {
                float alph = 0.0f;
                if (scaleToZoom < thickRingMin)
                {
                    float range = thickRingMin - bigRingMax;
                    alph = 1.0f - (scaleToZoom - bigRingMax) / range;
                }
                if (scaleToZoom > thickRingMax)
                {
                    float range = ringMax - thickRingMax;
                    alph = (scaleToZoom - thickRingMax) / range;
                }
                Game.DrawSprite(Game.TextureIndex.Ring, Position, mRadius * 1.05f, 1.0f, new ColorF(0.0f, 0.0f, 0.0f, 1.0f - alph));

            }

            if (scaleToZoom > thickRingMax)
            {
                float alph = 1.0f;
                if (scaleToZoom < ringMax)
                {
                    float range = ringMax - thickRingMax;
                    alph = (scaleToZoom - thickRingMax) / range;
                }

                // Redraws the vertices from the fan pass as an outline, so it must follow that
                // loop in the same call.
                Game.DrawPolygon(Game.TextureIndex.Point, mDrawVerts, vertsAdded, new ColorF(0, 0, 0, alph), minimumRender);
            }

            if (IsVisible())
            {
                // Roots appear only above scale 0.16 and the core only above 0.07, so far
                // zoomed-out views show neither.
                if (scale > 0.16f)
                {
                    mRoots.Render(ColonyGame.GetFactionColour(Owner));
                }
                if (scale > 0.07f)
                {                                                    
                    Game.DrawCore(Position, 30.0f, ColonyGame.GetFactionColour(Owner));
                }
            }

            // Debug level 2 draws a faint line to each neighbour.
            if (mGame != null && mGame.DebugInfo == 2)
            {
                foreach (Asteroid neighbour in mNeighbours)
                {
                    Game.DrawLine(Position, neighbour.Position, new ColorF(0.0f, 0.6f, 0.2f, 0.2f), 1.0f / scale);
                }
            }
        }

        /// <summary>
        /// While a loop channel is held, prints the current left and right pan values at the
        /// asteroid's screen position.
        /// </summary>
        public override void DrawInfo(float alpha, float scale)
        {
            Vector2f screenPos = mGame.GetScreenCoords(Position);
            if (mLoopChannel != -1)
            {
                Game.Font.PrintString(leftpan.ToString() + ", " + rightpan.ToString(), (int)screenPos.X, (int)screenPos.Y, System.Drawing.Color.White, true, 1.0f, true);
            }
        }

        public override void MenuMessage(int result)
        {
        }

        /// <summary>
        /// Both caps count every agent, locked ones included; Add itself checks neither cap.
        /// </summary>
        public bool CanAddAgent(int faction)
        {
            return mPresentAgents[faction].Count < mAgentCap;
        }

        public bool CanSpawnAgent(int faction)
        {
            return mPresentAgents[faction].Count < mSpawnCap;
        }

        /// <summary>
        /// Always returns true; the agent goes into the list of its own Owner faction.
        /// </summary>
        public bool Add(Agent agent)
        {
            mPresentAgents[agent.Owner].Add(agent);
            return true;
        }

        public void Leaving(Agent agent)
        {
            mPresentAgents[agent.Owner].Remove(agent);            
        }        

        public override void Select()
        {
            
        }

        /// <summary>
        /// Structure slots left; AvailableStructureSpace makes the same comparison as a bool.
        /// </summary>
        public int FreeSlots()
        {
            return Globals.Asteroids.MaxNumStructures - mStructures.Count;
        }

        public bool AvailableStructureSpace()
        {
            return (mStructures.Count < Globals.Asteroids.MaxNumStructures);
        }

        // get a node that isnt occupied by a structure
        public RootNode GetSurfaceNode()
        {     
            // Reuses an unoccupied node first and only creates one when every surface node carries
            // a structure.
            RootNode node = GetFreeSurfaceNode();

            if (node == null)
            {
                Vector3f position = Position;

                // Tries up to 32 rim points spaced 2π/32 apart from a random start, covering the
                // circle once. A point is rejected if any surface node lies within squared
                // distance 200 (about 14.1 units). The first accepted point becomes a new surface
                // node; if all 32 are rejected, null is returned.
                double angle = Math.PI * 2.0 * Game.GameRandom.NextDouble();
                int tries = mSpawnCap;
                float change = MathConstants.TwoPiRadians / tries;
                bool worked = false;

                while (tries > 0)
                {
                    position = Position + new Vector3f(angle) * Radius;

                    worked = true;
                    foreach (RootNode n in mRoots.SurfaceNodes)
                    {
                        Vector3f dif = n.Position - position;
                        if (dif.LengthSquared < 200)
                        {
                            worked = false;
                        }
                    }
                    if (worked)
                    {
                        node = Roots.AddNode(position, true, false);
                        break;
                    }

                    angle += change;
                    --tries;
                }
            }
            return node;
        }

        /// <summary>
        /// Returns the first surface node that no structure refers to, or null.
        /// </summary>
        RootNode GetFreeSurfaceNode()
        {            
            foreach (RootNode n in mRoots.SurfaceNodes)
            {
                bool free = true;
                foreach (Structure s in mStructures)
                {
                    if (s.SurfaceNode == n)
                    {
                        free = false;
                    }
                }
                if (free)
                {
                    return n;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a structure at a surface node while under the structure limit; returns false when
        /// full.
        /// </summary>
        public bool AddStructure(int type)
        {
            if (mStructures.Count < Globals.Asteroids.MaxNumStructures)
            {                             
               
                RootNode node = GetSurfaceNode();
                Vector3f surfPos = node.Position;
                // Angle from the centre to the node, stored relative to the current rotation.
                float surfAngle = (float)Math.Atan2(surfPos.Y - Position.Y, surfPos.X - Position.X) - mRotation;
               
                // Type 0 and any unknown type give a seeder; 1 and 2 give the other two kinds.
                switch (type)
                {
                    case 0:     
                    default:
                        mStructures.Add(new StructureSeeder(surfPos, surfAngle, this, node));
                        break;
                    case 1:
                        mStructures.Add(new StructureNull(surfPos, surfAngle, this, node));
                        break;
                    case 2:
                        mStructures.Add(new StructureDefense(surfPos, surfAngle, this, node));
                        break;
                }
                return true;       
            }

            return false;
        }

        /// <summary>
        /// Spends Globals.Structures.TreeCost unlocked agents of the faction to build a structure
        /// of the given type. Returns false if there is no slot or too few unlocked agents.
        /// </summary>
        public bool CreateStructureFromAgents(int faction, int type)
        {
            if (AvailableStructureSpace())
            {
                int num = GetNumAgents(faction);
                if (num >= Globals.Structures.TreeCost)
                {
                    int killed = 0;
                    int tries = 0;
                    // Each pass kills the first unlocked agent it finds. The pass counter ends the
                    // loop with false after 20 passes, so it stops even when no agent can be
                    // found.
                    while (killed < Globals.Structures.TreeCost)
                    {
                        for (int i = 0; i < mPresentAgents[faction].Count; ++i)
                        {
                            if (!mPresentAgents[faction][i].Locked())
                            {
                                mPresentAgents[faction][i].Die();
                                ++killed;
                                break;
                            }
                        }
                        ++tries;
                        if (tries > 20)
                        {
                            return false;
                        }
                    }
                    AddStructure(type);
                    PlayCreateTreeSound();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Count of Update calls left for the ownership-change particle spray; AttackCore sets it
        /// to 200.
        /// </summary>
        int mSprayTimer = 0;
        /// <summary>
        /// Plays the planting sound only while the asteroid is visible, with pan and volume from
        /// GetSoundVolumes; owner 1 always gets the full configured volume.
        /// </summary>
        public void PlayCreateTreeSound()
        {
            if (!IsVisible())
            {
                return;
            }
            mMinSoundScale = 0.1f;
            mMaxSoundScale = 1.0f;

            int leftPan = 0;
            int rightPan = 0;
            int volume = 0;
            GetSoundVolumes(ref leftPan, ref rightPan, ref volume, Globals.Structures.SoundVolume);
            if (Owner == 1)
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
            Vector3f direction = node.Position - Position;            
            return direction.Length;
        }

        float mSendDistance = 0.0f;

        /// <summary>
        /// Links every other asteroid closer than 6000 units as a neighbour, and adds this asteroid
        /// to the other's list when it is not already there.
        /// </summary>
        public void FindNeighbours(List<Asteroid> Asteroids)
        {
            float maxDist = 200.0f * 30;
            for (int i = 0; i < Asteroids.Count; ++i)
            {
                if (Asteroids[i] != this)
                {
                    if (Asteroids[i].DistanceTo(this) < maxDist)
                    {
                        mNeighbours.Add(Asteroids[i]);
                        if (!Asteroids[i].Neighbours.Contains(this))
                        {
                            Asteroids[i].Neighbours.Add(this);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A hit from the owner's faction heals the core and any other faction drains it, by 0.05
        /// plus 0.3 times the agent's Energy or Strength. Strength 0.5 takes off 0.2, so a core at
        /// 0.15 drops to -0.05 and changes hands.
        /// </summary>
        public void AttackCore(Agent a)
        {
            if (a.Owner != Owner)
            {
                mCoreHealth -= 0.05f + a.Attribs.Strength * 0.3f;
                if (mCoreHealth < 0.0f)
                {
                    // Capture: the core restarts at 0.5, the attacker's faction becomes owner, and
                    // every structure is deactivated and removed. A new owner other than 0 gets a
                    // fresh type-0 structure at once.
                    int oldOwner = Owner;
                    mCoreHealth = 0.5f;
                    Owner = a.Owner;
                    foreach (Structure s in mStructures)
                    {
                        s.Active = false;
                    }
                    mStructures.Clear();
                    if (Owner != 0)
                    {
                        AddStructure(0);
                        PlayCreateTreeSound();                        
                    }

                    // Sound and spray happen when the asteroid is visible or the new owner is 1.
                    // One of five tree sounds is picked at random, at full volume for owner 1;
                    // when owner 1 is the one losing, the lose sound plays at full volume instead.
                    if (IsVisible() || Owner == 1)
                    {
                        int leftPan = 0;
                        int rightPan = 0;
                        int volume = 0;
                        GetSoundVolumes(ref leftPan, ref rightPan, ref volume, Globals.Asteroids.TakeoverVolume);
                        string soundName = "tree" + Game.GameRandom.Next(0, 5);
                        if (Owner == 1)
                        {
                            volume = Globals.Asteroids.TakeoverVolume;
                            
                        }
                        if (oldOwner == 1)
                        {
                            volume = Globals.Asteroids.TakeoverVolume;
                            soundName = "lose";
                        }
                        Game.Instance.TreeSounds.PlaySound(soundName, volume, leftPan, rightPan);
                        mSprayTimer = 200;
                    } 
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
        /// mCurrentVolume eases toward mTargetVolume, so the ambient loop fades rather than
        /// jumping.
        /// </summary>
        float mTargetVolume = 0;
        float mCurrentVolume = 0;
        /// <summary>
        /// Called from every Update. It moves the volume 1% of the gap per call: from silence
        /// toward 100, the first call reaches 1.0, which truncates to 0 after subtracting 0.1, and
        /// the second reaches 1.99, giving 1, so the loop starts on the second call.
        /// </summary>
        public void SoundLoopUpdate()
        {
            float maxVolume = Globals.Asteroids.MaxVolume; 

            int leftPan = 0;
            int rightPan = 0;
            int volume = 0;

            GetSoundVolumes(ref leftPan, ref rightPan, ref volume, maxVolume);
            mTargetVolume = volume;

            mCurrentVolume += (mTargetVolume - mCurrentVolume) * 0.01f;

            int newVol = (int)(mCurrentVolume - 0.1f);
            if (newVol < 0)
            {
                newVol = 0;
            }

            // With no channel held, one is claimed when the volume is audible, or when the sample
            // does not match the owner even at volume 0. The sample is loop0 to loop5 by owner,
            // capped at 5, and starts at volume 0.
            if (mLoopChannel == -1)
            {
                if (newVol > 0 ||
                    (mLoopSample != Owner && newVol == 0))
                {
                    mLoopSample = Owner;
                    if (mLoopSample > 5)
                    {
                        mLoopSample = 5;
                    }
                    if (Game.Instance.SatelliteLoops.GetFreeChannel(ref mLoopChannel))
                    {
                        Game.Instance.SatelliteLoops.PlayLoopedSoundInChannel(mLoopChannel, "loop" + mLoopSample, 0);
                    }
                }
            }
            else
            {
                // Dropping to 0 stops and releases the channel; otherwise pan and volume follow
                // the latest values. A change of owner switches the sample only after the channel
                // has been released.
                if (newVol == 0)
                {
                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).Stop();
                    mLoopChannel = -1;
                    leftpan = rightpan = 0;
                }
                else
                {
                    leftpan = leftPan;
                    rightpan = rightPan;

                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).SetPanning(leftpan, rightpan);
                    Game.Instance.SatelliteLoops.GetChannel(mLoopChannel).Volume = newVol;
                }
            }
        }

        /// <summary>
        /// Last pan values applied, kept for DrawInfo.
        /// </summary>
        int leftpan = 0;
        int rightpan = 0;

        /// <summary>
        /// -1 means no channel is held. mLoopSample starts at -1, which matches no owner, so the
        /// first call with a channel free picks a sample.
        /// </summary>
        int mLoopChannel = -1;
        int mLoopSample = -1;

        /// <summary>
        /// Stores the distance to the closest neighbour for Activate's send range; with no
        /// neighbours it stays at 10000000.
        /// </summary>
        public void FindNearestNeighbour()
        {
            float dist = (float)10000000.0f;
            foreach (Asteroid n in mNeighbours)
            {
                float d = DistanceTo(n);
                if (d < dist)
                {
                    dist = d;
                }
            }
            mMinimumNeighbourDistance = dist;
        }

        /// <summary>
        /// Send range fixed in Activate.
        /// </summary>
        public float GetSendDistance()
        {
            return mSendDistance;
        }
    }
}
