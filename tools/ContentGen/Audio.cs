using System;
using System.IO;
using System.Text;

namespace ContentGen
{
    /// <summary>
    /// Silent placeholder audio: SoundEffect XNBs in sounds/ and the XACT music files in Music/
    /// (MegaRunnerMusic.xgs, "Wave Bank.xwb", "Sound Bank.xsb"), laid out as MonoGame 3.8.3 reads them.
    /// </summary>
    static class Audio
    {
        const int Rate = 22050;                     // 16-bit mono PCM everywhere
        static readonly string[] Sounds = { "bum", "collect", "collect2", "dead", "dig", "falling", "flip",
            "footstep", "jump", "menu_move", "menu_select", "read", "teleport" };
        static readonly string[] Cues = { "menu", "world1", "world2", "world3" };
        static readonly string[] Categories = { "Global", "Default", "Music" };
        const int MusicCategory = 2;
        const string WaveBankName = "Wave Bank", SoundBankName = "Sound Bank";

        public static void Write(string contentDir)
        {
            string sounds = Path.Combine(contentDir, "sounds"), music = Path.Combine(contentDir, "Music");
            Directory.CreateDirectory(sounds);
            Directory.CreateDirectory(music);
            foreach (var name in Sounds)
                Save(Path.Combine(sounds, name + ".xnb"), SoundEffectXnb(Rate / 10));
            Save(Path.Combine(music, "MegaRunnerMusic.xgs"), GlobalSettings());
            Save(Path.Combine(music, "Wave Bank.xwb"), WaveBankFile(Rate));
            Save(Path.Combine(music, "Sound Bank.xsb"), SoundBankFile());
        }

        static void Save(string path, byte[] data)
        {
            File.WriteAllBytes(path, data);
            Console.WriteLine($"{path} ({data.Length} bytes)");
        }

