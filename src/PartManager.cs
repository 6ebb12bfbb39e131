/*
 * Runs a pool of particles that are drawn as hardware instances. Meshes are registered first, one
 * per particle kind, in the order that kind numbers index. The Cubum overloads spawn bursts with
 * random values. Init or Update groups every live particle's world matrix into one array per kind,
 * and Draw hands each array to its mesh, so Init or Update must run at least once before Draw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MegaRunner {
    public class PartManager {
        List<InstancedModel> InstancedMeshList = new List<InstancedModel>();
        List<Part> partsList = new List<Part>();
        Random RND;
        /// <summary>
        /// One matrix array per registered mesh, at the same index, sized exactly to the number of
        /// live parts of that kind.
        /// </summary>
        List<Matrix[]> instanceTransforms = new List<Matrix[]>();

        public PartManager() {
            RND = new Random();
        }
        public void FreeAll() {
            partsList.Clear();
        }
        /// <summary>
        /// Initializes the mesh on the device before storing it; its list index becomes the kind
        /// number parts use to select it.
        /// </summary>
        public void AddPartMesh(InstancedModel mesh, GraphicsDevice graphicsDevice) {
            mesh.Initialize(graphicsDevice);
            InstancedMeshList.Add(mesh);
        }
        /// <summary>
        /// Random.Next excludes its upper bound, so the lifetime argument is 11 to 29, the size
        /// 0.21 to 0.29 and the speed 0.1 or 0.2.
        /// </summary>
        public void Cubum(Vector3 position, int partCount, int kind) {
            for (int a = 0; a < partCount; a++) {
                partsList.Add(new Part(position, RND.Next(0, 360), (10 + RND.Next(1, 20)), kind, 0.2f + 0.01f * RND.Next(1, 10), 0.1f * RND.Next(1, 3)));
            }
        }
        /// <summary>
        /// angle_start must not exceed angle_end, and speed_start not speed_end, or Random.Next
        /// throws; the speed is 0.1 times a value from speed_start to speed_end - 1.
        /// </summary>
        public void Cubum(Vector3 position, int partCount, int kind, int angle_start, int angle_end, int life_time, int speed_start, int speed_end) {
            for (int a = 0; a < partCount; a++) {
                partsList.Add(new Part(position, RND.Next(angle_start, angle_end), life_time + RND.Next(1, 20), kind, 0.25f + 0.01f * RND.Next(1, 5), 0.1f * RND.Next(speed_start, speed_end)));
            }
        }
        public void Cubum(Vector3 position, int partCount, int kind, int angle_start, int angle_end, int life_time, int speed_start, int speed_end, float size) {
            for (int a = 0; a < partCount; a++) {
                partsList.Add(new Part(position, RND.Next(angle_start, angle_end), life_time + RND.Next(1, 20), kind, size, 0.1f * RND.Next(speed_start, speed_end)));
            }
        }
        /// <summary>
        /// Two passes: count parts per kind to size the arrays, then fill them using a running
        /// counter for each kind. A part whose kind is at or beyond the mesh count throws at the
        /// indexing.
        /// </summary>
        public void Init() {
            int[] kinds = new int[InstancedMeshList.Count];
            foreach (Part p in partsList) {
                kinds[p.kind]++;
            }

            instanceTransforms.Clear();

            int c = 0;
            foreach (InstancedModel model in InstancedMeshList) {
                instanceTransforms.Add(new Matrix[kinds[c]]);
                c++;
            }

            int[] counters = new int[InstancedMeshList.Count];
            foreach (Part part in partsList) {
                instanceTransforms[part.kind][counters[part.kind]] = Matrix.CreateRotationY(MathHelper.ToRadians(part.angle)) * Matrix.CreateScale(part.scale) * Matrix.CreateTranslation(part.position);
                counters[part.kind]++;
            }
        }
        /// <summary>
        /// Removing at c and stepping c back keeps the loop from skipping the part that slides into
        /// the freed slot. A part is dropped only once its life_time goes below zero.
        /// </summary>
        public void Update(GameTime gameTime, Matrix rotation) {
            for (int c = 0; c < partsList.Count(); c++) {
                Part part = partsList[c];
                part.Update(gameTime);
                if (part.life_time < 0) {
                    partsList.RemoveAt(c);
                    c--;
                }
            }

            int[] kinds = new int[InstancedMeshList.Count];
            foreach (Part p in partsList) {
                kinds[p.kind]++;
            }

            instanceTransforms.Clear();

            int c2 = 0;
            foreach (InstancedModel model in InstancedMeshList) {
                instanceTransforms.Add(new Matrix[kinds[c2]]);
                c2++;
            }

            int[] counters = new int[InstancedMeshList.Count];
            foreach (Part part in partsList) {
                // The shared rotation is applied before each part's own Y turn, scale and
                // translation, unlike Init, which leaves it out.
                instanceTransforms[part.kind][counters[part.kind]] = rotation * Matrix.CreateRotationY(MathHelper.ToRadians(part.angle)) * Matrix.CreateScale(part.scale) * Matrix.CreateTranslation(part.position);
                counters[part.kind]++;
            }
        }
        public void Draw(Camera camera) {
            int c = 0;
            foreach (InstancedModel mesh in InstancedMeshList) {
                // Relies on instanceTransforms having one entry per mesh, which only Init or
                // Update builds.
                mesh.DrawInstances(instanceTransforms[c], camera.view, camera.projection);
                c++;
            }
        }
    }
}
