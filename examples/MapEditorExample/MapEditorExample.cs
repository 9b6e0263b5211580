using System.Drawing;

using Tao.OpenGl;

using Jalromex.Editors;
using Jalromex.Entities;
using Jalromex.Maths;
using Jalromex.World;

namespace MapEditorExample
{
	/// <summary>
	/// An entity drawn as a box of one colour, its position at the middle of its bottom edge
	/// </summary>
	class Block : Dynamic
	{
		private Color mColour;

		public Block(int type, int id, int width, int height, Color colour)
			: base(type, id, new EI_Dynamic() { mWidth = width, mHeight = height })
		{
			mColour = colour;
		}

		public override void Draw(int screenX, int screenY, float z, float zoom, Color color)
		{
			Rectangle box = Box();
			float left = screenX + (box.X - X) * zoom;
			float top = screenY + (box.Y - Y) * zoom;
			float right = left + box.Width * zoom;
			float bottom = top + box.Height * zoom;

			Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
			Gl.glColor4ub(mColour.R, mColour.G, mColour.B, 255);
			Gl.glBegin(Gl.GL_QUADS);
			Gl.glVertex3f(left, top, z);
			Gl.glVertex3f(right, top, z);
			Gl.glVertex3f(right, bottom, z);
			Gl.glVertex3f(left, bottom, z);
			Gl.glEnd();
		}
	}

	/// <summary>
	/// The entities the example's maps hold: crates and lamp posts
	/// </summary>
	class ExampleEntityFactory : EntityFactory
	{
		public const int Crate = 1;
		public const int Lamp = 2;

		public ExampleEntityFactory()
			: base(new DynamicCollision())
		{
		}

		public override Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
		{
			Block block = type == Crate
				? new Block(type, id, 32, 32, Color.SaddleBrown)
				: new Block(type, id, 12, 48, Color.Gold);
			block.Position = new Vector2f(x, y);
			block.Active = active;
			block.Layer = layer;
			return block;
		}

		public override int[] GetEntitySet()
		{
			return new int[] { Crate, Lamp };
		}
	}

	/// <summary>
	/// Opens the engine's map editor on a new map of one layer. Run it from 002_Jalromex (or a folder below it),
	/// where it finds the engine's Resources.
	/// </summary>
	class ExampleGame : Jalromex.Core.Game
	{
		private MapEditor mEditor;

		public ExampleGame()
			: base(800, 600, false, false)
		{
		}

		public override string Title
		{
			get { return "Jalromex map editor"; }
		}

		public override string KnownResourceFilename
		{
			get { return "Resources/fonts/nekofont.fnt"; }
		}

		public override void Initialise()
		{
			base.Initialise();

			mEditor = new MapEditor(new ExampleEntityFactory());
			mEditor.LevelFilename = null;
		}

		public override void Update(float time)
		{
			mEditor.Update(time);
		}

		public override void Render()
		{
			// screen pixels, y down; the editor's layers mask their view between z 100 and -100
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			Gl.glOrtho(0, ScreenWidth, ScreenHeight, 0, 100, -100);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();

			mEditor.Draw();
		}

		static void Main()
		{
			new ExampleGame().Run();
		}
	}
}
