/*
 * Provides a sun entity that draws itself as a white filled circle of its radius and does nothing
 * when updated.
 */
namespace Dyson
{
    using SdlDotNet.Core;
    using Jalromex.Core;
    using SdlDotNet.Graphics;
    using Jalromex.Drawing;
    using Tao.OpenGl;
    using System.Drawing;

    class Star : GameEntity
    {
        public Star(ColonyGame game, float radius)
            : base()
        {
            mRadius = radius;
        }

        public override void Update(float time)
        {
            
        }

        public override void Render(float scale)
        {
            TextureResource texres = Game.GetTextureResource(Game.TextureIndex.CircleFill);
            Surface diff = texres.Surface;

            // The whole circle texture is stretched into a square centred on the local origin. The
            // radius is truncated before doubling, so a radius of 10.6 gives a 20-pixel square at
            // (-10, -10).
            Batcher.Instance.Blit(texres.Handle,
                    new System.Drawing.Rectangle(0, 0, diff.Width, diff.Height),
                    new System.Drawing.Rectangle((int)(-mRadius), (int)(-mRadius), (int)mRadius * 2, (int)mRadius * 2),
                    Color.White, 1.0f, false, false, 0);
        }
    }
}
