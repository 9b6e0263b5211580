using System;
using Jalromex.Core;
using Tao.OpenGl;
using Jalromex.Maths;

namespace Jalromex.Drawing.Primitives
{
	/// <summary>
	/// One immediate-mode vertex: a 2D position, a normal, a texture coordinate for each texture unit and a colour.
	/// </summary>
	public class Vertex2D
	{
		// Two sets: the fewest texture units that OpenGL 1.3 promises
		public Vertex2D()
			: this(2)
		{
		}

		public Vertex2D(int numTexCoordSets)
		{
			mTexCoord = new Vector2f[numTexCoordSets];
		}

		/// <summary>
		/// Sends the vertex between glBegin and glEnd, at depth z, with the parts asked for.
		/// </summary>
		public void GLDraw(bool useTexCoords, bool useNormal, bool useColour, float z)
		{
			if (useColour)
			{
				Gl.glColor4f(mColor.R, mColor.G, mColor.B, mColor.A);
			}
			if (useNormal)
			{
				Gl.glNormal3f(mNormal.X, mNormal.Y, mNormal.Z);
			}
			if (useTexCoords)
			{
				for (int i = 0; i < mTexCoord.Length; ++i)
				{
					Gl.glMultiTexCoord2f(Gl.GL_TEXTURE0 + i, mTexCoord[i].X, mTexCoord[i].Y);
				}
			}
			Gl.glVertex3f(mVertex.X, mVertex.Y, z);
		}

		public Vector2f mVertex;
		public Vector3f mNormal;
		public Vector2f[] mTexCoord;
		public ColorF mColor;
	}
}
