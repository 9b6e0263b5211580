/*
 * Builds a level from an XML file and then judges it each frame. LoadLevel reads the file, and
 * Create turns its asteroid, win, lose, message, empire and event elements into game objects,
 * falling back to default rules and texts where none parse. Every step appends to mLog, which
 * RenderScreen shows under the rule list when debug info is above 1. Update evaluates the
 * conditions, gives win priority over lose, and shows the matching dialog after a three-second
 * countdown. It also advances the level's events. LoadLevel must run before Create, and Create
 * before Update.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Drawing;

namespace ProcGenGame
{
    class Level
    {
        enum EndResult
        {
            NotFinished,
            Win,
            Lose
        }

        /// <summary>
        /// Holds progress and error lines from loading and parsing. RenderScreen lists them only
        /// when debug info is above 1.
        /// </summary>
        List<string> mLog = new List<string>();
        XmlDocument mLevelData;

        EndResult mCurrentResult;
        /// <summary>
        /// Holds the seconds to wait after a result is reached before its dialog is shown. It stays
        /// at 3 while the level is unfinished and is left below zero once the dialog has appeared.
        /// </summary>
        float mCountdownTimer;

        public bool Finished
        {
            get
            {
                return (mCurrentResult != EndResult.NotFinished);
            }
        }

        List<string> mGreeting = new List<string>();
        List<string> mWinMessage = new List<string>();
        List<string> mLoseMessage = new List<string>();
        
        List<Condition> mWinConditions = new List<Condition>();
        List<Condition> mLoseConditions = new List<Condition>();

        List<GameEvent> mEvents = new List<GameEvent>();

        public Level()
        {
            Reset();
        }

        /// <summary>
        /// Must run before Create, since every Parse method reads mLevelData and only this method
        /// sets it. A missing file is logged and leaves an empty document, so each parse finds no
        /// elements and Create uses its defaults.
        /// </summary>
        public void LoadLevel(string filename)
        {
            Reset();

            mLog.Add("Loading level: " + filename + "...");
            if (File.Exists(filename))
            {
                mLevelData = new XmlDocument();
                // With no resolver, external DTDs or entities referenced by the file are not
                // fetched while loading.
                mLevelData.XmlResolver = null;
                mLevelData.Load(filename);
                mLog.Add("Level loading complete.");
            }
            else
            {
                mLog.Add("Could not locate file: " + filename);
                mLevelData = new XmlDocument();
            }
        }

        private void Reset()
        {
            mCurrentResult = EndResult.NotFinished;
            mCountdownTimer = 3f;
        }

        /// <summary>
        /// All conditions are evaluated before any Satisfied flag is read, so the result is decided
        /// on up-to-date values for both lists.
        /// </summary>
        public void Update(float time)
        {
            //Evaluate conditions to see if the game has ended
            foreach (Condition c in mWinConditions)
            {
                c.Evaluate();
            }
            foreach (Condition c in mLoseConditions)
            {
                c.Evaluate();
            }

            mCurrentResult = EndResult.NotFinished;
            bool allConditionsSatisfied = true;
            // A win needs every win condition to be satisfied. An empty list counts as satisfied.
            foreach (Condition c in mWinConditions)
            {
                if (!c.Satisfied)
                {
                    allConditionsSatisfied = false;
                }
            }
            if (allConditionsSatisfied)
            {
                mCurrentResult = EndResult.Win;
            }
            // Lose conditions are only tested when the level is not won, so if both sets hold, the
            // result is Win.
            if (!allConditionsSatisfied)
            {
                allConditionsSatisfied = true;
                foreach (Condition c in mLoseConditions)
                {
                    if (!c.Satisfied)
                    {
                        allConditionsSatisfied = false;
                    }
                }
                if (allConditionsSatisfied)
                {
                    mCurrentResult = EndResult.Lose;
                }
            }

            // Any frame back in the unfinished state rewinds the countdown to 3 seconds, so a
            // result must hold for the whole countdown.
            if (mCurrentResult == EndResult.NotFinished)
            {
                mCountdownTimer = 3f;
            }
            else if (mCountdownTimer >= 0f)
            {
                mCountdownTimer -= time;
                // This fires on the frame the timer crosses zero, which is about 180 frames after
                // the result at 60 frames a second. After that, the >= 0 test stops the countdown,
                // so the dialog is shown once per result.
                if (mCountdownTimer <  0f)
                {
                    ColonyGame cg = Game.Instance.ColonyGame;
                    switch (mCurrentResult)
                    {
                        case EndResult.Win:
                            cg.ShowDialog(mWinMessage, true, false);
                            break;
                        case EndResult.Lose:
                            cg.ShowDialog(mLoseMessage, true, false);
                            break;
                    }
                }
            }

            // Events are updated every frame, whether or not the level has finished.
            foreach (GameEvent ge in mEvents)
            {
                ge.Update(time);
            }
        }
   
        public void RenderScreen()
        {
            // xpos grows by one line height before each print. The first line therefore sits one
            // line height down, and each rule gets its own line.
            int xpos = 0;
            int topx = Game.Instance.ScreenWidth - 200;

            Color col = Color.Black;
            int lineSep = Game.Font.LineHeight;

            Game.Font.PrintString("WIN RULES:", topx, xpos += lineSep, col);
            foreach (Condition c in mWinConditions)
            {
                Game.Font.PrintString(c.ToString(), topx, xpos += lineSep, col);
            }
            Game.Font.PrintString("LOSE RULES:", topx, xpos += lineSep, col);
            foreach (Condition c in mLoseConditions)
            {
                Game.Font.PrintString(c.ToString(), topx, xpos += lineSep, col);
            }

            if (Game.Instance.ColonyGame.DebugInfo > 1)
            {
                // The log is drawn 32 units below the rules and 50 units further left, so its
                // longer lines have room.
                xpos += 32;
                topx -= 50;
                for (int i = 0; i < mLog.Count; i++)
                {
                    Game.Font.PrintString(mLog[i], topx, xpos += lineSep, col);
                }
            }
        }

        /// <summary>
        /// Order matters: asteroids first, then conditions and messages, then empires and events.
        /// The greeting dialog is shown last, and only if the file supplied one.
        /// </summary>
        public void Create()
        {
            mLog.Add("Level creation phase begins.");

            ColonyGame g = Game.Instance.ColonyGame;
            ParseAsteroids(g);

            ParseConditions("win", mWinConditions);
            // Defaults are added only when no rule of that kind parsed. A file with at least one
            // valid rule therefore replaces the defaults entirely.
            if (mWinConditions.Count == 0)
            {
                mWinConditions.Add(new Condition("Team 1 owns all asteroids"));
            }

            ParseConditions("lose", mLoseConditions);
            if (mLoseConditions.Count == 0)
            {
                mLog.Add("Adding default lose conditions.");
                mLoseConditions.Add(new Condition("Team 1 owns 0 asteroids"));
                mLoseConditions.Add(new Condition("Team 1 owns 0 seedlings"));
            }

            

            ParseMessage("greeting", mGreeting);

            ParseMessage("wintext", mWinMessage);
            if (mWinMessage.Count == 0)
            {
                mLog.Add("Adding default win message.");
                // The default texts are upper-cased, while texts read from the file are used as
                // written.
                mWinMessage.Add("Congratulations.".ToUpper());
                mWinMessage.Add("");
                mWinMessage.Add("Your kind has prevailed against all others. The belt is secured.".ToUpper());
            }

            ParseMessage("losetext", mLoseMessage);
            if (mLoseMessage.Count == 0)
            {
                mLog.Add("Adding default lose message.");
                mLoseMessage.Add("Your kind has been eradicated.".ToUpper());
                mLoseMessage.Add("");
                mLoseMessage.Add("It will be another that becomes dominant in this belt.".ToUpper());
            }

            ParseEmpires(g);
            ParseEvents();

            mLog.Add("Level creation complete.");

            if (mGreeting.Count > 0)
            {
                g.ShowDialog(mGreeting, true, false);
            }
        }

        /// <summary>
        /// Each matching element adds one line from its text attribute, in document order. Several
        /// elements build a multi-line message, and an empty text gives a blank line.
        /// </summary>
        private void ParseMessage(string name, List<string> message)
        {
            mLog.Add("Parsing message " + name);
            XmlNodeList assetElements = mLevelData.GetElementsByTagName(name);

            foreach (XmlElement ael in assetElements)
            {
                message.Add(ael.Attributes["text"].Value);
            }

        }

        

    
        /// <summary>
        /// Each empire element sets the grace timer of its team's AI. A missing or unparsable team
        /// or grace attribute is logged, and only that element is skipped.
        /// </summary>
        private void ParseEmpires(ColonyGame g)
        {
            mLog.Add("Parsing Empires");
            XmlNodeList assetElements = mLevelData.GetElementsByTagName("empire");

            foreach (XmlElement ael in assetElements)
            {
                try
                {
                    int teamID = int.Parse(ael.Attributes["team"].Value);
                    mLog.Add("Parsing rule for team " + teamID + "...");

                    EnemyAI ai = g.GetAI(teamID);
                    if (ai != null)
                    {
                        // Grace is parsed only after the team's AI is found. An unknown team is
                        // logged without reading grace.
                        ai.GraceTimer = float.Parse(ael.Attributes["grace"].Value);
                    }
                    else
                    {
                        mLog.Add("Team " + teamID + " not found!");
                    }
                }
                catch (Exception e)
                {
                    mLog.Add("Error: " + e.Message);
                }
            }
            mLog.Add("Parsing Empires complete.");
        }

        /// <summary>
        /// Each event element becomes a GameEvent built from its script attribute. An element that
        /// throws is logged and left out of mEvents, which Update advances every frame.
        /// </summary>
        private void ParseEvents()
        {
            mLog.Add("Parsing events");
            XmlNodeList assetElements = mLevelData.GetElementsByTagName("event");
            mLog.Add("Found " + assetElements.Count + " events.");

            foreach (XmlElement ael in assetElements)
            {
                try
                {
                    GameEvent ge = new GameEvent(ael.Attributes["script"].Value);
                    mEvents.Add(ge);
                    mLog.Add("Parsed event: " + ael.Attributes["script"].Value);
                }
                catch (Exception e)
                {
                    mLog.Add("Error: " + e.Message);
                }
            }
            mLog.Add("Parsing events complete.");
        }

        /// <summary>
        /// scenario serves as both the XML tag name and the log label. Each element's if attribute
        /// is passed to Condition, and an element whose attribute is missing or whose condition
        /// throws is logged and skipped.
        /// </summary>
        private void ParseConditions(string scenario, List<Condition> condList)
        {
            mLog.Add("Parsing " + scenario + " conditions.");
            XmlNodeList assetElements = mLevelData.GetElementsByTagName(scenario);

            Condition con;
            foreach (XmlElement ael in assetElements)
            {
                con = null;
                try
                {
                    XmlAttribute att = ael.Attributes["if"];

                    con = new Condition(att.Value);
                    mLog.Add("Parsed rule \"" + att.Value + "\".");
                    mLog.Add("Result: \"" + con.ToString() + "\".");
                    condList.Add(con);
                }
                catch (Exception e)
                {
                    mLog.Add("Error in condition. (" + e.Message + ")");
                }
            }
            mLog.Add("Parsing " + scenario + " conditions complete.");
        }

        /// <summary>
        /// New asteroids are appended to the game's own list g.Asteroids. Each element needs pos as
        /// "x,y" and attribs as "a,b,c". The radius, static, owner, trees and seedlings attributes
        /// are optional.
        /// </summary>
        private void ParseAsteroids(ColonyGame g)
        {
            mLog.Add("Parsing asteroids.");

            List<Asteroid> newAsteroids = g.Asteroids;
            XmlNodeList asteroidElements = mLevelData.GetElementsByTagName("asteroid");
            int numAsteroids = asteroidElements.Count;
            mLog.Add("Found " + numAsteroids + " asteroids.");
            int count = 0;

            foreach (XmlElement asteroidElement in asteroidElements)
            {
                Asteroid newAsteroid = null;
                try
                {
                    //Position
                    XmlAttribute att = asteroidElement.Attributes["pos"];
                    // For example, pos="100,-50" gives (100, -50, 0). Fewer than two values
                    // throws, and that asteroid is dropped.
                    string[] coords = att.Value.Split(",".ToCharArray());
                    Jalromex.Maths.Vector3f pos = new Jalromex.Maths.Vector3f(
                        float.Parse(coords[0]), 
                        float.Parse(coords[1]),
                        0f);
                    newAsteroid = new Asteroid(pos);
                    newAsteroid.Initialise();
                    // Level asteroids start fixed in place. Only a static attribute of false makes
                    // one moveable.
                    newAsteroid.Moveable = false;
                    mLog.Add("Created asteroid " + count + " at (" + pos.X + ", " + pos.Y + ").");

                    //Attributes
                    att = asteroidElement.Attributes["attribs"];
                    string[] attribs = att.Value.Split(",".ToCharArray());
                    Jalromex.Maths.Vector3f attrib = new Jalromex.Maths.Vector3f(
                        float.Parse(attribs[0]),
                        float.Parse(attribs[1]),
                        float.Parse(attribs[2]));
                    newAsteroid.Activate(new Attributes(attrib.X, attrib.Y, attrib.Z));
                    mLog.Add("- with attributes (" + attrib.X + ", " + attrib.Y + ", " + attrib.Z +")");

                    //Size
                    att = asteroidElement.Attributes["radius"];
                    if (att != null)
                    {
                        newAsteroid.SetRadius(float.Parse(att.Value));
                        mLog.Add("- overrode asteroid radius with the following value: " + att.Value.ToString());                        
                    }

                    att = asteroidElement.Attributes["static"];
                    if (att != null)
                    {
                        // The value is inverted, so static="true" gives Moveable false.
                        newAsteroid.Moveable = !bool.Parse(att.Value);
                        mLog.Add("- asteroid is" + (newAsteroid.Moveable ? " not " : " ") + " static.");
                    }

                    //Owner
                    att = asteroidElement.Attributes["owner"];
                    if (att != null)
                    {
                        int owner = int.Parse(att.Value);
                        newAsteroid.Owner = owner;
                        mLog.Add("- owner is player " + owner + ".");

                        
                        // Each owned asteroid placed by the file takes one from that owner's
                        // starting count in the game.
                        g.mNumStartingAsteroids[owner] --;

                        // A default Dyson tree is added only when trees is absent. When trees is
                        // present, that attribute below supplies all structures instead.
                        if (asteroidElement.Attributes["trees"] == null)
                        {
                            mLog.Add("-- no trees specified: adding a dyson tree");
                            newAsteroid.AddStructure(0); //Give the asteroid a dyson tree.
                        }

                        newAsteroid.Reveal(owner); //Always reveal the asteroid to its owners
                        // Default seedlings are added only without a seedlings attribute. Team 1
                        // gets STARTINGSEEDLINGSPLAYER, and any other owner gets
                        // STARTINGSEEDLINGS.
                        if (asteroidElement.Attributes["seedlings"] == null)
                        {
                            mLog.Add("-- no seedlings specified: adding default seedlings");
                            int numSeeds;
                            if (owner == 1)
                            {
                                numSeeds = Globals.G.STARTINGSEEDLINGSPLAYER;
                            }
                            else
                            {
                                numSeeds = Globals.G.STARTINGSEEDLINGS;
                            }

                            AddSeedlingsToAsteroid(g, newAsteroid, numSeeds);        
                        }
                    }

                    //Optional tree attribute
                    att = asteroidElement.Attributes["trees"];
                    if (att != null)
                    {
                        // For example, trees="2,1" adds two structures of kind 0 and one of kind
                        // 2. This runs whether or not the asteroid has an owner.
                        string[] treeCounts = att.Value.Split(",".ToCharArray());
                        int dysons =  int.Parse(treeCounts[0]);
                        int defences = int.Parse(treeCounts[1]);

                        for (int i = 0; i < dysons; i++)
                        {
                            newAsteroid.AddStructure(0);
                        }
                        for (int i = 0; i < defences; i++)
                        {
                            newAsteroid.AddStructure(2);
                        }

                        mLog.Add("- added " + dysons + " Dyson trees and " + defences + " defense trees.");
                    }

                    //Optional seedlings
                    att = asteroidElement.Attributes["seedlings"];
                    if (att != null)
                    {
                        // The seedlings are activated with whatever owner the asteroid has at this
                        // point, which is set above only when owner is given.
                        int numSeeds = int.Parse(att.Value);
                        AddSeedlingsToAsteroid(g, newAsteroid, numSeeds);     

          
                        mLog.Add("- added " + numSeeds + " seedlings.");
                    }
                }
                catch (Exception e)
                {
                    mLog.Add("Error in asteroid " + count + ": " + e.Message);
                    // continue skips both the Add and count++. A failed element is left out of the
                    // game, and the next asteroid reuses its number in the log.
                    continue;
                }
                if (newAsteroid != null)
                {
                    newAsteroids.Add(newAsteroid);
                }
                count++;
            }
            mLog.Add("Parsing asteroids complete.");
        }

        /// <summary>
        /// Places numAgents seedlings 5 units above the surface, at random angles from LevelRandom.
        /// When g.GetAgent returns null, that seedling is skipped but still counted by the loop.
        /// </summary>
        private static void AddSeedlingsToAsteroid(ColonyGame g, Asteroid ast, int numAgents)
        {
            for (int i = 0; i < numAgents; i++)
            {
                Agent newAgent = g.GetAgent(ast.Attribs);
                if (newAgent != null)
                {
                    Jalromex.Maths.Vector3f pos = ast.Position;
                    float ang = (float)(Game.LevelRandom.NextDouble() * Math.PI * 2.0);

                    float agentDist = ast.Radius + 5.0f;
                    // Sin goes to X and Cos to Y, so angle 0 points along +Y. For example, radius
                    // 20 and angle 0 put the seedling at the centre plus (0, 25), facing that same
                    // angle.
                    pos.X += (float)Math.Sin(ang) * agentDist;
                    pos.Y += (float)Math.Cos(ang) * agentDist;

                    newAgent.Position = pos;
                    newAgent.Activate(ast, ast.Owner);
                    newAgent.FacingAngle = ang;
                    newAgent.StartScale = 0.1f;
                }
            }
        }

        
        
    }
}
