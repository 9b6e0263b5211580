/*
 * Keeps one shared set of per-texture blitters and routes every draw or blit request to the
 * blitter for that texture's crc. Each crc gets a pair: an opaque blitter and an alpha blitter
 * with depth writing turned off. The pair is created lazily by CreateBlitterCheck the first time
 * any entry point sees the crc. Each call picks the alpha blitter when any supplied alpha is below
 * full. Flush and Refresh then walk the opaque set before the alpha set.
 */
#region

using System.Collections.Generic;
using System.Drawing;
using Jalromex.Core;
using Jalromex.Filing;
using Jalromex.Maths;

#endregion

namespace Jalromex.Drawing {
    public class Batcher {
        /// <summary>
        /// Opaque blitters keyed by texture crc; this dictionary and mAlphaBlitters only ever gain
        /// keys together, so they always hold the same keys.
        /// </summary>
        private Dictionary<long, Blitter> mBlitters = new Dictionary<long, Blitter>();
        private Dictionary<long, Blitter> mAlphaBlitters = new Dictionary<long, Blitter>();

        public Blitter Blitter(TextureHandle handle) {
            CreateBlitterCheck(handle);

            if (mBlitters.ContainsKey(handle.crc)) {
                return mBlitters[handle.crc];
            }
            return null;
        }

        /// <summary>
        /// Returns the live value collection, not a copy; enumerating it while a draw call adds a
        /// new crc throws InvalidOperationException.
        /// </summary>
        public Dictionary<long,Blitter>.ValueCollection GetBlitters() {
            return mBlitters.Values;
        }
        public Dictionary<long, Blitter>.ValueCollection GetAlphaBlitters() {
            return mAlphaBlitters.Values;
        }

        /// <summary>
        /// CreateBlitterCheck runs first, so the lookup always finds the key and the null return is
        /// not reached.
        /// </summary>
        public Blitter Blitter(long crc) {
            CreateBlitterCheck(crc);
            if (mBlitters.ContainsKey(crc)) {
                return mBlitters[crc];
            }
            return null;
        }

        public Blitter AlphaBlitter(TextureHandle handle) {
            CreateBlitterCheck(handle);
            if (mAlphaBlitters.ContainsKey(handle.crc)) {
                return mAlphaBlitters[handle.crc];
            }
            return null;
        }

        public Blitter AlphaBlitter(long crc) {
            CreateBlitterCheck(crc);
            if (mAlphaBlitters.ContainsKey(crc)) {
                return mAlphaBlitters[crc];
            }
            return null;
        }

        private static Batcher mInstance = null;

        private Batcher() { }

