using Jalromex.UI;
using Jalromex.Entities;
using Jalromex.World;
using Jalromex.Input;
using Jalromex.Drawing;
using Jalromex.Maths;
using Jalromex.Debugging;
using Jalromex.Core;
using Jalromex.AI;
using SdlDotNet.Input;

namespace Jalromex.Editors
{
}
