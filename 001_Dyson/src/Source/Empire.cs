/*
 * Tracks which asteroids each faction owns and drives computer-controlled factions.
 * `UpdateAsteroidLists` empties every `Empire`'s list and refills it from the game's shared
 * asteroid list, using each asteroid's `Owner` as an index into the array. `EnemyAI` acts only on
 * that list, so it must be refreshed before `Update` runs. Each time its decision timer runs out,
 * `Update` rolls a random action, weighting the roll by how many asteroids it owns: attack,
 * fortify, build structures, mass armies, or send single agents. `mArmies` holds the rally
 * asteroids used by the massing action, and each send moves the rally entry on to the target. All
 * instances share the static `mGame`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex.Maths;

namespace ProcGenGame
{
    class Empire
    {
        public bool Defeated;
        /// <summary>
        /// Shared by every `Empire` instance, so whichever was set last wins: the `ColonyGame`
        /// setter or any `EnemyAI` constructor.
        /// </summary>
        static protected ColonyGame mGame;
        public int Owner;
        public int NumSeedlings;

        public static ColonyGame ColonyGame { set { mGame = value; } }

        /// <summary>
        /// Asteroids this empire owns. The list is only accurate straight after
        /// `UpdateAsteroidLists`, because ownership changes during play are not pushed into it.
        /// </summary>
        protected List<Asteroid> mAsteroids = new List<Asteroid>();
        public List<Asteroid> Asteroids { get { return mAsteroids; } }

        public void ClearList()
        {
            mAsteroids.Clear();
        }

        public void AddAsteroid(Asteroid a)
        {
            mAsteroids.Add(a);
        }

        /// <summary>
        /// The array must be indexed by owner id and cover every owner value found on an asteroid.
        /// An asteroid with `Owner` 2 goes into `empires[2]`, and an owner past the array's end
        /// throws.
        /// </summary>
        public static void UpdateAsteroidLists(Empire[] empires)
        {
            int numEmpires = ProcGenGame.ColonyGame.NumFactions;

            // Every list is cleared before any is refilled, so an asteroid that changed hands is
            // never listed under both its old and new owner.
            for (int i = 0; i < empires.Length; i++)
            {
                empires[i].ClearList();
            }

            for (int i = 0; i < mGame.Asteroids.Count; i++)
            {
                empires[mGame.Asteroids[i].Owner].AddAsteroid(mGame.Asteroids[i]);
            }
        }
    }

    /// <summary>
    /// AI faction that acts at random intervals rather than every frame, and only acts through the
    /// asteroids in its inherited list.
    /// </summary>
    class EnemyAI : Empire
    {
        public bool Discovered;

        //Number of frames until next AI update is allowed to process.
        //Allows some control over AI speed.
        private float mDecisionTicker = 30;

        /// <summary>
        /// Number of later decision rounds still forced to the massing action (3). It is set when a
        /// 3 is rolled while idle and drops by one each round after that.
        /// </summary>
        public int mMassTimer;
        /// <summary>
        /// Rally asteroids for massing. These may be enemy asteroids, because an entry is swapped
        /// for the target whenever agents leave it.
        /// </summary>
        public List<Asteroid> mArmies = new List<Asteroid>();
        /// <summary>
        /// Only written when an action actually goes ahead, so rounds skipped by the grace period
        /// leave the previous value in place.
        /// </summary>
        public int LastDecision;

        public float GraceTimer { set { mGraceTimer = value; } }
        /// <summary>
        /// The default of 300 is replaced from `Globals.AI.GraceTimer` in the constructor. While it
        /// is positive, owner 0 does nothing and other owners may only build.
        /// </summary>
        float mGraceTimer = 300;

        /// <summary>
        /// Also overwrites the static game reference that every empire shares.
        /// </summary>
        public EnemyAI(int owner, ColonyGame game)
        {
            mGraceTimer = Globals.AI.GraceTimer;
            Owner = owner;
            mGame = game;
        }

        /// <summary>
        /// `time` counts down both timers in the same units as `Globals.AI`'s decision times.
        /// Everything below the first `if` runs at most once per decision interval.
        /// </summary>
        public void Update(float time)
        {
            mGraceTimer -= time;
            mDecisionTicker -= time;

            if (mDecisionTicker < 0)
            {
                // Next wait is uniform between Min and Max. For example, Min 20, Max 60 and a roll
                // of 0.25 give 20 + 0.25 × 40 = 30.
                mDecisionTicker = Globals.AI.MinDecisionTime + (float)Game.GameRandom.NextDouble() * (Globals.AI.MaxDecisionTime - Globals.AI.MinDecisionTime);
                

                // With no asteroids left, the AI marks itself defeated and stops. Nothing here
                // clears the flag again.
                if (mAsteroids.Count == 0)
                {
                    Defeated = true;
                    return;
                }

                // Base roll is uniform over 0–5, and 2 and 5 share the building branch.
                int decision = Game.GameRandom.Next(0, 6);

                // Small empires are pushed toward building. With 1 asteroid they build 80% of the
                // time, with 2–3 asteroids 70%, and otherwise fortify. Attacking and massing
                // therefore need at least 4 asteroids.
                if (mAsteroids.Count < 2)
                {
                    decision = Game.GameRandom.Next(0, 10) < 8 ? 2 : 1;
                }
                else if (mAsteroids.Count < 4)
                {
                    decision = Game.GameRandom.Next(0, 10) < 7 ? 2 : 1;
                }

                // Runs whatever the decision is, once the empire has more than 6 asteroids. Any
                // asteroid holding over 32 own agents sends 1000 toward each neighbour it does not
                // own. If every neighbour is friendly, it instead scans the empire's other
                // asteroids cyclically from a random start and sends to the first one that borders
                // a non-owned asteroid.
                if (mAsteroids.Count > 6)
                {
                    foreach (Asteroid ast in mAsteroids)
                    {
                        if (ast.GetNumAgents(Owner) > 32)
                        {
                            bool allfriends = true;
                            foreach (Asteroid neighbour in ast.Neighbours)
                            {
                                if (neighbour.Owner != Owner)
                                {
                                    ast.SendAgentsToTarget(Owner, 1000, neighbour);
                                    if (mArmies.Contains(ast) && !mArmies.Contains(neighbour))
                                    {
                                        mArmies.Remove(ast);
                                        mArmies.Add(neighbour);
                                    }
                                    allfriends = false;
                                }
                            }

                            if (allfriends)
                            {
                                int ridx = Game.GameRandom.Next(0, mAsteroids.Count);
                                for (int i = 0; i < mAsteroids.Count; i++)
                                {
                                    Asteroid tgt = mAsteroids[ridx];
                                    if (tgt != ast)
                                    {
                                        // Starts true and becomes false once any neighbour of the
                                        // candidate is not owned. A candidate is chosen only when
                                        // it becomes false.
                                        bool allenemy = true;
                                        foreach (Asteroid nbour in tgt.Neighbours)
                                        {
                                            if (nbour.Owner != Owner)
                                            {
                                                allenemy = false;
                                            }
                                        }
                                        if (!allenemy)
                                        {
                                            ast.SendAgentsToTarget(Owner, 1000, tgt);

                                            if (mArmies.Contains(ast) && !mArmies.Contains(tgt))
                                            {
                                                mArmies.Remove(ast);
                                                mArmies.Add(tgt);
                                            }
                                            break;
                                        }
                                    }
                                    ridx++;
                                    if (ridx == mAsteroids.Count) ridx = 0;
                                }
                            }
                        }
                    }
                }

                // Starting a mass picks a run length of 20–40% of the asteroid count. With 10
                // asteroids, Next(2, 4) gives 2 or 3 forced rounds after this one. With 4
                // asteroids, Next(0, 1) gives 0.
                if (decision == 3 && mMassTimer == 0)
                {
                    float minMass = 0.2f;
                    float maxMass = 0.4f;
                    mMassTimer = Game.GameRandom.Next((int)(mAsteroids.Count * minMass), (int)(mAsteroids.Count * maxMass));
                }
                else if (mMassTimer > 0)
                {
                    decision = 3;
                    mMassTimer--;
                }

                // Owner 0 waits out the grace period and afterwards always fortifies, overriding
                // both the roll and the mass run. Other owners can only build during grace.
                if (Owner == 0)
                {
                    if (mGraceTimer > 0) return;
                    decision = 1;
                }
                else if (mGraceTimer > 0 && decision != 2 && decision != 5)
                {
                    return;
                }

                LastDecision = decision;

                switch (decision)
                {
                    // Makes up to 4 attempts, each from a random owned source. Any asteroid within
                    // send range not owned by this AI is a candidate, and the first attempt that
                    // finds one sends agents and stops.
                    case 0:
                        {
                            //Sends one asteroid at a random enemy within range
                            int numasts = mAsteroids.Count;
                            for (int i = 0; i < 4; i++)
                            {
                                Asteroid src = mAsteroids[Game.GameRandom.Next(numasts)];
                                float drange = src.GetSendDistance();

                                List<Asteroid> enemies = new List<Asteroid>();

                                foreach(Asteroid a in mGame.Asteroids)
                                {
                                    if(a.Owner != Owner)
                                    {
                                        if(a.DistanceTo(src) < drange)
                                        {
                                            enemies.Add(a);
                                        }
                                    }
                                }

                                if (enemies.Count > 0)
                                {
                                    int tgtidx = Game.GameRandom.Next(enemies.Count);
                                    Asteroid tgt = enemies[tgtidx];

                                    int amt = 1000;
                                    int numeneagents = 20; //Assume large amount for non-visible, so will send one
                                    if (tgt.IsVisible(Owner)) numeneagents = tgt.GetNumAgentsExcluding(Owner);

                                    // A source weaker than its target sends a single agent instead
                                    // of 1000. For example, 30 own agents against a visible target
                                    // holding 50 others sends 1.
                                    if (src.GetNumAgents(Owner) < numeneagents)
                                    {
                                        amt = 1;
                                    }

                                    if (mArmies.Contains(src) && !mArmies.Contains(tgt))
                                    {
                                        mArmies.Remove(src);
                                        mArmies.Add(tgt);
                                    }

                                    src.SendAgentsToTarget(Owner, amt, tgt);
                                    break;
                                }
                            }
                            break;
                        }
                    // Makes up to 4 attempts. A cyclic scan from a random neighbour checks whether
                    // the source borders anything it does not own, and `j` stays below `nnbours`
                    // only if it does.
                    case 1:
                        {
                            //Fortify (focused on defensive)
                            int numasts = mAsteroids.Count;
                            for (int i = 0; i < 4; i++)
                            {
                                Asteroid src = mAsteroids[Game.GameRandom.Next(numasts)];
                                int nnbours = src.Neighbours.Count;
                                int x = Game.GameRandom.Next(nnbours);

                                Asteroid tgt = src.Neighbours[x];
                                int j = 0;
                                for (; j < nnbours; j++)
                                {
                                    tgt = src.Neighbours[x];
                                    if (tgt.Owner != Owner)
                                    {
                                        break;
                                    }
                                    x++;
                                    if (x == nnbours) x = 0;
                                }

                                if (j != nnbours)
                                {
                                    // The send target is a new random neighbour rather than the
                                    // non-owned one the scan found, so it can be a friendly
                                    // asteroid.
                                    int nbrsnbrs = Game.GameRandom.Next(nnbours);
                                    Asteroid nbr = src.Neighbours[nbrsnbrs];

                                    if (mArmies.Contains(src) && !mArmies.Contains(nbr))
                                    {
                                        mArmies.Remove(src);
                                        mArmies.Add(nbr);
                                    }

                                    src.SendAgentsToTarget(Owner, 1000, src.Neighbours[nbrsnbrs]);
                                    break;
                                }
                            }
                            break;
                        }
                    // Makes up to 4 attempts to build on a random owned asteroid and stops at the
                    // first success. The structure type (0 or 2) comes from `LevelRandom`'s
                    // parity, not `GameRandom`.
                    case 2:
                    case 5:
                        {
                            //organise
                            int numasts = mAsteroids.Count;
                            for (int i = 0; i < 4; i++)
                            {
                                int struc = Game.LevelRandom.Next() % 2 == 0 ? 0 : 2;
                                if (mAsteroids[Game.GameRandom.Next(numasts)].CreateStructureFromAgents(Owner, struc))
                                {
                                    break;
                                }
                            }
                            break;
                        }
                    case 3:
                        {
                            int numArmies = 0;
                            // The army cap is one per 6 asteroids, up to 4. For example, 14
                            // asteroids allow 2 and 30 allow 4. Below 6 asteroids the return
                            // leaves `Update` entirely.
                            int mMaxArmies = mAsteroids.Count / 6;
                            mMaxArmies = Math.Min(mMaxArmies, 4);
                            if (mMaxArmies < 1) return;

                            // Below the cap, one new rally point is added, taken from the first
                            // owned asteroid that is not already a rally point, scanning
                            // cyclically from a random index.
                            if (mArmies.Count < mMaxArmies)
                            {
                                int astidx = Game.GameRandom.Next(0, mAsteroids.Count);
                                for (int i = 0; i < mAsteroids.Count; i++)
                                {
                                    if (!mArmies.Contains(mAsteroids[astidx])) break;
                                    astidx++;
                                    if (astidx == mAsteroids.Count) astidx = 0;
                                }

                                mArmies.Add(mAsteroids[astidx]);
                            }

                            Asteroid aster = mArmies[Game.GameRandom.Next(0, mArmies.Count)];
                            // A random rally point attacks if it holds more own agents than a
                            // random threshold in [100, 300). It also attacks if it is an asteroid
                            // it does not own and holds fewer than 100 own agents. The rally point
                            // then moves to the chosen target.
                            if (aster.GetNumAgents(Owner) > Game.GameRandom.Next(100, 300) ||
                                (aster.GetNumAgents(Owner) < 100 && aster.Owner != Owner))
                            {
                                float drange = aster.GetSendDistance();

                                List<Asteroid> enemies = new List<Asteroid>();

                                foreach (Asteroid a in mGame.Asteroids)
                                {
                                    if (a.Owner != Owner)
                                    {
                                        if (a.DistanceTo(aster) < drange)
                                        {
                                            enemies.Add(a);
                                        }
                                    }
                                }

                                if (enemies.Count > 0)
                                {
                                    int tgtidx = Game.GameRandom.Next(enemies.Count);
                                    Asteroid tgt = enemies[tgtidx];

                                    mArmies.Remove(aster);
                                    mArmies.Add(tgt);

                                    aster.SendAgentsToTarget(Owner, 1000, tgt);
                                }
                            }

                            // Reinforcement makes 1 to (owned − armies − 1) sends. For example, 20
                            // asteroids and 3 armies give Next(1, 17), which is 1–16 sends. Each
                            // send moves 1000 agents from a non-rally owned asteroid, found by
                            // scanning from a random index, to a random rally point.
                            int num = Game.GameRandom.Next(1, mAsteroids.Count - mArmies.Count);
                            for (int i = 0; i < num; i++)
                            {
                                Asteroid arm = mArmies[Game.GameRandom.Next(0, mArmies.Count)];
                                int astidx = Game.GameRandom.Next(0, mAsteroids.Count);
                                for (int j = 0; j < mAsteroids.Count; j++)
                                {
                                    if (mArmies.Contains(mAsteroids[astidx]))
                                    {
                                        astidx++;
                                        if (astidx == mAsteroids.Count) astidx = 0;
                                        continue;
                                    }

                                    if (mAsteroids[astidx].GetNumAgents(Owner) > 0) break;
                                }
                                mAsteroids[astidx].SendAgentsToTarget(Owner, 1000, arm);
                            }
                           break;
                        }
                    case 4:
                        {
                            //General, random attack
                            int numasts = mAsteroids.Count;
                            // Uses the same border scan as fortify, but sends only one agent to a
                            // random neighbour, which may be friendly.
                            for (int i = 0; i < 4; i++)
                            {
                                Asteroid src = mAsteroids[Game.GameRandom.Next(numasts)];
                                int nnbours = src.Neighbours.Count;
                                int x = Game.GameRandom.Next(nnbours);

                                Asteroid tgt = src.Neighbours[x];
                                int j = 0;
                                for (; j < nnbours; j++)
                                {
                                    tgt = src.Neighbours[x];
                                    if (tgt.Owner != Owner)
                                    {
                                        break;
                                    }
                                    x++;
                                    if (x == nnbours) x = 0;
                                }
                                if (j != nnbours)
                                {
                                    src.SendAgentsToTarget(Owner, 1, src.Neighbours[Game.GameRandom.Next(nnbours)]);
                                    break;
                                }
                            }
                            break;
                        }
                }
            }
        }
    }
}
