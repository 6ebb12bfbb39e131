/*
 * Moves a particle in the XY plane in the direction of angle (in degrees), slowing it and counting
 * down its life on each Update; for its last 20 updates its scale shrinks linearly toward zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace MegaRunner
{
    class Part
    {
        public int angle;
        public int kind;
        public Vector3 position;
        public int life_time;
        public float scale;
        public float base_scale;
        public float speed;

        public Part(Vector3 position, int angle, int life_time, int kind, float size, float speed)
        {
            this.angle = angle;
            this.position = position;
            this.life_time = life_time;
            this.scale = size;
            this.base_scale = size;
            this.kind = kind;
            this.speed = speed;
        }

        public void Update(GameTime gameTime)
        {
            position += speed * new Vector3((float)Math.Cos(MathHelper.ToRadians(angle)), (float)Math.Sin(MathHelper.ToRadians(angle)), 0.0f);
            // Loses 1% per update, so after 100 updates about 37% of the starting speed remains.
            speed *= 0.990f;
            life_time--;

            // Scale is base_scale * life_time / 20; for example, life_time 10 gives half size.
            if (life_time < 20)
                scale = base_scale * life_time * .05f;
        }
    }

}
