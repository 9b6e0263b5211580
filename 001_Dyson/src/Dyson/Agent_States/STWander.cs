using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;

namespace Dyson
{
	/// <summary>
	/// Wander state. Update returns the name of the next state: "kill", "attacksurface", "travel",
	/// or this state's own name to stay.
	/// </summary>
	class AgentStateWander : AgentState
	{
		float mWanderAttackTimer = 0;
		bool mCalculatingPath = false; // whether we are still waiting for a path to be pathfound
		int mRouteTimeout = 0; // how long before we bail on getting the route
		int mDirection = 1; //1 or -1

		public AgentStateWander(Agent a)
		: base(a, "wander")
		{
		}

		public override void onEnter()
		{
			mDirection = (Game.GameRandom.Next() % 2) == 0 ? -1 : 1;
			mAgent.Wander();
			mAgent.SetSpeed(Agent.Speed.Mid);
			base.onEnter();
		}

		public override void onExit()
		{
			base.onExit();
		}

		public override void Reset()
		{
			mWanderAttackTimer = 0;
			mCalculatingPath = false;

			base.Reset();
		}

		public override string Update(float time)
		{
			// Everything below dereferences CurrentAsteroid, so it is re-acquired first.
			if (mAgent.CurrentAsteroid == null)
				mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);

			mAgent.Flock(time, 0.1f);

			mWanderAttackTimer -= time;
			if (mWanderAttackTimer < 0)
			{
				mWanderAttackTimer = Globals.Agents.WanderAttackTime;

				float chance = 0.8F;

				// slim the chance of attacking agents if there is an existing target (when this is the AI)
				// because the chance of getting another target is actually pretty low
				if (mAgent.Owner > 1)
					chance = 0.4f;

				if (Game.GameRandom.NextDouble() < chance)
				{
					int n = ColonyGame.NumFactions;
					// Starting at a random faction and wrapping visits each faction exactly once
					// without always favouring faction 0.
					int base_faction = Game.GameRandom.Next(n);
					for (int i = 0; i < n; i++)
					{
						if (base_faction != mAgent.Owner)
						{
							DeferredList<Agent> list = mAgent.CurrentAsteroid.Agents(base_faction);
							if (list.Count > 0)
							{
								int n1 = list.Count;
								// Same wrap-around scan over the agents, so the first eligible
								// target is not always index 0.
								int base_target = Game.GameRandom.Next(n1);
								float maxDist = Globals.Agents.MaxAltitude * 1.5f + mAgent.CurrentAsteroid.Radius;
								// Squared so it can be compared with DistanceSquaredTo. For
								// example, MaxAltitude 10 and radius 50 give 65, which becomes
								// 4225.
								maxDist *= maxDist;
								for (int j = 0; j < n1; j++)
								{
									Agent a = list[base_target];

									if (!a.Locked() && a.DistanceSquaredTo(mAgent.CurrentAsteroid) < maxDist)
									{
										mAgent.TargetAgent = list[base_target];
										return "kill";
									}

									if (++base_target == n1)
									{
										base_target = 0;
									}
								}
							}
						}

						if (++base_faction == n)
						{
							base_faction = 0;
						}
					}
				}
				// The surface is only attacked on asteroids not owned by this agent's owner.
				if (mAgent.CurrentAsteroid.Owner != mAgent.Owner)
				{
					// check if we should attack the surface of the asteroid
					if (mAgent.TryAttackAsteroid())
					{
						return "attacksurface";
					}
				}
			}

			// Wander returns if it needs to pathfind
			if (mAgent.TargetAsteroid != null)
			{
				if (mAgent.TargetAsteroid == mAgent.CurrentAsteroid)
				{
					// if we somehow ended up at the target -- should never happen!
					mAgent.TargetAsteroid = null;
				}
				else if (mAgent.TargetAsteroid.CanAddAgent(mAgent.Owner))
				{
					if (mGame.Network.RequestPath(mAgent.CurrentAsteroid, mAgent.TargetAsteroid))
					{
						mCalculatingPath = true;
						// The timeout restarts with every successful request.
						mRouteTimeout = 0;
					}
				}
				else
				{
					// if the troop space filled up, abort the mission
					mAgent.TargetAsteroid = null;
				}
			}

			// check on the pathfinding if it's in progress
			if ( mCalculatingPath)
			{
				// check for timeouts...
				mRouteTimeout ++;
				// Counted in Update calls, not seconds. The route check below still runs on the
				// call that times out.
				if (mRouteTimeout > 100)
				{
					// abort the operation
					mCalculatingPath = false;
				}

				// check the result...
				if (mGame.Network.Route != null)
				{
					// get the route back from the pathfinding function
					mAgent.Route = mGame.Network.PickUpRoute();

					// stop calculating the path, since we've got it
					mCalculatingPath = false;

					// in case something went awry with the asteroid assingment
					if (mAgent.CurrentAsteroid == null)
						mAgent.CurrentAsteroid = mGame.GetNearestAsteroid(mAgent.Position);

					// if we are travelling, return the travel state
					if (mAgent.TargetAsteroid != null)
					{
						// Only switch to travel if the target was not cleared above.
						return "travel";
					}
				}
			}

			// remember to avoid the asteroid
			// think about the asteroid size and the agent size
			mAgent.AvoidCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, Globals.Agents.MinAltitude,time);
			// stay near the asteroid
			mAgent.StayNearCircle(mAgent.CurrentAsteroid.Position, mAgent.CurrentAsteroid.Radius, Globals.Agents.MaxAltitude, time);

			return Name;
		}
	}
}
