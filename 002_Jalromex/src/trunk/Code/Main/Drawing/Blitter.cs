/*
 * Collects quads into client-side vertex, texcoord and colour arrays and draws them all with one
 * OpenGL call in Flush. It uses vertex arrays when the driver lists the extension and
 * glBegin/glEnd otherwise; without OpenGL, a quad is blitted through SDL at once. The constructors
 * choose a texture, by handle or by a CRC looked up in TextureLoader, and a capacity; Initialise
 * then creates the sprite and the arrays. Each Draw overload appends four vertices, flushing first
 * when the batch is full. Flush binds the texture, applies the GL state properties and empties the
 * batch, and queued quads appear only when it is called.
 */
using System;

using System.Drawing;

using Tao.OpenGl;
using SdlDotNet.Graphics;

using Jalromex.Filing;
using Jalromex.Maths;
using Jalromex.Core;


namespace Jalromex.Drawing{
	public class Blitter
	{
		/////////////////////
		// FIELDS
		/////////////////////
		
		protected ListGenerationParameters mParms;
		
		/// <summary>
		/// Assigned only when the texture was found; with mGotTexture false it keeps its default
		/// value.
		/// </summary>
		private TextureHandle	mTextureHandle;
		
		/// <summary>
		/// Number of vertices queued, four per quad. Flush draws that many and resets it to 0.
		/// </summary>
		protected Int32		mVertexCounter = 0;
		/// <summary>
		/// Vertex, texcoord and colour arrays share the same index. Initialise allocates them with
		/// four slots per quad, and only on the OpenGL path; mTexCoords stays null when there is no
		/// texture.
		/// </summary>
		protected vertex[]	mVerts   = null;
		protected texcoord[]	mTexCoords = null;
		protected colour[]	mColours = null;

		protected SdlDotNet.Graphics.Surface	mSDLSurface = null;
		protected GLSprite			mGLSprite = null;
		
		protected Int32			mMaxNumQuads;

		/// <summary>
		/// Starts true. The CRC constructors clear it before Initialise when the lookup fails.
		/// Every later step then skips the surface, sprite and texcoords, and Flush binds texture
		/// 0.
		/// </summary>
		private bool			mGotTexture = true;




		/////////////////////
		// PROPERTIES
		/////////////////////

		public TextureHandle
		TextureHandle
		{
			get
			{
				return mTextureHandle;
			}
		}

		public SdlDotNet.Graphics.Surface
		Surface
		{
			get
			{
				return mSDLSurface;
			}
		}

		public GLSprite
		Sprite
		{
			get
			{
				return mGLSprite;
			}
		}

		/// <summary>
		/// Whether quads are queued for OpenGL. When false, only the first Draw overload does
		/// anything, blitting through SDL.
		/// </summary>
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
		Blitter(TextureHandle handle, Int32 maxNumQuads, bool allowVertexArrays, bool allowGL)
		{
			mMaxNumQuads = maxNumQuads;
			Initialise(handle, allowVertexArrays, allowGL);
		}
		
		// The lowlevel constructor
		public
		Blitter(Int64 textureCRC, Int32 maxNumQuads, bool allowVertexArrays, bool allowGL)
		{
			TextureHandle texhandle = new TextureHandle();
			// On failure the handle is still passed on, but it is ignored because mGotTexture is
			// false by then.
			bool gotHandle = TextureLoader.Instance.GetHandle(textureCRC, out texhandle);
			if(gotHandle == false)
				mGotTexture = false;


			mMaxNumQuads = maxNumQuads;
			Initialise(texhandle, allowVertexArrays, allowGL);
		}

		// The mid-level constructors
		public
		Blitter(TextureHandle handle, Int32 maxNumQuads)
		{
			mMaxNumQuads = maxNumQuads;
			Initialise(handle, true, true);
		}
		
		// The mid-level constructors
		public
		Blitter(TextureHandle handle)
		{
			// Default capacity of 4096 quads, so each array gets 16384 entries.
			mMaxNumQuads = 4096;
			Initialise(handle, true, true);
		}

