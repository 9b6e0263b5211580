using Jalromex.World;
using Jalromex.Debugging;
using Jalromex.Maths;
using Jalromex.Core;

namespace Jalromex.AI
{
    public enum PathStatus
    {
        NotFound,
        Created,
        Pending,
        Processing,
        CompletedSuccess,
        CompletedFailure,
    }
}
