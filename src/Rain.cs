/*
 * Simulates slanted rain as a list of drop positions, refilled five at a time and advanced on
 * every Update, and renders them in one instanced draw. Update rebuilds rainTransforms to match
 * the list, so Draw shows the state left by the last Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MegaRunner
{
    class Rain
    {
        public int MaxRainDrops;
        private List<Vector3> rainDropsList = new List<Vector3>();
        private InstancedModel rainMesh;
        private Matrix[] rainTransforms;
        private Random rnd = new Random();

        public Rain(int MaxRainDrops, InstancedModel rainMesh)
        {
            this.MaxRainDrops = MaxRainDrops;
            this.rainMesh = rainMesh;
        }

        public void Update(GameTime gameTime)
        {
            
            // Five drops are added per frame while the count is below MaxRainDrops - 5, so the
            // list stays under MaxRainDrops. Spawns span X -25 to 34.9, Y 13 to 22.9 and Z -10 to
            // 9.9.
            if (rainDropsList.Count < this.MaxRainDrops - 5)
            {
                rainDropsList.Add(new Vector3(0.1f * rnd.Next(-250, 350), 18 +  0.1f * rnd.Next(-50, 50), 0.1f * rnd.Next(-100, 100)));
                rainDropsList.Add(new Vector3(0.1f * rnd.Next(-250, 350), 18 +  0.1f * rnd.Next(-50, 50), 0.1f * rnd.Next(-100, 100)));
                rainDropsList.Add(new Vector3(0.1f * rnd.Next(-250, 350), 18 +  0.1f * rnd.Next(-50, 50), 0.1f * rnd.Next(-100, 100)));
                rainDropsList.Add(new Vector3(0.1f * rnd.Next(-250, 350), 18 +  0.1f * rnd.Next(-50, 50), 0.1f * rnd.Next(-100, 100)));
                rainDropsList.Add(new Vector3(0.1f * rnd.Next(-250, 350), 18 +  0.1f * rnd.Next(-50, 50), 0.1f * rnd.Next(-100, 100)));
            }
            for (int i = 0; i < rainDropsList.Count; i++)
            {
                if (rainDropsList[i].Y < -16)
                {
                    // The i-- step re-checks the element that shifts into slot i.
                    rainDropsList.RemoveAt(i--);
                }
            }
            // Resized after removals so there is one transform per drop.
            System.Array.Resize(ref rainTransforms, rainDropsList.Count);
            for (int i = 0; i < rainDropsList.Count; i++)
            {
                Vector3 pos = rainDropsList[i];
                // Each drop moves 0.5 per frame along 250 degrees, which is 20 degrees off
                // straight down and matches the -20 degree Z rotation. The transform uses the
                // position from before this move, and the length scale of 0.1 or 0.2 is re-rolled
                // every frame.
                rainDropsList[i] += new Vector3((float)(0.5f * Math.Cos(MathHelper.ToRadians(250))), (float)(0.5f * Math.Sin(MathHelper.ToRadians(250))), 0f);
                rainTransforms[i] = Matrix.CreateScale(0.01f, 0.1f * rnd.Next(1, 3), 0.01f) * Matrix.CreateRotationZ(MathHelper.ToRadians(-20)) * Matrix.CreateTranslation(pos);
            }
        }

        public void Draw(Camera camera)
        {
            rainMesh.DrawInstances(rainTransforms, camera.view, camera.projection);
        }
    }
}
