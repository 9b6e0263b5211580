/*
 * Holds game settings as named categories of bounded int and float values and round-trips them
 * through settings.xml in the program's data directory. Settings maps category names to Category
 * objects, and each Category maps setting names to a SettingInt or a SettingFloat. The constructor
 * loads the file when it exists, and Save rebuilds the whole document from memory and overwrites
 * the file. Adding a name that already exists is ignored, so the first value added or loaded for a
 * name wins.
 */
namespace Dyson
{
    using System;
    using System.Collections.Generic;

    using Jalromex.Core;
    using System.Xml;
    using System.IO;

    /// <summary>
    /// Settings of both kinds share one dictionary, so an int and a float cannot share a name
    /// within one category.
    /// </summary>
    class Category
    {
        public Category(string name)
        {
            mName = name;
        }

        public void AddSettingInt(int val, int minval, int maxval, string name)
        {
            // Duplicates are ignored rather than replaced; to change an existing setting, set its
            // Value instead.
            if (!mSettings.ContainsKey(name))
            {
                mSettings.Add(name, new SettingInt(val, minval, maxval, name));
            }
        }

        public void AddSettingFloat(float val, float minval, float maxval, string name)
        {
            if (!mSettings.ContainsKey(name))
            {
                mSettings.Add(name, new SettingFloat(val, minval, maxval, name));
            }
        }

        public SettingFloat GetFloat(string name)
        {
            // Returns null when the name is missing and also when it holds an int, because the
            // failed cast is caught.
            if (!mSettings.ContainsKey(name)) return null;

            SettingFloat s = null;

            try
            {
                s = (SettingFloat)mSettings[name];
            }
            catch
            {
                s = null;
            }

            return s;
        }

        public SettingInt GetInt(string name)
        {
            // Returns null for a missing name or for one that holds a float.
            if (!mSettings.ContainsKey(name)) return null;

            SettingInt s = null;

            try
            {
                s = (SettingInt)mSettings[name];
            }
            catch
            {
                s = null;
            }

            return s;
        }

        public void Save(XmlDocument xd, XmlElement parent)
        {
            // Writes a category element carrying the name, with one child per setting in
            // dictionary order.
            XmlElement elm = xd.CreateElement("category");
            XmlAttribute att = null;

            att = xd.CreateAttribute("name");
            att.Value = mName;
            elm.Attributes.Append(att);

            foreach (Setting s in mSettings.Values)
            {
                s.Save(xd, elm);
            }

            parent.AppendChild(elm);
        }

        public void Load(XmlElement parent)
        {
            // GetElementsByTagName matches descendants at any depth, so nested int or float
            // elements would also load into this category.
            XmlNodeList elmlist = parent.GetElementsByTagName("int");

            XmlElement elm = null;

            foreach (XmlElement e in elmlist)
            {
                elm = e;

                // A missing value, min, max or name attribute, or a number that cannot be parsed,
                // throws here and stops the load.
                AddSettingInt(Int32.Parse(elm.Attributes["value"].Value), Int32.Parse(elm.Attributes["min"].Value), Int32.Parse(elm.Attributes["max"].Value), elm.Attributes["name"].Value);
            }

            elmlist = parent.GetElementsByTagName("float");

            foreach (XmlElement e in elmlist)
            {
                elm = e;

                AddSettingFloat(float.Parse(elm.Attributes["value"].Value), float.Parse(elm.Attributes["min"].Value), float.Parse(elm.Attributes["max"].Value), elm.Attributes["name"].Value);
            }           
        }

        string mName;
        Dictionary<string, Setting> mSettings = new Dictionary<string, Setting>();
    }

    /// <summary>
    /// Base class for the typed settings; the base Save writes nothing, so only the subclasses
    /// appear in the file.
    /// </summary>
    class Setting
    {
        public Setting(string name)
        {
            mName = name;
        }

        public virtual void Save(XmlDocument xd, XmlElement parent)
        {
        }

        protected string mName;
    }

    class SettingInt : Setting
    {
        public SettingInt(int value, int minval, int maxval, string name) : base (name)
        {
            mMinValue = minval;
            mMaxValue = maxval;

            mCurrentValue = value;
        }

        public int Min { get { return mMinValue; } }
        public int Max { get { return mMaxValue; } }
        /// <summary>
        /// Min and Max are only stored and saved; this setter does not clamp to them.
        /// </summary>
        public int Value { get { return mCurrentValue; } set { mCurrentValue = value; } }