		// The mid-level constructors
		public
		Blitter(Int64 textureCRC)
		{
			mMaxNumQuads = 4096;
			TextureHandle texhandle = new TextureHandle();
			bool gotHandle = TextureLoader.Instance.GetHandle(textureCRC, out texhandle);
			if(gotHandle == false)
				mGotTexture = false;


			Initialise(texhandle, true, true);
		}

		
		private void
		Initialise(TextureHandle handle, bool allowVertexArrays, bool allowGL)
		{
			//
			// Initialise the generation parameters
			//
			mParms.SupportOpenGL = allowGL;



			
			//
			// Store the resources
			//
			
			// We could be using the no-texture version
			// So just pretend that we're not using a texture at all (like when we load an entity with bad xml) (or bad crc)
			if(mGotTexture)
			{
				mTextureHandle = handle;

				// The surface is the source for SDL blits and, with OpenGL, the image the GLSprite
				// is built from.
				mSDLSurface = TextureLoader.Instance.GetTexture(mTextureHandle);
			}

			if(GL)
			{
				
				if(mGotTexture)
				{
					mGLSprite = new GLSprite(mSDLSurface);
				}
			


				// Vertex arrays are used only if they are allowed and the GL extension string
				// contains GL_EXT_vertex_array. A null string leaves immediate mode in place.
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
			
				mVerts   = new vertex[mMaxNumQuads * 4];

				// No texcoord array is made without a texture; every writer checks mGotTexture
				// before touching it.
				if(mGotTexture)
				{
					mTexCoords = new texcoord[mMaxNumQuads * 4];
				}
				mColours = new colour[mMaxNumQuads * 4];
			}
		}

	

		/////////////////////
		// METHODS
		/////////////////////
		public void
		Refresh()
		{
			// Passes the refresh on to the sprite; does nothing without a texture or a sprite.
			if(mGotTexture)
			{
				if(mGLSprite != null)
					mGLSprite.Refresh();
			}
		}

		// no depth version (drawing is in z-order so surely we don't need depth!)
		public void
		Draw(Rectangle sourceRect, Rectangle destRect, Color color, float zoom, bool flipx, bool flipy, int rotations)
		{
			// Same as the z overload, with every corner at depth 0.
			Draw(sourceRect, destRect, 0f, color, zoom, flipx, flipy, rotations);
		}

		public void
		Draw(Rectangle sourceRect, Rectangle destRect, float z, Color color, float zoom, bool flipx, bool flipy, int rotations)
		{
			if(GL)
			{
				if(mGotTexture)
				{
					mGLSprite.Check();
				}

				// When the capacity check fails, the batch is drawn first, so this quad starts a
				// fresh batch at index 0.
				if(!(mVertexCounter+4 < mMaxNumQuads))
				{
					Flush();
				}

				if(mGotTexture)
				{
					// Texcoords come from the sprite's four corners after DrawPrepare has handled
					// the source rectangle, flips and rotations. Corner i pairs with vertex i
					// below.
					mGLSprite.DrawPrepare(sourceRect, flipx, flipy, rotations);
					mTexCoords[mVertexCounter].u   = mGLSprite.corners[0].X;
					mTexCoords[mVertexCounter].v   = mGLSprite.corners[0].Y;
					mTexCoords[mVertexCounter+1].u = mGLSprite.corners[1].X;
					mTexCoords[mVertexCounter+1].v = mGLSprite.corners[1].Y;
					mTexCoords[mVertexCounter+2].u = mGLSprite.corners[2].X;
					mTexCoords[mVertexCounter+2].v = mGLSprite.corners[2].Y;
					mTexCoords[mVertexCounter+3].u = mGLSprite.corners[3].X;
					mTexCoords[mVertexCounter+3].v = mGLSprite.corners[3].Y;
				}
			
				// Vertex order is top-left, top-right, bottom-right, bottom-left, which GL_QUADS
				// in Flush draws as one quad.
				mVerts[mVertexCounter].x   = destRect.Left;
				mVerts[mVertexCounter].y   = destRect.Top;
				mVerts[mVertexCounter].z   = z;

				mVerts[mVertexCounter+1].x = destRect.Right;
				mVerts[mVertexCounter+1].y = destRect.Top;
				mVerts[mVertexCounter+1].z   = z;

				mVerts[mVertexCounter+2].x = destRect.Right;
				mVerts[mVertexCounter+2].y = destRect.Bottom;
				mVerts[mVertexCounter+2].z   = z;

				mVerts[mVertexCounter+3].x = destRect.Left;
				mVerts[mVertexCounter+3].y = destRect.Bottom;
				mVerts[mVertexCounter+3].z   = z;
			
				// Byte channels become floats from 0 to 1: R 128 gives about 0.502, and A 255
				// gives 1.
				mColours[mVertexCounter].r = (float)color.R / 255f;
				mColours[mVertexCounter].g = (float)color.G / 255f;
				mColours[mVertexCounter].b = (float)color.B / 255f;
				mColours[mVertexCounter].a = (float)color.A / 255f;

				// Set the rest of the colours equal to that
				mColours[mVertexCounter + 1] = mColours[mVertexCounter];
				mColours[mVertexCounter + 2] = mColours[mVertexCounter];
				mColours[mVertexCounter + 3] = mColours[mVertexCounter];

				mVertexCounter += 4;
			}
		
			else
			{
				// Without OpenGL nothing is queued: the source rectangle of the surface is blitted
				// straight onto the screen.
				Video.Screen.Blit(mSDLSurface, destRect, sourceRect);
			}
		}

