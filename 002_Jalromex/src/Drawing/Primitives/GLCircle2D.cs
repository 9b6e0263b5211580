/*
 * Builds a circle as a triangle fan of unit-circle vertices and draws it either filled or as an
 * outline. The position and radius are not baked into the vertex positions; they are applied as an
 * OpenGL translate and scale each time it is drawn. The vertex array holds the centre at index 0,
 * then one vertex per side, then a repeat of the first rim vertex, which closes both the fan and
 * the outline.
 */
using System;
using Jalromex.Core;
using System.Drawing;
using Tao.OpenGl;
using Jalromex.Maths;

namespace Jalromex.Drawing.Primitives
{
	public class GLCircle2D
	{
		// Creates a unit circle you can scale using a transformation matrix
		public GLCircle2D()
		{
			// The default circle is fixed at 12 sides, unit scale and zero position.
			int NumSides = 12;
			this.Scale = Vector2f.Unit;
			mVertices = new Vertex2D[NumSides + 2];
			
			for (int i = 1; i < NumSides + 1; ++i)
			{
				mVertices[i] = new Vertex2D(2);

				// Angle steps from 0 in 2π/NumSides increments. X uses sin and Y uses cos, so rim
				// vertex 1 sits at (0,1). With 12 sides, vertex 4 is at 90°, which is (1,0).
				float angle = (float)((float)(i - 1) / (float)NumSides * Math.PI * 2);
				mVertices[i].mVertex = new Vector2f((float)Math.Sin(angle), (float)Math.Cos(angle));
				mVertices[i].mNormal = new Vector3f((float)Math.Sin(angle), (float)Math.Cos(angle), 0);
			
				// Maps the rim from the -1..1 range into 0..1 texture space. For example, (0,1)
				// becomes (0.5,1).
				mVertices[i].mTexCoord[0] = new Vector2f( ((float)Math.Sin(angle)+1f)*0.5f, 
															((float)Math.Cos(angle)+1)*0.5f);
				mVertices[i].mColor = new ColorF(System.Drawing.Color.White);
			}

			mVertices[0] = new Vertex2D();
			mVertices[0].mVertex = Vector2f.Zero;
			mVertices[0].mNormal = Vector3f.Zero;
			mVertices[0].mTexCoord[0] = mVertices[0].mTexCoord[1] = Vector2f.Unit * 0.5f;
			mVertices[0].mColor = new ColorF(System.Drawing.Color.White);

			// The last slot repeats the first rim vertex so the fan's final triangle closes the
			// circle.
			mVertices[NumSides + 1] = mVertices[1];
		}

		public GLCircle2D(Vector2f Center, int NumSides, float Radius, ColorF color)
		{
			this.Pos = Center;
			this.Scale = Vector2f.Unit * Radius;

			mVertices = new Vertex2D[NumSides + 2];

			for (int i = 1; i < NumSides+1; ++i)
			{
				mVertices[i] = new Vertex2D(2);

				float angle = (float)((float)(i-1) / (float)NumSides * Math.PI * 2);
				mVertices[i].mVertex = new Vector2f((float)Math.Sin(angle), (float)Math.Cos(angle));
				mVertices[i].mNormal = new Vector3f((float)Math.Sin(angle), (float)Math.Cos(angle), 0);

				mVertices[i].mTexCoord[0] = new Vector2f(((float)Math.Sin(angle) + 1f) * 0.5f,
															((float)Math.Cos(angle) + 1) * 0.5f);
				// The second texture coordinate is the first one scaled by the radius and offset
				// by the centre.
				mVertices[i].mTexCoord[1] = new Vector2f(mVertices[i].mTexCoord[0].X * Scale.X,
															 mVertices[i].mTexCoord[0].Y * Scale.Y) + Center;

				mVertices[i].mColor = color;
			}

			mVertices[0] = new Vertex2D(2);
			mVertices[0].mVertex = Vector2f.Zero;
			mVertices[0].mNormal = Vector3f.UnitZ;
			mVertices[0].mTexCoord[0] = Vector2f.Unit * 0.5f;
			mVertices[0].mTexCoord[1] = new Vector2f(mVertices[0].mTexCoord[0].X * Scale.X,
															 mVertices[0].mTexCoord[0].Y * Scale.Y) + Center;

			mVertices[0].mColor = color;

			mVertices[NumSides + 1] = mVertices[1];
		}

		public ColorF Color
		{
			// The getter reads only the centre vertex's colour, while the setter writes every
			// vertex.
			get { return mVertices[0].mColor; }
			set
			{ 
				for (int i = 0; i < mVertices.Length; ++i){
					mVertices[i].mColor = value;
				} 
			}
		}

		public void GLDraw()
		{
			Gl.glPushMatrix();
			{
				Gl.glTranslatef(Pos.X, Pos.Y, 0);
				Gl.glScalef(Scale.X, Scale.Y, 0);

				Gl.glBegin(Gl.GL_TRIANGLE_FAN);
				{
					// Draws all NumSides+2 vertices: the centre first, then the rim, ending on the
					// repeated first rim vertex.
					for (int i = 0; i < mVertices.GetLength(0); i++)
						mVertices[i].GLDraw(true, false, true, 0);
				}
				Gl.glEnd();
			}
			Gl.glPopMatrix();
		}

		public void GLDrawOutline()
		{
			Gl.glPushMatrix();
			{
				Gl.glTranslatef(Pos.X, Pos.Y, 0);
				Gl.glScalef(Scale.X, Scale.Y, 0);

				Gl.glBegin(Gl.GL_LINE_STRIP);
				{
					// Starts at index 1 so the centre is left out. The strip ends on the repeated
					// first rim vertex, which closes the loop.
					for (int i = 1; i < mVertices.GetLength(0); i++)
						mVertices[i].GLDraw(true, false, true, 0);
				}
				Gl.glEnd();
			}
			Gl.glPopMatrix();
		}

		private Vertex2D[] mVertices;
		private Vector2f Pos;
		private Vector2f Scale;
	}
}