        /// <summary>
        /// Writes an int element with name, value, min and max attributes, the same ones
        /// Category.Load reads back.
        /// </summary>
        public override void Save(XmlDocument xd, XmlElement parent)
        {
            XmlElement elm = xd.CreateElement("int");
            XmlAttribute att = null;

            att = xd.CreateAttribute("name");
            att.Value = mName;
            elm.Attributes.Append(att);

            att = xd.CreateAttribute("value");
            att.Value = mCurrentValue.ToString();
            elm.Attributes.Append(att);

            att = xd.CreateAttribute("min");
            att.Value = mMinValue.ToString();
            elm.Attributes.Append(att);

            att = xd.CreateAttribute("max");
            att.Value = mMaxValue.ToString();
            elm.Attributes.Append(att);

            parent.AppendChild(elm);
        }

        private int mMinValue;
        private int mMaxValue;

        private int mCurrentValue;
    }

    class SettingFloat : Setting
    {
        public SettingFloat(float value, float minval, float maxval, string name) : base(name)
        {
            mMinValue = minval;
            mMaxValue = maxval;

            mCurrentValue = value;
        }

        public float Min { get { return mMinValue; } }
        public float Max { get { return mMaxValue; } }
        public float Value { get { return mCurrentValue; } set { mCurrentValue = value; } }

        /// <summary>
        /// Uses the same layout as SettingInt under a float element; values are written with
        /// ToString and read back with float.Parse.
        /// </summary>
        public override void Save(XmlDocument xd, XmlElement parent)
        {
            XmlElement elm = xd.CreateElement("float");
            XmlAttribute att = null;

            att = xd.CreateAttribute("name");
            att.Value = mName;
            elm.Attributes.Append(att);

            att = xd.CreateAttribute("value");
            att.Value = mCurrentValue.ToString();
            elm.Attributes.Append(att);

            att = xd.CreateAttribute("min");
            att.Value = mMinValue.ToString();
            elm.Attributes.Append(att);

            att = xd.CreateAttribute("max");
            att.Value = mMaxValue.ToString();
            elm.Attributes.Append(att);

            parent.AppendChild(elm);
        }

        private float mMinValue;
        private float mMaxValue;

        private float mCurrentValue;
    }

    class Settings
    {
        public Settings()
        {
            Load();
        }

        public SettingFloat GetFloat(string cat, string name)
        {
            if (!mCategories.ContainsKey(cat)) return null;

            return mCategories[cat].GetFloat(name);
        }

        public SettingInt GetInt(string cat, string name)
        {
            if (!mCategories.ContainsKey(cat)) return null;

            return mCategories[cat].GetInt(name);
        }

        /// <summary>
        /// The argument order differs from Category.AddSettingInt, because here min and max come
        /// before the value.
        /// </summary>
        public void AddSettingInt(string category, string settingname, int minvalue, int maxvalue, int value)
        {
            // The category is created on first use.
            if (!mCategories.ContainsKey(category))
            {
                mCategories.Add(category, new Category(category));
            }

            mCategories[category].AddSettingInt(value, minvalue, maxvalue, settingname);
        }

        public void AddSettingFloat(string category, string settingname, float minvalue, float maxvalue, float value)
        {
            if (!mCategories.ContainsKey(category))
            {
                mCategories.Add(category, new Category(category));
            }

            mCategories[category].AddSettingFloat(value, minvalue, maxvalue, settingname);
        }

        public void Load()
        {
            if (System.IO.File.Exists(Jalromex.Core.Program.DataPath + filename))
            {
                XmlDocument xd = new XmlDocument();
                // With no resolver set, Load fetches no external DTDs or entities.
                xd.XmlResolver = null;

                xd.Load(Jalromex.Core.Program.DataPath + filename);

                XmlNodeList nodelist = xd.GetElementsByTagName("category");

                foreach (XmlElement elm in nodelist)
                {
                    string catname = elm.Attributes["name"].Value;

                    Category c = new Category(catname);

                    // Dictionary.Add throws on a name already present, so a file with a repeated
                    // category name, or a call to Load after categories exist, fails here.
                    mCategories.Add(catname, c);

                    c.Load(elm);
                }
            }
            else
            {
                SetUpDefaults();
            }
        }

        private void SetUpDefaults()
        {
        }

        public void Save()
        {
            XmlDocument xd = new XmlDocument();
            XmlAttribute att = null;
            // Empty encoding and standalone values leave those attributes out of the declaration.
            xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));
            XmlElement elm = xd.CreateElement("DysonSettings");

            // The version is written, but Load reads only the category elements.
            att = xd.CreateAttribute("version");
            att.Value = "0.1";
            elm.Attributes.Append(att);

            xd.AppendChild(elm);

            foreach (Category c in mCategories.Values)
            {
                c.Save(xd, elm);
            }

            xd.Save(Jalromex.Core.Program.DataPath + filename);
        }

        /// <summary>
        /// The file name is relative to Program.DataPath and is shared by Load and Save.
        /// </summary>
        private static string filename = "settings.xml";
        private Dictionary<string, Category> mCategories = new Dictionary<string, Category>();
    }
}
