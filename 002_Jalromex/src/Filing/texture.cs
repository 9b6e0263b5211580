using System;
using System.Collections.Generic;
using System.Drawing;
using Jalromex.Core;
using SdlDotNet.Graphics;
using Tao.OpenGl;


namespace Jalromex.Filing
{
    /// <summary>
    /// == and != compare crc only. The filename takes no part in them.
    /// </summary>
    public struct TextureHandle
    {
        public long crc;
        public string filename;


        public static bool operator ==(TextureHandle a, TextureHandle b)
        {
            return a.crc == b.crc;
        }

        public static bool operator !=(TextureHandle a, TextureHandle b)
        {
            return a.crc != b.crc;
        }

        public override int GetHashCode()
        {
            // The long crc is truncated to int. Handles with equal crc always hash equally.
            return (int)crc;
        }

        public override bool Equals(object obj)
        {
            // ValueType.Equals compares every field, filename included. Dictionary lookups go
            // through this, so a stored surface is found only when both crc and filename match,
            // unlike ==.
            return base.Equals(obj);
        }


    }
    

    /// <summary>
    /// Loads, stores, and retrieves textures. Use the Instance variable to get the singleton instance
    /// </summary>
    public class TextureLoader
    {
        private static TextureLoader mInstance = null;

        private Dictionary<TextureHandle, SdlDotNet.Graphics.Surface> mSurfaces = new Dictionary<TextureHandle,SdlDotNet.Graphics.Surface>();

        private TextureLoader()
        {
        }

        public static TextureLoader Instance
        {
            get
            {
                // Created on first access to Instance.
                if (mInstance == null)
                {
                    mInstance = new TextureLoader();
                }

                return mInstance;
            }
        }


        /// <summary>
        /// Get the handle given the crc.
        /// </summary>
        /// <returns>True if found</returns>
        public bool GetHandle(long crc, out TextureHandle H)
        {
            H = new TextureHandle();
            // Linear scan over all keys, returning the first handle whose crc matches. On no
            // match, H stays default and false is returned.
            foreach (TextureHandle key in mSurfaces.Keys)
            {
                if (key.crc == crc)
                {
                    H = key;
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Given a crc, return the stored surface.
        /// </summary>
        public SdlDotNet.Graphics.Surface GetTexture(long crc)
        {
            foreach (TextureHandle key in mSurfaces.Keys)
            {
                if (key.crc == crc)
                    return mSurfaces[key];
            }

            return null;
        }

        /// <summary>
        /// Given a handle, return the stored surface.
        /// </summary>
        public SdlDotNet.Graphics.Surface GetTexture(TextureHandle handle)
        {
            try
            {
                // A missing handle yields null instead of an exception.
                return mSurfaces[handle];
            }
            catch (KeyNotFoundException)
            {
                // snuffle it.
            }

            return null;
        }

        /// <summary>
        /// Load an image from a filename.
        /// </summary>
        public TextureHandle Load(string filename)
        {
            string o = filename.ToLower();
            TextureHandle hand = new TextureHandle();

            // The CRC comes from the lower-cased name, while the handle keeps the name as passed.
            hand.crc = CRC.GetCrc32(o);
            hand.filename = filename;



            // if not already stored
            if (!mSurfaces.ContainsKey(hand))
            {
                // get the surface info (decodes the file into an SDL surface)


                SdlDotNet.Graphics.Surface surface = new SdlDotNet.Graphics.Surface(filename);


                // Added only after the Surface constructor returns, so a file that fails to load
                // leaves no entry.
                mSurfaces.Add(hand, surface);
            }


            return hand;
        }

        /// <summary>
        /// Add a surface object and handle to the texture loader.
        /// </summary>
        /// <param name="handle">Handle for texture</param>
        /// <param name="surface">Surface to store</param>
        public void Add(TextureHandle handle, SdlDotNet.Graphics.Surface surface)
        {
            // The first surface stored for a handle is kept. A later Add with an equal handle does
            // not store its surface.
            if (!mSurfaces.ContainsKey(handle))
            {
                mSurfaces.Add(handle, surface);
            }
        }
    }
}
