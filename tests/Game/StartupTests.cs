using System.Drawing;
using Dyson;
using Dyson.Generation;
using Jalromex.Core;
using Jalromex.Drawing;
using Xunit;

namespace Tests.Game
{
	[Collection("Game")]
	public class StartupTests
	{
		[Fact]
		public void SettingsFilesOverrideTheRegisteredDefaultsInTheOrderTheyAreLoaded()
		{
			Globals.Register();
			Assert.Equal(-1, Globals.P.PlayerColour);
			Assert.Equal(52, Globals.G.ASTEROIDS);

			Dyson.Game.Vada.Load("Data/Default.xml");
			Dyson.Game.Vada.Load("Data/user.settings");

			Assert.Equal(30, Globals.G.ASTEROIDS);
			Assert.Equal(3, Globals.P.PlayerColour);
			Assert.Equal(0.75f, Globals.P.ToolTipWait);
			Assert.Equal(1, Globals.P.MusicOn.Int);
			Assert.Equal("Data/user.settings", Dyson.Game.Vada.LastLoadedFile);
		}

		[Fact]
		public void StartupTextureGeneratorsFillTheirSurfaces()
		{
			TextureResource glow = new TextureResource("Point");
			TextureResource circle = new TextureResource("CircleFill");
			TextureResource ring = new TextureResource("Ring");
			TextureResource button = new TextureResource("UIButton");
			Generator[] generators =
			{
				new GlowGenerator(ref glow, 64, 64, 255, 1f, 1f, true, 1f, 0f),
				new FilledCircleGenerator(ref circle, 128, 128, 56, 64, 1f, 1f),
				new RingGenerator(ref ring, 128, 128, 60, 4, 1f, 1f),
				new CurvedRectGenerator(ref button, 32, 32, 8, 6, 8, new ColorF(1f, 1f, 1f, 0.8f)),
			};
			foreach (Generator g in generators)
			{
				while (!g.Completed)
				{
					g.Iterate();
				}
			}

			Assert.True(glow.Surface.GetPixel(new Point(32, 32)).A > glow.Surface.GetPixel(new Point(40, 32)).A);
			Assert.Equal(0, glow.Surface.GetPixel(new Point(0, 0)).A);
			Assert.Equal(255, circle.Surface.GetPixel(new Point(64, 64)).A);
			Assert.Equal(0, circle.Surface.GetPixel(new Point(0, 0)).A);
			Assert.True(ring.Surface.GetPixel(new Point(64, 4)).A > ring.Surface.GetPixel(new Point(64, 64)).A);
			Assert.Equal(204, button.Surface.GetPixel(new Point(16, 16)).A);
			Assert.Equal(0, button.Surface.GetPixel(new Point(0, 0)).A);
		}

		[Fact]
		public void TheGameFontHoldsEveryPrintableCharacter()
		{
			BitmapFont font = new BitmapFont("Resources/MPL.fnt");
			string all = "";
			for (char c = ' '; c <= '~'; ++c)
			{
				all += c;
			}

			Assert.Equal(95 * 22, font.GetStringWidth(all, 1.0f));
			Assert.Equal(40, font.LineHeight);
		}
	}
}
