using Jalromex.Core;

namespace Jalromex.AI
{
}
