using System;
using System.Runtime.InteropServices;

using SdlDotNet.Graphics;
using Tao.OpenGl;
using Tao.Sdl;

using Jalromex.Maths;

namespace Jalromex.Drawing
{
    /// <summary>
    /// An SDL surface uploaded as an OpenGL texture. The texture's sides are powers of two;
    /// the image sits in its top-left corner (WidthRatio, HeightRatio of it).
    /// The upload happens on first use (Check), and again after textureId is set to -1.
    /// </summary>
    public class GLSurface : IDisposable
    {
        private static bool mMode2D = false;

        /// <summary>
        /// 2D mode: textures are uploaded as one level, drawn pixel for pixel (nearest filtering).
        /// Otherwise they get mipmaps, for drawing at any size.
        /// Callers set it after each new video mode: turning it on sets up the new GL context
        /// for 2D drawing with alpha blending, in pixels of the screen (0..width, height..0).
        /// </summary>
        public static bool Mode2D
        {
            get { return mMode2D; }
            set
            {
                mMode2D = value;
                if (value)
                {
                    Gl.glEnable(Gl.GL_BLEND);
                    Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                    NativeSurface size = ReadSurface(Sdl.SDL_GetVideoSurface());
                    Gl.glViewport(0, 0, size.w, size.h);
                    Gl.glMatrixMode(Gl.GL_PROJECTION);
                    Gl.glLoadIdentity();
                    Gl.glOrtho(0, size.w, size.h, 0, 100, -100);
                    Gl.glMatrixMode(Gl.GL_MODELVIEW);
                    Gl.glLoadIdentity();
                }
            }
        }

        public int textureId = -1;
        protected int textureWidth;
        protected int textureHeight;
        protected Surface surface;
        protected bool isFlipped = false;

        public int TextureId { get { Check(); return textureId; } }
        public int TextureWidth { get { return textureWidth; } }
        public int TextureHeight { get { return textureHeight; } }
        public float WidthRatio { get { return (float)surface.Width / textureWidth; } }
        public float HeightRatio { get { return (float)surface.Height / textureHeight; } }
        public Surface Surface { get { return surface; } }

        public GLSurface(Surface surface)
        {
            this.surface = surface;
            textureWidth = PowerOfTwo(surface.Width);
            textureHeight = PowerOfTwo(surface.Height);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (textureId > 0)
            {
                Gl.glDeleteTextures(1, ref textureId);
            }
            textureId = -1;
        }

        /// <summary>
        /// Uploads the texture if it has none (yet, or any more).
        /// </summary>
        public void Check()
        {
            if (textureId <= 0)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Uploads the surface's pixels again.
        /// </summary>
        public void Refresh()
        {
            Refresh(surface, isFlipped);
        }

        public virtual void Refresh(Surface surface, bool flipSurface)
        {
            this.surface = surface;
            isFlipped = flipSurface;
            textureWidth = PowerOfTwo(surface.Width);
            textureHeight = PowerOfTwo(surface.Height);

            byte[] pixels = ReadPixels();

            if (textureId <= 0)
            {
                Gl.glGenTextures(1, out textureId);
            }
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureId);
            if (mMode2D)
            {
                Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGBA, textureWidth, textureHeight, 0, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixels);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);
            }
            else
            {
                Glu.gluBuild2DMipmaps(Gl.GL_TEXTURE_2D, Gl.GL_RGBA, textureWidth, textureHeight, Gl.GL_RGBA, Gl.GL_UNSIGNED_BYTE, pixels);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_LINEAR_MIPMAP_LINEAR);
                Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_LINEAR);
            }
        }

        public virtual void Draw()
        {
            Draw(0.0f, 0.0f);
        }

        public virtual void Draw(Vector2i location)
        {
            Draw((float)location.X, (float)location.Y);
        }

        /// <summary>
        /// Draws the whole image at its own size, its top-left corner at (x, y).
        /// </summary>
        public virtual void Draw(float x, float y)
        {
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, TextureId);
            Gl.glBegin(Gl.GL_QUADS);
            Gl.glTexCoord2f(0.0f, 0.0f);
            Gl.glVertex2f(x, y);
            Gl.glTexCoord2f(WidthRatio, 0.0f);
            Gl.glVertex2f(x + surface.Width, y);
            Gl.glTexCoord2f(WidthRatio, HeightRatio);
            Gl.glVertex2f(x + surface.Width, y + surface.Height);
            Gl.glTexCoord2f(0.0f, HeightRatio);
            Gl.glVertex2f(x, y + surface.Height);
            Gl.glEnd();
        }

        private static int PowerOfTwo(int size)
        {
            int result = 1;
            while (result < size)
            {
                result *= 2;
            }
            return result;
        }

        /// <summary>
        /// The surface as RGBA bytes (R first in memory, as GL_RGBA/GL_UNSIGNED_BYTE reads them),
        /// textureWidth x textureHeight, the image top-left (rows reversed when flipped), the rest clear.
        /// SDL_ConvertSurface copies the source's alpha channel rather than blending with it.
        /// </summary>
        private byte[] ReadPixels()
        {
            IntPtr rgba = Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, 1, 1, 32, 0x000000ff, 0x0000ff00, 0x00ff0000, unchecked((int)0xff000000));
            IntPtr converted = Sdl.SDL_ConvertSurface(surface.Handle, ReadSurface(rgba).format, Sdl.SDL_SWSURFACE);
            Sdl.SDL_FreeSurface(rgba);
            if (converted == IntPtr.Zero)
            {
                throw new DrawingException("Could not convert the surface to RGBA: " + Sdl.SDL_GetError());
            }

            byte[] pixels = new byte[textureWidth * textureHeight * 4];
            Sdl.SDL_LockSurface(converted);
            NativeSurface image = ReadSurface(converted);
            for (int y = 0; y < image.h; ++y)
            {
                int row = isFlipped ? image.h - 1 - y : y;
                Marshal.Copy(new IntPtr(image.pixels.ToInt64() + row * image.pitch), pixels, y * textureWidth * 4, image.w * 4);
            }
            Sdl.SDL_UnlockSurface(converted);
            Sdl.SDL_FreeSurface(converted);
            return pixels;
        }

        private static NativeSurface ReadSurface(IntPtr handle)
        {
            return (NativeSurface)Marshal.PtrToStructure(handle, typeof(NativeSurface));
        }

        /// <summary>
        /// The start of the native SDL_Surface, laid out as the C compiler does
        /// (Tao.Sdl's SDL_Surface has the wrong offsets on 64-bit machines).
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
        }
    }
}