		/// <summary>
		/// Takes four corners in the order given, each with its own colour, so every array needs at
		/// least four entries. Texcoords are multiplied by the sprite's PixelWidth and PixelHeight.
		/// Without OpenGL the call does nothing.
		/// </summary>
		public void
		Draw(Vector3f[] verts, Vector2f[] texcoords, ColorF[] colors)
		{
			if(GL)
			{
				if(mGotTexture)
				{
					mGLSprite.Check();
				}

				if(!(mVertexCounter+4 < mMaxNumQuads))
					Flush();

				for(int t = 0; t < 4 ; t++)
				{
					if(mGotTexture)
					{
						mTexCoords[mVertexCounter + t].u = texcoords[t].X * mGLSprite.PixelWidth;
						mTexCoords[mVertexCounter + t].v = texcoords[t].Y * mGLSprite.PixelHeight;
					}

					mVerts[mVertexCounter + t].x   = verts[t].X;
					mVerts[mVertexCounter + t].y   = verts[t].Y;
					mVerts[mVertexCounter + t].z   = verts[t].Z;
			
					mColours[mVertexCounter + t].r = colors[t].R;
					mColours[mVertexCounter + t].g = colors[t].G;
					mColours[mVertexCounter + t].b = colors[t].B;
					mColours[mVertexCounter + t].a = colors[t].A;
				}

				mVertexCounter += 4;
			}
		}

