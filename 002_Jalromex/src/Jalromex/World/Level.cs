using System.Xml;

using Jalromex.Entities;

namespace Jalromex.World
{
    /// <summary>
    /// A tile map: a stack of GridLayers, whose entities an EntityFactory makes.
    /// Saved as XML: &lt;level&gt;&lt;layers&gt; and a &lt;layer&gt; element per layer (see GridLayer.Save).
    /// </summary>
    public class Level
    {
        private EntityFactory mFactory;
        private LevelGrid mGrid;

        public Level(EntityFactory factory)
        {
            mFactory = factory;
            mGrid = new LevelGrid(this);
        }

        public LevelGrid Grid
        {
            get
            {
                return mGrid;
            }
        }

        /// <summary>
        /// Reads the layers, their tiles and entities. Their tilesets are loaded by LoadResources.
        /// </summary>
        public void Load(string filename)
        {
            XmlDocument xd = new XmlDocument();
            xd.Load(filename);

            mGrid = new LevelGrid(this);
            foreach (XmlElement layerNode in xd.DocumentElement.GetElementsByTagName("layer"))
            {
                GridLayer layer = new GridLayer(this);
                layer.Load(layerNode, this);
                mGrid.AddLayer(layer);
            }
        }

        /// <summary>
        /// Loads what needs video memory: the layers' tilesets
        /// </summary>
        public void LoadResources()
        {
            for (int i = 0; i < mGrid.NumLayers; i++)
            {
                mGrid.Layer(i).LoadResources();
            }
        }

        public void Save(string filename)
        {
            XmlDocument xd = new XmlDocument();
            XmlElement levelNode = xd.CreateElement("level");
            XmlElement layersNode = xd.CreateElement("layers");
            for (int i = 0; i < mGrid.NumLayers; i++)
            {
                mGrid.Layer(i).Save(xd, layersNode);
            }
            levelNode.AppendChild(layersNode);
            xd.AppendChild(levelNode);
            xd.Save(filename);
        }

        public Entity CreateEntity(int type, int x, int y, bool active, GridLayer layer)
        {
            return mFactory.CreateEntity(type, x, y, active, layer);
        }

        public Entity CreateEntitySetId(int type, int id, int x, int y, bool active, GridLayer layer)
        {
            return mFactory.CreateEntitySetId(type, id, x, y, active, layer);
        }
    }
}
