using Jalromex.AI;
using Jalromex.Drawing;

using System.Collections.Generic;

namespace Dyson
{
    class AsteroidNetwork
    {
        private ColonyGame mGame;
        AstarSolver<Asteroid> mSolver = new AstarSolver<Asteroid>();
        AsteroidPathSpec mPathSpec;
        private int mSolving = 0;

        public List<Asteroid> Route;

        private int mChuckTimer = 0;

        public AsteroidNetwork(ColonyGame game)
        {
            mGame = game;
        }

        public bool RequestPath(Asteroid start, Asteroid end)
        {
            if (mSolving != 0) { return false; }
            mPathSpec = new AsteroidPathSpec(start, end);
            mSolver.RequestPath(mPathSpec);
            mSolving = 1;
            return true;
        }

        public void Update(float time)
        {
            if (mSolving == 1)
            {
                Jalromex.Core.PrecisionTimer pc = new Jalromex.Core.PrecisionTimer();
                pc.Start();
#if _XBOX
                bool done = mSolver.Process(30);
#else
                bool done = mSolver.Process(60);
#endif
                pc.Stop();
                double duration = pc.Duration(Jalromex.Core.Timer.UnitSet.Microsecond);
                double microseconds = duration / 1000000.0;
                Game.Instance.ColonyGame.AStarParseTime += microseconds;
                if (done == true)
                {
                    Route = mSolver.GetFinishedPath();
                    mSolving = 2;
                    mChuckTimer = 4;
                }
            }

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
            mSolving = 0;
            mChuckTimer = 0;
            List<Asteroid> r = Route;
            Route = null;
            return r;
        }
    }
}
