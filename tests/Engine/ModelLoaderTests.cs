using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using Jalromex.Core;
using Jalromex.Drawing;
using Jalromex.Maths;
using Xunit;

namespace Tests.Engine
{
	// Model keeps what it read in private arrays, built into a display list; they are read back here.
	// It is built in a GL window in 2D mode, as the game draws (under Xvfb in CI).
	public class ModelLoaderTests
	{
		public ModelLoaderTests()
		{
			WorldTests.OpenWindow(64, 64);
			GLSurface.Mode2D = true;
		}

		private static T Field<T>(Model model, string name)
		{
			// These are private field names read by reflection; a rename makes GetField return
			// null.
			return (T)typeof(Model).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model);
		}

		[Fact]
		public void ObjFileIsReadIntoTrianglesWithYAndZSwappedAndCachedByName()
		{
			Model model;
			long crc = ModelLoader.LoadModel("Data/Model/quad.obj", out model);
			// The returned key is the CRC32 of the lower-cased path. A name in another case
			// therefore gives the same key and the cached model.
			Assert.Equal(CRC.GetCrc32("data/model/quad.obj"), crc);

			Vector3f[] vertices = Field<Vector3f[]>(model, "mVertices");
			Assert.Equal(4, vertices.Length);
			Assert.Equal(new[] { 2f, 3f, 0f }, new[] { vertices[3].X, vertices[3].Y, vertices[3].Z });
			Assert.Equal(new PointF(1, 1), Field<PointF[]>(model, "mTextureCoords")[3]);

			// one-based indices in the file, zero-based in the faces
			Face[] faces = Field<Face[]>(model, "mFaces");
			Assert.Equal(2, faces.Length);
			Assert.Equal(new[] { 1, 3, 2 }, new[] { faces[1].mVerts[0], faces[1].mVerts[1], faces[1].mVerts[2] });
			Assert.Equal(new[] { 1, 3, 2 }, new[] { faces[1].mUVs[0], faces[1].mUVs[1], faces[1].mUVs[2] });
			Assert.Equal(0, faces[1].mNorms[2]);

			// the file name's case does not matter to the cache
			Model again;
			Assert.Equal(crc, ModelLoader.LoadModel("Data/Model/QUAD.obj", out again));
			Assert.Same(model, again);
		}

		// A file named without a folder, with no material, texture coordinates of two values and faces of vertex/uv
		// only loads, and its numbers are read with a dot whatever the culture
		[Fact]
		public void BareObjFileLoadsUnderACommaDecimalCulture()
		{
			// The culture is saved and restored in finally, so it does not carry over to later
			// tests on the thread.
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			File.WriteAllText("bare.obj", "v 0.5 0 0\nv 1 0 0\nv 0 0 1\nvt 0.5 0.25\nvt 1 0\nvt 0 1\nf 1/1 2/2 3/3\n");
			try
			{
				// de-DE writes decimals with a comma, yet 0.5 must still read as 0.5.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				Model model = new Model();
				Assert.True(model.LoadObj("bare.obj"));
				Assert.Equal(0.5f, Field<Vector3f[]>(model, "mVertices")[0].X);
				Assert.Equal(new PointF(0.5f, 0.25f), Field<PointF[]>(model, "mTextureCoords")[0]);
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
				File.Delete("bare.obj");
			}
		}

		[Fact]
		public void MissingObjFileLoadsNothing()
		{
			Model model = new Model();
			// A missing file gives false, not an exception.
			Assert.False(model.LoadObj("Data/Model/missing.obj"));
		}
	}
}
