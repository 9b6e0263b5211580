using Jalromex.Drawing;
using Jalromex.Maths;

namespace Jalromex.Editors
{
}
