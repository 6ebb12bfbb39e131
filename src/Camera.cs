/*
 * Keeps the view and projection matrices that every draw call in the game reads. Field of view is
 * fixed at 45 degrees, with near and far planes at 1 and 200, and the eye starts at (0, 0, 38)
 * looking at the given target. Callers move position or target and then call Update to rebuild
 * both matrices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MegaRunner {
    public class Camera {
        float aspectRatio;
        public Matrix view;
        public Matrix projection;
        public Vector3 position;
        public Vector3 target;
        int fov;

        public Camera(float aspectRatio, Vector3 target) {
            this.aspectRatio = aspectRatio;
            this.fov = 45;
            this.target = target;
            position = new Vector3(0f, 0f, 38f);
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fov), aspectRatio, 1f, 200f);
            view = Matrix.CreateLookAt(position, target, Vector3.Up);
        }
        /// <summary>
        /// Rebuilds both matrices from the current fields; gameTime is not read, so the result
        /// depends only on position, target and aspect ratio.
        /// </summary>
        public void Update(GameTime gameTime) {
            projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(fov), aspectRatio, 1f, 200f);
            view = Matrix.CreateLookAt(position, target, Vector3.Up);
        }
        /// <summary>
        /// Draws any model with the same fixed lighting as the block draws but no rotation: scale,
        /// then bone transform, then translation.
        /// </summary>
        public void DrawModel(Model mesh, Vector3 scale, Vector3 translation) {
            Matrix[] transforms = new Matrix[mesh.Bones.Count];
            mesh.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh m in mesh.Meshes) {
                foreach (BasicEffect effect in m.Effects) {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = view;
                    effect.Projection = projection;
                    effect.World = Matrix.CreateScale(scale) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(translation);
                }
                m.Draw();
            }
        }
    }
}
