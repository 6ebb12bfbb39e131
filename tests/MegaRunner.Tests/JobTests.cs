/*
 * End-to-end tests that drive Game1 through its own update methods with made-up key states, then
 * read its private fields by reflection. Press, Release and Idle from GameHost feed one update
 * each; Choose, Play and CloseDialogs chain them into menu picks and level starts. Most tests
 * begin at the intro of a fresh game with saves deleted. One test runs a second game without
 * deleting them, to see what the first one saved. Tests that write level files delete them in a
 * finally block, so later tests read the shipped set.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace MegaRunner.Tests
{
    /// <summary>Each job of the game, driven by key presses through the real Game1.</summary>
    public class JobTests
    {
        /// <summary>
        /// Menus are Game1 fields looked up by field name, e.g. "mainMenu" or "pauseMenu".
        /// </summary>
        static Menu Menu(Game1 game, string name)
        {
            return game.Get<Menu>(name);
        }

        static string Screen(Game1 game)
        {
            // The current screen as text, compared against names such as "MainMenuScreen" and
            // "GameplayScreen".
            return game.Get<object>("currentScreen").ToString();
        }

        static void Choose(Game1 game, int downs)
        {
            // Each Down is followed by idle frames so the menu's cool-down runs out and the next
            // press counts; downs = 2 gives two moves and then Enter on the third item.
            for (int i = 0; i < downs; i++)
            {
                game.Press(Keys.Down);
                game.Idle();
            }
            game.Press(Keys.Enter);
            game.Idle();
        }

        // Intro (when shown) -> Start Game -> Play the level at this entry of the level select,
        // then Space through the dialog that greets the hero.
        static Level Play(Game1 game, int entry = 1)
        {
            // Only a fresh game shows the intro; Enter leaves it for the main menu.
            if (game.intro)
            {
                game.Press(Keys.Enter);
                game.Idle();
            }
            // The main menu's top item opens the level select.
            Choose(game, 0);
            // Progress is set so the entry is unlocked and selected: entry 3 means two completed
            // levels and current_level 3.
            game.completed_levels = entry - 1;
            game.Set("current_level", entry);
            // The level select's top item plays the selected entry.
            Choose(game, 0);
            Assert.Equal("GameplayScreen", Screen(game));
            return CloseDialogs(game);
        }

        static Level CloseDialogs(Game1 game)
        {
            Level level = game.Get<Level>("level");
            // Eighty idle frames give the greeting dialog time to appear before Space is tried.
            game.Idle(80);
            // Up to ten Space presses, each followed by 30 idle frames; the loop ends early once
            // the dialog closes, and the assert fails if it is still open.
            for (int i = 0; i < 10 && level.dialog_show; i++)
            {
                game.Press(Keys.Space);
                game.Idle(30);
            }
            Assert.False(level.dialog_show);
            return level;
        }

        [Fact]
        public void IntroEnterOpensTheMainMenuWithFadeAndMenuMusic()
        {
            GameHost.Run(game =>
            {
                // A fresh game starts in the intro, and one Enter is enough to leave it.
                Assert.True(game.intro);
                game.Press(Keys.Enter);
                Assert.False(game.intro);
                Assert.Equal("MainMenuScreen", Screen(game));
                Assert.True(Menu(game, "mainMenu").IsActive);
                // Leaving the intro queues at least one screen fade and starts the "menu" cue.
                Assert.NotEmpty(game.Get<List<ScreenFade>>("Fades"));
                Assert.Equal("menu", game.Get<Cue>("musicCue").Name);
                Assert.True(game.Get<Cue>("musicCue").IsPlaying);
            });
        }

        [Fact]
        public void MainMenuMovesAndAsksBeforeExit()
        {
            GameHost.Run(game =>
            {
                game.Press(Keys.Enter);
                game.Idle();
                Menu main = Menu(game, "mainMenu");
                game.Press(Keys.Down);
                game.Idle();
                // One Down moves from index 0 to 1, the Options item.
                Assert.Equal(1, main.selected_index);
                Assert.Equal("Options", main.selected);

                // Escape on the main menu opens a confirmation menu rather than exiting.
                game.Press(Keys.Escape);
                Menu exit = Menu(game, "exitMenu");
                Assert.True(exit.IsActive);
                Assert.Equal("Are You Sure?", exit.header);
                game.Idle();
                // The second item goes back to the main menu without setting _shouldExit.
                Choose(game, 1);
                Assert.True(main.IsActive);
                Assert.False(game.Get<bool>("_shouldExit"));

                game.Press(Keys.Escape);
                game.Idle();
                // The top item confirms, which sets _shouldExit.
                Choose(game, 0);
                Assert.True(game.Get<bool>("_shouldExit"));
            });
        }

        [Fact]
        public void LevelSelectStopsAtTheTrialEndRefusesLockedLevelsAndPlays()
        {
            GameHost.Run(game =>
            {
                game.Press(Keys.Enter);
                game.Idle();
                Choose(game, 0);
                Assert.True(Menu(game, "selectLevelMenu").IsActive);
                // With no save, the level select starts at entry 1.
                Assert.Equal(1, game.Get<int>("current_level"));

                // Guide.IsTrialMode starts true, so Right from entry 7 must not go further.
                game.Set("current_level", 7);
                game.Press(Keys.Right);
                game.Idle();
                Assert.Equal(7, game.Get<int>("current_level"));
                // The preview of a level with a skull nest drops the skulls and keeps every block.
                game.Set("current_level", 3);
                // Right from entry 3 selects entry 4, which levelsOrder maps to file 10, the file
                // shown in the preview.
                game.Press(Keys.Right);
                game.Idle();
                Level preview = game.Get<Level>("levelShow");
                Assert.Equal(10, preview.levelNum);
                int shown = preview.Get<List<Block>>("blockList").Count;
                preview.LoadLevel(10);
                // Kinds the preview leaves out; kind 18 blocks with an id of 254 or more are left
                // out as well, so the counts must match after both filters.
                int[] dropped = { 4, 5, 6, 15, 19, 20, 23, 28 };
                Assert.Equal(preview.Get<List<Block>>("blockList").Count(b => !dropped.Contains(b.kind) && !(b.kind == 18 && b.id >= 254)), shown);
                game.Set("current_level", 1);
                game.Press(Keys.Right);
                game.Idle();
                // Right from entry 1 moves to entry 2.
                Assert.Equal(2, game.Get<int>("current_level"));
                // Entry 2 is locked with no completed levels, so Enter must not start it and the
                // screen stays MainMenuScreen.
                game.Press(Keys.Enter);
                game.Idle();
                Assert.Equal("MainMenuScreen", Screen(game));

                game.Press(Keys.Escape);
                game.Idle();
                Assert.True(Menu(game, "mainMenu").IsActive);
                // Backing out of the level select writes save.sav.
                Assert.True(IsolatedStorageFile.GetMachineStoreForAssembly().FileExists("save.sav"));

                Choose(game, 0);
                // The level select reopens at entry 2, the selection left before.
                Assert.Equal(2, game.Get<int>("current_level"));
                game.Press(Keys.Left);
                game.Idle();
                Choose(game, 0);
                Assert.Equal("GameplayScreen", Screen(game));
                // Entry 1 plays file 1 with the "world1" cue.
                Assert.Equal(1, game.Get<int>("Playlevel"));
                Assert.Equal("world1", game.Get<Cue>("musicCue").Name);
            });
        }

        [Fact]
        public void HeroRunsAndJumps()
        {
            GameHost.Run(game =>
            {
                // Play with its default entry 1 starts the first list level with the dialogs
                // already closed.
                Level level = Play(game);
                Vector3 start = level.hero.position;
                for (int i = 0; i < 20; i++)
                    game.Step(new KeyboardState(Keys.Right), new KeyboardState(Keys.Right));
                Assert.True(level.hero.position.X > start.X + 0.5f);
                // Sixty idle frames let the hero settle before the ground height is taken.
                game.Idle(60);
                float ground = level.hero.position.Y;
                game.Press(Keys.Space);
                game.Idle(5);
                // Five frames after Space the hero must be more than 0.3 above the ground height.
                Assert.True(level.hero.position.Y > ground + 0.3f);
            });
        }

        [Fact]
        public void CollectingAllGoldCompletesTheLevelAndContinueSavesProgress()
        {
            GameHost.Run(game =>
            {
                Level level = Play(game);
                // The loop walks a copy because the game's updates may change objList while it
                // runs; kinds 4 and 15 are the gold pieces the hero is moved onto.
                foreach (Block gold in level.Get<List<Block>>("objList").ToArray())
                {
                    if (gold.kind != 4 && gold.kind != 15) continue;
                    level.hero.position = gold.position;
                    game.Idle(1);
                }
                // Once the last piece is collected, comp is set, and the next frame opens the
                // pause menu as Level Complete.
                Assert.True(level.hero.comp);
                game.Idle(1);
                Assert.True(Menu(game, "pauseMenu").IsActive);
                Assert.Equal("Level Complete", Menu(game, "pauseMenu").header);

                // Continue moves on to list entry 2, which is file 4 (levelsOrder[2]), and counts
                // one completed level.
                game.Press(Keys.Enter);
                Assert.False(level.hero.comp);
                Assert.Equal(2, game.Get<int>("Playlevel"));
                Assert.Equal(level.GetLevel(2), level.levelNum);
                Assert.Equal(1, game.completed_levels);
                // Zeroing the counter and reloading the save shows that the progress reached the
                // disk.
                game.completed_levels = 0;
                game.LoadGame();
                Assert.Equal(1, game.completed_levels);
            });
        }

        [Fact]
        public void XDigsTheBlockUnderTheHeroWithItsDecor()
        {
            GameHost.Run(game =>
            {
                Level level = Play(game);
                List<Block> blocks = level.Get<List<Block>>("blockList");
                // A decor block sharing a position with a solid block; the dig must remove both.
                Block decor = blocks.Find(b => b.blockType == Block.BlockType.Decor);
                Block solid = blocks.Find(b => b.blockType == Block.BlockType.SolidBlock && b.position == decor.position);
                // Stored decor first, as when the editor placed the decor before the block.
                blocks.Remove(decor);
                blocks.Insert(0, decor);
                int count = blocks.Count;
                // One digging charge, and the hero placed 2 units above the solid block, so X digs
                // the block below.
                level.hero.kirkaCount = 1;
                level.hero.position = solid.position + new Vector3(0, 2, 0);
                game.Press(Keys.X);
                Assert.Equal(0, level.hero.kirkaCount);
                // The charge is spent and exactly two blocks are gone, even with the decor stored
                // before its block.
                Assert.Equal(count - 2, blocks.Count);
                Assert.DoesNotContain(solid, blocks);
                Assert.DoesNotContain(decor, blocks);
            });
        }

        // A button glyph sits where the text, drawn at 0.8 * k_height, puts its marker.
        [Fact]
        public void DialogAndSignGlyphsSitOnTheirMarkers()
        {
            GameHost.Run(game =>
            {
                Level level = Play(game);
                SpriteFont font = game.Get<SpriteFont>("spriteFont");
                // Dialog and hint text is drawn at 0.8 times k_height, so the glyph offsets scale
                // by the same factor.
                float scale = game.Get<float>("k_height") * 0.8f;
                void GlyphOnMarker(object box)
                {
                    // Sixty idle frames let the box lay out its text and place its button glyph.
                    game.Idle(60);
                    Vector2 at = box.Get<Vector2>("position");
                    xboxButtons glyph = Assert.Single(box.Get<List<xboxButtons>>("buttons"));
                    // The glyph's X is the box's position plus the scaled width of "Press ", and
                    // its Y is one scaled line spacing below the box's position, both to two
                    // decimals.
                    Assert.Equal(at.X + font.MeasureString("Press ").X * scale, glyph.position.X, 2);
                    Assert.Equal(at.Y + font.LineSpacing * scale, glyph.position.Y, 2);
                }
                // The "@" in the text is the marker where the button glyph goes.
                level.dialog_text = "One\nTwo\nPress @ to jump";
                level.dialog_show = true;
                GlyphOnMarker(game.Get<Dialog>("dialog"));
                CloseDialogs(game);
                Block sign = level.Get<List<Block>>("blockList").Find(b => b.blockType == Block.BlockType.Sign);
                // The sign takes the same text, and standing on the sign shows it in the main hint
                // pop-up.
                sign.text = level.dialog_text;
                level.hero.position = sign.position;
                GlyphOnMarker(game.Get<PopUp>("mainHint"));
            });
        }

        [Fact]
        public void SpikesKillAndContinueRestartsTheLevel()
        {
            GameHost.Run(game =>
            {
                // Entry 2 is file 4, which has spikes.
                Level level = Play(game, 2);
                Block spike = level.Get<List<Block>>("blockList").Find(b => b.blockType == Block.BlockType.Shtik);
                level.hero.position = spike.position;
                // Two frames on a spike kill the hero and open the pause menu as You Dead.
                game.Idle(2);
                Assert.True(level.hero.dead);
                Assert.Equal("You Dead", Menu(game, "pauseMenu").header);
                game.Press(Keys.Enter);
                Assert.False(level.hero.dead);
                // Continue brings the hero back in the same file, 4.
                Assert.Equal(4, level.levelNum);
            });
        }

        [Fact]
        public void MirrorLandTurnsFromTheStartAndBackWithTheHeroAlive()
        {
            GameHost.Run(game =>
            {
                Level level = Play(game, 3);
                // Entry 3 is file 15 (levelsOrder[3]).
                Assert.Equal(15, level.levelNum);
                foreach (var (key, angle) in new[] { (Keys.D, 180f), (Keys.A, 0f) })
                {
                    game.Press(key);
                    // After 120 idle frames the turn must be finished: D ends at 180 degrees and A
                    // back at 0, with the hero alive both times.
                    game.Idle(120);
                    Assert.False(level.rotating);
                    Assert.Equal(angle, level.angle_h);
                    Assert.False(level.hero.dead);
                }
            });
        }

        [Fact]
        public void PauseMenuContinuesRestartsAndGoesBackToTheLevelSelect()
        {
            GameHost.Run(game =>
            {
                Level level = Play(game);
                Vector3 start = level.hero.position;
                game.Press(Keys.Escape);
                // Escape pauses the game and opens the pause menu as Game Paused; its top item,
                // Continue, unpauses.
                Assert.True(level.pause);
                Assert.Equal("Game Paused", Menu(game, "pauseMenu").header);
                game.Idle();
                Choose(game, 0);
                Assert.False(level.pause);

                // The hero is moved 4 units so that the restart's return to the start X is
                // visible.
                level.hero.position += new Vector3(4, 0, 0);
                game.Press(Keys.Escape);
                game.Idle();
                Choose(game, 1);
                Assert.False(level.pause);
                Assert.Equal(start.X, level.hero.position.X, 1);
                // Any greeting dialog the restart shows is closed before the next Escape.
                CloseDialogs(game);

                game.Press(Keys.Escape);
                game.Idle();
                // The third pause item returns to the main menu screen with the level select
                // active.
                Choose(game, 2);
                Assert.Equal("MainMenuScreen", Screen(game));
                Assert.True(Menu(game, "selectLevelMenu").IsActive);
            });
        }

        [Fact]
        public void OptionsChangeVolumesAndBackSavesThem()
        {
            GameHost.Run(game =>
            {
                game.Press(Keys.Enter);
                game.Idle();
                // The second main item opens Options, where Left lowers the sound volume from 0.8
                // to 0.7.
                Choose(game, 1);
                Assert.True(Menu(game, "optionsMenu").IsActive);
                game.Press(Keys.Left);
                game.Idle();
                Assert.Equal(0.7f, game.Get<float>("GlobalSoundVolume"), 3);
                game.Press(Keys.Down);
                game.Idle();
                game.Press(Keys.Left);
                game.Idle();
                // Down selects the music line, and Left lowers it from 1.0 to 0.9.
                Assert.Equal(0.9f, game.Get<float>("GlobalMusicVolume"), 3);
                // The level's music volume follows at 0.4 times the music volume: 0.9 * 0.4 =
                // 0.36.
                Assert.Equal(0.36f, game.Get<Level>("level").music_volume, 3);

                // With the saves deleted first, settings.ini existing afterwards shows that Back,
                // the fifth item, wrote it.
                GameHost.DeleteSaves();
                Choose(game, 4);
                Assert.True(Menu(game, "mainMenu").IsActive);
                game.Set("GlobalMusicVolume", 0f);
                // Zeroing the music volume and reloading must bring 0.9 back from the saved
                // settings.
                game.LoadGame();
                Assert.Equal(0.9f, game.Get<float>("GlobalMusicVolume"), 3);
                Assert.True(IsolatedStorageFile.GetMachineStoreForAssembly().FileExists("settings.ini"));
            });
        }

        [Fact]
        public void CreditsShowAndBackReturns()
        {
            GameHost.Run(game =>
            {
                game.Press(Keys.Enter);
                game.Idle();
                // The third main item opens the credits, and one real frame draws them before Back
                // is chosen.
                Choose(game, 2);
                Assert.True(Menu(game, "creditsMenu").IsActive);
                game.RunOneFrame();
                Choose(game, 0);
                Assert.True(Menu(game, "mainMenu").IsActive);
                Assert.False(Menu(game, "creditsMenu").IsActive);
            });
        }

        [Fact]
        public void AWrongLicenceKeyLeavesTheGameInTrial()
        {
            GameHost.Run(game =>
            {
                game.Press(Keys.Enter);
                game.Idle();
                // The fourth main item opens the unlock menu, and its second item starts key
                // entry.
                Choose(game, 3);
                Assert.True(Menu(game, "unlockMenu").IsActive);
                Choose(game, 1);
                Assert.True(game.Get<bool>("enterKey"));

                for (int i = 0; i < 4; i++)
                    game.Release(Keys.D9);
                // A dash is added after the fourth digit, so four 9s give "9999-".
                Assert.Equal("9999-", game.licenseKey);
                game.Release(Keys.Back);
                // Backspace removes both the dash and the digit before it: "9999-" becomes "999".
                Assert.Equal("999", game.licenseKey);
                for (int i = 0; i < 5; i++)
                    game.Release(Keys.D9);
                // Five more 9s refill the key to "9999-9999", but the wrong key leaves trial set
                // and the unlock item in the main menu.
                Assert.Equal("9999-9999", game.licenseKey);
                Assert.True(game.Get<bool>("trial"));
                Assert.Contains("Unlock Full Game", Menu(game, "mainMenu").Get<List<string>>("Items"));

                // Releasing Enter ends key entry and returns to the main menu.
                game.Release(Keys.Enter);
                Assert.False(game.Get<bool>("enterKey"));
                Assert.True(Menu(game, "mainMenu").IsActive);
            });
        }

        [Fact]
        public void ProgressAndSettingsSurviveARestart()
        {
            GameHost.Run(game =>
            {
                game.completed_levels = 3;
                game.Set("current_level", 4);
                game.Set("GlobalSoundVolume", 0.3f);
                game.SaveGame();
                GraphicsDeviceManager graphics = game.Get<GraphicsDeviceManager>("graphics");
                graphics.PreferredBackBufferWidth = 640;
                graphics.PreferredBackBufferHeight = 480;
                // A 640x480 preferred size is saved in the settings, for the second run to read.
                game.SaveSettings();
            });
            // The second run keeps the saves, so start-up applies the saved size to both the
            // preferred and the actual back buffer.
            GameHost.Run(game =>
            {
                Assert.Equal(640, game.Get<GraphicsDeviceManager>("graphics").PreferredBackBufferWidth);
                Assert.Equal(640, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                // Loading the save restores the progress, the selected level and the sound volume
                // written by the first run.
                game.LoadGame();
                Assert.Equal(3, game.completed_levels);
                Assert.Equal(4, game.Get<int>("current_level"));
                Assert.Equal(0.3f, game.Get<float>("GlobalSoundVolume"));
            }, freshStart: false);
        }

        [Fact]
        public void EditorPlacesDeletesAndSavesBlocks()
        {
            GameHost.Run(game =>
            {
                game.Press(Keys.Enter);
                game.Idle();
                // The fifth main item opens the editor's level select, and its top item enters the
                // editor on file Playlevel.
                Choose(game, 4);
                Assert.True(Menu(game, "selectLevelEditorMenu").IsActive);
                Choose(game, 0);
                Assert.True(game.editor);
                Assert.Equal("EditorScreen", Screen(game));
                int number = game.Get<int>("Playlevel");
                string path = "Content/levels/level" + number + ".lvl";
                try
                {
                    Level level = game.Get<Level>("level");
                    List<Block> blocks = level.Get<List<Block>>("blockList");
                    int count = blocks.Count;
                    // F4 then NumPad0 places one block; Space then deletes the block under the
                    // cursor.
                    game.Press(Keys.F4);
                    game.Press(Keys.NumPad0);
                    Assert.Equal(count + 1, blocks.Count);
                    game.Press(Keys.Space);
                    Assert.Equal(count, blocks.Count);
                    game.Press(Keys.NumPad0);
                    game.Press(Keys.Right);
                    // Two blocks are placed, the cursor moving right in between, which gives count
                    // + 2.
                    game.Press(Keys.NumPad0);
                    // Enter replaces the block under the cursor with preset 18, PikeDOWN (kind 10).
                    for (int i = 1; i < 18; i++)
                        game.Press(Keys.F4);
                    // Enter replaces the block under the cursor, so the count stays at count + 2
                    // and the last block becomes kind 10; the F4 pressed earlier plus the 17 above
                    // make 18 presses.
                    game.Press(Keys.Enter);
                    Assert.Equal(count + 2, blocks.Count);
                    Assert.Equal(10, blocks[blocks.Count - 1].kind);
                    game.Press(Keys.F1);
                    game.Idle(5);
                    PopUp help = game.Get<PopUp>("editor_text_hint");
                    // After five frames the help pop-up has drawn its whole text.
                    Assert.Equal(help.text, help.draw_text);
                    game.Press(Keys.F10);
                    // F10 saves the file and moves Playlevel on to the next number.
                    Assert.Equal(number + 1, game.Get<int>("Playlevel"));
                    level.LoadLevel(number);
                    // Reloading the saved file gives the same count + 2 blocks.
                    Assert.Equal(count + 2, level.Get<List<Block>>("blockList").Count);
                }
                finally
                {
                    // Deletes the file the editor wrote, whether or not the asserts passed.
                    File.Delete(path);
                }
            });
        }

        [Fact]
        public void EditorTestReloadsTheEditedFileAndLeavesListPlayAlone()
        {
            GameHost.Run(game =>
            {
                game.Press(Keys.Enter);
                game.Idle();
                Choose(game, 4);
                Choose(game, 0);
                int number = game.Get<int>("Playlevel");
                try
                {
                    Level level = game.Get<Level>("level");
                    game.Press(Keys.NumPad0);
                    // One block is placed, then T plays the edited level.
                    game.Press(Keys.T);
                    Assert.Equal("GameplayScreen", Screen(game));
                    game.Press(Keys.Escape);
                    game.Idle();
                    // The pause menu's restart reloads the edited file, which holds only the one
                    // placed block.
                    Choose(game, 1);
                    Assert.False(level.pause);
                    Assert.Equal(number, level.levelNum);
                    Assert.Single(level.Get<List<Block>>("blockList"));

                    // With no gold the test level is complete at once: Continue goes on to the
                    // next file and leaves the list's progress as it was.
                    game.Idle(1);
                    // With no gold the test level is complete at once.
                    Assert.Equal("Level Complete", Menu(game, "pauseMenu").header);
                    game.Press(Keys.Enter);
                    // Continue loads file number + 1, while current_level and completed_levels
                    // stay at 1 and 0.
                    Assert.Equal(number + 1, level.levelNum);
                    Assert.Equal(1, game.Get<int>("current_level"));
                    Assert.Equal(0, game.completed_levels);

                    // Back To Menu, the level select's Back, then Level Editor -> Back.
                    game.Press(Keys.Escape);
                    game.Idle();
                    // The third pause item leads back to the level select.
                    Choose(game, 2);
                    Assert.True(Menu(game, "selectLevelMenu").IsActive);
                    game.Press(Keys.Escape);
                    game.Idle();
                    // From the main menu, the fifth item opens the editor's level select and its
                    // fourth item, Back, returns to the main menu.
                    Choose(game, 4);
                    Choose(game, 3);
                    Assert.True(Menu(game, "mainMenu").IsActive);

                    // List play after the editor restarts the list's level, not a file number.
                    Play(game, 2);
                    game.Press(Keys.Escape);
                    game.Idle();
                    Choose(game, 1);
                    // Restarting entry 2 reloads its list file, GetLevel(2) = 4, not the file the
                    // editor last used.
                    Assert.Equal(level.GetLevel(2), level.levelNum);
                }
                finally
                {
                    // Deletes the level file this editor run leaves behind.
                    File.Delete("Content/levels/level" + number + ".lvl");
                }
            });
        }
    }
}
