/*
 * Draws one model once for each world matrix passed in, reusing the model's own BasicEffects.
 * Initialize caches the absolute bone transforms and must run before DrawInstances, which reads
 * them. For each mesh, DrawInstances sets lighting, view and projection once, then sets the world
 * matrix per instance and draws the mesh.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MegaRunner
{
    /// <summary>
    /// Draws one model at many world transforms in a single call: each instance goes through the
    /// model's own BasicEffect, lit the same way as Block.Draw.
    /// </summary>
    public class InstancedModel
    {
        Model model;
        /// <summary>
        /// Absolute bone transforms, indexed by bone index; null until Initialize fills them.
        /// </summary>
        Matrix[] boneTransforms;

        public InstancedModel(Model model)
        {
            this.model = model;
        }

        public void Initialize(GraphicsDevice graphicsDevice)
        {
            boneTransforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(boneTransforms);
        }

        public void DrawInstances(Matrix[] instanceTransforms, Matrix view, Matrix projection)
        {
            // An empty array returns before any effect is touched.
            if (instanceTransforms.Length == 0) return;

            foreach (ModelMesh m in model.Meshes)
            {
                // The foreach cast throws InvalidCastException if a mesh part carries an effect
                // other than BasicEffect.
                foreach (BasicEffect effect in m.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = view;
                    effect.Projection = projection;
                }
                for (int i = 0; i < instanceTransforms.Length; i++)
                {
                    foreach (BasicEffect effect in m.Effects)
                    {
                        // Bone first, then instance: this places the mesh within the model, then
                        // the model in the world.
                        effect.World = boneTransforms[m.ParentBone.Index] * instanceTransforms[i];
                    }
                    m.Draw();
                }
            }
        }
    }
}
