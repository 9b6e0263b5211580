/*
 * Defines a StructureType1 whose growth starts from FF=[-FX][+FX], expands each X into another
 * forked pair, doubles every F and stops at iteration 4. All four growth probabilities are fixed
 * at 0.01, the branch angle is drawn from [0.50, 0.55) and the step length from [2.0, 2.2).
 */
using SdlDotNet.Core;

namespace ProcGenGame
{
    class Type1Power : StructureType1
    {
        public Type1Power(ColonyGame game, Vector position, float angle, Asteroid parent, RootNode surfacenode)
            : base(game, position, angle, parent, surfacenode)
        {

            float[] Probabilities =
            {
                0.01f, 
                0.01f, 
                0.01f, 
                0.01f
            };


            mGrowth = new Growth(this, 0.1f, Probabilities, "FF=[-FX][+FX]");
            mGrowth.AddRule('X', "FF[-FX][+FX]");
            mGrowth.AddRule('F', "FF");

            mGrowth.TargetIteration = 4;
            mGrowth.IterationCap = 4;

            mGrowth.Angle = (float)(Game.r.NextDouble() * 0.05f) + 0.50f;
            mGrowth.Distance = (float)(Game.r.NextDouble() * 0.2) + 2.00f; 
           
        }       
    }
}