        static byte[] Build(Action<BinaryWriter> body)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms)) body(w);
            return ms.ToArray();
        }

        static void Name64(BinaryWriter w, string s)
        {
            var b = new byte[64];
            Encoding.ASCII.GetBytes(s, 0, s.Length, b, 0);
            w.Write(b);
        }

        static void CString(BinaryWriter w, string s)
        {
            w.Write(Encoding.ASCII.GetBytes(s));
            w.Write((byte)0);
        }

        // XNB with SoundEffectReader: WAVEFORMATEX + silent 16-bit mono data + loop/duration.
        static byte[] SoundEffectXnb(int samples) => Build(w =>
        {
            w.Write(Encoding.ASCII.GetBytes("XNBd"));
            w.Write((byte)5); w.Write((byte)0);
            w.Write(0);                             // file size, patched below
            w.Write((byte)1); w.Write("Microsoft.Xna.Framework.Content.SoundEffectReader"); w.Write(0);
            w.Write((byte)0); w.Write((byte)1);     // no shared resources; primary object = reader 1
            w.Write(18);
            w.Write((ushort)1); w.Write((ushort)1); w.Write(Rate); w.Write(Rate * 2);
            w.Write((ushort)2); w.Write((ushort)16); w.Write((ushort)0);
            w.Write(samples * 2); w.Write(new byte[samples * 2]);
            w.Write(0); w.Write(samples);           // loop start, loop length
            w.Write(samples * 1000 / Rate);         // duration ms
            w.Flush();
            w.Seek(6, SeekOrigin.Begin); w.Write((int)w.BaseStream.Length);
        });

        // .xgs: categories Global, Default, Music (index 2); no variables, RPC curves or DSP presets.
        static byte[] GlobalSettings() => Build(w =>
        {
            const int header = 77;
            int names = header + 10 * Categories.Length, end = names;
            foreach (var c in Categories) end += c.Length + 1;
            w.Write(Encoding.ASCII.GetBytes("XGSF"));
            w.Write((ushort)46); w.Write((ushort)42); w.Write((ushort)0); w.Write(0L); w.Write((byte)1);
            w.Write((ushort)Categories.Length); w.Write((ushort)0);      // categories, variables
            w.Write((ushort)0); w.Write((ushort)0);                      // unknown
            w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)0);  // rpc curves, dsp presets, dsp params
            w.Write(header); w.Write(end);                               // categories, variables
            w.Write(-1); w.Write(-1); w.Write(-1); w.Write(-1);
            w.Write(names); w.Write(end);                                // category names, variable names
            w.Write(-1); w.Write(-1); w.Write(-1);                       // rpc, dsp presets, dsp params
            for (int i = 0; i < Categories.Length; i++)
            {
                w.Write((byte)0xFF); w.Write((ushort)0); w.Write((ushort)0); w.Write((byte)0);
                w.Write((ushort)(i == 0 ? 0xFFFF : 0));                  // parent category
                w.Write((byte)0xB4);                                     // 0 dB
                w.Write((byte)(i == MusicCategory ? 3 : 2));             // public (+ background music)
            }
            foreach (var c in Categories) CString(w, c);
        });

        // .xwb: in-memory bank "Wave Bank", one silent wave per cue (track i = cue i).
        static byte[] WaveBankFile(int samples) => Build(w =>
        {
            int n = Cues.Length, bytes = samples * 2, meta = 52 + 96, data = meta + 24 * n;
            w.Write(Encoding.ASCII.GetBytes("WBND"));
            w.Write(46); w.Write(44);
            w.Write(52); w.Write(96);                                    // bank data
            w.Write(meta); w.Write(24 * n);                              // entry metadata
            w.Write(0); w.Write(0); w.Write(0); w.Write(0);              // seek tables, entry names
            w.Write(data); w.Write(bytes * n);                           // wave data
            w.Write(0); w.Write(n); Name64(w, WaveBankName);             // flags 0 = in-memory
            w.Write(24); w.Write(0); w.Write(4); w.Write(0); w.Write(0L);// elem sizes, alignment, compact, time
            uint format = (1u << 31) | (2u << 23) | ((uint)Rate << 5) | (1u << 2); // 16-bit mono PCM
            for (int i = 0; i < n; i++)
            {
                w.Write(samples << 4); w.Write(format); w.Write(bytes * i); w.Write(bytes);
                w.Write(0); w.Write(0);
            }
            w.Write(new byte[bytes * n]);
        });

        // .xsb: cues menu/world1/world2/world3, each a complex sound in the Music category with one
        // clip whose PlayWave event loops (255 = forever) track i of wave bank "Wave Bank".
        static byte[] SoundBankFile() => Build(w =>
        {
            int n = Cues.Length, waveBanks = 74 + 64, sounds = waveBanks + 64, simple = sounds + 36 * n,
                names = simple + 5 * n, nameLen = 0;
            foreach (var c in Cues) nameLen += c.Length + 1;
            w.Write(Encoding.ASCII.GetBytes("SDBK"));
            w.Write((ushort)46); w.Write((ushort)43); w.Write((ushort)0); w.Write(0L); w.Write((byte)1);
            w.Write((ushort)n); w.Write((ushort)0); w.Write((ushort)0); w.Write((ushort)n); // simple, complex, ?, total
            w.Write((byte)1); w.Write((ushort)n); w.Write((ushort)nameLen); w.Write((ushort)0);
            w.Write(simple); w.Write(-1); w.Write(names); w.Write(-1); w.Write(-1); w.Write(-1);
            w.Write(waveBanks); w.Write(-1); w.Write(-1); w.Write(sounds);
            Name64(w, SoundBankName);
            Name64(w, WaveBankName);
            for (int i = 0; i < n; i++)
            {
                int at = sounds + 36 * i;
                w.Write((byte)1); w.Write((ushort)MusicCategory); w.Write((byte)0xB4); w.Write((short)0);
                w.Write((byte)0); w.Write((ushort)36); w.Write((byte)1);             // 1 clip
                w.Write((byte)0xB4); w.Write(at + 19); w.Write((ushort)0); w.Write((ushort)0);
                w.Write((byte)1); w.Write(1); w.Write((ushort)0);                    // 1 event: PlayWave @0 ms
                w.Write((byte)0xFF); w.Write((byte)0); w.Write((ushort)i); w.Write((byte)0);
                w.Write((byte)0xFF); w.Write((ushort)0); w.Write((ushort)0);         // loop forever, pan
            }
            for (int i = 0; i < n; i++) { w.Write((byte)4); w.Write(sounds + 36 * i); }
            foreach (var c in Cues) CString(w, c);
        });
    }
}
