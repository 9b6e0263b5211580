/*
 * Runs A* route searches between asteroids one at a time. mSolving is 0 when idle, 1 while a
 * search runs and 2 when a finished route waits to be collected. Update advances the solver by a
 * bounded step each call and adds the time taken to the game's AStarParseTime total. A finished
 * route stays in Route until PickUpRoute takes it or the discard countdown drops it, and only then
 * will RequestPath accept a new search.
 */
using System.Collections.Generic;
using Jalromex.AI;

namespace ProcGenGame
{
    class AsteroidNetwork
    {
        private AstarSolver<Asteroid> mSolver = new AstarSolver<Asteroid>();
        private AsteroidPathSpec mPathSpec;

        public List<Asteroid> Route = null;

        private ColonyGame mGame = null;

        private int mSolving = 0;
        private int mChuckTimer = 0;

        public AsteroidNetwork(ColonyGame game)
        {
            mGame = game;
        }

        public bool RequestPath(Asteroid start, Asteroid end)
        {
            // Refused while a search is running or a finished route is still unclaimed; the caller
            // has to ask again later.
            if (mSolving != 0)
                return false;

            mPathSpec = new AsteroidPathSpec(start, end);
            mSolver.RequestPath(mPathSpec);
            mSolving = 1;

            return true;
        }

        public void Update(float time)
        {
            // This path has been requested
            if (mSolving == 1)
            {
                Jalromex.Core.PrecisionTimer timer = new Jalromex.Core.PrecisionTimer();
                timer.Start();
                bool end = mSolver.Process(60);
                timer.Stop();
                double totalTime = timer.Duration(1);

                double ms = totalTime / 1000000;
                Game.Instance.ColonyGame.AStarParseTime += ms;

                if (end)
                {
                    Route = mSolver.GetFinishedPath();
                    mSolving = 2;

                    // Chuck this route away in 4 frames if it isn't picked up
                    // so that the next one can be done
                    mChuckTimer = 4;
                }
            }

            // The countdown is set to 4 on the same call that finishes the search and drops to 3
            // right away, so an unclaimed route is discarded on the third Update after that.
            if (mChuckTimer > 0)
            {
                mChuckTimer--;
                if (mChuckTimer == 0)
                {
                    mSolving = 0;
                    Route = null;
                }
            }
        }

        public List<Asteroid> PickUpRoute()
        {
            // Frees the network for the next request whatever the state; it returns null when no
            // finished route is held.
            mSolving = 0;
            mChuckTimer = 0;

            List<Asteroid> result = Route;
            Route = null;
            return result;
        }
    }

}
