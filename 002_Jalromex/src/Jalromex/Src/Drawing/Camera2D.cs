using System.Drawing;

using Jalromex.Maths;

namespace Jalromex.Drawing
{
    /// <summary>
    /// A 2D camera: the world point it looks at is drawn at the centre of the screen, scaled by its zoom.
    /// </summary>
    public class Camera2D
    {
        private Vector2f mTarget = Vector2f.Zero;
        private float mZoom = 1.0f;

        public Vector2i WorldToScreen(Vector2i worldPos, Size screenSize)
        {
            return new Vector2i(
                (int)((worldPos.X - mTarget.X) * mZoom) + screenSize.Width / 2,
                (int)((worldPos.Y - mTarget.Y) * mZoom) + screenSize.Height / 2);
        }
    }
}
