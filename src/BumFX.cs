/*
 * Holds a fading effect's position and size; each Update raises alphaFrame by 0.02, so fifty
 * updates add 1.0.
 */
using Microsoft.Xna.Framework;

namespace MegaRunner
{
    public class BumFX
    {
        public Vector2 position;
        public double alphaFrame = 0;
        public float size;

        public BumFX(Vector2 position, float size)
        {
            this.position = position;
            this.size = size;
        }

        public void Update(GameTime gameTime)
        {
            alphaFrame += 0.02;
        }
    }
}