		/// <summary>
		/// As the overload above, but one colour is used for all four corners.
		/// </summary>
		public void
		Draw(Vector3f[] verts, Vector2f[] texcoords, ColorF color)
		{
			if(GL)
			{
				if(mGotTexture)
				{
					mGLSprite.Check();
				}

				if(!(mVertexCounter+4 < mMaxNumQuads))
					Flush();

				for(int t = 0; t < 4 ; t++)
				{
					if(mGotTexture)
					{
						mTexCoords[mVertexCounter + t].u = texcoords[t].X * mGLSprite.PixelWidth;
						mTexCoords[mVertexCounter + t].v = texcoords[t].Y * mGLSprite.PixelHeight;
					}

					mVerts[mVertexCounter + t].x   = verts[t].X;
					mVerts[mVertexCounter + t].y   = verts[t].Y;
					mVerts[mVertexCounter + t].z   = verts[t].Z;
			
					mColours[mVertexCounter + t].r = color.R;
					mColours[mVertexCounter + t].g = color.G;
					mColours[mVertexCounter + t].b = color.B;
					mColours[mVertexCounter + t].a = color.A;
				}

				mVertexCounter += 4;
			}
		}

		
		/// <summary>
		/// As the first z overload, but with one depth per corner in the order top-left, top-right,
		/// bottom-right, bottom-left; z needs four entries.
		/// </summary>
		public void
		Draw(Rectangle sourceRect, Rectangle destRect, float[] z, Color color, float zoom, bool flipx, bool flipy, int rotations)
		{
			if(GL)
			{
				if(mGotTexture)
				{
					mGLSprite.Check();
				}

				if(!(mVertexCounter+4 < mMaxNumQuads))
					Flush();


				if(mGotTexture)
				{
					mGLSprite.DrawPrepare(sourceRect, flipx, flipy, rotations);
					mTexCoords[mVertexCounter].u   = mGLSprite.corners[0].X;
					mTexCoords[mVertexCounter].v   = mGLSprite.corners[0].Y;
					mTexCoords[mVertexCounter+1].u = mGLSprite.corners[1].X;
					mTexCoords[mVertexCounter+1].v = mGLSprite.corners[1].Y;
					mTexCoords[mVertexCounter+2].u = mGLSprite.corners[2].X;
					mTexCoords[mVertexCounter+2].v = mGLSprite.corners[2].Y;
					mTexCoords[mVertexCounter+3].u = mGLSprite.corners[3].X;
					mTexCoords[mVertexCounter+3].v = mGLSprite.corners[3].Y;
				}

				mVerts[mVertexCounter].x   = destRect.Left;
				mVerts[mVertexCounter].y   = destRect.Top;
				mVerts[mVertexCounter].z   = z[0];

				mVerts[mVertexCounter+1].x = destRect.Right;
				mVerts[mVertexCounter+1].y = destRect.Top;
				mVerts[mVertexCounter+1].z = z[1];

				mVerts[mVertexCounter+2].x = destRect.Right;
				mVerts[mVertexCounter+2].y = destRect.Bottom;
				mVerts[mVertexCounter+2].z = z[2];

				mVerts[mVertexCounter+3].x = destRect.Left;
				mVerts[mVertexCounter+3].y = destRect.Bottom;
				mVerts[mVertexCounter+3].z = z[3];
			
				mColours[mVertexCounter].r = (float)color.R / 255f;
				mColours[mVertexCounter].g = (float)color.G / 255f;
				mColours[mVertexCounter].b = (float)color.B / 255f;
				mColours[mVertexCounter].a = (float)color.A / 255f;

				// Set the rest of the colours equal to that
				mColours[mVertexCounter + 1] = mColours[mVertexCounter];
				mColours[mVertexCounter + 2] = mColours[mVertexCounter];
				mColours[mVertexCounter + 3] = mColours[mVertexCounter];

				mVertexCounter += 4;
			}
		}


		public void
		Flush()
		{
			// An empty batch returns early, so no texture or GL state is touched.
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
					Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
				}

				// Applied after binding, because glTexParameteri sets the filters of the texture
				// currently bound.
				SetGLParms();


			// Vertex-array path: hands GL the three arrays and draws mVertexCounter vertices in
			// one call.
			if(mParms.SupportVertexArrays)
				{
					Gl.glEnableClientState(Gl.GL_VERTEX_ARRAY);	
	

					if(mGotTexture)
					{
						Gl.glEnableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
					}
					else
					{
						// Disabled when untextured, so GL does not read texcoords from an array
						// that was never set up.
						Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
					}
					Gl.glEnableClientState(Gl.GL_COLOR_ARRAY);

					// Stride 0 works because each struct is a run of plain floats with no gaps: 3
					// per vertex, 2 per texcoord and 4 per colour.
					Gl.glVertexPointer(3, Gl.GL_FLOAT, 0, mVerts);
			
					if(mGotTexture)
					{
						Gl.glTexCoordPointer(2, Gl.GL_FLOAT, 0, mTexCoords);
					}
			
					Gl.glColorPointer(4, Gl.GL_FLOAT, 0, mColours);

					Gl.glDrawArrays(Gl.GL_QUADS, 0, mVertexCounter);

					// The client states are switched off again so that later GL drawing does not
					// read these arrays.
					Gl.glDisableClientState(Gl.GL_VERTEX_ARRAY);
					Gl.glDisableClientState(Gl.GL_COLOR_ARRAY);
					Gl.glDisableClientState(Gl.GL_TEXTURE_COORD_ARRAY);
			
					// Fresh array for the next batch
					mVertexCounter = 0;
				}
		
