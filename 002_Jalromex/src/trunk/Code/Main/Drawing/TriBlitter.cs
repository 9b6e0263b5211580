/*
 * Collects triangles into fixed-size vertex, texture-coordinate and colour arrays and sends them
 * to OpenGL as one batch when Flush is called or when the next triangle would not fit. The
 * constructor looks the texture up by CRC and sizes the arrays. If no texture is found, every
 * triangle is drawn untextured. Flush uses client vertex arrays when allowed and the driver's
 * extension string names GL_EXT_vertex_array, and glBegin/glEnd otherwise. Draw only sends
 * triangles once the arrays are full, so callers must Flush to see the rest.
 */
using System;
using System.Runtime.InteropServices;

using Tao.OpenGl;

using Jalromex.Filing;
using Jalromex.Maths;
using Jalromex.Core;


namespace Jalromex.Drawing{
	/// <summary>
	/// The triangle version of Blitter: batches triangles (textured, or plain when there is
	/// no texture or no texture coordinates) and draws them all on Flush.
	/// </summary>
	public class TriBlitter
	{
		/////////////////////
		// FIELDS
		/////////////////////

		protected ListGenerationParameters mParms;

		/// <summary>
		/// Count of filled vertices, always a multiple of three; Flush sets it back to zero.
		/// </summary>
		protected Int32		mVertexCounter = 0;
		protected vertex[]	mVerts   = null;
		protected texcoord[]	mTexCoords = null;
		protected colour[]	mColours = null;

		protected GLSprite			mGLSprite = null;

		/// <summary>
		/// Draw also clears this briefly while it draws one triangle that has no texture
		/// coordinates.
		/// </summary>
		private bool			mGotTexture = true;




		/////////////////////
		// PROPERTIES
		/////////////////////

		protected bool
		GL
		{
			get
			{
				return mParms.SupportOpenGL;
			}
		}




		/////////////////////
		// CONSTRUCTORS
		/////////////////////

		// The lowlevel constructor
		public
		TriBlitter(Int64 textureCRC, Int32 maxNumTris, bool allowVertexArrays, bool allowGL)
		{
			TextureHandle texhandle;
			// texhandle is only used when GetHandle reports success.
			mGotTexture = TextureLoader.Instance.GetHandle(textureCRC, out texhandle);

			mParms.SupportOpenGL = allowGL;

			if(GL)
			{
				if(mGotTexture)
				{
					mGLSprite = new GLSprite(TextureLoader.Instance.GetTexture(texhandle));
				}

				mParms.SupportVertexArrays = false;

				if(allowVertexArrays)
				{
					// Here we need to determine whether to support vertex arrays
					String glString = Gl.glGetString(Gl.GL_EXTENSIONS);
					if(glString != null)
					{
						mParms.SupportVertexArrays = glString.Contains("GL_EXT_vertex_array");
					}
				}

				/////
				// CREATE THE ARRAYS

				mVerts   = new vertex[maxNumTris * 3];
				// The arrays exist only when GL is on, and Draw and Flush both check GL first, so
				// they never touch null arrays. With maxNumTris 100, each array holds 300
				// vertices.
				mTexCoords = new texcoord[maxNumTris * 3];
				mColours = new colour[maxNumTris * 3];
			}
		}



		/////////////////////
		// METHODS
		/////////////////////

