using System.Drawing;
using System.Xml;

using Jalromex.World;
using Jalromex.Maths;

namespace Jalromex.Entities
{
    /// <summary>
    /// Something placed in a GridLayer: a type (the EntityFactory's), an id, a position and whether it is active.
    /// The base entity stands still and occupies the one pixel at its position; Dynamic moves and collides.
    /// </summary>
    public class Entity
    {
        private int mType;
        private int mId;
        private bool mActive = true;
        private bool mOnScreen = false;
        protected Vector2f mPosition = new Vector2f(0.0f, 0.0f);

        /// <summary>
        /// Type and id are kept as given; Save writes both out again.
        /// </summary>
        public Entity(int type, int id, EntityInitialisation initData)
        {
            mType = type;
            mId = id;
        }

        #region Properties
        public int Type
        {
            get
            {
                return mType;
            }
        }

        public bool Active
        {
            get
            {
                return mActive;
            }
            set
            {
                mActive = value;
            }
        }

        /// <summary>
        /// Set by the layer's drawing: whether its box was on screen
        /// </summary>
        public bool OnScreen
        {
            get
            {
                return mOnScreen;
            }
            set
            {
                mOnScreen = value;
            }
        }

        public Vector2f Position
        {
            get
            {
                return mPosition;
            }
            set
            {
                mPosition = value;
            }
        }

        public int X
        {
            get
            {
                // The cast truncates toward zero, e.g. -0.5 gives 0. Intersects(Vector2f) floors
                // instead and gives -1.
                return (int)mPosition.X;
            }
        }

        public int Y
        {
            get
            {
                return (int)mPosition.Y;
            }
        }
        #endregion

        #region Intersection
        /// <summary>
        /// The area it takes up in the world
        /// </summary>
        public virtual Rectangle Box()
        {
            // The one-pixel box sits at the truncated position.
            return new Rectangle(X, Y, 1, 1);
        }

        public bool Intersects(int x, int y)
        {
            return Box().Contains(x, y);
        }

        public bool Intersects(Vector2f position)
        {
            // Floor puts a negative fractional point in the pixel to its left, e.g. -0.5 falls in
            // pixel -1.
            return Box().Contains((int)System.Math.Floor(position.X), (int)System.Math.Floor(position.Y));
        }

        /// <summary>
        /// Does the box reach into the rectangle? The rectangle's Right and Bottom are taken as its last
        /// pixels, as the layer's queries take them (GridLayer.WorldToTile) and Dynamic builds its test boxes.
        /// </summary>
        public bool Intersects(Rectangle rect)
        {
            Rectangle box = Box();
            // E.g. a box at (5, 5) size 1x1 meets a rect with Left 0 and Right 5, because Right
            // counts as an included pixel here.
            return box.Left <= rect.Right && rect.Left < box.Right && box.Top <= rect.Bottom && rect.Top < box.Bottom;
        }

        public bool Intersects(Entity entity)
        {
            // Rectangle.IntersectsWith treats Right and Bottom as exclusive on both boxes, so
            // boxes that only touch edges do not intersect.
            return Box().IntersectsWith(entity.Box());
        }
        #endregion

        #region Update and Draw
        public virtual void Update(float timeInterval)
        {
        }

        /// <summary>
        /// Moves it against the layer's solid tiles (the base entity does not move)
        /// </summary>
        public virtual void UpdateCollision(GridLayer layer, float timeInterval)
        {
        }

        /// <summary>
        /// Called for every entity on screen before any is drawn
        /// </summary>
        public virtual void PreDraw(int screenX, int screenY, float zoom, Color color)
        {
        }

        public virtual void Draw(int screenX, int screenY, float z, float zoom, Color color)
        {
        }

        /// <summary>
        /// Called when it is taken out of its layer
        /// </summary>
        public virtual void OnDeletion()
        {
        }
        #endregion

        /// <summary>
        /// Writes &lt;entity id x y on type/&gt; into the layer's element (GridLayer.Load reads it back through the factory)
        /// </summary>
        public virtual void Save(XmlDocument xd, XmlElement layerNode)
        {
            XmlElement entityNode = xd.CreateElement("entity");
            entityNode.SetAttribute("id", mId.ToString());
            // Position is saved truncated to whole pixels, so any fraction is lost on reload.
            entityNode.SetAttribute("x", X.ToString());
            entityNode.SetAttribute("y", Y.ToString());
            // bool.ToString writes "True" or "False".
            entityNode.SetAttribute("on", mActive.ToString());
            entityNode.SetAttribute("type", mType.ToString());
            layerNode.AppendChild(entityNode);
        }
    }
}
