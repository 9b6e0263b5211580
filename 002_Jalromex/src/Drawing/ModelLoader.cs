using System;
using System.Collections.Generic;
using Jalromex.Core;
using Tao.OpenGl;

namespace Jalromex.Drawing
{
    public class ModelLoader
    {
        /// <summary>
        /// Static, so the cache is shared by all instances. It is keyed by the CRC32 of the
        /// lower-cased filename, so two names with the same CRC share one model.
        /// </summary>
        private static Dictionary<long, Model> mModels = new Dictionary<long, Model>();
        public ModelLoader()
        {
        }

        /// <summary>
        /// Load a model from an obj file. Will keep track of already loaded models.
        /// </summary>
        /// <param name="filename">.OBJ filename</param>
        /// <param name="model">OUT paramater for the loaded model</param>
        /// <returns>CRC of the filename to idnetify the model</returns>
        public static long LoadModel(string filename, out Model model)
        {
            // Only the key is lower-cased. LoadObj receives the filename as passed.
            string o = filename.ToLower();
            long crc = CRC.GetCrc32(o);

            Model t;

            if (mModels.TryGetValue(crc, out t) == false)
            {
                t = new Model();
                t.LoadObj(filename);
                // The model is cached only after LoadObj returns, so a load that throws leaves no
                // entry.
                mModels.Add(crc, t);
            }

            model = t;
            return crc;
        }
        public Model GetModel(long crc)
        {
            Model t;
            if (mModels.TryGetValue(crc, out t) == false)
            {
                return null;
            }
            return t;
        }
    }
}
