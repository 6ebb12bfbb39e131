using System;
using System.IO;

namespace ContentGen
{
    /// <summary>
    /// Writes the content that no tool on these machines builds (effects, models, sounds, music,
    /// levels) into src/Content. Usage: dotnet run --project tools/ContentGen [contentDir] [part...]
    /// with parts effects, models, audio, levels (all when none is named).
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : Path.Combine("src", "Content");
            bool all = args.Length < 2;
            bool Want(string part) => all || Array.IndexOf(args, part, 1) >= 0;
            if (Want("effects")) Effects.Write(dir);
            if (Want("models")) Models.Write(dir);
            if (Want("audio")) Audio.Write(dir);
            if (Want("levels")) Levels.Write(dir);
        }
    }
}
