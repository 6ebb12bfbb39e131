/*
 * Plays a flipbook animation by keeping one Model per frame and a fractional frame counter that
 * Update advances by speed each call. Each Draw overload rounds the counter to pick the frame,
 * then draws it with the same fixed lighting as the other models, varying only in scale and
 * whether a texture is applied. Frames must be added before any Draw, since an empty list makes
 * the index lookup throw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace MegaRunner
{
    public class FrameModel
    {
        /// <summary>
        /// Float so that a speed below 1 holds a frame across several updates; it is rounded only
        /// when a frame is picked.
        /// </summary>
        float currentFrame;
        public List<Model> frameList = new List<Model>();
        public float speed;

        public FrameModel(float speed)
        {
            this.speed = speed;
            currentFrame = 0f;
        }

        public void AddFrame(Model model)
        {
            frameList.Add(model);
        }

        /// <summary>
        /// No range check: a number outside the frame list makes the next Draw throw.
        /// </summary>
        public void SetFrame(int frmNum)
        {
            currentFrame = frmNum;
        }

        /// <summary>
        /// The counter wraps to 0 once it reaches Count - 1. With 4 frames and speed 0.5 it goes 0,
        /// 0.5, 1, 1.5, 2, 2.5, then wraps at 3; Math.Round rounds halves to even, so frames 0, 0,
        /// 1, 2, 2, 2 are shown. With a single frame it resets on every update and stays at frame
        /// 0.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            currentFrame += speed;
            if (currentFrame >= frameList.Count - 1)
            {
                currentFrame = 0f;
            }
        }

        public void Draw(Camera camera, Vector3 position, Matrix rotation)
        {
            Model frameMesh = frameList[(int)System.Math.Round(currentFrame)];
            Matrix[] transforms = new Matrix[frameMesh.Bones.Count];
            frameMesh.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh m in frameMesh.Meshes)
            {
                foreach (BasicEffect effect in m.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    // The scale here is a fixed 0.5, not a parameter.
                    effect.World = rotation * Matrix.CreateScale(0.5f) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
        public void Draw(Camera camera, Vector3 position, Vector3 scale, Matrix rotation)
        {
            Model frameMesh = frameList[(int)System.Math.Round(currentFrame)];
            Matrix[] transforms = new Matrix[frameMesh.Bones.Count];
            frameMesh.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh m in frameMesh.Meshes)
            {
                foreach (BasicEffect effect in m.Effects)
                {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    // Same as the first overload, but the caller supplies the scale.
                    effect.World = rotation * Matrix.CreateScale(scale) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
        /// <summary>
        /// Switches texturing on and binds skin on the shared effects; the overloads without a skin
        /// never turn texturing off, so it stays on for later draws of the same frame models.
        /// </summary>
        public void Draw(Camera camera, Vector3 position, Matrix rotation, Texture2D skin)
        {
            Model frameMesh = frameList[(int)System.Math.Round(currentFrame)];
            Matrix[] transforms = new Matrix[frameMesh.Bones.Count];
            frameMesh.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh m in frameMesh.Meshes)
            {
                foreach (BasicEffect effect in m.Effects)
                {
                    effect.TextureEnabled = true;
                    effect.Texture = skin;
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    effect.World = rotation * Matrix.CreateScale(0.5f) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
        public void Draw(Camera camera, Vector3 position, Matrix rotation, Texture2D skin, float scale_count)
        {
            Model frameMesh = frameList[(int)System.Math.Round(currentFrame)];
            Matrix[] transforms = new Matrix[frameMesh.Bones.Count];
            frameMesh.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh m in frameMesh.Meshes)
            {
                foreach (BasicEffect effect in m.Effects)
                {
                    effect.TextureEnabled = true;
                    effect.Texture = skin;
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    // scale_count is a percentage on X and Z while Y stays at 0.5; for example, 50
                    // gives 0.5 on all three axes and 100 doubles width and depth.
                    effect.World = rotation * Matrix.CreateScale(new Vector3(scale_count * 0.01f, 0.5f, scale_count * 0.01f)) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
    }
}