		// texcoords are in texture pixels, and may be null
		public void
		Draw(Vector3f[] verts, Vector2f[] texcoords, ColorF color)
		{
			if(GL)
			{
				if(mGotTexture)
				{
					mGLSprite.Check();
				}

				// A pending textured batch is drawn first. This triangle then goes out alone
				// without a texture, and the flag is restored. The recursive call cannot loop,
				// because the flag is false inside it.
				if(mGotTexture && texcoords == null)
				{
					// Draw this triangle plain in a batch of its own
					Flush();
					mGotTexture = false;
					Draw(verts, texcoords, color);
					Flush();
					mGotTexture = true;
					return;
				}

				// With 300 slots and the counter at 300, the full batch is drawn first and this
				// triangle starts the next one at slot 0.
				if(mVertexCounter + 3 > mVerts.Length)
					Flush();

				for(int t = 0; t < 3 ; t++)
				{
					if(mGotTexture && texcoords != null)
					{
						mTexCoords[mVertexCounter + t].u = texcoords[t].X * mGLSprite.PixelWidth;
						mTexCoords[mVertexCounter + t].v = texcoords[t].Y * mGLSprite.PixelHeight;
					}

					mVerts[mVertexCounter + t].x   = verts[t].X;
					mVerts[mVertexCounter + t].y   = verts[t].Y;
					mVerts[mVertexCounter + t].z   = verts[t].Z;

					// All three vertices get the same colour.
					mColours[mVertexCounter + t].r = color.R;
					mColours[mVertexCounter + t].g = color.G;
					mColours[mVertexCounter + t].b = color.B;
					mColours[mVertexCounter + t].a = color.A;
				}

				mVertexCounter += 3;
			}
		}


		public void
		Flush()
		{
			// An empty batch makes no GL calls, so repeated Flushes cost nothing.
			if(mVertexCounter == 0)
				return;

			if(GL)
			{
				if(mGotTexture)
				{
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, mGLSprite.TextureId);		// Make sure the right texture is bound
					Gl.glEnable(Gl.GL_TEXTURE_2D);
				}
				else
				{
					// Binding texture 0 keeps an earlier texture from being applied to this
					// untextured batch.
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
				}

				// glTexParameteri affects whichever texture is bound now, so this call must follow
				// the bind above.
				SetGLParms();


				if(mParms.SupportVertexArrays)
				{
					// GL reads the arrays in glDrawArrays, so they are pinned until then
					GCHandle verts = GCHandle.Alloc(mVerts, GCHandleType.Pinned);
					GCHandle texCoords = GCHandle.Alloc(mTexCoords, GCHandleType.Pinned);
					GCHandle colours = GCHandle.Alloc(mColours, GCHandleType.Pinned);

					Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);

					if(mGotTexture)
					{
						Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
						Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, texCoords.AddrOfPinnedObject());
					}
					else
					{
						Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
					}
					Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

					Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, verts.AddrOfPinnedObject());
					Gl.glColorPointer(4, Gl.GL_FLOAT, 0, colours.AddrOfPinnedObject());

					Gl.glDrawArrays(Gl.GL_TRIANGLES, 0, mVertexCounter);

					// The pinned handles are freed just below, which leaves GL's stored pointers
					// invalid. Turning the client states off stops later draws from reading
					// through them.
					Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
					Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
					Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);

					verts.Free();
					texCoords.Free();
					colours.Free();
				}

				else
				{
					Gl.glBegin(Gl.GL_TRIANGLES);

					// Only the first mVertexCounter entries belong to this batch; any slots past
					// them hold stale data.
					for(Int32 i=0; i < mVertexCounter; ++i)
					{
						Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
						if(mGotTexture)
						{
							Gl.glTexCoord2f(mTexCoords[i].u, mTexCoords[i].v);
						}
						Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);
					}

					Gl.glEnd();
				}

				// Fresh array for the next batch
				mVertexCounter = 0;
			}
		}

		#region GL State

		/// <summary>
		/// Both filters default to nearest. A new value takes effect at the next Flush.
		/// </summary>
		private Int32	mGlMinFilter = Gl.GL_NEAREST;
		private Int32	mGlMagFilter = Gl.GL_NEAREST;

		public Int32
		GlMinFilter
		{
			set
			{
				mGlMinFilter = value;
			}
		}
		public Int32
		GlMagFilter
		{
			set
			{
				mGlMagFilter = value;
			}
		}

		private void
		SetGLParms()
		{
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, mGlMinFilter);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, mGlMagFilter);
		}

		#endregion


		protected struct ListGenerationParameters
		{
			public bool	SupportOpenGL;
			public bool	SupportVertexArrays;
		}

		/// <summary>
		/// These structs hold only floats with no gaps, so the stride of 0 given to the GL pointer
		/// calls matches their layout.
		/// </summary>
		protected struct colour
		{
			public float r, g, b, a;
		}
		protected struct texcoord
		{
			public float u, v;
		}
		protected struct vertex
		{
			public float x, y, z;
		}
	}
}
