using System.Windows.Forms;
using System.Drawing;

namespace Jalromex.UI
{
	/// <summary>
	/// A class to allow grouping of widgets together
	/// within a culling region so they don't bleed outside
	/// their region. INCOMPLETE
	/// </summary>
	/// <remarks>
	/// You can have as many levels of containment as you like,
	/// so your panel could contain other panels.
	/// The rect passed in specifies the size and location of
	/// the pane, relative to the widget's parent. (0,0) for top left.
	/// </remarks>
	public class Pane : Widget
	{
		public Pane(UI manager, Widget parent, Rectangle rect)
			: base(manager, parent, rect)
		{
		}

		public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
		{
			// A resize is passed to every child before the base handling runs.
			if (message is OnResizeEventArgs)
			{
				foreach (Widget Wid in mWidgets)
				{
					Wid.ReceiveMessage(this, message);
				}
			}

			return base.ReceiveMessage(SourceWidget, message);
		}

		public override void Draw()
		{
			// base.Draw must stay between StartMask and EndMask so that the pane's drawing happens
			// inside the mask.
			StartMask();
			base.Draw();
			EndMask();
		}
	}
}
