/*
 * Tests that start the real game through GameHost.Run and check what it loaded and how its parts
 * behave. The tests read Game1's private fields by name through GameHost.Get. They check the
 * effects' techniques and parameters, read the bloom's output back from the back buffer, and
 * render a level off-screen to compare with the camera's projection. They also cover music cues
 * and their category volume, every shipped level, the licence size check and the defaults on a
 * first start. Each test runs on GameHost's single game thread with saves deleted beforehand.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace MegaRunner.Tests
{
    /// <summary>The parts Game1 joins: content, drawing, music, levels, storage.</summary>
    public class ContentTests
    {
        static Color[] Pixels(RenderTarget2D target)
        {
            // Row-major: pixel (x, y) lands at y * Width + x, which is how the tests below index
            // the result.
            Color[] data = new Color[target.Width * target.Height];
            target.GetData(data);
            return data;
        }

        [Fact]
        public void EffectsHaveEveryTechniqueAndParameterTheGameNames()
        {
            GameHost.Run(game =>
            {
                // A misspelt field name makes GameHost.Get throw MissingFieldException, so a
                // renamed field fails here too.
                Effect pause = game.Get<Effect>("pauseEffect");
                foreach (string name in new[] { "PauseTechnique", "GBlurTechnique", "BlurTechnique", "StaticTechnique", "StaticBWTechnique" })
                    Assert.NotNull(pause.Techniques[name]);
                Assert.NotNull(pause.Parameters["Timer"]);
                Assert.NotNull(pause.Parameters["BlurWidth"]);
                Effect cabum = game.Get<Effect>("bumEffect");
                foreach (string name in new[] { "width", "mag", "xcenter", "ycenter" })
                    Assert.NotNull(cabum.Parameters[name]);
                Assert.NotEmpty(game.Get<Effect>("colorEffect").Techniques);
            });
        }

        [Fact]
        public void BloomSpreadsBrightAreasAndKeepsDarkOnesDark()
        {
            GameHost.Run(game =>
            {
                GraphicsDevice device = game.GraphicsDevice;
                BloomComponent bloom = game.Get<BloomComponent>("bloom");
                Assert.Contains(bloom, game.Components);
                SpriteBatch batch = new SpriteBatch(device);
                Texture2D pixel = game.Get<Texture2D>("pixel");
                int w = device.PresentationParameters.BackBufferWidth, h = device.PresentationParameters.BackBufferHeight;

                // BeginDraw points drawing at the bloom's scene target, so this clear and the
                // white square become the bloom's input; Draw then writes the result to the back
                // buffer.
                bloom.BeginDraw();
                device.Clear(Color.Black);
                batch.Begin();
                // The square spans w/4..w/2 by h/4..h/2; with an 800x480 back buffer that is x
                // 200..399, y 120..239.
                batch.Draw(pixel, new Rectangle(w / 4, h / 4, w / 4, h / 4), Color.White);
                batch.End();
                bloom.Draw(GameHost.Frame);

                Color[] screen = new Color[w * h];
                device.GetBackBufferData(screen);
                // Centre of the square, (3w/8, 3h/8), e.g. (300, 180): the scene plus its glow
                // must stay near full red.
                Assert.True(screen[(h * 3 / 8) * w + w * 3 / 8].R > 240);
                // Three rows above the square's top edge (row 117 for h = 480), over its middle:
                // this pixel is outside the square, so any red there comes from the blur spreading
                // the glow.
                Assert.True(screen[(h / 4 - 3) * w + w * 3 / 8].R > 10);
                // Near the far corner, (700, 420) for 800x480, well clear of the square: the glow
                // must not reach it.
                Assert.True(screen[(h * 7 / 8) * w + w * 7 / 8].R < 5);
            });
        }

        [Fact]
        public void LevelBlocksAreDrawnWhereTheCameraProjectsThem()
        {
            GameHost.Run(game =>
            {
                GraphicsDevice device = game.GraphicsDevice;
                Level level = game.Get<Level>("level");
                Camera camera = game.Get<Camera>("camera");
                // The level is loaded, built and updated once so the hero and the block list exist
                // before the camera is aimed.
                level.LoadLevel(1);
                level.BuildLevelForGame();
                level.Update(GameHost.Frame, Matrix.Identity, false, device, camera);
                camera.target = level.hero.position * 0.1f;
                camera.position.Z = level.camera_distance;
                camera.Update(GameHost.Frame);

                // A 400x300 target with its own depth buffer; the magenta clear marks every pixel
                // the level leaves untouched.
                RenderTarget2D target = new RenderTarget2D(device, 400, 300, false, SurfaceFormat.Color, DepthFormat.Depth24);
                device.SetRenderTarget(target);
                device.Clear(Color.Magenta);
                device.DepthStencilState = DepthStencilState.Default;
                level.DrawGameMode(camera, Matrix.Identity, true);
                device.SetRenderTarget(null);
                Color[] pixels = Pixels(target);

                Viewport viewport = new Viewport(0, 0, 400, 300);
                int hits = 0, checkedBlocks = 0;
                foreach (Block block in level.Get<List<Block>>("blockList"))
                {
                    if (block.blockType != Block.BlockType.SolidBlock) continue;
                    // With an identity world, Project turns a block's centre into pixel
                    // coordinates of the 400x300 target; only X and Y are used.
                    Vector3 p = viewport.Project(block.position, camera.projection, camera.view, Matrix.Identity);
                    // Blocks whose centre falls outside the target are skipped, so only on-screen
                    // blocks count.
                    if (p.X < 0 || p.Y < 0 || p.X >= 400 || p.Y >= 300) continue;
                    checkedBlocks++;
                    if (pixels[(int)p.Y * 400 + (int)p.X] != Color.Magenta) hits++;
                }
                // Requiring more than five checked blocks keeps the test from passing with nothing
                // on screen.
                Assert.True(checkedBlocks > 5);
                Assert.Equal(checkedBlocks, hits);
                // Pixel (200, 5) at the top middle must stay magenta, which shows the draw did not
                // cover the whole target.
                Assert.Equal(Color.Magenta, pixels[5 * 400 + 200]);
            });
        }

        [Fact]
        public void BlockDrawShowsALitModel()
        {
            GameHost.Run(game =>
            {
                GraphicsDevice device = game.GraphicsDevice;
                // A block at the origin, scaled by 6, using the game's own mesh list.
                Block block = new Block(Vector3.Zero, Vector3.One * 6, 0, 0, game.Get<List<Model>>("MeshList"));
                Camera camera = new Camera(1f, Vector3.Zero);
                RenderTarget2D target = new RenderTarget2D(device, 64, 64, false, SurfaceFormat.Color, DepthFormat.Depth24);
                device.SetRenderTarget(target);
                device.Clear(Color.Black);
                device.DepthStencilState = DepthStencilState.Default;
                block.Draw(camera, Matrix.Identity);
                device.SetRenderTarget(null);
                Color[] pixels = Pixels(target);
                Color centre = pixels[32 * 64 + 32];
                // A channel sum over 60 at the centre shows the model was drawn and lit; pixel 0,
                // in the corner, must keep the black clear colour.
                Assert.True(centre.R + centre.G + centre.B > 60);
                Assert.Equal(Color.Black, pixels[0]);
            });
        }

        [Fact]
        public void MusicSwitchesCuesAndFollowsTheMusicVolume()
        {
            GameHost.Run(game =>
            {
                game.PlayMusic("menu");
                Cue menu = game.Get<Cue>("musicCue");
                Assert.True(menu.IsPlaying);
                game.PlayMusic("world1");
                Cue world = game.Get<Cue>("musicCue");
                // Switching cues stops the cue that was playing.
                Assert.True(menu.IsStopped);
                Assert.Equal("world1", world.Name);
                Assert.True(world.IsPlaying);

                // The volume is set directly and one frame is run, so the game's own update pushes
                // it into the Music category.
                game.Set("GlobalMusicVolume", 0.5f);
                game.RunOneFrame();
                AudioCategory music = game.Get<AudioCategory>("musicCategory");
                Assert.Equal("Music", music.Name);
                // The category's stored volume is the music volume times 0.4: 0.5 * 0.4 = 0.2,
                // compared to three decimals.
                Assert.Equal(0.5f * 0.4f, music.Get<float[]>("_volume")[0], 3);
            });
        }

        [Fact]
        public void EveryShippedLevelLoadsAsTheGameBuildsIt()
        {
            GameHost.Run(game =>
            {
                Level level = game.Get<Level>("level");
                // List entry to file number: entry 0 is file 0, entry 2 is file 4, entry 7 is file
                // 28.
                Assert.Equal(new List<int> { 0, 1, 4, 15, 10, 5, 22, 28 }, level.levelsOrder);
                for (int i = 0; i < level.levelsOrder.Count; i++)
                {
                    // GetLevel turns the list entry into its file number before loading.
                    level.LoadLevel(level.GetLevel(i));
                    level.BuildLevelForGame();
                    Assert.All(level.Get<List<Block>>("blockList"), b => Assert.NotEqual(Block.BlockType.DefaultBlockType, b.blockType));
                    Assert.NotEqual(Vector3.Zero, level.hero.position);
                    Assert.NotEqual("Untitled Level", level.level_name);
                    // Entries 1 through 6 must hold gold; entries 0 and 7 are exempt.
                    if (i > 0 && i < 7) Assert.True(level.TotalGold > 0);
                }
                // With trial set, the last list file, 28, must still load with blocks.
                level.trial = true;
                level.LoadLevel(28);
                Assert.True(level.Get<List<Block>>("blockList").Count > 0);
            });
        }

        [Fact]
        public void LicenceSizeCheckPassesShippedLevelsAndEndsTheGameOnAChangedOne()
        {
            GameHost.Run(game =>
            {
                // With the shipped files the size check leaves _shouldExit false.
                game.LoadLicenseKey();
                Assert.False(game.Get<bool>("_shouldExit"));
                string path = "Content/levels/level4.lvl";
                byte[] shipped = File.ReadAllBytes(path);
                try
                {
                    // One extra space changes the file's size, which is all the check needs to end
                    // the game.
                    File.AppendAllText(path, " ");
                    game.LoadLicenseKey();
                    Assert.True(game.Get<bool>("_shouldExit"));
                }
                finally
                {
                    // The shipped bytes are restored even when an assertion fails, so later tests
                    // read the original level.
                    File.WriteAllBytes(path, shipped);
                }
            });
        }

        [Fact]
        public void FirstStartWithoutSettingsOrSaveTakesTheDefaults()
        {
            GameHost.Run(game =>
            {
                GraphicsDeviceManager graphics = game.Get<GraphicsDeviceManager>("graphics");
                // GameHost.Run deleted both saves, so these values come from the game's defaults:
                // 800 wide and windowed.
                Assert.Equal(800, graphics.PreferredBackBufferWidth);
                Assert.False(graphics.IsFullScreen);
                // settings.ini is written during start-up itself, before any test step.
                Assert.True(IsolatedStorageFile.GetMachineStoreForAssembly().FileExists("settings.ini"));
                // Without save.sav, LoadGame leaves no completed levels, level 1 selected and
                // sound at 0.8.
                game.LoadGame();
                Assert.Equal(0, game.completed_levels);
                Assert.Equal(1, game.Get<int>("current_level"));
                Assert.Equal(0.8f, game.Get<float>("GlobalSoundVolume"));
            });
        }
    }
}
