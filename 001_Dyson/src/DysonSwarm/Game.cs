/*
 * Supplies several gameplay pieces: a centred end-of-game message window, a tree of named settings
 * values that round-trips through a versioned XML file, growing tree branches and leaves, and a
 * network of root nodes linked by A* paths. The settings tree nests VarDir nodes, and Save and
 * Load recurse through them so each node becomes one nested "dir" element. Tree branches grow in
 * stages; each finished stage spawns two child branches, hands the tip leaf to a child and makes
 * the branch longer, thicker and stiffer. The root network runs a state machine from Update, so a
 * node added with recalculation is linked toward the central node over many frames, after which
 * random paths are planned at most once per gap interval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using Jalromex.AI;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.UI;

namespace ProcGenGame
{
  /// <summary>
  /// Fixed-size, non-movable, always-on-top window that shows the win or lose text and closes the
  /// colony game when its OK button is released.
  /// </summary>
  internal class WinLoseMessageWindow : Window
  {
    Jalromex.UI.TextWidget mMessage;

    public WinLoseMessageWindow(bool win)
      : base(Game.UI, null, new Rectangle(0,0,300,230))
    {
      HasCloseButton = false;
      HasHideButton = false;
      Resizeable = false;
      Hidden = false;
      Moveable = false;
      AlwaysOnTop = true;


      // The text area takes the full pane size from an 8-pixel offset, and word wrap keeps the
      // long lines inside it.
      mMessage = new TextWidget(Manager, this, new Rectangle(8, 8, base.Pane.Width, base.Pane.Height));
      AddWidget(mMessage);
      mMessage.TextColour = new ColorF(1, 1, 1, 1);
      mMessage.WordWrap = true;
      mMessage.TextScale = 2.0f;

      if (win)
      {
        mMessage.AddString("Congratulations.".ToUpper());
        mMessage.AddString("");
        mMessage.AddString("Your kind has prevailed against all others. The belt is secured.".ToUpper());
      } else
      {
        mMessage.AddString("Your kind has been eradicated.".ToUpper());
        mMessage.AddString("");
        mMessage.AddString("It will be another that becomes dominant in this belt.".ToUpper());
      }

      int buttonHeight = 64;

      // ok button
      Button ok = new Button(Manager, base.Pane, new Rectangle(0, 0, 96, buttonHeight));
      ok.AnchorH = AnchorH.Right;
      ok.AnchorV = AnchorV.Bottom;
      ok.Text = "OK";
      ok.TextSize = 2f;
      // Releasing OK sends CloseActiveWindow with Data[0] set to 0; that value is the one
      // ReceiveMessage acts on.
      ok.OnReleasedMessage = new Message();
      ok.OnReleasedMessage.Type = MessageType.CloseActiveWindow;
      ok.OnReleasedMessage.Data[0] = 0;

      base.Pane.AddWidget(ok);



      // have to do this manually
      X = Game.Instance.ScreenWidth / 2 - Width / 2;
      Y = Game.Instance.ScreenHeight / 2 - Height / 2;
      Update();
    }

    /// <summary>
    /// Only a CloseActiveWindow message carrying 0 quits the colony game and removes this window;
    /// every message still goes on to the base handler.
    /// </summary>
    public override bool ReceiveMessage(Widget SourceWidget, Message message)
    {
      if (message.Type == MessageType.CloseActiveWindow)
      {
        if(message.Data[0] == 0)
        {
          Game.Instance.ColonyGame.Quit();
          Manager.RemoveWindow(this);
        }
      }

      return base.ReceiveMessage(SourceWidget, message);
    }
  }

  /// <summary>
  /// Node in a tree of named settings; each node may hold a value readable as text, int or float,
  /// plus any number of child nodes found by upper-cased name.
  /// </summary>
  class VarDir
  {
    public string LastLoadedFile
    {
      get{ return mLastLoadedFile;}
    }

    string mLastLoadedFile;


    public string Name
    {
      get { return mName; }
      set
      {
        mName = value;
        // The CRC is recomputed on every rename, so it always matches the current name.
        mCRC = Jalromex.Core.CRC.GetCrc32(mName);
      }
    }
    long mCRC;
    public long CRC
    {
      get {return mCRC;}
    }

    public VarValType Type
    {
      get { return mType; }
    }

    /// <summary>
    /// Stores the value in all three forms so Int, Float and String agree, and marks the node as an
    /// int.
    /// </summary>
    public void Set(int value)
    {
      mValue = value.ToString();
      mInt = value;
      mFloat = (float)value;


      mType = VarValType.Int;
    }

    public void Set(float value)
    {
      mValue = value.ToString();

      // The int form truncates, e.g. 2.7f gives Int 2 and Float 2.7.
      mInt = (int)value;
      mFloat = (float)value;

      mType = VarValType.Float;
    }

    /// <summary>
    /// Only the text form changes here; Int and Float keep whatever values they held before.
    /// </summary>
    public void Set(string value)
    {
      mValue = value;
      mType = VarValType.String;
    }

    /// <summary>
    /// Fills every form from text without changing Type, which Load sets beforehand; a form that
    /// fails to parse becomes 0, e.g. "12.5" gives Int 0 and Float 12.5, and "abc" gives 0 for
    /// both.
    /// </summary>
    public void AutoSet(string value)
    {
      mValue = value;

      int v = 0;
      try
      {
        v = int.Parse(value);
      }catch
      {}
      finally
      {
        mInt = v; 
      }

      float f=0;
      try
      {
        f = float.Parse(value);
      }
      catch
      { }
      finally
      {
        mFloat = f;
      }

      
    }

    public int Int
    {
      get { return mInt; }
    }

    public float Float
    {
      get { return mFloat; }
    }

    public string String
    {
      get { return mValue; }
    }

    string mName = "DysonSettings";

    List<VarDir> mDirs = new List<VarDir>();

    string mValue = "";

    int mInt;
    float mFloat;
    VarValType mType;
    VarDir mParent;



    public VarDir(VarDir parent)
    {
      mParent = parent;
    }

    public VarDir Parent
    {
      get { return mParent; }
    }

    public List<string> GetDirNames()
    {
      List<string> dirs = new List<string>();

      for (int i = 0; i < mDirs.Count; i++)
      {
        dirs.Add(mDirs[i].Name);
      }

      return dirs;
    }

    /// <summary>
    /// Writes this node as a "dir" element with its name, adds type and value attributes only when
    /// a type is set, then recurses so children nest inside it before it is attached to the parent.
    /// </summary>
    public void Save(System.Xml.XmlDocument xd, System.Xml.XmlElement parent)
    {
      System.Xml.XmlElement dirEle = xd.CreateElement("dir");

      System.Xml.XmlAttribute dir_name = xd.CreateAttribute("name");
      dir_name.Value = mName;
      dirEle.Attributes.Append(dir_name);

      if (mType != VarValType.None)
      {
        System.Xml.XmlAttribute dir_type = xd.CreateAttribute("type");

        switch (mType)
        {
          case VarValType.Int:
            dir_type.Value = "int";
            break;
          case VarValType.Float:
            dir_type.Value = "float";
            break;
          case VarValType.String:
            dir_type.Value = "string";
            break;
          case VarValType.None:
          default:
            break;
        }
        dirEle.Attributes.Append(dir_type);

        System.Xml.XmlAttribute dir_value = xd.CreateAttribute("value");
        dir_value.Value = mValue;
        dirEle.Attributes.Append(dir_value);
      }

      foreach (VarDir var in mDirs)
      {
        var.Save(xd, dirEle);
      }

      parent.AppendChild(dirEle);
    }

    /// <summary>
    /// Reads the name, and the type and value when a type attribute is present, then loads each
    /// child "dir" element into the child of the same name, creating it through GetDir when
    /// missing.
    /// </summary>
    public void Load(System.Xml.XmlElement node)
    {
      Name = node.GetAttribute("name");

      string type = node.GetAttribute("type");

      // A missing type attribute reads as empty, so such a node keeps its current type and value
      // and only acts as a container.
      if (type != "")
      {
        switch (type)
        {
          case "int":
            mType = VarValType.Int;
            break;
          case "float":
            mType = VarValType.Float;
            break;
          case "string":
            mType = VarValType.String;
            break;
          case "none":
          default:
            mType = VarValType.None;
            break;
        }

        AutoSet(node.GetAttribute("value"));
      }

      System.Xml.XmlNodeList subdirs = node.ChildNodes;

      foreach (System.Xml.XmlNode xn in subdirs)
      {
        if (xn is System.Xml.XmlElement)
        {
          System.Xml.XmlElement sd = (System.Xml.XmlElement)xn;

          if (sd.Name == "dir")
          {
            VarDir subdir = this.GetDir(sd.Attributes["name"].Value);

            subdir.Load(sd);

          }
        }
      }
    }

    /// <summary>
    /// A missing file returns without error and leaves the current values untouched.
    /// </summary>
    public void Load(string filename)
    {
      if (File.Exists(filename) == false)
      {
        return;
      }

      System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
      // With no resolver, external resources referenced by the document are not fetched while
      // loading.
      xd.XmlResolver = null;
      xd.Load(filename);

      // The tag search scans the whole document, so exactly one DysonSettings element must exist
      // anywhere in it.
      System.Xml.XmlNodeList nodes = xd.GetElementsByTagName("DysonSettings");

      try
      {
        // one root node, are we sure it's from us?
        if (nodes.Count != 1)
          throw (new Exception("Settings file is corrupt. Expected root node named \"DysonSettings\"."));

        foreach (System.Xml.XmlElement node in nodes)
        {
          if (node.Name != "DysonSettings")
            throw (new Exception("Settings file is corrupt. Expected root node named \"DysonSettings\"."));

          System.Xml.XmlAttribute attr = node.Attributes["version"];
          if (attr != null)
          {
            // is it the version we're expecting?
            if (attr.Value != "0.3")
              throw (new Exception("Settings file is obsolete. Expected version 0.3."));

            Load(node);
          }
          else
          {
            throw (new Exception("Settings file is corrupt. Expected root node to have a version attribute."));
          }

        }
      }
      catch
      {
        throw;
      }
      finally
      {
        // Runs even when loading throws, so LastLoadedFile names the last file attempted, not the
        // last one read successfully.
        mLastLoadedFile = filename;
      }
    }

    /// <summary>
    /// Writes a root DysonSettings element with version "0.3" and the child nodes under it; this
    /// node's own name and value are not written, which matches Load(string) passing the root
    /// element to Load.
    /// </summary>
    public void Save(string filename)
    {
      System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
      System.Xml.XmlAttribute xmlAttr = null;

      xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));

      System.Xml.XmlElement xmlRootNode = xd.CreateElement("DysonSettings");
      xmlAttr = xd.CreateAttribute("version");
      xmlAttr.Value = "0.3";
      xmlRootNode.Attributes.Append(xmlAttr);

      xd.AppendChild(xmlRootNode);

      foreach (VarDir dir in mDirs)
      {
        dir.Save(xd, xmlRootNode);
      }

      xd.Save(filename);
    }

    /// <summary>
    /// Same file layout as Save(string), but with just the given node and its subtree under the
    /// root.
    /// </summary>
    public void Save(VarDir dirToSave, string filename)
    {
      System.Xml.XmlDocument xd = new System.Xml.XmlDocument();
      System.Xml.XmlAttribute xmlAttr = null;

      xd.AppendChild(xd.CreateXmlDeclaration("1.0", "", ""));

      System.Xml.XmlElement xmlRootNode = xd.CreateElement("DysonSettings");
      xmlAttr = xd.CreateAttribute("version");
      xmlAttr.Value = "0.3";
      xmlRootNode.Attributes.Append(xmlAttr);

      xd.AppendChild(xmlRootNode);

      dirToSave.Save(xd, xmlRootNode);

      xd.Save(filename);
    }

    /// <summary>
    /// Lookup upper-cases the requested name, so "speed" and "SPEED" reach the same child; an
    /// unknown name creates, appends and returns a new child instead of returning null.
    /// </summary>
    public VarDir GetDir(string name)
    {
      name = name.ToUpper();

      foreach (VarDir dir in mDirs)
      {
        if (dir.Name == name)
        {
          return dir;
        }
      }

      VarDir newDir = new VarDir(this);
      newDir.Name = name;
      mDirs.Add(newDir);
      return newDir;
    }

    /// <summary>
    /// Same find-or-create rule as GetDir, returning a position; a new child is appended, so its
    /// index is the last one.
    /// </summary>
    public int GetDirIndex(string name)
    {
      name = name.ToUpper();

      for(int i = 0; i < mDirs.Count; i++)
      {
        if (mDirs[i].Name == name)
        {
          return i;
        }
      }

      VarDir newDir = new VarDir(this);
      newDir.Name = name;
      mDirs.Add(newDir);
      return mDirs.Count - 1;
    }

    public VarDir this[string name]
    {
      get { return GetDir(name); }
    }

    /// <summary>
    /// Unlike the string indexer, this one creates nothing, and an index outside 0..Count-1 throws
    /// from the list.
    /// </summary>
    public VarDir this[int index]
    {
      get { return mDirs[index]; }
    }

    public int Count
    {
      get { return mDirs.Count; }
    }
  }

  /// <summary>
  /// Leaf drawn as a seedling at the tip of a branch, sized and faded by how far it has grown.
  /// </summary>
  class TreeLeaf : TreeElement
  {
    public TreeLeaf(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
      : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
    {

      // Stiffness falls between 0.9 and 0.95, chosen randomly per leaf.
      SetHinge(0.9f + (float)(r.NextDouble() * 0.05f), 3.5f, 3f);
    }


    public override void Render(float scale)
    {
      float minScale = 0.17f;
      // Leaves are skipped entirely when zoomed out below 0.17, a higher cutoff than branches use.
      if (scale < minScale)
      {
        return;
      }

      // For example, 10 of a 20 target length gives 0.5, which is passed both as progress and as 1
      // - 0.5 to the draw call; the added pi turns the drawn angle half a turn.
      float growthProgress = CurrentLength / mTargetLength;

      Agent.DrawSeedling(mTree.Asteroid.Attribs, growthProgress, Start, mTree.Asteroid.Owner, 0, 1- growthProgress, 1, CurrentAngle + (float)Math.PI);

      base.Render(scale);
    }
  }

  /// <summary>
  /// Defensive branch whose first growth stage always takes 5.0, while the requested growth time
  /// applies from the next stage on.
  /// </summary>
  class TreeBaseStalkDefense : TreeBranchDefense
  {
    private float mStoredGrowthTime;

    public TreeBaseStalkDefense(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position)
      : base(tree, r, angleOffset, targetLength, targetThickness, 5.0f, position)
    {
      mStoredGrowthTime = growthTime;
    }

    public override void OnFinishedGrowing()
    {
      // Restores the requested growth time before the base class uses mGrowthTime to schedule
      // further growth.
      mGrowthTime = mStoredGrowthTime;
      
      base.OnFinishedGrowing();
    }
  }

  /// <summary>
  /// Branch that, each time a growth stage finishes, forks into two children until MaxAge is
  /// reached, and may carry a single leaf at its tip.
  /// </summary>
  class TreeBranch : TreeElement
  {
    TreeLeaf mLeaf;
    public TreeLeaf Leaf
    {
      get { return mLeaf; }
      set { mLeaf = value; }
    }

    public bool MakeLeaves = true;




    public TreeBranch(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position, bool makeLeaves)
      : base(tree, r, angleOffset, targetLength, targetThickness, growthTime, position)
    {
      MakeLeaves = makeLeaves;
      // Stiffness falls between 0.75 and 0.85 per branch.
      SetHinge(0.75f + (float)mRandom.NextDouble() * 0.1f, 0.5f, 4f);
    }

    public override void OnFinishedGrowing()
    {
      // Age counts finished stages; once it reaches MaxAge the branch stops forking and growing.
      if(Age >= MaxAge) return;
      Age++;

      // Forks only while fewer than two children exist, so one branch never gets more than one
      // pair.
      if (Children.Count < 2)
      {

        float spreadAngle = 0.4f;
        float addAngle = spreadAngle / 2;
        // With spread 0.4 the base angle is 0.2, so each child is tilted between 0.2 and 0.6 from
        // the parent, one on each side; dir randomly flips which side gets the negative angle.
        float angle = spreadAngle - addAngle;
        float dir = (mRandom.Next() % 2 == 0) ? -1 : 1;

        AddBranch(-(angle + (float)(mRandom.NextDouble() * spreadAngle)) * dir, mGrowthTime);
        AddBranch((angle + (float)(mRandom.NextDouble() * spreadAngle)) * dir, mGrowthTime);

      }

      // Each stage lengthens the target by 30%, e.g. 20 becomes 26 and then 33.8.
      mTargetLength = mTargetLength + (mTargetLength * 0.3f);
      mHinge.Stiffness += 2f;

      // Friction drops by 0.05 to 0.12 per stage but is held at 0.001 or above, so the joint
      // always keeps some damping.
      float newFriction = mHinge.JointFriction - (0.05f + (float)mRandom.NextDouble() * 0.07f);

      if (newFriction < 0.001f)
        newFriction = 0.001f;

      mHinge.JointFriction = newFriction;

      mTargetThickness += 1.5f;


      SetGrowthTime(mGrowthTime);
    }

    /// <summary>
    /// Child length is a whole number from 15 to 39, and it starts at the parent's current
    /// thickness from the parent's end point.
    /// </summary>
    protected void AddBranch(float branchAngle, float growthTime)
    {
      float targetLength = mRandom.Next(15, 40);

      TreeBranch newBranch = new TreeBranch(mTree, mRandom, branchAngle, targetLength, mCurrentThickness, growthTime, End, MakeLeaves);
      AddChild(newBranch);

      // Each generation gets one less MaxAge, never below 0, which limits how deep the tree can
      // fork.
      int maxAge = MaxAge - 1;
      if (maxAge < 0)
        maxAge = 0;

      newBranch.MaxAge = maxAge;

      if (MakeLeaves)
      {
        // An existing tip leaf moves to the first new child so it stays at the outer tip; the
        // second child, finding no leaf, gets a new one that grows in half the branch time.
        if (Leaf != null)
        {
          newBranch.Leaf = Leaf;
          Leaf = null;
        }
        else
        {
          newBranch.AddLeaf(0, growthTime / 2);
        }
      }
    }

    /// <summary>
    /// Leaves are only made when MakeLeaves is set; a new leaf replaces any leaf already held.
    /// </summary>
    public void AddLeaf(float angle, float growthTime)
    {
      if (MakeLeaves)
      {
        TreeLeaf putativeLeaf = new TreeLeaf(mTree, mRandom, angle, 20f, 20f, growthTime, End);
        putativeLeaf.Parent = this;
        Leaf = putativeLeaf;
      }
    }

    protected override void UpdateChildren(float time, float baseAngle, Vector3f basePosition)
    {
      // The leaf is not in Children, so it is updated here with the same angle and position the
      // children receive.
      if (Leaf != null)
      {
        Leaf.Update(time, baseAngle, basePosition);
      }

      base.UpdateChildren(time, baseAngle, basePosition);
    }

    public override void Render(float scale)
    {
      float minScale = 0.1f;
      float maxScale = 0.25f;
      if (scale < minScale)
      {
        return;
      }

      // Fades branches in between scales 0.1 and 0.25, e.g. scale 0.175 gives (0.175 - 0.1) / 0.15
      // = 0.5 alpha; at 0.25 and above alpha is 1.
      float colourMultiplier;

      if (scale < maxScale)
      {
        colourMultiplier = (scale - minScale) / (maxScale - minScale);
      }
      else
      {
        colourMultiplier = 1.0f;
      }

      float parentThickness = CurrentThickness;
      // The base of the drawn branch uses the parent's thickness so joints taper smoothly; a
      // branch with no parent uses its own.
      if (mParent != null)
      {
        parentThickness = mParent.CurrentThickness;
      }

      // Below scale 0.5 a plain half-thickness line is drawn; closer in, a tapered line runs from
      // double the parent thickness to double this branch's.
      if (scale < 0.5f)
      {

        Game.DrawLine(Start, End, new ColorF(0, 0, 0, colourMultiplier), new ColorF(0, 0, 0, colourMultiplier), CurrentThickness / 2.0f);

      }
      else
      {
        Game.DrawLineTest(Start, End, new ColorF(0, 0, 0, colourMultiplier), new ColorF(0, 0, 0, colourMultiplier), parentThickness * 2, CurrentThickness * 2);
      }

      if (Leaf != null)
      {
        Leaf.Render(scale);
      }

      base.Render(scale);
    }
  }

  /// <summary>
  /// Leafy base stalk whose first growth stage takes 5.0, after which the requested growth time
  /// applies.
  /// </summary>
  class TreeBaseStalk : TreeBranch
  {
    private float mStoredGrowthTime;

    public TreeBaseStalk(Tree tree, Random r, float angleOffset, float targetLength, float targetThickness, float growthTime, Vector3f position, bool leaves)
      : base(tree, r, angleOffset, targetLength, targetThickness, 5.0f, position, leaves)
    {
      mStoredGrowthTime = growthTime;

    }

    public override void OnFinishedGrowing()
    {
      mGrowthTime = mStoredGrowthTime;

      base.OnFinishedGrowing();
    }
  }

  /// <summary>
  /// Set of root nodes around a central node; nodes added with recalculation are linked toward the
  /// central node by A* paths over several updates, and idle time is filled with random path plans
  /// whose latest result is exposed as Path.
  /// </summary>
  class RootNetwork
  {
    public List<RootNode> SurfaceNodes
    {
      get { return mSurfaceNodes; }
    }

    public RootNode CentralNode
    {
      get { return mCentralNode; }
    }

    public List<RootNode> Path
    {
      get { return mLastPath; }
    }


    /// <summary>
    /// One solver serves both the linking pass and random path plans, which is why only one plan
    /// runs at a time.
    /// </summary>
    AstarSolver<RootNode> mSolver = new AstarSolver<RootNode>();
    RootPathSpec mPath;
    List<RootNode> mRootNodes = new List<RootNode>();
    List<RootNode> mSurfaceNodes = new List<RootNode>();
    RootNode mCentralNode;
    RootNode mCurrentNode;
    int mCurrentNodeIndex;
    List<RootNode> mLastPath;

    public float Radius;

    bool mNewNode;

    enum State { Idle, PathPlan, DispersingNodes}
    State mState;

    /// <summary>
    /// Counts down in Update; StartPathPlan refuses to start while it is above zero and resets it
    /// to 2 after each start.
    /// </summary>
    float mRouteGapTimer;

    public RootNetwork(Vector3f position, float radius)
    {
      Radius = radius;
      // The central node is added first, so it is always mRootNodes[0], the target of every
      // linking path.
      mCentralNode = AddNode(position, false, false);
    }

    /// <summary>
    /// Scatters nodes at random angles between 10% and 90% of Radius from the centre, e.g. radius
    /// 100 gives distances 10 to 90; nodes are added without recalculation and the state becomes
    /// DispersingNodes, in which Update takes no action.
    /// </summary>
    public void Populate(int numNodes, float nodeStrength)
    {
      float maxRadius = Radius * 0.9f;
      float minRadius = Radius * 0.1f;

      for(int i = 0; i < numNodes; i++)
      {
        Vector3f position = mCentralNode.Position;

        double angle = Game.GameRandom.NextDouble() * Math.PI * 2.0;
        float dist = minRadius + (float)Game.GameRandom.NextDouble() * (maxRadius - minRadius);

        position.X += (float)Math.Cos(angle) * dist;
        position.Y += (float)Math.Sin(angle) * dist;

        AddNode(position, false, false);
      }

      mState = State.DispersingNodes;
    }

    public RootNode AddNode(Vector3f position, bool surface)
    {
      return AddNode(position, surface, true);
    }

    public RootNode AddNode(Vector3f position, bool surface, bool recalc)
    {
      RootNode newNode = new RootNode(position);
      mRootNodes.Add(newNode);
      if (surface)
      {
        mSurfaceNodes.Add(newNode);
      }

      // Clearing the neighbours' NextNode links and resetting the walk index makes the next
      // PathPlan update relink nodes from the newest back to the centre.
      if (recalc)
      {
        newNode.ReassessNeighbours(mRootNodes);

        foreach (RootNode node in newNode.Neighbours)
        {
          node.NextNode = null;
        }

        mState = State.PathPlan;
        mCurrentNode = null;
        mCurrentNodeIndex = mRootNodes.Count - 1;

        mNewNode = true;
        mLastPath = null;

      }

      return newNode;
    }

    /// <summary>
    /// Returns the surface node closest in X and Y, comparing squared distances; with no surface
    /// nodes it returns null.
    /// </summary>
    public RootNode GetSurfaceNode(Vector3f v)
    {
      float minDist = 99999999f;
      RootNode bestNode = null;
      foreach (RootNode node in mSurfaceNodes)
      {
        Vector3f relative = node.Position - v;

        float dist = relative.X * relative.X + relative.Y * relative.Y;

        if (dist < minDist)
        {
          minDist = dist;
          bestNode = node;
        }

      }

      return bestNode;
    }

    /// <summary>
    /// When centresnap is set and v is within radius of the centre, the central node wins;
    /// otherwise the closest node within radius is returned, e.g. radius 10 with nodes 3 and 5 away
    /// returns the 3-away node, and none in range gives null.
    /// </summary>
    public RootNode GetNode(Vector3f v, float radius, bool centresnap)
    {
      Vector3f relative;

      if (centresnap)
      {
        relative = mCentralNode.Position - v;

        if (relative.Length < radius)
        {
          return mCentralNode;
        }
      }

      float radiusSqr = radius * radius;

      RootNode bestNode = null;

      float dist;

      foreach (RootNode node in mRootNodes)
      {
        relative = node.Position - v;

        dist = relative.X * relative.X + relative.Y * relative.Y;


        // Shrinking the limit to each accepted squared distance keeps the closest node found so
        // far.
        if (dist < radiusSqr)
        {
          radiusSqr = dist;
          bestNode = node;
        }
      }



      return bestNode;
    }

    /// <summary>
    /// Returns null while busy or during the gap after the previous plan; both ends snap to the
    /// nearest node within 1000.
    /// </summary>
    public RootPathSpec StartPathPlan(Vector3f v1, Vector3f v2)
    {
      if (mState != State.Idle || mRouteGapTimer > 0)
      {
        return null;
      }

      mLastPath = null;
      mPath = new RootPathSpec(GetNode(v1, 1000, false), GetNode(v2, 1000, false));
      mSolver.RequestPath(mPath);
      mState = State.PathPlan;
      mNewNode = false;

      mRouteGapTimer = 2;


      return mPath;
    }

    public void Update(float time)
    {
      mRouteGapTimer -= time;

      switch (mState)
      {
        case State.Idle:
          break;
        case State.PathPlan:
          {

            // Linking pass: each node without a NextNode, walking from the newest index down,
            // requests a path to the central node.
            if (mNewNode)
            {
              if (mCurrentNode == null)
              {
                mCurrentNodeIndex = mRootNodes.Count - 1;
                mCurrentNode = mRootNodes[mCurrentNodeIndex];

                mPath = new RootPathSpec(mCurrentNode, mRootNodes[0]);
                mSolver.RequestPath(mPath);
              }

              // Solver time for each step is scaled down by a million and added to the colony
              // game's AStarParseTime total.
              PrecisionTimer timer = new PrecisionTimer();
              timer.Start();
              // Processes at most 60 steps per update, so a long search is spread over several
              // frames.
              bool finished = mSolver.Process(60);

              timer.Stop();
              double dur = timer.Duration(1);
              double secs = dur / 1000000.0;
              Game.Instance.ColonyGame.AStarParseTime += secs;

              if (finished)
              {
                List<RootNode> path = mSolver.GetFinishedPath();

                if (path.Count > 1)
                {
                  // Only empty links are filled, so links set by earlier paths are kept and nodes
                  // form a tree leading to the centre.
                  for (int i = 0, c = path.Count; i < c - 1; i++)
                  {
                    if (path[i].NextNode == null)
                    {
                      path[i].NextNode = path[i + 1];
                    }
                  }
                }

                // Skips nodes already linked or with no neighbours; the loop stops at the first
                // node that still needs a path.
                while (mCurrentNodeIndex > 0)
                {
                  mCurrentNodeIndex--;

                  mCurrentNode = mRootNodes[mCurrentNodeIndex];
                  if (mCurrentNode.NextNode == null && mCurrentNode.Neighbours.Count > 0)
                  {
                    mPath = new RootPathSpec(mCurrentNode, mRootNodes[0]);
                    mSolver.RequestPath(mPath);
                    break;
                  }
                }


                // Reaching index 0 ends the pass: the network goes idle and immediately plans
                // between two random points within Radius of the centre.
                if (mCurrentNodeIndex == 0)
                {
                  mState = State.Idle;
                  mNewNode = false;
                  mCurrentNode = null;

                  Vector3f v1 = mCentralNode.Position;
                  double angle = Game.GameRandom.NextDouble() * Math.PI * 2.0;
                  float dist = (float)Game.GameRandom.NextDouble() * Radius;

                  v1.X += (float)Math.Cos(angle) * dist;
                  v1.Y += (float)Math.Sin(angle) * dist;

                  Vector3f v2 = mCentralNode.Position;
                  angle = Game.GameRandom.NextDouble() * Math.PI * 2.0;
                  dist = (float)Game.GameRandom.NextDouble() * Radius;

                  v2.X += (float)Math.Cos(angle) * dist;
                  v2.Y += (float)Math.Sin(angle) * dist;

                  StartPathPlan(v1, v2);

                }
              }
            }
            else
            {
              // Ordinary plans from StartPathPlan run 100 steps per update, and the finished path
              // becomes Path.
              bool finished = mSolver.Process(100);

              if (finished)
              {
                mLastPath = mSolver.GetFinishedPath();
                mState = State.Idle;
              }
            }
          }
          break;
        case State.DispersingNodes:
          break;
        default:
          break;
      }

    }

    /// <summary>
    /// Alpha fades in between zoom 0.16 and 0.3, e.g. zoom 0.23 gives (0.23 - 0.16) / 0.14 = 0.5;
    /// outside that range alpha is left unchanged.
    /// </summary>
    public void Render(ColorF col)
    {
      float zoomScale = Game.Instance.ColonyGame.Camera.Scale;
      float alphaMod = 1;

      float minScale = 0.16f;
      float maxScale = 0.3f;

      if (zoomScale > minScale && zoomScale < maxScale)
      {
        float diff = maxScale - minScale;
        float depth = zoomScale - minScale;
        float addAlpha = (depth / diff) * 1;

        alphaMod = addAlpha;
      }

      col.A *= alphaMod;

      // make sure no node is flagged rendered
      foreach (RootNode node in mRootNodes)
      {
        // Flags are all cleared first so each node's Render call below starts from an unrendered
        // state.
        node.Rendered = false;
      }

      // now render
      foreach (RootNode node in mRootNodes)
      {
        node.Render(col);
      }
    }

  }

}
