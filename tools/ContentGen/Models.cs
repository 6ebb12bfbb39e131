using System;
using System.IO;
using System.Numerics;

namespace ContentGen
{
    /// <summary>
    /// Placeholder models: every Content.Load&lt;Model&gt; path in Game1.LoadContent becomes a cube
    /// from -1 to 1, the ladders only -0.25 to 0.25 in depth (24 vertices Position+Normal+
    /// TextureCoordinate, 36 16-bit indices, one bone, one mesh, one part) with a BasicEffect in a
    /// flat colour picked from the name.
    /// models/alphabox gets an AlphaTestEffect (Block.DrawAlpha casts to it) that samples the 1x1
    /// white texture models/alphabox_white.xnb, since MonoGame resolves effect textures as .xnb only.
    /// </summary>
    static class Models
    {
        // MeshList 0-49 without the repeated "gold"; models/ adds alphabox, instancing/ adds star.
        static readonly string[] Meshes = {
            "block1", "block1_1", "block1_2", "lestnica", "gold", "kirka", "box", "rope", "block_bg",
            "shtik_up", "shtik_down", "shtik_left", "shtik_right", "block1_3", "block1_4", "rune",
            "lesnticafixed", "lift", "sign", "skull", "skull2", "shot", "block_gold", "dynamite",
            "block_solid", "skoba_left", "skoba_right", "mine", "skull3", "npc1", "npc2", "skelet",
            "block11", "block11_1", "block11_2", "block11_3", "block_gold1", "block21", "block21_1",
            "block21_2", "block21_3", "block_gold2", "decor1", "decor2", "decor3", "decor4", "decor5",
            "decor6", "decor7" };
        static readonly string[] Others = {
            "instancing/star", "instancing/parts/part1", "instancing/parts/part2", "instancing/parts/part3",
            "instancing/parts/part4", "instancing/parts/part5", "instancing/parts/block1",
            "npcanim/npc1_1", "npcanim/npc1_2", "npcanim/npc1_3",
            "enemyanim/skelet", "enemyanim/skelet1", "enemyanim/skelet2",
            "heroanim/hero1", "heroanim/hero2", "heroanim/hero3", "heroanim/hero_jump",
            "heroanim/hero_lest1", "heroanim/hero_lest2", "heroanim/hero_stand1", "heroanim/hero_stand2",
            "heroanim/hero_stand3", "heroanim/hero_rope1", "heroanim/hero_rope2", "heroanim/hero_rope3",
            "heroanim/hero_skoba1", "heroanim/hero_skoba2" };

        const string Rd = "Microsoft.Xna.Framework.Content.";

        public static void Write(string contentDir)
        {
            string root = Path.Combine(contentDir, "models");
            int n = 0;
            foreach (string m in Meshes)
            {
                Save(root, m, Cube(m, false)); Save(root, "instancing/" + m, Cube(m, false)); n += 2;
            }
            foreach (string m in Others) { Save(root, m, Cube(m, false)); n++; }
            Save(root, "alphabox", Cube("alphabox", true)); n++;
            Save(root, "alphabox_white", Xnb(new[] { "Texture2DReader" }, 0, w =>
            {
                w.Write(0); w.Write(1); w.Write(1); w.Write(1); w.Write(4); w.Write(-1); // Color 1x1, 1 level, white
            }));
            Console.WriteLine($"models: {n} cubes in {root}");
        }

        /// <summary>Diffuse colour by name, so a screenshot tells hero, gold, enemies and blocks apart.</summary>
        static Vector3 Colour(string path)
        {
            string s = Path.GetFileName(path);
            if (s.Contains("gold")) return new(1f, 0.8f, 0.1f);
            if (s.StartsWith("hero")) return new(0.75f, 0.85f, 1f); // tinted further by the heroskin texture
            if (s.StartsWith("skull") || s.StartsWith("skelet")) return new(0.9f, 0.15f, 0.1f);
            if (s == "shot" || s == "mine" || s == "dynamite") return new(0.9f, 0.45f, 0.1f);
            if (s.StartsWith("npc")) return new(0.2f, 0.8f, 0.3f);
            if (s.StartsWith("decor")) return new(0.3f, 0.65f, 0.2f);
            if (s.StartsWith("shtik")) return new(0.88f, 0.88f, 0.92f);
            if (s == "rope" || s.StartsWith("les") || s.StartsWith("skoba") || s == "sign") return new(0.8f, 0.65f, 0.4f);
            if (s == "star" || s.StartsWith("part")) return Vector3.One;
            if (s == "rune") return new(0.6f, 0.3f, 0.9f);
            if (s == "alphabox") return new(0.5f, 0.9f, 1f);
            if (s.StartsWith("block11")) return new(0.5f, 0.5f, 0.55f);
            if (s.StartsWith("block21")) return new(0.4f, 0.45f, 0.6f);
            if (s.StartsWith("block1")) return new(0.55f, 0.35f, 0.2f);
            if (s == "block_bg") return new(0.3f, 0.25f, 0.2f);
            if (s == "box") return new(0.7f, 0.45f, 0.2f);
            return new(0.6f, 0.6f, 0.65f); // block_solid, lift, kirka
        }

