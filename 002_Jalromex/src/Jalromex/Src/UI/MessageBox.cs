using SdlDotNet.Input;

using Jalromex.Drawing;
using Jalromex.Editors;

namespace Jalromex.UI
{
}
