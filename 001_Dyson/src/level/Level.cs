/*
 * Turns an XML level file into game setup: asteroids with owners, trees and seedlings, win and
 * lose conditions, dialog texts, AI grace timers, scripted events and a backdrop colour. The calls
 * run in order: LoadLevel fills mLevelData, Create parses it into ColonyGame and the lists here,
 * and Update runs each frame. Most parse steps catch errors one element at a time and write them
 * to mLog, so a bad element is skipped instead of stopping the load. Update re-checks the
 * conditions every frame. Once a result has held for three seconds, it shows the matching dialog,
 * unless the game is in demo mode.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Jalromex.Core;
using System.Drawing;
using Jalromex.Maths;

namespace Dyson
{
	class Level
	{
		/// <summary>
		/// NotFinished is 0, and Finished tests against it.
		/// </summary>
		private enum EndResult
		{
			NotFinished = 0,
			Win,
			Lose
		}

        /// <summary>
        /// Loading and parsing progress and error lines, drawn by RenderScreen only when debug info
        /// is above 1.
        /// </summary>
        List<string> mLog = new List<string>();
		XmlDocument mLevelData;
		List<string> mGreeting = new List<string>();
		List<string> mWinMessage = new List<string>();
		List<string> mLoseMessage = new List<string>();
		List<Condition> mWinConditions = new List<Condition>();
        List<Condition> mLoseConditions = new List<Condition>();
		/// <summary>
		/// Recomputed in every Update call, so a result can revert to NotFinished if its conditions
		/// stop holding.
		/// </summary>
		EndResult mCurrentResult;
		/// <summary>
		/// Seconds a result must persist before its dialog opens; reset to 3 whenever the result is
		/// NotFinished, and left negative after the dialog fires, so it counts down no further.
		/// </summary>
		float mCountdownTimer;
		/// <summary>
		/// Updated at the end of every Update, whether or not the level has finished.
		/// </summary>
		List<GameEvent> mEvents = new List<GameEvent>();
		
		/// <summary>
		/// True as soon as a result holds, even while the three-second countdown before the dialog
		/// is still running.
		/// </summary>
		public bool Finished { get { return (mCurrentResult != EndResult.NotFinished); } }
		
		/// <summary>
		/// Create a level and set it up.
		/// </summary>
		public Level()
		{	
			Reset();
		}
		
		/// <summary>
		/// Load a level.
		/// </summary>
        /// <param name="filename"></param>
		public void LoadLevel(string filename)
		{
			// Reset restores only the result and the countdown; it leaves the parsed lists as they
			// are.
			Reset();
			
			mLog.Add("Loading level: " + filename + "...");
			// Open the xml file
            mLevelData = new XmlDocument();
            // A missing file is only logged; the empty document then yields no elements, so Create
            // falls back to its defaults.
            if (System.IO.File.Exists(filename))
            {
                mLevelData.Load(filename);
                mLog.Add("Level loading complete.");
            }
            else
                mLog.Add("Could not locate file: " + filename);
		}
		

		/// <summary>
		/// Reset level states
		/// </summary>
		private void Reset()
		{
			mCurrentResult = EndResult.NotFinished;
			mCountdownTimer = 3.0f;
		}

		/// <summary>
		/// Every condition is evaluated first, then the result is rebuilt from scratch. A win needs
		/// all win conditions satisfied and a loss needs all lose conditions. Win is tested first
		/// and takes precedence, and an empty list would count as satisfied, which is why Create
		/// adds defaults.
		/// </summary>
		public void Update(float time)
		{
			// Evaluate all conditions
			foreach(Condition c in mWinConditions)
				c.Evaluate();
            foreach(Condition c in mLoseConditions)
                c.Evaluate();
			
            mCurrentResult = EndResult.NotFinished;

            // won?
			bool won = true;
			foreach( Condition c in mWinConditions )
			{
				if(c.Satisfied == false)
					won = false;
			}
			
			if(won == true)
                mCurrentResult = EndResult.Win;
			else
			{
                // lost?
				bool lost = true;
				foreach( Condition c in mLoseConditions )
				{
					if(c.Satisfied == false)
						lost = false;
				}
				if(lost == true)
                    mCurrentResult = EndResult.Lose;
			}

			// Until we've committed to a win/lose state, reset the timer.
			if(mCurrentResult == EndResult.NotFinished)
				mCountdownTimer = 3.0f;
			else
			{
				// Show a winner window
				if(mCountdownTimer >= 0.0f)
				{
					// Example: with 0.5 seconds per call the timer runs 2.5, 2.0, ... 0.0, then
					// -0.5 on the seventh call after the result settles, and the dialog opens
					// exactly then.
					mCountdownTimer -= time;
					if(mCountdownTimer < 0.0f)
					{
                        ColonyGame g = Game.Instance.ColonyGame;
                        
                        // In demo mode the result is still tracked and Finished still turns true,
                        // but no dialog opens.
                        if (!g.DemoMode)
                        {
                            switch (mCurrentResult)
                            {
                                case EndResult.Win: g.ShowDialog(mWinMessage, true, false); break;
                                case EndResult.Lose: g.ShowDialog(mLoseMessage, true, false); break;
                            }
                        }
					}
				}
			}

			// Update events (triggers)
			foreach(GameEvent e in mEvents)
				e.Update(time);
		}

		/// <summary>
		/// Use the font to draw this screen in a building-things mode.
		/// </summary>
		public void RenderScreen()
		{
			// x is advanced by one line height before each line is printed, so the first heading
			// sits one line down. The win list, lose list and log follow one below another at a
			// start 200 pixels in from the right edge.
			int x = 0;
			// Calculate where to start so the right edge of the text is where we want it
			int centralWidth = Game.Instance.ScreenWidth - 200;
			Color c = Color.Black;

			int yDist = Game.Font.LineHeight;
			Game.Font.PrintString("WIN RULES:", centralWidth, x += yDist, c);
			foreach(Condition cond in mWinConditions)
				Game.Font.PrintString(cond.ToString(), centralWidth, x += yDist, c);

			Game.Font.PrintString("LOSE RULES:", centralWidth, x += yDist, c);
			foreach(Condition cond in mLoseConditions)
                Game.Font.PrintString(cond.ToString(), centralWidth, x += yDist, c);

            if (Game.Instance.ColonyGame.DebugInfo > 1)
            {
                // The debug log starts 32 pixels below the rules and 50 pixels further left.
                x += 32;
                centralWidth = Game.Instance.ScreenWidth - 250;
                for (int i = 0; i < mLog.Count; i++)
                    Game.Font.PrintString(mLog[i], centralWidth, x += yDist, c);
            }
		}

		/// <summary>
		/// Parse level and set up ColonyGame.
		/// This is the opportunity for errors or special state to be set.
		/// </summary>
		public void Create()
		{
			mLog.Add("Level creation phase begins.");
			ColonyGame g = Game.Instance.ColonyGame;
			
			// Asteroids are parsed first, so owned asteroids already have their seedlings before
			// conditions, empires and events are read.
			ParseAsteroids(g);
			ParseConditions("win", mWinConditions);
            // Give a default win if win condition wasn't specified
            if (mWinConditions.Count == 0)
                mWinConditions.Add(new Condition("Team 1 owns all asteroids"));

            ParseConditions("lose", mLoseConditions);
			// If no lose conditions were given, give some defaults
			if(mLoseConditions.Count == 0)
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
			ParseColour();
			
			mLog.Add("Level creation complete.");
			
			// The greeting shows only if the level defines one and the game is not in demo mode.
			if(mGreeting.Count > 0)
            {
                if (!g.DemoMode)
                    g.ShowDialog(mGreeting, true, false);
            }
		}

		/// <summary>
		/// Only the first colour element is used; its 0 to 255 components become 0 to 1, so r="51"
		/// gives 0.2. With no colour element, the default backdrop is used. A missing or malformed
		/// attribute throws, and this method does not catch it.
		/// </summary>
		private void ParseColour()
		{
			mLog.Add("Parsing backdrop colour.");
			XmlNodeList colourList = mLevelData.GetElementsByTagName("colour");
		
			// Script should only have one colour
			foreach(XmlElement item in colourList)
			{
				float r = float.Parse(item.Attributes["r"].Value);
				float ge = float.Parse(item.Attributes["g"].Value);
				float b = float.Parse(item.Attributes["b"].Value);
				Game.Instance.TargetBackdropColour = new ColorF(r/255.0f, ge/255.0f, b/255.0f, 1.0f);
				return;
			}
			
			// Didn't find colour? Set to default
			Game.Instance.TargetBackdropColour = Game.Instance.DefaultBackdropColour;
		}
		
		/// <summary>
		/// Appends each matching element's text attribute in document order without clearing the
		/// list first. An element without a text attribute throws, and this method does not catch
		/// it.
		/// </summary>
		private void ParseMessage(string name, List<string> message)
		{
			mLog.Add("Parsing message " + name);
			XmlNodeList messages;
            messages = mLevelData.GetElementsByTagName(name);
            foreach (XmlElement item in messages)
                message.Add(item.Attributes["text"].Value);
		}

		private void ParseEmpires(ColonyGame g)
		{
			mLog.Add("Parsing Empires");
			XmlNodeList l = mLevelData.GetElementsByTagName("empire");
			foreach(XmlElement item in l)
			{
				try
				{
					int team = int.Parse(item.Attributes["team"].Value);
					mLog.Add("Parsing rule for team " + team + "...");
					// Team numbers are looked up through the colony game; an unknown team is
					// logged and its grace value is not read.
					EnemyAI a = g.GetAI(team);
					if(a != null)
					{
						a.GraceTimer = float.Parse(item.Attributes["grace"].Value);
					}
					else
					{
						mLog.Add("Team " + team + " not found!");
					}
				}
				catch (Exception e)
				{
					mLog.Add("Error: " + e.Message);
				}
			}
			mLog.Add("Parsing Empires complete.");
		}

		private void ParseEvents()
		{
			mLog.Add("Parsing events");
			XmlNodeList l = mLevelData.GetElementsByTagName("event");
			mLog.Add("Found " + l.Count + " events.");
			foreach(XmlElement item in l)
			{
				// Check it they haven't given us the right info
                try
                {
                    // A missing script attribute or a failing GameEvent constructor is logged, and
                    // that event is left out.
                    GameEvent e = new GameEvent(item.Attributes["script"].Value);
                    mEvents.Add(e);
                    mLog.Add("Parsed event: " + item.Attributes["script"].Value);
                }
                catch (Exception e)
                {
                    mLog.Add("Error: " + e.Message);
                }
			}
			mLog.Add("Parsing events complete.");
		}

		/// <summary>
		/// Parse the supplied scenario (win/lose) and add each conditions to the list.
		/// </summary>
        private void ParseConditions(string scenario, List<Condition> condList)
		{
			mLog.Add("Parsing " + scenario + " conditions.");
			XmlNodeList l = mLevelData.GetElementsByTagName(scenario);
			// There should be at least 1
			
			foreach(XmlElement item in l)
			{
				// Each element's "if" attribute becomes one Condition. A missing attribute or an
				// unparsable rule is logged and skipped, so the list can stay empty, in which case
				// Create adds its defaults.
				Condition c = null;
				try
				{
					XmlAttribute a;
					a = item.Attributes["if"];
					c = new Condition(a.Value);
					mLog.Add("Parsed rule \"" + a.Value + "\".");
					mLog.Add("Result: \"" + c.ToString() + "\".");
					
					condList.Add(c);
				}
				catch(Exception e)
				{
					mLog.Add("Error in condition. (" + e.Message + ")");
				}
			}
			mLog.Add("Parsing " + scenario + " conditions complete.");
		}

		/// <summary>
		/// Each asteroid element needs pos as "x,y" and attribs as three numbers; radius, static,
		/// owner, trees and seedlings are optional. Anything that throws for an element drops that
		/// whole asteroid from the list.
		/// </summary>
		private void ParseAsteroids(ColonyGame g)
		{
			mLog.Add("Parsing asteroids.");
			List<Asteroid> alist = g.Asteroids;
			XmlNodeList l = mLevelData.GetElementsByTagName("asteroid");
			int numAsteroids = l.Count;
			mLog.Add("Found " + numAsteroids + " asteroids.");
			// Some values for ordering asteroids
			int i = 0;
			foreach(XmlElement item in l)
			{
				Asteroid ast = null;
				try
				{
					XmlAttribute a;
					a = item.Attributes["pos"];
					// pos="10,20" places the asteroid at (10, 20, 0); values after the second are
					// ignored.
					string[] coords = a.Value.Split(",".ToCharArray());
					float x = float.Parse(coords[0]);
					float y = float.Parse(coords[1]);
					Vector3f p = new Vector3f(x, y, 0.0f);
										
					// Create asteroid
					ast = new Asteroid(p);
					ast.Initialise();
					ast.Moveable = false;
					mLog.Add("Created asteroid " + i + " at ("+p.X+", "+p.Y+")."); 
					


					// Get resources into array
					a = item.Attributes["attribs"];
					string[] attribs = a.Value.Split(",".ToCharArray());
					// Only the first three attribs values are used; fewer than three throws, and
					// the asteroid is skipped.
					Vector3f v = new Vector3f(float.Parse(attribs[0]), float.Parse(attribs[1]), float.Parse(attribs[2]));
					// Add those parameters to asteroid
					ast.Activate(new Attributes(v.X, v.Y, v.Z));
					mLog.Add("- with attributes (" + v.X + ", " + v.Y + ", " + v.Z + ")");

					// Optional parsing
					a = item.Attributes["radius"];
					if(a != null)
					{
						ast.SetRadius(float.Parse(a.Value));
						mLog.Add("- overrode asteroid radius with the following value: " + a.Value);
					}
					
					a = item.Attributes["static"];
					if(a != null)
					{
						// static="true" keeps the asteroid fixed, and "false" makes it moveable,
						// overriding the fixed default set above.
						ast.Moveable = !bool.Parse(a.Value);
						mLog.Add("- asteroid is" + ((ast.Moveable == true) ? " not " : " ") + " static.");
					}

					a = item.Attributes["owner"];
					if(a != null)
					{
						int owner = int.Parse(a.Value);
						ast.Owner = owner;
						mLog.Add("- owner is player " + owner + ".");
                        
                        // Each owned asteroid lowers that owner's starting-asteroid count by one.
                        // An owner value outside that collection throws, and the asteroid is
                        // skipped.
                        g.mNumStartingAsteroids[owner]-=1;

						// Parsing for creating free objects
						if(item.Attributes["trees"] == null)
						{
							// An owned asteroid without a trees attribute gets one free Dyson
							// tree; with the attribute, only the listed counts are added below.
							mLog.Add("-- no trees specified: adding a dyson tree");
							ast.AddStructure(StructureType.Dyson, owner, true);
						}
						// Always reveal asteroid on creation
						ast.Reveal(owner);
						// Default seedlings?
						if(item.Attributes["seedlings"] == null)
						{
							mLog.Add("-- no seedlings specified: adding default seedlings");
							int numSeedlings;
							// The human faction gets its own starting seedling count; every other
							// owner gets the shared one.
							if(owner == Colony.FACTION_HUMAN)
								numSeedlings = Globals.G.STARTINGSEEDLINGSPLAYER;
							else
								numSeedlings = Globals.G.STARTINGSEEDLINGS;
							AddSeedlingsToAsteroid(g, ast, numSeedlings);
						}
					}
					
					// Parsing for free objects
					a = item.Attributes["trees"];
					// trees="2,1" adds two Dyson trees and one defense tree, all given to the
					// asteroid's current owner.
					if(a != null)
					{
						string[] trees = a.Value.Split(",".ToCharArray());
						int dTree = int.Parse(trees[0]);
						int fTree = int.Parse(trees[1]);

						for(int j = 0; j < dTree; j++)
							ast.AddStructure(StructureType.Dyson, ast.Owner, true);

						for(int j = 0;j < fTree; j++)
							ast.AddStructure(StructureType.Defense, ast.Owner, true);
						
						mLog.Add("- added " + dTree + " Dyson trees and " + fTree + " defense trees.");
					}
					
					a = item.Attributes["seedlings"];
					if(a != null)
					{
						int numSeedlings = int.Parse(a.Value);
						AddSeedlingsToAsteroid(g, ast, numSeedlings);
						mLog.Add("- added " + numSeedlings + " seedlings.");
					}
				}
				catch(Exception e)
				{
					// The continue skips both the add and i++, so i counts only the asteroids that
					// were added.
					mLog.Add("Error in asteroid " + i + ": " + e.Message);
					continue;
				}
				// Required to work
				if(ast != null)
					alist.Add(ast);
				i++;
			}
			mLog.Add("Parsing asteroids complete.");
		}

		/// <summary>
		/// Each seedling is placed on a circle 5 units outside the asteroid at a random angle from
		/// LevelRandom, faces along that angle, and starts at scale 0.1. Example: radius 20 and
		/// angle 0 give an offset of (0, 25), since sine moves X and cosine moves Y. When GetAgent
		/// returns null, that seedling is skipped, so fewer than numAgents may appear.
		/// </summary>
		private static void AddSeedlingsToAsteroid(ColonyGame g, Asteroid ast, int numAgents)
		{
			for(int j = 0; j < numAgents; j++)
			{
				// Pick an agent matching the asteroid's attributes
				Agent a = g.GetAgent(ast.Attribs);

				if(a != null)
				{
					// Set position to asteroid position
					Vector3f newpos = ast.Position;

					// Pick a position in a circle around the asteroid
					float angle = (float)(Game.LevelRandom.NextDouble()*Math.PI*2.0f);
					float dist = ast.Radius + 5.0f;
					newpos.X += (float)Math.Sin(angle)*dist;
					newpos.Y += (float)Math.Cos(angle)*dist;
					a.Position = newpos;

					// Now activate agent on asteroid
					a.Activate(ast, ast.Owner);
					a.FacingAngle = angle;

					// Set start scale so seedlings don't just pop in when they're close.
					a.StartScale = 0.1f;
				}
			}
		}
	}
}