        static byte[] Cube(string path, bool alphaTest)
        {
            string[] readers = { "ModelReader", "StringReader", "VertexBufferReader", "VertexDeclarationReader",
                                 "IndexBufferReader", alphaTest ? "AlphaTestEffectReader" : "BasicEffectReader" };
            return Xnb(readers, 3, w =>
            {
                string name = Path.GetFileName(path);
                // Ladders are as thin in depth as the rope and sign are in a level, so the hero
                // climbing one stays in front of it.
                float depth = name.StartsWith("les") ? 0.25f : 1f;
                w.Write(1u);                                          // bones
                w.Write((byte)2); w.Write(name);                      // bone name (StringReader)
                foreach (float f in new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 }) w.Write(f);
                w.Write((byte)0); w.Write(0u);                        // no parent, no children
                w.Write(1);                                           // meshes
                w.Write((byte)2); w.Write(name); w.Write((byte)1);    // name, parent bone 0
                w.Write(0f); w.Write(0f); w.Write(0f); w.Write(MathF.Sqrt(3)); // bounding sphere
                w.Write((byte)0); w.Write(1);                         // tag, parts
                w.Write(0); w.Write(24); w.Write(0); w.Write(12);      // vertexOffset, numVertices, startIndex, primitives
                w.Write((byte)0); w.Write((byte)1); w.Write((byte)2); w.Write((byte)3); // tag, shared VB, IB, effect
                w.Write((byte)1); w.Write((byte)0);                   // root bone 0, tag
                // shared[0] vertex buffer: declaration (stride 32) then 24 vertices
                w.Write((byte)3); w.Write(32); w.Write(3);
                w.Write(0); w.Write(2); w.Write(0); w.Write(0);        // Vector3 Position
                w.Write(12); w.Write(2); w.Write(3); w.Write(0);      // Vector3 Normal
                w.Write(24); w.Write(1); w.Write(2); w.Write(0);      // Vector2 TextureCoordinate
                w.Write(24u);
                var idx = new MemoryStream(); var iw = new BinaryWriter(idx);
                for (int face = 0; face < 6; face++)
                {
                    var nrm = new Vector3[] { Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ }[face];
                    var v = nrm.Y != 0 ? new Vector3(0, 0, -nrm.Y) : Vector3.UnitY; // up as seen from outside
                    var u = Vector3.Cross(v, nrm);                                   // right as seen from outside
                    // top-left, top-right, bottom-right, bottom-left: clockwise seen from outside (XNA front face)
                    float[][] c = { new float[] { -1, 1, 0, 0 }, new float[] { 1, 1, 1, 0 }, new float[] { 1, -1, 1, 1 }, new float[] { -1, -1, 0, 1 } };
                    foreach (var k in c)
                    {
                        var p = nrm + k[0] * u + k[1] * v;
                        w.Write(p.X); w.Write(p.Y); w.Write(p.Z * depth); w.Write(nrm.X); w.Write(nrm.Y); w.Write(nrm.Z); w.Write(k[2]); w.Write(k[3]);
                    }
                    foreach (int i in new[] { 0, 1, 2, 0, 2, 3 }) iw.Write((ushort)(face * 4 + i));
                }
                // shared[1] index buffer
                w.Write((byte)5); w.Write(true); w.Write((int)idx.Length); w.Write(idx.ToArray());
                // shared[2] effect
                Vector3 col = Colour(path);
                w.Write((byte)6);
                if (alphaTest)
                {
                    w.Write("alphabox_white"); w.Write(6); w.Write(0u); // texture, CompareFunction.Greater, reference 0
                    w.Write(col.X); w.Write(col.Y); w.Write(col.Z); w.Write(1f); w.Write(false);
                }
                else
                {
                    w.Write("");                                      // no texture
                    foreach (var vec in new[] { col, Vector3.Zero, new Vector3(0.1f) })   // diffuse, emissive, specular
                    { w.Write(vec.X); w.Write(vec.Y); w.Write(vec.Z); }
                    w.Write(16f); w.Write(1f); w.Write(false);         // specular power, alpha, vertex colours
                }
            });
        }

        /// <summary>Uncompressed DesktopGL XNB: header, reader list, shared count, then the body.</summary>
        static byte[] Xnb(string[] readers, int shared, Action<BinaryWriter> body)
        {
            var ms = new MemoryStream(); var w = new BinaryWriter(ms);
            w.Write("XNBd"u8.ToArray()); w.Write((byte)5); w.Write((byte)0); w.Write(0);
            w.Write7BitEncodedInt(readers.Length);
            foreach (string r in readers) { w.Write(Rd + r); w.Write(0); }
            w.Write7BitEncodedInt(shared);
            w.Write((byte)1);                                         // primary object: reader 1
            body(w);
            w.Seek(6, SeekOrigin.Begin); w.Write((int)ms.Length);
            return ms.ToArray();
        }

        static void Save(string root, string path, byte[] data)
        {
            string file = Path.Combine(root, path + ".xnb");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, data);
        }
    }
}
