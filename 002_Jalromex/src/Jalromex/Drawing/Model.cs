/*
 * Loads a triangulated Wavefront OBJ file into vertex, normal, UV and face arrays, takes its
 * texture from the usemtl line and draws it through a compiled OpenGL display list. LoadObj fills
 * the arrays and builds the list. Draw places the model with a translation and a rotation about
 * the Z axis, then replays the list, building it first if needed, and OnVideoResize recompiles it.
 * DrawGL holds the actual drawing calls and runs either inside a list or directly.
 */
namespace Jalromex.Drawing
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using Tao.OpenGl;
    using Jalromex.Core;
    using Jalromex.Filing;
    using Jalromex.Maths;

    /// <summary>
    /// Per-corner indices into the model's vertex, normal and UV arrays, zero-based after loading;
    /// only the first three entries of each are filled or read.
    /// </summary>
    public class Face
    {
        public int[] mVerts = new int[4];
        public int[] mNorms = new int[4];
        public int[] mUVs = new int[4];
    }
    public class Model
    {
        /// <summary>
        /// Returns false without changing the model when the file is missing. Textures are looked
        /// up relative to the file's folder: "models/ship.obj" gives "models/", a bare "ship.obj"
        /// gives "", and "/ship.obj" gives "/".
        /// </summary>
        public bool LoadObj(string file)
        {
            int sep = file.LastIndexOfAny(new char[] { '/', '\\' });
            string currentFolder = sep >= 0 ? file.Substring(0, sep) : "";
            if (currentFolder.Length > 0 || sep == 0)
                currentFolder = currentFolder + '/';

            if (File.Exists(file))
            {
                List<Vector3f> verts = new List<Vector3f>();
                List<Vector3f> normals = new List<Vector3f>();
                List<PointF> coords = new List<PointF>();
                List<Face> faces = new List<Face>();

                string[] lines = File.ReadAllLines(file);

                SdlDotNet.Graphics.Surface surface = null;

                foreach (string line in lines)
                {
                    if (line.Contains("#"))
                        continue; // skip comment lines

                    char[] tokens = new char[] { ' ' };
                    string[] toks = line.Split(tokens, StringSplitOptions.RemoveEmptyEntries);

                    if (toks.Length == 0)
                        continue;

                    if(toks[0] == "usemtl")
                    {
                        // load materials, supports 1 material per object for now
                        string material = toks[1].Substring(toks[1].IndexOf('_')+1);
                        // The material name is taken after its first underscore, e.g.
                        // "mat_hull.png" loads "hull.png" next to the OBJ file. With no
                        // underscore, IndexOf gives -1 and the whole name is kept. A later usemtl
                        // replaces the texture.
                        TextureHandle handle = TextureLoader.Instance.Load(currentFolder + material);

                        mTextureCRC = handle.crc;

                        // store the surface
                        surface = TextureLoader.Instance.GetTexture(mTextureCRC);
                    }

                    if (toks[0] == "v")
                    {
                        float[] pos = new float[3];
                        for (int i = 1; i < 4; i++)
                            float.TryParse(toks[i], NumberStyles.Float, CultureInfo.InvariantCulture, out pos[i - 1]);

                        // Y and Z are swapped on load, so "v 1 2 3" becomes (1, 3, 2), and normals
                        // get the same swap. A value that fails to parse stays 0.
                        verts.Add(new Vector3f(pos[0],pos[2],pos[1]));
                    }

                    if (toks[0] == "vn")
                    {
                        float[] pos = new float[3];
                        for (int i = 1; i < 4; i++)
                            float.TryParse(toks[i], NumberStyles.Float, CultureInfo.InvariantCulture, out pos[i - 1]);

                        normals.Add(new Vector3f(pos[0], pos[2], pos[1]));
                    }

                    if (toks[0] == "vt")
                    {
                        float[] pos = new float[3];
                        // Only U and V are kept; the bounds check also accepts lines with just two
                        // coordinates.
                        for (int i = 1; i < 4 && i < toks.Length; i++)
                            float.TryParse(toks[i], NumberStyles.Float, CultureInfo.InvariantCulture, out pos[i - 1]);

                        coords.Add(new PointF(pos[0], pos[1]));
                    }

                    if (toks[0] == "f")
                    {
                        // Only three-corner faces are kept; quads and larger polygons are dropped.
                        if (toks.Length == 4)
                        {
                            // triangle
                            Face f = new Face();
                            for (int i = 1; i < toks.Length; i++)
                            {
                                string s = toks[i];
                                char[] spl = new char[] { '/' };
                                string[] bits = s.Split(spl);

                                if (bits.Length >= 2)
                                {
                                    // OBJ indices start at 1, so each parsed index is decremented:
                                    // "f 1/1/1 2/2/1 3/3/1" stores vertices 0, 1 and 2. A failed
                                    // parse, such as the empty UV in "1//1", leaves 0 because
                                    // TryParse outputs 0 on failure.
                                    if (int.TryParse(bits[0], out f.mVerts[i - 1]))
                                        f.mVerts[i - 1]--;
                                    if (int.TryParse(bits[1], out f.mUVs[i - 1]))
                                        f.mUVs[i - 1]--;
                                    if (bits.Length >= 3 && int.TryParse(bits[2], out f.mNorms[i - 1]))
                                        f.mNorms[i - 1]--;
                                }
                            }
                            faces.Add(f);
                        }
                    }
                }

                mVertices = verts.ToArray();
                mNormals = normals.ToArray();
                mTextureCoords = coords.ToArray();
                mFaces = faces.ToArray();

                if(surface != null)
                    mSprite = new GLSprite(surface);

                // Set before building the list so that Draw will use the model.
                mInitialised = true;

                BuildDisplayList();

                return true;
            }

            return false;
        }

        /// <summary>
        /// Recompiles the display list when display lists are in use.
        /// </summary>
        public void OnVideoResize()
        {
            if (mUsingDisplayLists)
            {
                BuildDisplayList();
            }
        }

        Vector3f[] mVertices = null;
        Vector3f[] mNormals = null;
        PointF[] mTextureCoords = null;
        Face[] mFaces = null;

        long mTextureCRC = 0;

        /// <summary>
        /// When false, Draw issues the GL calls on every call instead of replaying a list.
        /// </summary>
        bool mUsingDisplayLists = true;

        /// <summary>
        /// GL display list name; -1 means none has been built yet.
        /// </summary>
        int mList = -1;

        bool mInitialised = false;

        /// <summary>
        /// Frees any previous list, then records DrawGL into a new one with GL_COMPILE, which
        /// stores the calls without drawing them. LoadObj must have filled the arrays first,
        /// because DrawGL reads them.
        /// </summary>
        public void BuildDisplayList()
        {

            
            if (mList != -1)
            {
                // destroy old list
                Gl.glDeleteLists(mList, 1);
            }

            mList = Gl.glGenLists(1);

            Gl.glNewList(mList, Gl.GL_COMPILE);
            DrawGL();
            Gl.glEndList();
        }

        static Vector3f[] verts = new Vector3f[4];
        static PointF[] texcoords = new PointF[4];
        static ColorF[] colors = new ColorF[] {new ColorF(1,1,1,1), 
                                               new ColorF(1,1,1,1),
                                               new ColorF(1,1,1,1),
                                               new ColorF(1,1,1,1)};

        GLSprite mSprite = null;
        /// <summary>
        /// Does nothing until LoadObj has succeeded. The push/pop pair keeps the translation and
        /// the rotation (degrees about Z) from affecting later drawing.
        /// </summary>
        public void Draw(float rotation, Vector3f position)
        {
            if (mInitialised)
            {
                Gl.glPushMatrix();

                Gl.glTranslatef(position.X, position.Y, position.Z);
                Gl.glRotatef(rotation, 0, 0, 1);

                if (mUsingDisplayLists)
                {
                    if (mList == -1)
                        BuildDisplayList();

                    Gl.glCallList(mList);
                }
                else
                {
                    DrawGL();
                }
                
                Gl.glPopMatrix();
            }
        }

        private void DrawGL()
        {
            // Binds texture 0, which means untextured, when the file had no usemtl.
            int texture = mSprite != null ? mSprite.TextureId : 0;

            Gl.glBindTexture(Gl.GL_TEXTURE_2D, texture);

            // Nearest filtering samples single texels without blending when the texture is scaled.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MIN_FILTER, Gl.GL_NEAREST);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAG_FILTER, Gl.GL_NEAREST);
            
            Gl.glBegin(Gl.GL_TRIANGLES);
            
            int numFaces = mFaces.Length;
            
            for(int i=0;i<numFaces;i++)
            {
                Face f = mFaces[i];
                
                for(int v=0;v<3;v++) // 3 verts per face (tri only)
                {
                    Gl.glColor4f(1f, 1f, 1f, 1f);
                    
                    float U = mTextureCoords[f.mUVs[v]].X;
                    float V = mTextureCoords[f.mUVs[v]].Y;
                    
                    // V is inverted, e.g. 0.25 becomes 0.75.
                    Gl.glTexCoord2f(U, 1 - V);
                    
                    float X = mVertices[f.mVerts[v]].X;
                    float Y = mVertices[f.mVerts[v]].Y;
                    float Z = mVertices[f.mVerts[v]].Z;
                    
                    // Normals are sent only when the file had any; otherwise every vertex uses
                    // whatever normal GL currently holds.
                    if (mNormals.Length > 0)
                    {
                        float NX = mNormals[f.mNorms[v]].X;
                        float NY = mNormals[f.mNorms[v]].Y;
                        float NZ = mNormals[f.mNorms[v]].Z;

                        Gl.glNormal3f(NX, NY, NZ);
                    }

                    Gl.glVertex3f(X, Y, Z);
                }
            }
            
            Gl.glEnd();
        }
    }
}