				else
				{
					// Immediate-mode path: colour and texcoord are set before each glVertex3f,
					// because a vertex takes the attributes that are current when it is issued.
					Gl.glBegin(Gl.GL_QUADS);
			
					if(mGotTexture)
					{
						for(Int32 i=0; i < mVertexCounter; ++i)
						{
							Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
							Gl.glTexCoord2f(mTexCoords[i].u, mTexCoords[i].v);
							Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);	
					
						}
					}
			
					else
					{
						for(Int32 i=0; i < mVertexCounter; ++i)
						{
							Gl.glColor4f(mColours[i].r, mColours[i].g, mColours[i].b, mColours[i].a);
							Gl.glVertex3f(mVerts[i].x, mVerts[i].y, mVerts[i].z);
						}
					}
			
					Gl.glEnd();
			
					// Fresh array for the next batch
					mVertexCounter = 0;
				}
			}
		}

		#region GL State

		/// <summary>
		/// GL state applied by SetGLParms on each Flush. The defaults are a depth test with LEQUAL,
		/// an alpha test passing alpha above 0.01, and nearest filtering.
		/// </summary>
		private Int32	mGlWriteToDepthBuffer = 1;
		private bool	mGlDepthTest = true;
		private bool	mGlAlphaTest = true;
		
		private Int32	mGlMinFilter = Gl.GL_NEAREST;
		private Int32	mGlMagFilter = Gl.GL_NEAREST;
		private Int32	mGlAlphaFunc = Gl.GL_GREATER;
		private float	mGlAlphaFuncValue = 0.01f;
		
		private Int32	mGlPerspectiveCorrection = Gl.GL_NICEST;



		/// <summary>
		/// Write-only settings; they change GL state only on the next Flush.
		/// </summary>
		public bool
		GlWriteToDepthBuffer
		{
			set
			{
				mGlWriteToDepthBuffer = value ? 1 : 0;
			}
		}
		public bool
		GlDepthTest
		{
			set
			{
				mGlDepthTest = value;
			}
		}
		public bool 
		GlAlphaTest
		{
			set
			{
				mGlAlphaTest = value;
			}
		}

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
		public Int32
		GlAlphaFunc
		{
			set
			{
				mGlAlphaFunc = value;
			}
		}
		public float
		GlAlphaFuncValue
		{
			set
			{
				mGlAlphaFuncValue = value;
			}
		}

		public Int32
		GlPerspectiveCorrection
		{
			set
			{
				mGlPerspectiveCorrection = value;
			}
		}


		/// <summary>
		/// Sets the depth and alpha tests, the filters and the perspective hint from the fields on
		/// every call, so each batch applies its own settings rather than inheriting another's.
		/// </summary>
		private void
		SetGLParms()
		{
			if(mGlDepthTest)
			{
				Gl.glEnable(Gl.GL_DEPTH_TEST);
				Gl.glDepthFunc(Gl.GL_LEQUAL);
			}
			else
			{
				Gl.glDisable(Gl.GL_DEPTH_TEST);
			}

			if(mGlAlphaTest)
			{
				Gl.glEnable(Gl.GL_ALPHA_TEST);
				Gl.glAlphaFunc(mGlAlphaFunc, mGlAlphaFuncValue);
			}
			else
			{
				Gl.glDisable(Gl.GL_ALPHA_TEST);
			}

			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, mGlMinFilter);
			Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, mGlMagFilter);

			Gl.glHint(Gl.GL_PERSPECTIVE_CORRECTION_HINT, mGlPerspectiveCorrection);
		}

		#endregion


		/// <summary>
		/// Capability flags, set once in Initialise.
		/// </summary>
		protected struct ListGenerationParameters
		{
			public bool	SupportOpenGL;
			public bool	SupportVertexArrays;
		}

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
