/*
 * Fades a captured full-screen render target out by lowering its alpha from 1 by 0.04 per update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MegaRunner {
    public class ScreenFade {
        public RenderTarget2D tex;
        public int count;
        public ScreenFade(GraphicsDevice device, int width, int height) {
            count = 100;
            tex = new RenderTarget2D(device, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
        }
        public void Update(GameTime gameTime) {
            count -= 4;
        }
        public void Draw(SpriteBatch spriteBatch) {
            // XNA clamps float colour components to 0–1, so the tint is white and only alpha
            // changes; count 100 gives alpha 1, and after 25 updates it reaches 0.
            spriteBatch.Draw(tex, Vector2.Zero, new Color(255.0f, 255.0f, 255.0f, count * 0.01f));
        }
    }
}
