/*
 * Kinds of particle, from warning markers to smoke.
 */
using Jalromex.Maths;

namespace ProcGenGame
{    
    internal enum ParticleType
    {
        Warning,
        Circle,
        Spot,
        Wing,
        Smoke
    }
}
