/*
 * Keeps a named tree of settings in which each node can hold one value and any number of child
 * nodes. A value is stored as text plus an int reading and a float reading. Children are looked up
 * by upper-cased name and created on a miss, so lookups by name never return null. Saving writes
 * the children of the node it is called on under a "DysonSettings" root tagged version 0.3.
 * Loading checks that root and version and rebuilds nodes through the same get-or-create lookup,
 * and file errors open a dialog in the game UI instead of throwing.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Windows.Forms;
using System.IO;
using Jalromex.Maths;
using Jalromex.Core;

namespace Dyson
{
    /// <summary>
    /// A directory in the user accessible variables.
    /// </summary>
    class VarDir
    {
        #region Variables and properties

        /// <summary>
        /// Default name, which matches the XML root tag written by Save and expected by Load.
        /// </summary>
        string mName = "DysonSettings";

        string mLastLoadedFile = "";

        public string LastLoadedFile { get { return mLastLoadedFile; } }

        /// <summary>
        /// The name of this directory.
        /// </summary>
        public string Name
        {
            get { return mName; }
            // Setting the name recomputes CRC. Until the first set, CRC stays 0 even though mName
            // has a default.
            set { mName = value; mCRC = Jalromex.Core.CRC.GetCrc32(mName); }
        }

        long mCRC = 0;
        public long CRC { get { return mCRC; } }

        List<VarDir> mDirs = new List<VarDir>();

        string mValue = "";
        int mInt;
        float mFloat;
        VarValType mType;
        VarDir mParent;

        public VarValType Type { get { return mType; } }
        #endregion

        #region Setters

        public void Set(int value)
        {
            // An int is stored as text and in both number fields, so Int, Float and String all
            // read the same value.
            mValue = value.ToString();
            mInt = value;
            mFloat = (float)value;
            mType = VarValType.Int;
        }

        public void Set(float value)
        {
            mValue = value.ToString();
            // The cast truncates toward zero: 2.7 gives Int 2 and −2.7 gives −2.
            mInt = (int)value;
            mFloat = value;
            mType = VarValType.Float;
        }

        public void Set(string value)
        {
            // Only the text and type change; Int and Float keep whatever was set before.
            mValue = value;
            mType = VarValType.String;
        }

        /// <summary>
        /// Parses the text separately as int and as float, using 0 for either that fails, and
        /// leaves Type as it was. For "2.5", Int becomes 0 because int.Parse rejects it, while
        /// Float becomes 2.5; for "7" both become 7.
        /// </summary>
        public void AutoSet(string value)
        {
            mValue = value;
            int i = 0;
            try
            {
                i = int.Parse(value);
            }
            catch { }
            finally
            {
                mInt = i;
            }
            float f = 0;
            try
            {
                f = float.Parse(value);
            }
            catch { }
            finally
            {
                mFloat = f;
            }
        }

        public int Int { get { return mInt; } }
        public float Float { get { return mFloat; } }
        public string String { get { return mValue; } }
        #endregion

        #region Construction

        /// <summary>
        /// Construct this directory.
        /// </summary>
        public VarDir(VarDir parent)
        {
            mParent = parent;
        }

        public List<string> GetDirNames()
        {
            List<string> l = new List<string>();
            for (int i = 0; i < mDirs.Count; i++)
            {
                l.Add(mDirs[i].Name);
            }

            return l;
        }
        #endregion

        #region Saving and loading

        /// <summary>
        /// Save out all of this directory, and all of its subdirectories.
        /// </summary>
        public void Save(XmlDocument xd, XmlElement parent)
        {
            XmlElement dirg = xd.CreateElement("dir");
            XmlAttribute na = xd.CreateAttribute("name");

            na.Value = mName;
            dirg.Attributes.Append(na);

            // Nodes without a type are written with only a name, and Load reads them back as plain
            // directories.
            if (mType != VarValType.None)
            {
                na = xd.CreateAttribute("type");
                switch (mType)
                {
                    case VarValType.Int:
                        na.Value = "int";
                        break;
                    case VarValType.Float:
                        na.Value = "float";
                        break;
                    case VarValType.String:
                        na.Value = "string";
                        break;
                }
                dirg.Attributes.Append(na);

                na = xd.CreateAttribute("value");
                na.Value = mValue;
                dirg.Attributes.Append(na);
            }

            foreach (VarDir v in mDirs)
            {
                v.Save(xd, dirg);
            }

            parent.AppendChild(dirg);
        }

        /// <summary>
        /// Reads this node's name, type and value, then loads each child "dir" element into the
        /// matching child, creating it if missing. An empty or absent type attribute leaves the
        /// type and value as they were. An unknown type becomes None, but its value is still
        /// parsed.
        /// </summary>
        public void Load(XmlElement node)
        {
            Name = node.GetAttribute("name");

            string type = node.GetAttribute("type");

            if (type != "")
            {
                switch (type)
                {
                    case "none":
                    default:
                        mType = VarValType.None;
                        break;
                    case "int":
                        mType = VarValType.Int;
                        break;
                    case "float":
                        mType = VarValType.Float;
                        break;
                    case "string":
                        mType = VarValType.String;
                        break;
                }

                // AutoSet keeps the type chosen above and fills Int and Float from the text.
                AutoSet(node.GetAttribute("value"));
            }

            XmlNodeList nl = node.ChildNodes;

            foreach (XmlNode n in nl)
            {
                if (n is XmlElement)
                {
                    XmlElement e = (XmlElement)n;
                    if (e.Name == "dir")
                    {
                        // Get or create...
                        VarDir d = GetDir(e.Attributes["name"].Value);
                        // The child's Load then sets its Name to the attribute text as written,
                        // replacing the upper-cased name GetDir gave it.
                        d.Load(e);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if the file does not exist. Any XML or format error, including a wrong
        /// root, a wrong version or a missing version attribute, ends in an error dialog.
        /// </summary>
        public void Load(string filename)
        {

            try
            {
                if (File.Exists(filename))
                {
                    XmlDocument xd = new XmlDocument();
                    // Clearing the resolver keeps XmlDocument from fetching external DTDs or
                    // entities during the load.
                    xd.XmlResolver = null;

                    xd.Load(filename);

                    XmlNodeList nl = xd.GetElementsByTagName("DysonSettings");

                    try
                    {
                        // Exactly one DysonSettings element must exist anywhere in the document;
                        // none or several counts as corrupt.
                        if (nl.Count != 1)
                        {
                            throw new Exception("Settings file is corrupt. Expected root node named \"DysonSettings\".");
                        }

                        foreach (XmlElement re in nl)
                        {
                            if (re.Name != "DysonSettings")
                            {
                                throw new Exception("Settings file is corrupt. Expected root node named \"DysonSettings\".");
                            }

                            XmlAttribute xa = re.Attributes["version"];

                            if (xa != null)
                            {
                                if (xa.Value != "0.3")
                                {
                                    throw new Exception("Settings file is obsolete. Expected version 0.3.");
                                }
                                Load(re);
                            }
                            else
                            {
                                throw new Exception("Settings file is corrupt. Expected root node to have a version attribute.");
                            }
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        // Recorded even when the checks above throw, as long as the file existed
                        // and parsed as XML.
                        mLastLoadedFile = filename;
                    }
                }
            }
            catch (Exception e)
            {
                Dialog error = new Dialog("Error loading the file " + filename + ".\nThe error reported was:\n" + e.Message);
                error.AlwaysOnTop = true;
                Game.UI.AddWindow(error);
            }
        }

        /// <summary>
        /// Writes only this node's children under the root, not this node's own name or value. A
        /// write failure opens a dialog.
        /// </summary>
        public void Save(string filename)
        {
            XmlDocument xd = new XmlDocument();

            XmlAttribute xa = null;

            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));

            XmlElement dser = xd.CreateElement("DysonSettings");

            xa = xd.CreateAttribute("version");
            xa.Value = "0.3";
            dser.Attributes.Append(xa);

            xd.AppendChild(dser);

            foreach (VarDir v in mDirs)
            {
                v.Save(xd, dser);
            }

            try
            {
                xd.Save(filename);
            }
            catch (Exception e)
            {
                Game.UI.AddWindow(new Dialog("Couldn't save the file " + filename + ".\nThe error reported was:\n" + e.Message));
            
            }
        }

        /// <summary>
        /// Save a specify dir in this directory structure.
        /// </summary>
        public void Save(VarDir dirToSave, string filename)
        {
            // dirToSave is written as the only child of the root, with its whole subtree.
            XmlDocument xd = new XmlDocument();

            XmlAttribute xa = null;

            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));

            XmlElement dser = xd.CreateElement("DysonSettings");

            xa = xd.CreateAttribute("version");
            xa.Value = "0.3";
            dser.Attributes.Append(xa);

            xd.AppendChild(dser);

            dirToSave.Save(xd, dser);

            try
            {
                xd.Save(filename);
            }
            catch (Exception e)
            {
                Game.UI.AddWindow(new Dialog("Couldn't save the file " + filename + ".\nThe error reported was:\n" + e.Message));

            }
        }
        #endregion

        #region Variable management

        /// <summary>
        /// The name is upper-cased and then compared exactly, so a stored name that is not
        /// upper-case is never matched. A miss creates, appends and returns a new child whose
        /// parent is this node.
        /// </summary>
        public VarDir GetDir(string name)
        {
            name = name.ToUpper();

            foreach (VarDir v in mDirs)
            {
                if (v.Name == name)
                {
                    return v;
                }
            }

            // No dir with that name exists... Create it
            VarDir d = new VarDir(this);
            d.Name = name;
            mDirs.Add(d);

            return d;
        }

        /// <summary>
        /// Same get-or-create lookup as GetDir, but it returns the position in the child list; a
        /// newly created child lands at Count − 1.
        /// </summary>
        public int GetDirIndex(string name)
        {
            name = name.ToUpper();

            for (int i = 0; i < mDirs.Count; i++)
            {
                if (mDirs[i].Name == name)
                {
                    return i;
                }
            }

            // No dir with that name exists... Create it
            VarDir d = new VarDir(this);
            d.Name = name;
            mDirs.Add(d);

            return mDirs.Count - 1;
        }

        /// <summary>
        /// The string indexer creates missing children. The int indexer throws for an index outside
        /// 0 to Count − 1.
        /// </summary>
        public VarDir this[string name] { get { return GetDir(name); } }

        public VarDir this[int index] { get { return mDirs[index]; } }

        public VarDir Parent { get { return mParent; } }

        public int Count { get { return mDirs.Count; } }
        #endregion
    }
}
