using System;
using System.Collections.Generic;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
	/// <summary>
	/// Computer-controlled empire. It makes one random decision every MinDecisionTime to
	/// MaxDecisionTime seconds.
	/// </summary>
	class EnemyAI : Empire
	{
		public bool Discovered;
		public int mMassTimer = 0;
		public int LastDecision = 0;

		public float GraceTimer { set { mGraceTimer = value; } }

		float mDecisionTicker = 30;
		public List<Asteroid> mArmies = new List<Asteroid>();
		float mGraceTimer = 300;

		public EnemyAI(int owner, ColonyGame game)
		{
			mGraceTimer = Globals.AI.GraceTimer;
			Owner = owner;
			mGame = game;
		}

		private bool DemoFocus
		{
			get
			{
				return Owner == Colony.FACTION_HUMAN && mGame.DemoMode;
			}
		}

		public void Update(float time)
		{
			mGraceTimer -= time;

			mDecisionTicker -= time;
			if (mDecisionTicker < 0)
			{
				// Uniform in [Min, Max). For example, Min 2 and Max 5 give 2 to just under 5
				// seconds.
				mDecisionTicker = Globals.AI.MinDecisionTime + (float)Game.GameRandom.NextDouble() * (Globals.AI.MaxDecisionTime - Globals.AI.MinDecisionTime);

				// die if there are no asteroids
				if (mAsteroids.Count == 0)
				{
					// This return also keeps every later mAsteroids[...] lookup from running on an
					// empty list.
					Defeated = true;
					return;
				}

				//-----------------------------------------------------------
				// Get a decision!
				//
				int decision = Game.GameRandom.Next(0, 6);
				// [ Consolidate, Invade, Build, Mass, Split, Build ]

				// quick exceptions
				if (mAsteroids.Count < 2)
					decision = Game.GameRandom.Next(0, 10) < 8 ? 4 : 2;
				else if (mAsteroids.Count < 4)
					decision = Game.GameRandom.Next(0, 10) < 7 ? 4 : 2;

				//-----------------------------------------------------------
				// Check if we need to keep any assaults on track
				//
				if (mAsteroids.Count > 6)
				{
					// for each of the current asteroids that we own
					foreach (Asteroid a in mAsteroids)
					{
						// if it has enough forces
						if (a.GetNumAgents(Owner) > 32)
						{
							// check if any neighbours are hostile
							bool go = true;
							// Agents go to every hostile neighbour, not just the first one.
							foreach (Asteroid n in a.Neighbours)
							{
								if (n.Owner != Owner)
								{
									// invade this asteroid
									a.SendAgentsToTarget(Owner, 1000, n);
									// Army status follows the agents, but only if the destination
									// is not already an army.
									if (mArmies.Contains(a))
									{
										// try to keep the army list up to date
										if (!mArmies.Contains(n))
										{
											mArmies.Remove(a);
											mArmies.Add(n);
										}
									}

									// no need to look for new targets
									go = false;
								}
							}

							if (go)
							{
								// no neighbours are hostile...
								// lets look at every other asteroid that we know includes
								// an enemy, and send them a ship

								// pick a random index between 0 - Asteroids.Count
								int t = Game.GameRandom.Next(0, mAsteroids.Count);

								// search the asteroids list until we find an enemy
								for (int i = 0; i < mAsteroids.Count; i++)
								{
									Asteroid e = mAsteroids[t];

									// make sure that the candidate isn't ourself
									if (e != a)
									{
										// found stays true until a hostile neighbour is seen, so
										// !found means e borders an enemy.
										bool found = true; // assume that we can't see any enemies
										foreach (Asteroid n in e.Neighbours)
										{
											// check if a neighbour is hostile
											if (n.Owner != Owner)
											{
												// found one!
												found = false;
											}
										}
										// send a ship if there is an enemy in sight
										if (!found)
										{
											a.SendAgentsToTarget(Owner, 1000, e);

											// update the army thang
											// this is a bad way to handle that
											if (mArmies.Contains(a))
											{
												if (!mArmies.Contains(e))
												{
													mArmies.Remove(a);
													mArmies.Add(e);
												}
											}

											break; // found a target!
										}
									}

									if (++t == mAsteroids.Count)
										t = 0;
								}
							}
						}
					}
				}

				//-----------------------------------------------------------
				// Mass decisions carry on for a number of turns
				//
				if (decision == 3 && mMassTimer == 0)
				{
					float min = 0.2f;
					float max = 0.4f;
					// Extra mass turns scale with holdings. For example, 20 asteroids give Next(4,
					// 8), which is 4 to 7 turns. With 4 asteroids it is Next(0, 1), so 0.
					mMassTimer = Game.GameRandom.Next((int)(mAsteroids.Count * min), (int)(mAsteroids.Count * max));
				}
				else if (mMassTimer > 0)
				{
					// While turns remain, this overrides whatever was rolled this time.
					decision = 3;
					mMassTimer--;
				}

				// owner 0 only ever invades, once the grace period is over
				if (Owner == 0)
				{
					if (mGraceTimer > 0)
						return;
					decision = 1;
				}
				else if (mGraceTimer > 0 && decision != 2 && decision != 5)
					return;

				// now and then watch one of our agents
				if (DemoFocus && Game.GameRandom.NextDouble() < 0.08)
				{
					Asteroid from = mAsteroids[Game.GameRandom.Next(mAsteroids.Count)];
					DeferredList<Agent> agents = from.Agents(Owner);
					if (agents.Count > 0)
					{
						Agent agent = agents[Game.GameRandom.Next(agents.Count)];
						mGame.Camera.SetFocus(agent, new Vector3f(0, 0, 0), 2 + (float)Game.GameRandom.NextDouble() * 1);
					}
				}

				// Recorded after the overrides, so it reflects mass or forced invade rather than
				// the raw roll.
				LastDecision = decision;

				//-----------------------------------------------------------
				// Process the decision and do stuff
				//
				switch (decision)
				{
					//-------------------------
					// Split - send some agents to a neighbouring asteroid
					//
					case 4:
						{
							int n = mAsteroids.Count;

							// search mAsteroids 4 times and use the first asteroid with some hostile neighbours
							for (int i = 0; i < 4; i++)
							{
								// get a random asteroid
								Asteroid from = mAsteroids[Game.GameRandom.Next(n)];
								int n1 = from.Neighbours.Count;
								int t = Game.GameRandom.Next(n1);

								// get an enemy target
								Asteroid target = from.Neighbours[t];
								int j = 0;
								// If j reaches n1, every neighbour is already owned and this
								// asteroid is rejected.
								for (; j < n1; j++)
								{
									target = from.Neighbours[t];

									if (target.Owner != Owner)
										break;

									if (++t == n1)
										t = 0;
								}

								if (j != n1)
								{
									// The hostile neighbour found above only qualifies from. The
									// agents go to a separately picked random neighbour, which may
									// be one of ours.
									Asteroid secondTarg = from.Neighbours[Game.GameRandom.Next(n1)];
									int numSplits = 1;

									// if the second target is visible, hostile and lightly defended, send more
									if (secondTarg.IsVisible(Owner) && secondTarg.Owner != from.Owner && secondTarg.GetNumAgentsExcluding(Owner) < 15)
										numSplits = 20;

									from.SendAgentsToTarget(Owner, numSplits, secondTarg);

									Asteroid ao = from;
									Asteroid ap = secondTarg;
									DemoFocusOnAsteroids(ao, ap);

									// found a good arrangement, break out
									break;
								}
							}
							break;
						}

					//-------------------------
					// Consolidate - send half towards the enemy, concentratingforces
					//
					case 0:
						{
							int n = mAsteroids.Count;

							// search mAsteroids 4 times and use the first asteroid with some hostile asteroids in range
							for (int i = 0; i < 4; i++)
							{
								// get a random asteroid
								Asteroid from = mAsteroids[Game.GameRandom.Next(n)];

								// scan the distances from the asteroid to get the distances we can move forces
								float dist = from.GetSendDistance();

								List<Asteroid> candidates = new List<Asteroid>();
								// find all candidate targets
								foreach (Asteroid a in mGame.Asteroids)
								{
									if (a.Owner != Owner)
									{
										float cdist = a.DistanceTo(from);
										// Candidates are non-owned asteroids strictly closer than
										// from's send distance.
										if (dist > cdist)
										{
											candidates.Add(a);
										}
									}
								}

								// make sure we found one
								if (candidates.Count > 0)
								{
									// grab one at complete random
									int index = Game.GameRandom.Next(candidates.Count);
									Asteroid target = candidates[index];

									// work out how many we should send - default to 1000
									// which gets translated in agent.inrange to numAgents - 1
									int numSplits = 1000;

									// if we can see the enemy and it has more troops, send just one
									int nhere = 20;
									if (target.IsVisible(Owner))
									{
										nhere = target.GetNumAgentsExcluding(Owner);
									}
									if (from.GetNumAgents(Owner) < nhere)
										numSplits = 1;

									// update the army thang
									if (mArmies.Contains(from))
									{
										if (!mArmies.Contains(target))
										{
											mArmies.Remove(from);
											mArmies.Add(target);
										}
									}

									from.SendAgentsToTarget(Owner, numSplits, target);

									Asteroid ao = from;
									Asteroid ap = target;
									DemoFocusOnAsteroids(ao, ap);
									break;
								}
							}
							break;
						}


					//-------------------------
					// Invade: Send a lot of remaining troops from one asteroid to another
					//
					case 1:
						{
							int n = mAsteroids.Count;

							// 4 searches
							for (int i = 0; i < 4; i++)
							{
								// find a random asteroid
								Asteroid from = mAsteroids[Game.GameRandom.Next(n)];
								int n1 = from.Neighbours.Count;
								int k = Game.GameRandom.Next(n1);

								Asteroid j = from.Neighbours[k];
								int l = 0;
								for (; l < n1; l++)
								{
									j = from.Neighbours[k];

									// if we've found a non-owned asteroid, go for it
									if (j.Owner != Owner)
										break;

									// else, keep looking
									if (++k == n1)
										k = 0;
								}

								if (l != n1)
								{
									int index = Game.GameRandom.Next(n1);
									Asteroid target = from.Neighbours[index];

									// update the army thang
									if (mArmies.Contains(from))
									{
										if (!mArmies.Contains(target))
										{
											mArmies.Remove(from);
											mArmies.Add(target);
										}
									}

									from.SendAgentsToTarget(Owner, 1000, target);
									
									Asteroid ao = from;
									Asteroid ap = target;
									DemoFocusOnAsteroids(ao, ap);
									break;
								}
							}
							break;
						}

					//-------------------------
					// Build: create a structure from agents, on a barren asteroid or one of our own
					//
					case 2:
					case 5:
						{
							if (mGraceTimer > 0)
								return;

							bool construct = false;
							ColonyGame cg = Game.Instance.ColonyGame;
							// Even odds of Dyson or Defense. This roll uses LevelRandom, not
							// GameRandom.
							StructureType stype = (Game.LevelRandom.Next() % 2 == 0) ? StructureType.Dyson : StructureType.Defense;
							Structure s = null;

							// First preference: the first barren asteroid anywhere in the game
							// where a structure can be made.
							for (int i = 0; i < cg.Asteroids.Count; i++)
							{
								Asteroid a = cg.Asteroids[i];
								if (a.IsBarren())
								{
									s = a.CreateStructureFromAgents(Owner, stype);

									if (s != null)
									{
										construct = true;
										break;
									}
								}
							}

							// if we didn't find any, look in our own asteroids at random
							if (!construct)
							{
								int n = mAsteroids.Count;
								for (int i = 0; i < 4; i++)
								{
									// Four random tries on our own asteroids. mAsteroids is
									// non-empty here because of the check at the top.
									s = mAsteroids[Game.GameRandom.Next(n)].CreateStructureFromAgents(Owner, stype);
									if (s != null)
										break;

								}
							}


							// focus on it
							if (s != null && DemoFocus)
							{
								mGame.Camera.SetFocus(s, new Vector3f(0, 0, 0), 1 + (float)Game.GameRandom.NextDouble() * 2.4f);
							}

							break;
						}

					//-------------------------
					// Mass -- keep a few big armies which gather forces, fling
					//	to a new place when full, and repeat.
					//
					case 3:
						{
							// so far...
							//	add one more army, with at least one asteroid in hand
							//	pick a random asteroid to start from

							// make sure every asteroid isn't already an army
							int t = 0;

							// only do this for 1/6 of asteroids to stop changing armies too much
							int maxarmies = mAsteroids.Count / 6;
							maxarmies = Math.Min(maxarmies, 4);
							maxarmies = Math.Max(maxarmies, 1);
							if (maxarmies < 1)
								break;

							if (mArmies.Count < maxarmies)
							{
								int i = Game.GameRandom.Next(0, mAsteroids.Count);
								t = 0;
								for (; t < mAsteroids.Count; t++)
								{
									if (!mArmies.Contains(mAsteroids[i]))
										break;

									if (++i == mAsteroids.Count)
										i = 0;
								}

								mArmies.Add(mAsteroids[i]);
							}

							// shuffle through the armies
							Asteroid army = mArmies[Game.GameRandom.Next(0, mArmies.Count)];

							// if the army is full, move to another asteroid
							if (army.GetNumAgents(Owner) > Game.GameRandom.Next(100,300) || (army.GetNumAgents(Owner) < 100 && army.Owner != Owner))
							{
								float s = army.GetSendDistance();
								List<Asteroid> candidates = new List<Asteroid>();
								// find all candidate targets
								foreach (Asteroid a in mGame.Asteroids)
								{
									if (a.Owner != Owner)
									{
										float cdist = a.DistanceTo(army);
										if (s > cdist)
										{
											candidates.Add(a);
										}
									}
								}

								// make sure we found one
								if (candidates.Count > 0)
								{
									// grab one at complete random
									int index = Game.GameRandom.Next(candidates.Count);
									Asteroid target = candidates[index];
									mArmies.Remove(army);
									mArmies.Add(target);
									army.SendAgentsToTarget(Owner, 1000, target);
									DemoFocusOnAsteroids(army, target);
								}
							}

							// Number of feeder sends. For example, 10 owned and 2 armies give
							// Next(1, 8), which is 1..7. The Max keeps the upper bound at least 1.
							int x = Game.GameRandom.Next(1, Math.Max(1, mAsteroids.Count - mArmies.Count));
							for (int i = 0; i < x; i++)
							{
								// get a random army
								Asteroid ta = mArmies[Game.GameRandom.Next(0, mArmies.Count)];

								// find a random owned asteroid
								int owned = Game.GameRandom.Next(0, mAsteroids.Count);
								t = 0;
								for (; t < mAsteroids.Count; t++)
								{
									// Skips army asteroids and ones with no agents of ours when
									// choosing a feeder.
									if (mArmies.Contains(mAsteroids[owned]))
									{
										if (++owned == mAsteroids.Count)
											owned = 0;
									}
									else if (mAsteroids[owned].GetNumAgents(Owner) > 0)
										break;
								}

								mAsteroids[owned].SendAgentsToTarget(Owner, 1000, ta);
								DemoFocusOnAsteroids(ta, mAsteroids[owned]);
							}

							break;
						}
				}
			}
		}

		/// <summary>
		/// Focuses the camera on a2, offset by half the vector to a1 (the midpoint). The distance
		/// is 5 up to a half-gap of 1000, plus 1 per extra 1000. For example, a half-gap of 3000
		/// gives 7, plus a random 0..1.
		/// </summary>
		private void DemoFocusOnAsteroids(Asteroid a1, Asteroid a2)
		{
			// focus on it!
			if (DemoFocus)
			{
				// position centered between the two
				Vector3f dir = (a1.Position - a2.Position) * 0.5f;
				float len = dir.Length;


				float cl = 5;
				if (len > 1000)
				{
					cl += (len - 1000) * 0.001f;
				}
				mGame.Camera.SetFocus(a2, dir, cl + (float)Game.GameRandom.NextDouble() * 1);
			}
		}
	}
}