        /// <summary>
        /// Created on first access and then reused, so all callers share the same two dictionaries.
        /// </summary>
        public static Batcher Instance {
            get {
                if (mInstance == null) {
                    mInstance = new Batcher();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Needs at least four colors. They are converted one by one to ColorF and passed to the
        /// ColorF[] overload, which decides the opaque or alpha path.
        /// </summary>
        public void Draw(TextureHandle handle, Vector3f[] verts, Vector2f[] texcoords, Color[] colors) {
            ColorF[] tints = new ColorF[4];
            tints[0] = new ColorF(colors[0]);
            tints[1] = new ColorF(colors[1]);
            tints[2] = new ColorF(colors[2]);
            tints[3] = new ColorF(colors[3]);
            Draw(handle, verts, texcoords, tints);
        }

        public void Draw(long texcrc, Vector3f[] verts, Vector2f[] texcoords, ColorF[] colors) {
            CreateBlitterCheck(texcrc);

            Blitter blitter;
            // ColorF alpha is on a 0-to-1 scale, so one corner with A = 0.99 sends the whole quad
            // to the alpha blitter.
            if (colors[0].A < 1 || colors[1].A < 1 || colors[2].A < 1 || colors[3].A < 1)
                blitter = AlphaBlitter(texcrc);
            else
                blitter = Blitter(texcrc);

            if (blitter != null) {
                blitter.Draw(verts, texcoords, colors);
            }
        }

        public void Draw(TextureHandle handle, Vector3f[] verts, Vector2f[] texcoords, ColorF[] colors) {
            CreateBlitterCheck(handle);

            Blitter blitter;
            if (colors[0].A < 1 || colors[1].A < 1 || colors[2].A < 1 || colors[3].A < 1)
                blitter = AlphaBlitter(handle);
            else
                blitter = Blitter(handle);

            if (blitter != null) {
                blitter.Draw(verts, texcoords, colors);
            }
        }

        public void Draw(TextureHandle handle, Vector3f[] verts, Vector2f[] texcoords, ColorF color) {
            CreateBlitterCheck(handle);

            Blitter blitter;
            // With a single tint, that one alpha alone decides the path, for example A = 1 goes to
            // the opaque blitter.
            if (color.A < 1)
                blitter = AlphaBlitter(handle);
            else
                blitter = Blitter(handle); 

            if (blitter != null) {
                blitter.Draw(verts, texcoords, color);
            }
        }

        public void Blit(TextureHandle handle, Rectangle sourceRect, Rectangle destRect, Color color, float zoom, bool flipx, bool flipy, int rotations) {
            // Forwards with z = 0.
            Blit(handle, sourceRect, destRect, 0, color, zoom, flipx, flipy, rotations);
        }

        public void Blit(TextureHandle handle, Rectangle sourceRect, Rectangle destRect, float z, Color color, float zoom, bool flipx, bool flipy, int rotations) {
            
            CreateBlitterCheck(handle);
            
            Blitter blitter;
            // System.Drawing.Color alpha is a byte, so full opacity is 255 here rather than 1, and
            // A = 254 already selects the alpha blitter.
            if (color.A < 255) 
                blitter = AlphaBlitter(handle);             
            else
                blitter = Blitter(handle); 

            if (blitter != null) { 
                blitter.Draw(sourceRect, destRect, z, color, zoom, flipx, flipy, rotations); 
            } 
        }

        /// <summary>
        /// Same routing as the single-z overload, but passes an array of z values through to the
        /// blitter.
        /// </summary>
        public void Blit(TextureHandle handle, Rectangle sourceRect, Rectangle destRect, float[] z, Color color, float zoom, bool flipx, bool flipy, int rotations) { 
            
            CreateBlitterCheck(handle);

            Blitter blitter;
            if(color.A < 255) 
                blitter = AlphaBlitter(handle); 
            else 
                blitter = Blitter(handle); 

            if (blitter != null) { 
                blitter.Draw(sourceRect, destRect, z, color, zoom, flipx, flipy, rotations); 
            } 
        } 

        public void Blit(long texturecrc, Rectangle sourceRect, Rectangle destRect, float z, Color color, float zoom, bool flipx, bool flipy, int rotations) {
            CreateBlitterCheck(texturecrc);

            Blitter blitter;
            if (color.A < 255) 
                blitter = AlphaBlitter(texturecrc); 
            else 
                blitter = Blitter(texturecrc); 

            if (blitter != null) { 
                blitter.Draw(sourceRect, destRect, z, color, zoom, flipx, flipy, rotations); 
            } 
        } 
 
        private void CreateBlitterCheck(TextureHandle handle) { 
            // Check our dictionaries too see if our blitter exists, if
            // not create it.
            if (!mBlitters.ContainsKey(handle.crc)) {
                mBlitters.Add(handle.crc, new Blitter(handle));
                mAlphaBlitters.Add(handle.crc, new Blitter(handle));
                // The alpha member of the pair is the only one with depth-buffer writing switched
                // off.
                mAlphaBlitters[handle.crc].GlWriteToDepthBuffer = false;
            }
        }

        private void CreateBlitterCheck(long crc) {
            // Check our dictionaries too see if our blitter exists, if
            // not create it.
            if (!mBlitters.ContainsKey(crc)) {
                mBlitters.Add(crc, new Blitter(crc));
                mAlphaBlitters.Add(crc, new Blitter(crc));
                mAlphaBlitters[crc].GlWriteToDepthBuffer = false;
            }
        }

        public void Flush(TextureHandle handle) {
            // A crc that was never drawn has no pair, so the call does nothing. Otherwise the
            // alpha entry must exist, because both are added together.
            if (!mBlitters.ContainsKey(handle.crc)) return;
            Blitter blitter = mBlitters[handle.crc];
            blitter.Flush();

            blitter = mAlphaBlitters[handle.crc];
            blitter.Flush();
        }

        /// <summary>
        /// All opaque blitters are flushed before any alpha blitter.
        /// </summary>
        public void Flush() {
            foreach (Blitter blitter in mBlitters.Values) {
                blitter.Flush();
            }

            foreach (Blitter blitter in mAlphaBlitters.Values) {
                blitter.Flush();
            }
        }

        public void Refresh() {
            foreach (Blitter blitter in mBlitters.Values) {
                blitter.Refresh();
            }

            foreach (Blitter blitter in mAlphaBlitters.Values) {
                blitter.Refresh();
            }
        }
    }
}
