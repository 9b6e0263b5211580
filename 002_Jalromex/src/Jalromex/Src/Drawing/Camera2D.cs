using System.Drawing;

using Jalromex.Maths;
using Jalromex.Entities;

namespace Jalromex.Drawing
{
    /// <summary>
    /// A 2D camera: the world point it looks at is drawn at the centre of the screen, scaled by its zoom.
    /// </summary>
    public class Camera2D
    {
        private Vector2f mTarget = Vector2f.Zero;
        private Entity mTargetEntity = null;
        private float mZoom = 1.0f;

        /// <summary>
        /// The world point at the centre of the view
        /// </summary>
        public Vector2f Target
        {
            get { return mTarget; }
            set { mTarget = value; }
        }

        /// <summary>
        /// An entity the camera follows on Update, or null
        /// </summary>
        public Entity TargetEntity
        {
            get { return mTargetEntity; }
            set { mTargetEntity = value; }
        }

        /// <summary>
        /// Screen pixels per world unit
        /// </summary>
        public float Zoom
        {
            get { return mZoom; }
        }

        public void Update(float timeInterval)
        {
            if (mTargetEntity != null)
            {
                mTarget = mTargetEntity.Position;
            }
        }

        /// <summary>
        /// Doubles the zoom
        /// </summary>
        public void ZoomIn()
        {
            mZoom *= 2.0f;
        }

        /// <summary>
        /// Halves the zoom
        /// </summary>
        public void ZoomOut()
        {
            mZoom /= 2.0f;
        }

        public Vector2i WorldToScreen(Vector2i worldPos, Size screenSize)
        {
            return new Vector2i(
                (int)((worldPos.X - mTarget.X) * mZoom) + screenSize.Width / 2,
                (int)((worldPos.Y - mTarget.Y) * mZoom) + screenSize.Height / 2);
        }

        public Vector2i ScreenToWorld(Vector2i screenPos, Size screenSize)
        {
            return new Vector2i(
                (int)((screenPos.X - screenSize.Width / 2) / mZoom + mTarget.X),
                (int)((screenPos.Y - screenSize.Height / 2) / mZoom + mTarget.Y));
        }

        /// <summary>
        /// Where the world's origin is drawn in a view of this size (view pixels from its top left)
        /// </summary>
        public Vector2i GetWorldOrigin(Size viewSize)
        {
            return new Vector2i(
                (int)(-mTarget.X * mZoom) + viewSize.Width / 2,
                (int)(-mTarget.Y * mZoom) + viewSize.Height / 2);
        }

        /// <summary>
        /// The part of the world a view of this size shows
        /// </summary>
        public Rectangle GetScreenWindowInWorldCoords(Size viewSize)
        {
            Vector2i origin = GetWorldOrigin(viewSize);

            return new Rectangle((int)(-origin.X / mZoom), (int)(-origin.Y / mZoom),
                (int)(viewSize.Width / mZoom), (int)(viewSize.Height / mZoom));
        }
    }
}
