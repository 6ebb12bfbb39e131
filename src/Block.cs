/*
 * Holds the state of one level object: a model picked by index from a shared mesh list, its
 * current and starting position, a unit bounding box, a type tag, and flags and counters that
 * other code reads and writes directly through public fields. The constructors differ only in the
 * one extra value each stores. Every draw method sets up the model's effects with the camera's
 * view and projection, builds a world matrix from rotation, scale, bone transform and translation,
 * and then draws each mesh.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MegaRunner {
    public class Block {

        /// <summary>
        /// Only the constructor that takes a BlockType sets this; every other constructor leaves
        /// DefaultBlockType.
        /// </summary>
        public enum BlockType { SolidBlock, Lest, Rope, Shtik, PlatformBlock, LiftBlock, Sign, Enemy, SmallEnemy, SmallFireEnemy, SmallMegaEnemy, NPC, Skoba, Mine, Decor, DefaultBlockType }
        /// <summary>
        /// Copy of the position given at construction, so code can still find the starting point
        /// after position changes.
        /// </summary>
        public Vector3 origin;
        public Vector3 position;
        /// <summary>
        /// Only the text constructor sets this; the others leave it as the zero vector.
        /// </summary>
        public Vector3 draw_position;
        public Vector3 scale;
        public int kind;
        public int id;
        public int energy;
        /// <summary>
        /// Taken from MeshList[kind], so kind must be a valid index into that list or construction
        /// throws.
        /// </summary>
        public Model mesh;
        /// <summary>
        /// Always a ±1 cube around the local origin; nothing here moves or scales it with position
        /// or scale.
        /// </summary>
        public BoundingBox bbox;
        public float count;
        public float angle;
        public float moveangle;
        public float gravity;
        public BlockType blockType;
        public bool OnGround;
        public bool atack;
        public bool IsFixed;
        public bool HeroOn;
        public bool detonate;
        public bool dead;
        public int current_wp;
        public int hit_count;
        public int hide_count;
        public int detonate_count;
        public string text;
        public Matrix localRotation;
        public Vector2 velocity;

        /// <summary>
        /// Left null by every constructor, so any use must assign it first.
        /// </summary>
        public FrameModel frameMesh;

        /// <summary>
        /// Base form with no extra value: velocity and count stay zero and draw_position stays
        /// unset.
        /// </summary>
        public Block(Vector3 position, Vector3 scale, int kind, int id, List<Model> MeshList) {
            this.scale = scale;
            this.position = position;
            this.origin = position;
            this.kind = kind;
            this.mesh = MeshList[kind];
            this.id = id;
            bbox = new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
            blockType = BlockType.DefaultBlockType;
            current_wp = 0;
            // The four-letter string "Null", not a null reference, so a check for missing text
            // must compare against this literal.
            text = "Null";
        }

        public Block(Vector3 position, Vector3 scale, int kind, int id, List<Model> MeshList, Vector2 velocity) {
            this.scale = scale;
            this.position = position;
            this.origin = position;
            this.kind = kind;
            this.mesh = MeshList[kind];
            this.id = id;
            bbox = new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
            blockType = BlockType.DefaultBlockType;
            current_wp = 0;
            text = "Null";
            this.velocity = velocity;
        }

        public Block(Vector3 position, Vector3 scale, int kind, int id, List<Model> MeshList, BlockType type) {
            this.scale = scale;
            this.position = position;
            this.origin = position;
            this.kind = kind;
            this.mesh = MeshList[kind];
            this.id = id;
            bbox = new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
            blockType = type;
            current_wp = 0;
            text = "Null";
        }

        /// <summary>
        /// The int count is widened into the float field.
        /// </summary>
        public Block(Vector3 position, Vector3 scale, int kind, int id, List<Model> MeshList, int count) {
            this.scale = scale;
            this.position = position;
            this.origin = position;
            this.kind = kind;
            this.mesh = MeshList[kind];
            this.id = id;
            bbox = new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
            blockType = BlockType.DefaultBlockType;
            current_wp = 0;
            this.count = count;
            text = "Null";
        }

        /// <summary>
        /// Also seeds count from the x position, e.g. X = 3 gives count = 60, and copies position
        /// into draw_position.
        /// </summary>
        public Block(Vector3 position, Vector3 scale, int kind, int id, List<Model> MeshList, string text) {
            this.scale = scale;
            this.position = position;
            draw_position = position;
            this.origin = position;
            this.kind = kind;
            this.mesh = MeshList[kind];
            this.id = id;
            count = position.X * 20;
            bbox = new BoundingBox(new Vector3(-1, -1, -1), new Vector3(1, 1, 1));
            blockType = BlockType.DefaultBlockType;
            current_wp = 0;
            this.text = text;
        }

        /// <summary>
        /// Draws at the position argument rather than the field, so the model can be shown
        /// somewhere else without moving the block.
        /// </summary>
        public void Draw(Camera camera, Matrix rotation, Vector3 position) {
            Matrix[] transforms = new Matrix[mesh.Bones.Count];
            // Absolute bone transforms place each sub-mesh relative to the model root rather than
            // to its parent bone.
            mesh.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh m in mesh.Meshes) {
                // The foreach casts each effect to BasicEffect, so a model built with another
                // effect type throws here. The effects belong to the shared Model, so every block
                // using the same mesh overwrites them; the settings hold only until the next draw.
                foreach (BasicEffect effect in m.Effects) {
                    effect.LightingEnabled = true;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    // With XNA's row-vector matrices the leftmost factor acts first: the model
                    // turns about its own origin, is scaled, has its bone offset applied and is
                    // moved to position last.
                    effect.World = rotation * Matrix.CreateScale(scale) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
        /// <summary>
        /// Same as the positioned Draw but with lighting off, so BasicEffect ignores the ambient
        /// and directional light values set below. LightingEnabled stays false on the shared
        /// effects until a lit draw sets it back to true.
        /// </summary>
        public void DrawPhantomed(Camera camera, Matrix rotation, Vector3 position) {
            Matrix[] transforms = new Matrix[mesh.Bones.Count];
            mesh.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh m in mesh.Meshes) {
                foreach (BasicEffect effect in m.Effects) {
                    effect.LightingEnabled = false;
                    effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
                    effect.DirectionalLight0.Enabled = true;
                    effect.DirectionalLight0.DiffuseColor = Vector3.One;
                    effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
                    effect.DirectionalLight0.SpecularColor = Vector3.One;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    effect.World = rotation * Matrix.CreateScale(scale) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
        /// <summary>
        /// Uses the block's own position field for the translation.
        /// </summary>
        public void Draw(Camera camera, Matrix rotation) {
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
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    effect.World = rotation * Matrix.CreateScale(scale) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
        /// <summary>
        /// Needs the model's meshes to use AlphaTestEffect; any other effect type throws at the
        /// cast in the inner loop. Each effect gets a fixed Alpha of 0.4 and no lighting setup.
        /// </summary>
        public void DrawAlpha(Camera camera, Matrix rotation, float alpha) {
            Matrix[] transforms = new Matrix[mesh.Bones.Count];
            mesh.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh m in mesh.Meshes) {
                foreach (AlphaTestEffect effect in m.Effects) {
                    effect.Alpha = 0.4f;
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    effect.World = rotation * Matrix.CreateScale(scale) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }
        }
        /// <summary>
        /// The alpha argument is not used.
        /// </summary>
        public void Draw(Camera camera, Matrix rotation, float alpha) {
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
                    effect.View = camera.view;
                    effect.Projection = camera.projection;
                    effect.World = rotation * Matrix.CreateScale(scale) * transforms[m.ParentBone.Index] * Matrix.CreateTranslation(position);
                }
                m.Draw();
            }

        }
    }
}
