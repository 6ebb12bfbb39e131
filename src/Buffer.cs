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

					// Scale first, then the bone transform, then the fixed screen offset.
					effect.World = Matrix.CreateScale(scale) * meshTransforms[meshPart.ParentBone.Index]
					             * Matrix.CreateTranslation(new Vector3(-24.0f, -13.0f, 0.0f));
				}

				meshPart.Draw();
			}
		}

	}

	class BackList
	{
		List<Star> listList = new List<Star>();
		InstancedModel listMesh;
		Matrix[] listTransforms;
		System.Random rnd = new System.Random();
		int MaxLists = 10;

		public BackList(InstancedModel listMesh)
		{
			this.listMesh = listMesh;
		}

		public void Update(GameTime gameTime)
		{
			if (listList.Count < MaxLists)
				listList.Add(new Star(new Vector3(rnd.Next(-30, 30), rnd.Next(-16, 16), rnd.Next(-20, -4)), Vector3.One, rnd.Next(0, 360), rnd.Next(-1, 1), rnd.Next(1200, 1600)));

			// Resize before the loop so each object has a transform slot, and after it to drop the
			// slots of those that ran out.
			System.Array.Resize<Matrix>(ref listTransforms, listList.Count);
			for (int i = 0; i < listList.Count; i++)
			{
				listList[i].Update(gameTime);
				// Drift 0.005 units per update toward the angle in degrees; at 90 it moves
				// straight along +Y.
				listList[i].position += new Vector3(0.005f * (float)System.Math.Cos(MathHelper.ToRadians(listList[i].angle)),
				                                    0.005f * (float)System.Math.Sin(MathHelper.ToRadians(listList[i].angle)),
				                                    0);
				listTransforms[i] = Matrix.CreateScale(listList[i].scale) * Matrix.CreateTranslation(listList[i].position);

				if (listList[i].life_time < 0)
					listList.RemoveAt(i--);
			}
			System.Array.Resize<Matrix>(ref listTransforms, listList.Count);
		}

		public void Draw(Camera camera)
		{
			listMesh.DrawInstances(listTransforms, camera.view, camera.projection);
		}
	}
}
