/*
 * Draws scenery meshes. Preset renders one model with fixed lighting, its own scale and a constant
 * offset. BackList keeps up to ten drifting Star objects and draws them as one instanced batch.
 * Update adds at most one star per call, moves each star, rebuilds the transform array and drops
 * stars whose life_time has gone negative. Update must run before Draw, because the transform
 * array is first created in Update.
 */
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace MegaRunner
{
	public class Preset
	{
		public string name;
		public Vector3 scale;
		public int number_in_meshlist;
		public Preset(string name, Vector3 scale, int number_in_meshlist)
		{
			this.name = name;
			this.scale = scale;
			this.number_in_meshlist = number_in_meshlist;
		}

		public void Draw(Camera camera, Model mesh)
		{
			Matrix[] meshTransforms = new Matrix[mesh.Bones.Count];
			mesh.CopyAbsoluteBoneTransformsTo(meshTransforms);

			foreach (ModelMesh meshPart in mesh.Meshes)
			{
				foreach (BasicEffect effect in meshPart.Effects)
				{

					effect.LightingEnabled = true;
					effect.AmbientLightColor = new Vector3(0.75f, 0.75f, 0.75f);
					effect.DirectionalLight0.Enabled = true;
					effect.DirectionalLight0.DiffuseColor = Vector3.One;
					effect.DirectionalLight0.Direction = Vector3.Normalize(new Vector3(1, -1, -1));
					effect.DirectionalLight0.SpecularColor = Vector3.One;
					effect.View = camera.view;
					effect.Projection = camera.projection;

					// Scale comes first, then the bone's absolute transform, then a fixed shift of
					// (-24, -13, 0) shared by every preset.
					effect.World = Matrix.CreateScale(scale) * meshTransforms[meshPart.ParentBone.Index]
					             * Matrix.CreateTranslation(new Vector3(-24.0f, -13.0f, 0.0f));
				}

				meshPart.Draw();
			}
		}

	}

	class BackList
	{
		List<Star> starList = new List<Star>();
		InstancedModel starMesh;
		Matrix[] starTransforms;
		System.Random rnd = new System.Random();
		int MaxStars = 10;

		public BackList(InstancedModel starMesh)
		{
			this.starMesh = starMesh;
		}

		public void Update(GameTime gameTime)
		{
			// Upper bounds of rnd.Next are exclusive, so x falls in -30..29, y in -16..15 and z in
			// -20..-5, and the fourth argument is only -1 or 0.
			if (starList.Count < MaxStars)
				starList.Add(new Star(new Vector3(rnd.Next(-30, 30), rnd.Next(-16, 16), rnd.Next(-20, -4)), Vector3.One, rnd.Next(0, 360), rnd.Next(-1, 1), rnd.Next(1200, 1600)));

			// Resize before the loop so each object has a transform slot, and after it to drop the
			// slots of those that ran out.
			System.Array.Resize<Matrix>(ref starTransforms, starList.Count);
			for (int i = 0; i < starList.Count; i++)
			{
				starList[i].Update(gameTime);
				// Each update moves the star 0.005 units along its angle in the XY plane; at angle
				// 90 that is (0, 0.005, 0).
				starList[i].position += new Vector3(0.005f * (float)System.Math.Cos(MathHelper.ToRadians(starList[i].angle)),
				                                    0.005f * (float)System.Math.Sin(MathHelper.ToRadians(starList[i].angle)),
				                                    0);
				starTransforms[i] = Matrix.CreateScale(starList[i].scale) * Matrix.CreateTranslation(starList[i].position);

				// Stepping i back after RemoveAt means the star shifted into slot i is processed
				// next and overwrites that slot's transform.
				if (starList[i].life_time < 0)
					starList.RemoveAt(i--);
			}
			System.Array.Resize<Matrix>(ref starTransforms, starList.Count);
		}

		public void Draw(Camera camera)
		{
			starMesh.DrawInstances(starTransforms, camera.view, camera.projection);
		}
	}
}
