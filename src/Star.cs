/*
 * Times a grow-then-shrink scale for one star from its remaining lifetime. The scale argument is
 * not stored, so scale always starts at zero.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MegaRunner {
    class Star {
        public Vector3 position;
        public Vector3 scale;
        public int angle;
        public int rotating_dir;
        public int life_time;
        public int init_life_time;
        public Star(Vector3 position, Vector3 scale, int angle, int rotating_dir, int life_time) {
            this.position = position;
            this.scale = Vector3.Zero;
            this.angle = angle;
            this.rotating_dir = rotating_dir;
            this.life_time = life_time;
            this.init_life_time = life_time;
        }
        /// <summary>
        /// With life_time 100: the first 20 updates add 0.05 to X and Y, reaching 1.0. The updates
        /// where life_time ends at 19 down to 0 take 0.05 off again each time, returning to 0. A
        /// lifetime under 40 makes the two phases overlap.
        /// </summary>
        public void Update(GameTime gameTime) {
            if ((init_life_time - life_time) < 20) {
                scale += new Vector3(0.05f, 0.05f, 0f);
            }
            life_time--;
            if (life_time < 20) {
                scale -= new Vector3(0.05f, 0.05f, 0f);
            }
        }
    }
}
