using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MegaRunner;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MegaRunner.Tests
{
    /// <summary>
    /// Runs the real Game1 as Program starts it, on a thread of its own (OpenGL wants every call on
    /// the thread that made its context), from the output folder that holds Content.
    /// </summary>
    static class GameHost
    {
        public static readonly GameTime Frame = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60f));

        // MonoGame takes the first thread that touches it for its UI thread, so every game of the
        // run goes through this one worker.
        static readonly BlockingCollection<Job> Work = StartWorker();

        sealed class Job
        {
            readonly Action action;
            readonly ManualResetEventSlim done = new ManualResetEventSlim();
            public Job(Action action) { this.action = action; }
            public void Execute() { action(); done.Set(); }
            public void Join() { done.Wait(); }
        }

        static BlockingCollection<Job> StartWorker()
        {
            BlockingCollection<Job> work = new BlockingCollection<Job>();
            Thread worker = new Thread(() => { foreach (Job job in work.GetConsumingEnumerable()) job.Execute(); });
            worker.IsBackground = true;
            worker.Start();
            return work;
        }

        public static void Run(Action<Game1> body, bool freshStart = true)
        {
            Exception error = null;
            // Games are not disposed: SDL's window teardown hangs now and then under Xvfb, and
            // a disposed game shuts the sound system down for the rest of the process.
            Job job = new Job(() =>
            {
                try
                {
                    Directory.SetCurrentDirectory(AppContext.BaseDirectory);
                    if (freshStart) DeleteSaves();
                    Game1 game = new Game1();
                    game.RunOneFrame();
                    body(game);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            Work.Add(job);
            job.Join();
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void DeleteSaves()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetMachineStoreForAssembly();
            foreach (string name in new[] { "settings.ini", "save.sav" })
                if (store.FileExists(name)) store.DeleteFile(name);
        }

        public static T Get<T>(this object o, string name)
        {
            return (T)Field(o, name).GetValue(o);
        }

        public static void Set(this object o, string name, object value)
        {
            Field(o, name).SetValue(o, value);
        }

        static FieldInfo Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f;
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>Runs one update with these key states before (pre) and now.</summary>
        public static void Step(this Game1 game, KeyboardState pre, KeyboardState now)
        {
            game.Set("pre", pre);
            game.Set("now", now);
            if (game.intro) game.UpdateIntro(Frame);
            else game.UpdateNotIntro(Frame);
        }

        /// <summary>Runs one update with a fresh press of the keys.</summary>
        public static void Press(this Game1 game, params Keys[] keys)
        {
            game.Step(new KeyboardState(), new KeyboardState(keys));
        }

        /// <summary>Runs one update with the key just let go.</summary>
        public static void Release(this Game1 game, Keys key)
        {
            game.Step(new KeyboardState(key), new KeyboardState());
        }

        /// <summary>Runs updates with no key down, so menu cool-downs run out.</summary>
        public static void Idle(this Game1 game, int frames = 20)
        {
            for (int i = 0; i < frames; i++)
                game.Step(new KeyboardState(), new KeyboardState());
        }
    }
}
