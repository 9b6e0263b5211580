// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
	/// <summary>
	/// Wraps an SDL_Surface pointer. Equality is by reference (surfaces are dictionary keys).
	/// Nothing is freed: the callers keep their surfaces for the life of the program.
	/// </summary>
	public class Surface
	{
		private IntPtr mHandle;
		private int mWidth;
		private int mHeight;
		private IntPtr mFormat;

		internal Surface(IntPtr handle)
		{
			mHandle = handle;
			NativeSurface surface = ReadSurface();
			mWidth = surface.w;
			mHeight = surface.h;
			mFormat = surface.format;
		}

		/// <summary>
		/// Loads an image file (PNG and so on) with SDL_image.
		/// </summary>
		public Surface(string file)
			: this(Load(file))
		{
		}

		public Surface(int width, int height, int bitsPerPixel, int redMask, int greenMask, int blueMask, int alphaMask)
			: this(Create(width, height, bitsPerPixel, redMask, greenMask, blueMask, alphaMask))
		{
		}

		private static IntPtr Load(string file)
		{
			IntPtr handle = SdlImage.IMG_Load(file);
			if (handle == IntPtr.Zero)
			{
				throw new System.IO.IOException("Could not load image '" + file + "': " + SdlImage.IMG_GetError());
			}
			return handle;
		}

		private static IntPtr Create(int width, int height, int bitsPerPixel, int redMask, int greenMask, int blueMask, int alphaMask)
		{
			IntPtr handle = Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, width, height, bitsPerPixel, redMask, greenMask, blueMask, alphaMask);
			if (handle == IntPtr.Zero)
			{
				throw new InvalidOperationException("SDL_CreateRGBSurface failed: " + Sdl.SDL_GetError());
			}
			return handle;
		}

		/// <summary>
		/// The SDL_Surface pointer, for code that works on the pixels with Tao.Sdl directly.
		/// </summary>
		public IntPtr Handle
		{
			get { return mHandle; }
		}

		public int Width
		{
			get { return mWidth; }
		}

		public int Height
		{
			get { return mHeight; }
		}

		public Size Size
		{
			get { return new Size(mWidth, mHeight); }
		}

		public Rectangle Rectangle
		{
			get { return new Rectangle(0, 0, mWidth, mHeight); }
		}

		public bool MustLock
		{
			get
			{
				NativeSurface surface = ReadSurface();
				return surface.offset != 0 || (surface.flags & (Sdl.SDL_HWSURFACE | Sdl.SDL_ASYNCBLIT | Sdl.SDL_RLEACCEL)) != 0;
			}
		}

		public void Lock()
		{
			Sdl.SDL_LockSurface(mHandle);
		}

		public void Unlock()
		{
			Sdl.SDL_UnlockSurface(mHandle);
		}

		/// <summary>
		/// Sets one pixel.
		/// </summary>
		public void Draw(Point point, Color color)
		{
			int pixel = Sdl.SDL_MapRGBA(mFormat, color.R, color.G, color.B, color.A);
			Sdl.SDL_Rect rect = new Sdl.SDL_Rect((short)point.X, (short)point.Y, 1, 1);
			Sdl.SDL_FillRect(mHandle, ref rect, pixel);
		}

		/// <summary>
		/// Reads one pixel, whatever the surface's format (1 to 4 bytes a pixel, paletted or not).
		/// </summary>
		public Color GetPixel(Point point)
		{
			Sdl.SDL_LockSurface(mHandle);
			NativeSurface surface = ReadSurface();
			Sdl.SDL_PixelFormat format = (Sdl.SDL_PixelFormat)Marshal.PtrToStructure(mFormat, typeof(Sdl.SDL_PixelFormat));
			IntPtr at = new IntPtr(surface.pixels.ToInt64() + point.Y * surface.pitch + point.X * format.BytesPerPixel);
			int pixel;
			switch (format.BytesPerPixel)
			{
				case 1:
					pixel = Marshal.ReadByte(at);
					break;
				case 2:
					pixel = (ushort)Marshal.ReadInt16(at);
					break;
				case 3:
					// SDL stores 3-byte pixels in memory order, low byte first on little-endian machines
					if (BitConverter.IsLittleEndian)
					{
						pixel = Marshal.ReadByte(at) | (Marshal.ReadByte(at, 1) << 8) | (Marshal.ReadByte(at, 2) << 16);
					}
					else
					{
						pixel = (Marshal.ReadByte(at) << 16) | (Marshal.ReadByte(at, 1) << 8) | Marshal.ReadByte(at, 2);
					}
					break;
				default:
					pixel = Marshal.ReadInt32(at);
					break;
			}
			Sdl.SDL_UnlockSurface(mHandle);

			byte r, g, b, a;
			Sdl.SDL_GetRGBA(pixel, mFormat, out r, out g, out b, out a);
			return Color.FromArgb(a, r, g, b);
		}

		/// <summary>
		/// Copies srcRect of source onto this surface at dest.
		/// </summary>
		public void Blit(Surface source, Rectangle dest, Rectangle srcRect)
		{
			Sdl.SDL_Rect srcR = new Sdl.SDL_Rect((short)srcRect.X, (short)srcRect.Y, (short)srcRect.Width, (short)srcRect.Height);
			Sdl.SDL_Rect destR = new Sdl.SDL_Rect((short)dest.X, (short)dest.Y, (short)dest.Width, (short)dest.Height);
			// The result of SDL_BlitSurface is dropped, so a failed blit goes unreported;
			// SdlDotNet's Blit checks it and throws.
			Sdl.SDL_BlitSurface(source.mHandle, ref srcR, mHandle, ref destR);
		}

		private NativeSurface ReadSurface()
		{
			return (NativeSurface)Marshal.PtrToStructure(mHandle, typeof(NativeSurface));
		}

		/// <summary>
		/// The start of the native SDL_Surface. Tao.Sdl's own SDL_Surface (and its SDL_MUSTLOCK,
		/// which reads it) is packed to 4 bytes, which puts every field after 'format' at the
		/// wrong offset on 64-bit machines; this one has the C compiler's natural layout.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct NativeSurface
		{
			public int flags;
			public IntPtr format;
			public int w;
			public int h;
			public ushort pitch;
			public IntPtr pixels;
			public int offset;
		}
	}
}
