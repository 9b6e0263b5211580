using Jalromex.World;
using Jalromex.Maths;

namespace Jalromex.Entities
{
}
