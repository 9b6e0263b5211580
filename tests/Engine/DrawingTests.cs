using System;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Filing;
using Jalromex.Maths;
using SdlDotNet.Graphics;
using Tao.OpenGl;
using Xunit;

namespace Tests.Engine
{
	// One class, so that these tests (which share the TextureLoader and Batcher singletons and the GL window) run one at a time.
	public class DrawingTests
	{
		[Fact]
		public void FontReadFromFntFileMeasuresStringsByTheirAdvances()
		{
			BitmapFont font = new BitmapFont("Data/testfont.fnt");

			// A 7, B 9, space 4
			Assert.Equal(27, font.GetStringWidth("AB A"));
			Assert.Equal(54, font.GetStringWidth("AB A", 2.0f));
			Assert.Equal(12, font.LineHeight);

			// every line counts, the last one too
			Assert.Equal(12, font.GetStringHeight("A", RectangleF.Empty, 1.0f));
			Assert.Equal(24, font.GetStringHeight("A\nAB", RectangleF.Empty, 1.0f));
		}

		[Fact]
		public void MeasuringSkipsFormattingCodesAndUnknownCharactersAndTakesTheWidestLine()
		{
			BitmapFont font = new BitmapFont("Data/testfont.fnt");

			// The unknown '?' adds nothing: 7 + 9 = 16.
			Assert.Equal(16, font.GetStringWidth("A?B"));
			// Formatting codes have no width. The wider line, "AB", gives 16.
			Assert.Equal(16, font.GetStringWidthNoFormatting("A\n{c00ff00}AB{/}"));

			font.NormalScale = 2.0f;
			// NormalScale scales widths and the line height: 16 * 2 = 32 and 12 * 2 = 24.
			Assert.Equal(32, font.GetStringWidthNoFormatting("A\nAB"));
			Assert.Equal(24, font.LineHeight);
		}

		// A tab, and two formatting codes in a row, are drawn though the font has neither a tab nor a '{'
		[Fact]
		public void TextWithATabOrTwoFormattingCodesInARowIsDrawn()
		{
			OpenWindow();
			BitmapFont font = new BitmapFont("Data/testfont.fnt");

			// There is no assert; the test fails only if drawing throws.
			font.PrintString("A\tB", 0, 0, Color.White);
			font.PrintString("A{c00ff00}{/}B", 0, 0, Color.White);
		}

		[Fact]
		public void SpriteUploadsItsSurfaceAndUploadsItAgainAfterAVideoModeChange()
		{
			OpenWindow();

			GLSprite sprite = new GLSprite(MakeSurface());

			// a 3x2 image goes in the corner of a 4x2 texture, its alpha copied as it is
			Assert.True(sprite.TextureId > 0);
			Assert.Equal(4, sprite.TextureWidth);
			Assert.Equal(2, sprite.TextureHeight);
			// The image fills 3 of the texture's 4 columns (0.75) and both of its rows (1.0).
			Assert.Equal(0.75f, sprite.WidthRatio);
			Assert.Equal(1.0f, sprite.HeightRatio);
			byte[] texels = new byte[4 * 2 * 4];
			Gl.glBindTexture(Gl.GL_TEXTURE_2D, sprite.TextureId);
			Gl.glGetTexImage(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, texels);
			// Texel 0 is red with its alpha of 128 kept, and texel 1 is opaque green. Bytes 12 to
			// 15 are the padding column, left zero.
			Assert.Equal(new byte[] { 255, 0, 0, 128, 0, 255, 0, 255 }, Slice(texels, 0, 8));
			Assert.Equal(new byte[] { 0, 0, 0, 0 }, Slice(texels, 12, 4));

			// a new video mode means a new GL context without the old textures
			OpenWindow();
			// This must follow the new mode, so that the sprite drops its old texture id.
			Program.OnVideoResize();
			Assert.Equal(-1, sprite.textureId);
			// The field is -1, yet the property gives a live texture, so reading TextureId uploads
			// the surface again.
			Assert.True(Gl.glIsTexture(sprite.TextureId));
			sprite.Dispose();
		}

		[Fact]
		public void BatcherBlitsTheTextureAndTriBlitterFillsTriangles()
		{
			OpenWindow();
			Gl.glMatrixMode(Gl.GL_PROJECTION);
			Gl.glLoadIdentity();
			// The projection is 64 x 64 pixels with y running down, so drawing coordinates match
			// window pixels.
			Gl.glOrtho(0, 64, 64, 0, 100, -100);
			Gl.glMatrixMode(Gl.GL_MODELVIEW);
			Gl.glLoadIdentity();
			Gl.glClearColor(0, 0, 0, 1);
			Gl.glClear(Gl.GL_COLOR_BUFFER_BIT | Gl.GL_DEPTH_BUFFER_BIT);

			TextureHandle handle = new TextureHandle();
			handle.filename = "drawing test";
			handle.crc = CRC.GetCrc32(handle.filename);
			TextureLoader.Instance.Add(handle, MakeSurface());
			Batcher.Instance.Blit(handle, new Rectangle(0, 0, 3, 2), new Rectangle(0, 0, 30, 20), Color.White, 1.0f, false, false, 0);
			// Blits are only batched until Flush, and must be drawn before any pixel is read.
			Batcher.Instance.Flush(handle);

			TriBlitter mask = new TriBlitter(0, 16, true, true);
			mask.Draw(new Vector3f[] { new Vector3f(40, 40, 0), new Vector3f(60, 40, 0), new Vector3f(40, 60, 0) }, null, new ColorF(0, 0, 1, 1));
			mask.Flush();

			Assert.Equal(new byte[] { 0, 255, 0 }, ReadPixel(15, 5));	// the image's second pixel, scaled up ten times
			Assert.Equal(new byte[] { 0, 0, 255 }, ReadPixel(42, 42));
			Assert.Equal(new byte[] { 0, 0, 0 }, ReadPixel(58, 58));	// beyond the triangle's long side
		}

		// Opens the window as the game does (under Xvfb in CI)
		private static void OpenWindow()
		{
			WorldTests.OpenWindow(64, 64);
			GLSurface.Mode2D = true;
		}

		// 3x2 RGBA: half-transparent red, opaque green, the rest clear
		private static Surface MakeSurface()
		{
			// The masks put red in the lowest byte and alpha in the highest.
			Surface surface = new Surface(3, 2, 32, 0xff, 0xff00, 0xff0000, unchecked((int)0xff000000));
			surface.Draw(new Point(0, 0), Color.FromArgb(128, 255, 0, 0));
			surface.Draw(new Point(1, 0), Color.FromArgb(255, 0, 255, 0));
			return surface;
		}

		private static byte[] ReadPixel(int x, int y)
		{
			byte[] pixel = new byte[3];
			Gl.glPixelStorei(Gl.GL_PACK_ALIGNMENT, 1);
			// glReadPixels counts rows from the bottom while the projection counts from the top,
			// so y = 5 reads row 58.
			Gl.glReadPixels(x, 63 - y, 1, 1, Gl.GL_RGB, Gl.GL_UNSIGNED_BYTE, pixel);
			return pixel;
		}

		private static byte[] Slice(byte[] bytes, int start, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(bytes, start, result, 0, length);
			return result;
		}
	}
}
