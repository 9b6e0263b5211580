// Replacement for SdlDotNet (not served by any registry), written from the project's callers; the work is done by Tao.Sdl.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
	/// <summary>
	/// The window. Every video mode is an OpenGL mode.
	/// </summary>
	public static class Video
	{
		static Video()
		{
			SdlCore.Initialise();
		}

		/// <summary>
		/// Set before SetVideoMode for it to take effect.
		/// </summary>
		public static void GLSetAttribute(OpenGLAttr attribute, int value)
		{
			Sdl.SDL_GL_SetAttribute((int)attribute, value);
		}

		// The callers always pass true for openGL/present/hardwareSurface; the window is
		// OpenGL whatever they say, so those arguments are not read.
		public static void SetVideoMode(int width, int height, int bitsPerPixel, bool resizable, bool openGL)
		{
			Open(width, height, bitsPerPixel, resizable, false);
		}

		public static void SetVideoMode(int width, int height, int bitsPerPixel, bool resizable, bool present, bool fullScreen, bool openGL)
		{
			Open(width, height, bitsPerPixel, resizable, fullScreen);
		}

		public static void SetVideoMode(int width, int height, int bitsPerPixel, bool resizable, bool present, bool fullScreen, bool openGL, bool hardwareSurface)
		{
			Open(width, height, bitsPerPixel, resizable, fullScreen);
		}

		private static void Open(int width, int height, int bitsPerPixel, bool resizable, bool fullScreen)
		{
			int flags = Sdl.SDL_OPENGL;
			if (resizable)
			{
				flags |= Sdl.SDL_RESIZABLE;
			}
			if (fullScreen)
			{
				flags |= Sdl.SDL_FULLSCREEN;
			}
			if (Sdl.SDL_SetVideoMode(width, height, bitsPerPixel, flags) == IntPtr.Zero)
			{
				throw new InvalidOperationException("SDL_SetVideoMode " + width + "x" + height + " failed: " + Sdl.SDL_GetError());
			}
		}

		public static string WindowCaption
		{
			set { Sdl.SDL_WM_SetCaption(value, value); }
		}

		public static void GLSwapBuffers()
		{
			Sdl.SDL_GL_SwapBuffers();
		}

		/// <summary>
		/// Full-screen OpenGL modes, smallest first (callers take the last as the largest).
		/// When SDL lists none, or says any size will do, the desktop size is the one mode.
		/// </summary>
		public static Size[] ListModes()
		{
			Sdl.SDL_Rect[] rects = Sdl.SDL_ListModes(IntPtr.Zero, Sdl.SDL_OPENGL | Sdl.SDL_FULLSCREEN);
			if (rects == null || rects.Length == 0)
			{
				Sdl.SDL_VideoInfo info = (Sdl.SDL_VideoInfo)Marshal.PtrToStructure(Sdl.SDL_GetVideoInfo(), typeof(Sdl.SDL_VideoInfo));
				return new Size[] { new Size(info.current_w, info.current_h) };
			}

			Size[] modes = new Size[rects.Length];
			for (int i = 0; i < rects.Length; i++)
			{
				modes[i] = new Size(rects[i].w, rects[i].h);
			}
			Array.Sort(modes, CompareModes);
			return modes;
		}

		private static int CompareModes(Size a, Size b)
		{
			if (a.Width != b.Width)
			{
				return a.Width.CompareTo(b.Width);
			}
			return a.Height.CompareTo(b.Height);
		}

		/// <summary>
		/// The window's surface. The wrapper does not own it (Surface never frees anything).
		/// </summary>
		public static Surface Screen
		{
			get { return new Surface(Sdl.SDL_GetVideoSurface()); }
		}
	}
}
