/*
 * Contract for game entities: attribute-based activation, an active flag, timed update and scaled
 * rendering.
 */
using Jalromex.Core;
using Jalromex.Maths;

namespace ProcGenGame
{
    internal interface IGameEntity
    {
        void Activate(Attributes a);
        bool Active
        {
            get;
            set;
        }
        void Update(float time);
        void Render(float scale);
    }
}
