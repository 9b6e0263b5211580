using System.Drawing;

using Tao.OpenGl;

using Jalromex.Drawing;
using Jalromex.Input;
using Jalromex.Maths;
using Jalromex.UI;
using Jalromex.World;

namespace Jalromex.Editors
{
	/// <summary>
	/// A tab of the MapEditor's map view: it draws one layer of the level (or all of them, bottom one first,
	/// for layer index -1) as the camera sees it, then has the editor draw onto the map (a DrawOntoMap message),
	/// and reports the mouse over the map to the editor (MapContact messages: Over, Pressed, Held, Released).
	/// </summary>
	public class MapEditorTabPane : TabPane
	{
		private Level mLevel;
		private Camera2D mCamera;
		private int mLayerIndex;
		private MapEditor mEditor;

		// A mouse button went down on the map and is not yet reported released
		private bool mContact = false;

		public MapEditorTabPane(UI.UI ui, Widget parent, Rectangle rect, Level level, Camera2D camera, int layerIndex, MapEditor editor)
			: base(ui, parent, rect)
		{
			mLevel = level;
			mCamera = camera;
			mLayerIndex = layerIndex;
			mEditor = editor;
		}

		public override bool HandleInput(KeyboardStateRecorder keys, MouseStateRecorder mouse)
		{
			bool result = base.HandleInput(keys, mouse);

			bool over = ViewPane.Contains(mouse.X, mouse.Y);
			MapEditor.MapContactMessages contact;

			if (over && (mouse.LButtonJustPressed || mouse.RButtonJustPressed))
			{
				mContact = true;
				contact = MapEditor.MapContactMessages.Pressed;
			}
			else if (mContact && (mouse.LButtonHeld || mouse.RButtonHeld))
			{
				contact = MapEditor.MapContactMessages.Held;
			}
			else if (mContact)
			{
				mContact = false;
				contact = MapEditor.MapContactMessages.Released;
			}
			else if (over)
			{
				contact = MapEditor.MapContactMessages.Over;
			}
			else
			{
				return result;
			}

			Manager.DeliverMessage(this, new MapEditorEventArgs(MapEditor.MapEditorMessages.MapContact, (int)contact, null));
			return true;
		}

		public override void Draw()
		{
			base.Draw();

			if (!Selected)
			{
				return;
			}

			Rectangle view = ViewPane;
			Vector2i origin = mCamera.GetWorldOrigin(view.Size);
			origin.X += view.X;
			origin.Y += view.Y;

			for (int i = 0; i < mLevel.Grid.NumLayers; i++)
			{
				if (mLayerIndex < 0 || mLayerIndex == i)
				{
					mLevel.Grid.Layer(i).Draw(view, origin, 0.0f, mCamera.Zoom, Color.White, mEditor.DrawCollision);
				}
			}

			// a layer without a tileset leaves its depth mask on
			Gl.glDisable(Gl.GL_DEPTH_TEST);

			Manager.DeliverMessage(this, new MapEditorEventArgs(MapEditor.MapEditorMessages.DrawOntoMap, mLayerIndex, null));
			Gl.glDisable(Gl.GL_DEPTH_TEST);
		}
	}
}
