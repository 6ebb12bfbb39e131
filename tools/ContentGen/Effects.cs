/*
 * Builds the game's effect .xnb files from GLSL source held in strings. For each file, Write
 * declares the float and texture parameters on a fresh MgfxEffect, then adds shaders, then adds
 * techniques that point at those shaders' indices, then calls Save. Save writes the MGFX body in
 * memory, hashes it and wraps it in an XNB header. The order matters: Shader bakes the current
 * register count into the uniform array it declares, so a Float added after a Shader call is
 * missing from that shader's uniforms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// Writes the game's effects (bloom post-process, fx\pause, fx\cabum, fx\colorfilter) as MonoGame
    /// MGFX effects (version 10, OpenGL profile) with hand-written GLSL, each wrapped in an effect .xnb.
    /// All are pixel-shader-only passes drawn through SpriteBatch: SpriteBatch's vertex shader stays
    /// bound, so the shaders read vTexCoord0 / vFrontColor and the sprite texture on ps_s0.
    /// </summary>
    static class Effects
    {
        /// <summary>
        /// Prepended to every shader. The precision lines apply only under GL_ES, and the varying
        /// names must stay as they are to match the outputs of the vertex shader that is bound.
        /// </summary>
        const string Head =
            "#ifdef GL_ES\nprecision mediump float;\nprecision mediump int;\n#endif\n" +
            "uniform sampler2D ps_s0;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n";

        /// <summary>
        /// Luminance weights used by every desaturation below: dot(rgb, weights) gives a grey
        /// level, and because they sum to 1.0, white stays white.
        /// </summary>
        const string Luma = "vec3(0.3, 0.59, 0.11)";

        public static void Write(string contentDir)
        {
            Directory.CreateDirectory(Path.Combine(contentDir, "fx"));

            MgfxEffect e = new MgfxEffect();
            e.Float("BloomThreshold");
            // BloomThreshold is register 0, read as ps_uniforms_vec4[0].x. With t = 0.25, a
            // channel of 0.75 becomes 0.5 / 0.75 ≈ 0.67. The max() keeps the divisor above zero
            // when t = 1.
            e.Technique("BloomExtract", e.Shader(
                "void main()\n{\n" +
                "    float t = ps_uniforms_vec4[0].x;\n" +
                "    vec4 c = texture2D(ps_s0, vTexCoord0.xy);\n" +
                "    gl_FragColor = clamp((c - t) / max(1.0 - t, 0.0001), 0.0, 1.0);\n}\n"));
            e.Save(Path.Combine(contentDir, "BloomExtract.xnb"));

            e = new MgfxEffect();
            // SampleOffsets is an array of 15 two-column elements and takes registers 0 to 14.
            // SampleWeights then takes registers 15 to 29, which is why the shader reads each
            // weight at [i + 15].
            e.Float("SampleOffsets", 2, 15);
            e.Float("SampleWeights", 1, 15);
            e.Technique("GaussianBlur", e.Shader(
                "void main()\n{\n" +
                "    vec4 c = vec4(0.0);\n" +
                "    for (int i = 0; i < 15; i++)\n" +
                "        c += texture2D(ps_s0, vTexCoord0.xy + ps_uniforms_vec4[i].xy) * ps_uniforms_vec4[i + 15].x;\n" +
                "    gl_FragColor = c;\n}\n"));
            e.Save(Path.Combine(contentDir, "GaussianBlur.xnb"));

            // Bloom on slot 0 (the sprite texture); the scene on slot 1 through BaseTexture, since
            // MonoGame's EffectPass.Apply overwrites GraphicsDevice.Textures[1] with that parameter.
            e = new MgfxEffect();
            // The four floats take registers 0 to 3 in this order. BaseTexture takes no register,
            // and as the second texture added it is sampled through ps_s1.
            e.Float("BloomIntensity");
            e.Float("BaseIntensity");
            e.Float("BloomSaturation");
            e.Float("BaseSaturation");
            e.Texture("BaseTexture");
            // Base is scaled down by the clamped bloom before the two are added, so bright areas
            // don't double up. A bloom of 0.4 leaves base × 0.6.
            e.Technique("BloomCombine", e.Shader(
                "uniform sampler2D ps_s1;\n" +
                "vec4 Saturation(vec4 c, float s)\n{\n" +
                "    return vec4(mix(vec3(dot(c.rgb, " + Luma + ")), c.rgb, s), c.a);\n}\n" +
                "void main()\n{\n" +
                "    vec4 bloom = Saturation(texture2D(ps_s0, vTexCoord0.xy), ps_uniforms_vec4[2].x) * ps_uniforms_vec4[0].x;\n" +
                "    vec4 base = Saturation(texture2D(ps_s1, vTexCoord0.xy), ps_uniforms_vec4[3].x) * ps_uniforms_vec4[1].x;\n" +
                "    base *= 1.0 - clamp(bloom, 0.0, 1.0);\n" +
                "    gl_FragColor = base + bloom;\n}\n"));
            e.Save(Path.Combine(contentDir, "BloomCombine.xnb"));

            // fx\pause: Timer (frame counter based) and BlurWidth drive five sprite techniques.
            e = new MgfxEffect();
            // Timer is register 0 and BlurWidth is register 1. All five shaders below declare
            // both, because they are created after these calls.
            e.Float("Timer");
            e.Float("BlurWidth");
            // The frame behind a menu: gently waving, desaturated and dimmed.
            e.Technique("PauseTechnique", e.Shader(
                "void main()\n{\n" +
                "    float t = ps_uniforms_vec4[0].x * 0.3;\n" +
                "    vec2 uv = vTexCoord0.xy;\n" +
                "    uv += vec2(sin(uv.y * 11.0 + t), cos(uv.x * 7.0 + t * 0.8)) * 0.003;\n" +
                "    vec4 c = texture2D(ps_s0, uv) * vFrontColor;\n" +
                "    c.rgb = mix(vec3(dot(c.rgb, " + Luma + ")), c.rgb, 0.35) * 0.6;\n" +
                "    gl_FragColor = c;\n}\n"));
            // The far background: a cheap five-tap soft blur.
            e.Technique("GBlurTechnique", e.Shader(
                "void main()\n{\n" +
                "    vec2 uv = vTexCoord0.xy;\n" +
                "    vec2 d = vec2(0.003, 0.005);\n" +
                "    vec2 e = vec2(0.003, -0.005);\n" +
                "    vec4 c = texture2D(ps_s0, uv) + texture2D(ps_s0, uv + d) + texture2D(ps_s0, uv - d)\n" +
                "        + texture2D(ps_s0, uv + e) + texture2D(ps_s0, uv - e);\n" +
                "    gl_FragColor = c * 0.2 * vFrontColor;\n}\n"));
            // The turning world: a radial motion blur about the screen centre, BlurWidth long.
            e.Technique("BlurTechnique", e.Shader(
                "void main()\n{\n" +
                "    float w = ps_uniforms_vec4[1].x;\n" +
                "    vec2 uv = vTexCoord0.xy - 0.5;\n" +
                "    vec4 c = vec4(0.0);\n" +
                "    for (int i = 0; i < 10; i++)\n" +
                "        c += texture2D(ps_s0, uv * (1.0 + w * float(i) / 9.0) + 0.5);\n" +
                "    gl_FragColor = c * 0.1 * vFrontColor;\n}\n"));
            // Shared by both static techniques. f turns Timer into an integer frame index, wrapped
            // to 0 to 1023. For example, Timer 0.5 gives 50.5 and then 50. Each 4-pixel row band
            // shifts sideways by up to ±0.003 of the texture width. Noise is mixed in at 30%, odd
            // rows stay at full brightness while even rows drop to 0.85, and a bright band scrolls
            // as f grows.
            const string staticColor =
                "float Noise(vec2 p)\n{\n" +
                "    vec3 q = fract(p.xyx * 0.1031);\n" +
                "    q += dot(q, q.yzx + 33.33);\n" +
                "    return fract((q.x + q.y) * q.z);\n}\n" +
                "vec4 StaticColor()\n{\n" +
                "    float f = floor(mod(ps_uniforms_vec4[0].x * 100.0 + 0.5, 1024.0));\n" +
                "    vec2 uv = vTexCoord0.xy;\n" +
                "    uv.x += (Noise(vec2(floor(gl_FragCoord.y / 4.0), f)) - 0.5) * 0.006;\n" +
                "    vec4 c = texture2D(ps_s0, uv) * vFrontColor;\n" +
                "    float n = Noise(floor(gl_FragCoord.xy / 2.0) + f * vec2(7.0, 13.0));\n" +
                "    float band = fract(uv.y * 0.8 - f * 0.006);\n" +
                "    c.rgb = mix(c.rgb, vec3(n), 0.3) * (0.85 + 0.15 * mod(floor(gl_FragCoord.y), 2.0));\n" +
                "    c.rgb += smoothstep(0.85, 1.0, band) * 0.12;\n" +
                "    return c;\n}\n";
            // The level preview: the picture under animated TV static, in colour or black and white.
            e.Technique("StaticTechnique", e.Shader(staticColor +
                "void main()\n{\n    gl_FragColor = StaticColor();\n}\n"));
            // Same static as above, followed by a greyscale conversion using the shared luma
            // weights.
            e.Technique("StaticBWTechnique", e.Shader(staticColor +
                "void main()\n{\n" +
                "    vec4 c = StaticColor();\n" +
                "    gl_FragColor = vec4(vec3(dot(c.rgb, " + Luma + ")), c.a);\n}\n"));
            // Every technique added since the last new MgfxEffect is stored in this one file, each
            // with a single pass that uses its own shader index.
            e.Save(Path.Combine(contentDir, "fx", "pause.xnb"));

            // fx\cabum: an explosion shock wave, a distorted copy of the screen along a ring of radius
            // width around (xcenter, ycenter), fading with mag; transparent away from the ring.
            e = new MgfxEffect();
            e.Float("width");
            e.Float("mag");
            e.Float("xcenter");
            e.Float("ycenter");
            // Registers 0 to 3 are width, mag, xcenter and ycenter, in that order. With w = 0.2
            // the ring's half-thickness is 0.015 + 0.05 = 0.065. So f is 1 at r = 0.2, reaches 0
            // at r ≤ 0.135 or r ≥ 0.265, and is smoothstepped in between. dir is zeroed at the
            // centre to avoid dividing by zero.
            e.Technique("Cabum", e.Shader(
                "void main()\n{\n" +
                "    float w = ps_uniforms_vec4[0].x;\n" +
                "    float mag = ps_uniforms_vec4[1].x;\n" +
                "    vec2 d = vTexCoord0.xy - vec2(ps_uniforms_vec4[2].x, ps_uniforms_vec4[3].x);\n" +
                "    float r = length(d);\n" +
                "    float f = clamp(1.0 - abs(r - w) / (0.015 + 0.25 * w), 0.0, 1.0);\n" +
                "    f = f * f * (3.0 - 2.0 * f);\n" +
                "    vec2 dir = r > 0.0001 ? d / r : vec2(0.0);\n" +
                "    vec4 c = texture2D(ps_s0, vTexCoord0.xy - dir * f * mag * 0.012);\n" +
                "    gl_FragColor = vec4(c.rgb * (1.0 + 0.2 * f * mag), f * clamp(mag, 0.0, 1.0));\n}\n"));
            e.Save(Path.Combine(contentDir, "fx", "cabum.xnb"));

            // fx\colorfilter: loaded but never drawn; passes the sprite through.
            e = new MgfxEffect();
            // No floats are declared, so registers stays 0. The shader then gets no uniform array,
            // and Save writes zero constant buffers.
            e.Technique("ColorFilter", e.Shader(
                "void main()\n{\n    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n}\n"));
            e.Save(Path.Combine(contentDir, "fx", "colorfilter.xnb"));
        }

        /// <summary>
        /// A pixel-shader-only MGFX effect. Float parameters take one register each (array elements one
        /// each) of the constant buffer "ps_uniforms_vec4"; texture parameters feed ps_s0, ps_s1, ...
        /// in the order added, with "Texture" always first on ps_s0. Each technique has one pass.
        /// Add the parameters before the shaders, which get the uniform declaration prepended.
        /// </summary>
        class MgfxEffect
        {
            /// <summary>
            /// Register -1 marks a texture. Columns and Elements are only used for floats.
            /// </summary>
            class Param
            {
                public string Name;
                public int Columns;
                public int Elements;
                public int Register = -1;
            }

            /// <summary>
            /// A parameter's index in this list is the one that the constant-buffer and sampler
            /// entries refer to. textures holds parameter indices in sampler-slot order, and
            /// registers is the next free vec4 register.
            /// </summary>
            readonly List<Param> parameters = new List<Param>();
            readonly List<int> textures = new List<int>();
            readonly List<string> shaders = new List<string>();
            readonly List<string> techniques = new List<string>();
            readonly List<int> techniqueShaders = new List<int>();
            int registers;

            /// <summary>
            /// Adding "Texture" here makes it parameter 0 and sampler slot 0 before any other
            /// parameter can be added.
            /// </summary>
            public MgfxEffect()
            {
                Texture("Texture");
            }

            /// <summary>
            /// elements 0 means a non-array value, which still takes one register. An array takes
            /// one register per element regardless of column count.
            /// </summary>
            public void Float(string name, int columns = 1, int elements = 0)
            {
                parameters.Add(new Param { Name = name, Columns = columns, Elements = elements, Register = registers });
                registers += Math.Max(1, elements);
            }

            public void Texture(string name)
            {
                textures.Add(parameters.Count);
                parameters.Add(new Param { Name = name });
            }

            /// <summary>
            /// The uniform array size is fixed when this is called. The returned index is what
            /// Technique expects.
            /// </summary>
            public int Shader(string main)
            {
                string uniforms = registers > 0 ? "uniform vec4 ps_uniforms_vec4[" + registers + "];\n" : "";
                shaders.Add(Head + uniforms + main);
                return shaders.Count - 1;
            }

            public void Technique(string name, int shader)
            {
                techniques.Add(name);
                techniqueShaders.Add(shader);
            }

            /// <summary>
            /// The body is built first because the XNB header needs both its length and its hash.
            /// </summary>
            public void Save(string path)
            {
                MemoryStream body = new MemoryStream();
                BinaryWriter w = new BinaryWriter(body);

                // constant buffers
                w.Write(registers > 0 ? 1 : 0);
                if (registers > 0)
                {
                    w.Write("ps_uniforms_vec4");
                    // Size in bytes, at 16 per vec4 register. This is followed by the number of
                    // float parameters, which is every non-texture parameter.
                    w.Write((short)(registers * 16));
                    w.Write(parameters.Count - textures.Count);
                    for (int i = 0; i < parameters.Count; i++)
                    {
                        if (parameters[i].Register < 0)
                            continue;
                        // Each float is written as its parameter index plus its byte offset. For
                        // example, SampleWeights at register 15 is at offset 240.
                        w.Write(i);
                        w.Write((ushort)(parameters[i].Register * 16));
                    }
                }

                // shaders: pixel shaders with every texture's sampler and the constant buffer
                w.Write(shaders.Count);
                foreach (string code in shaders)
                {
                    w.Write(false);
                    byte[] bytes = Encoding.ASCII.GetBytes(code);
                    w.Write(bytes.Length);
                    w.Write(bytes);
                    // Every shader gets a sampler entry for every texture, whether or not its GLSL
                    // uses it. Slot i is named ps_s{i} and bound to parameter textures[i].
                    w.Write((byte)textures.Count);
                    for (int slot = 0; slot < textures.Count; slot++)
                    {
                        w.Write((byte)0);
                        w.Write((byte)slot);
                        w.Write((byte)slot);
                        w.Write(false);
                        w.Write("ps_s" + slot);
                        w.Write((byte)textures[slot]);
                    }
                    // When registers are used, the shader references one constant buffer, at index
                    // 0.
                    if (registers > 0)
                    {
                        w.Write((byte)1);
                        w.Write((byte)0);
                    }
                    else
                    {
                        w.Write((byte)0);
                    }
                    w.Write((byte)0);
                }

                // Textures are written with class 3 and type 7. Floats are written with type 3, as
                // class 0 for one column or class 1 for several.
                w.Write(parameters.Count);
                foreach (Param p in parameters)
                {
                    if (p.Register < 0)
                        WriteParameter(w, 3, 7, p.Name, 0, 0);
                    else
                        WriteParameter(w, p.Columns > 1 ? 1 : 0, 3, p.Name, p.Columns, p.Elements);
                }

                // Each technique gets exactly one pass named "Pass1". The last int before the
                // three false flags is the pixel shader index returned by Shader.
                w.Write(techniques.Count);
                for (int i = 0; i < techniques.Count; i++)
                {
                    w.Write(techniques[i]);
                    w.Write(0);
                    w.Write(1);
                    w.Write("Pass1");
                    w.Write(0);
                    w.Write(-1);
                    w.Write(techniqueShaders[i]);
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                }
                w.Flush();

                byte[] mgfx = body.ToArray();
                MemoryStream file = new MemoryStream();
                BinaryWriter x = new BinaryWriter(file);
                x.Write(Encoding.ASCII.GetBytes("XNBd"));
                x.Write((byte)5);
                x.Write((byte)0);
                // 66 is the fixed header length: 10 bytes of magic, version and size, 1 byte of
                // reader count, 45 bytes for the reader name, and 4 bytes of reader version. Then
                // come 1 byte each for the shared-resource count and the object reader index, plus
                // this 4-byte length. Changing the reader string changes the 66.
                x.Write(66 + 10 + mgfx.Length + 4);
                x.Write((byte)1);
                x.Write("Microsoft.Xna.Framework.Content.EffectReader");
                x.Write(0);
                x.Write((byte)0);
                x.Write((byte)1);
                // The length of the effect blob that follows: 10 bytes of "MGFX", version and
                // hash, plus the body, plus the trailing 4-byte "MGFX".
                x.Write(10 + mgfx.Length + 4);
                x.Write(Encoding.ASCII.GetBytes("MGFX"));
                x.Write((byte)10);
                x.Write((byte)0);
                // Only the body is hashed, not the MGFX header or the trailing marker.
                x.Write(Hash(mgfx));
                x.Write(mgfx);
                x.Write(Encoding.ASCII.GetBytes("MGFX"));
                x.Flush();
                File.WriteAllBytes(path, file.ToArray());
            }

            // One parameter: a scalar/vector float (with an element list for arrays) or a texture.
            static void WriteParameter(BinaryWriter w, int cls, int type, string name, int columns, int elements)
            {
                // Rows are written as 1 for floats and 0 for textures. Array elements are written
                // recursively as unnamed entries of the same class and type, each with zero
                // elements.
                w.Write((byte)cls);
                w.Write((byte)type);
                w.Write(name);
                w.Write("");
                w.Write(0);
                w.Write((byte)(type == 3 ? 1 : 0));
                w.Write((byte)columns);
                w.Write(elements);
                for (int i = 0; i < elements; i++)
                    WriteParameter(w, cls, type, "", columns, 0);
                w.Write(0);
                // Default values are written only for non-array floats, as one zero per column. So
                // SampleOffsets carries 15 element entries with two zeros each, and nothing after
                // the array itself.
                if (type == 3 && elements == 0)
                {
                    for (int i = 0; i < columns; i++)
                        w.Write(0f);
                }
            }

            // MonoGame's effect key: FNV-1a over the body with a final avalanche.
            static int Hash(byte[] data)
            {
                // unchecked lets the multiplications and shifts wrap in 32 bits instead of
                // throwing when overflow checking is on.
                unchecked
                {
                    int h = (int)2166136261;
                    foreach (byte b in data)
                        h = (h ^ b) * 16777619;
                    h += h << 13;
                    h ^= h >> 7;
                    h += h << 3;
                    h ^= h >> 17;
                    h += h << 5;
                    return h;
                }
            }
        }
    }
}
