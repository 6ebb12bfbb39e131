/*
 * Runs a 3D block-turning platformer with a title screen, menus, a level editor and save data, all
 * from one game class. Update reads keyboard and gamepad into now and now_xbox, routes the frame
 * to UpdateIntro or UpdateNotIntro, and only then copies them into pre and pre_xbox, so every edge
 * test compares this frame with the last. UpdateNotIntro drives the menus through their IsActive
 * flags and hands play to UpdateGame and editing to UpdateEditor, while the two Level objects hold
 * the game state. Draw renders through a chain of render targets that ends in lastScreen, which
 * AddToFade copies whenever the screen changes. Progress, volumes and display settings are kept in
 * isolated storage, and the license key in its own file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using System.IO.IsolatedStorage;
using System.IO;

namespace MegaRunner
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// Added to Components in the constructor. Draw calls its BeginDraw just before the final
        /// draws to the back buffer, and base.Draw at the end runs the component's own Draw.
        /// </summary>
        BloomComponent bloom;
        SpriteFont spriteFont;
        /// <summary>
        /// Second font, passed next to spriteFont to the dialog and pop-up Draw calls.
        /// </summary>
        SpriteFont xboxFont;

        #region Global variables
        /// <summary>
        /// Keyboard snapshots. Update fills now at the start of each frame and copies it into pre
        /// at the end. A test such as "down now and up in pre" therefore means the key went down
        /// this frame, while a test on now alone repeats for as long as the key is held.
        /// </summary>
        KeyboardState now, pre;
        /// <summary>
        /// Gamepad snapshots of controllingPlayer, refreshed and rotated the same way as the
        /// keyboard pair.
        /// </summary>
        GamePadState now_xbox, pre_xbox;
        /// <summary>
        /// frameCounter grows by one per DrawNotIntro call. Once a full second of game time has
        /// gathered in elapsedTime, Update moves the count into frameRate and starts it again.
        /// </summary>
        int frameRate = 0;
        int frameCounter = 0;
        TimeSpan elapsedTime = TimeSpan.Zero;
        /// <summary>
        /// Chooses between the intro and the main path in both Update and Draw. UpdateIntro sets it
        /// to false once a start press has been accepted.
        /// </summary>
        public bool intro = true;
        /// <summary>
        /// Back-buffer size from LoadSetting, used for every full-size render target. k_width and
        /// k_height scale a 1280x720 layout to that size: at 800x600 they are 0.625 and about
        /// 0.833, so a point at design x 640 lands at 400.
        /// </summary>
        int width, height;
        float k_width, k_height;
        /// <summary>
        /// camera follows the hero or the editor cursor. camera_editor stays at a fixed depth and
        /// draws the rain, stars, HUD icons and preset preview. camera_preview films the level
        /// shown in the selection screens.
        /// </summary>
        Camera camera, camera_editor, camera_preview;
        /// <summary>
        /// Rebuilt each frame in UpdateNotIntro from level.angle_h and level.angle_v, and shared by
        /// the level, pm and axis-bar draw calls.
        /// </summary>
        Matrix rotation;
        /// <summary>
        /// level is the one being played or edited. levelShow is a second instance with no hero
        /// that only renders the preview of the level chosen in the selection menus.
        /// </summary>
        Level level, levelShow;
        /// <summary>
        /// cursor marks the editor position. center_v and center_h are long thin bars drawn faintly
        /// behind the level when it has a vertical or horizontal turning axis.
        /// </summary>
        Block cursor, center_v, center_h;
        /// <summary>
        /// Sign text being typed in editor text mode, and the number of frames to wait before the
        /// next typed key is accepted.
        /// </summary>
        string editor_input_text = "";
        int input_text_pause = 20;
        Rain levelRain;
        BackList levelStars;
        /// <summary>
        /// Position in the level order chosen on the selection screen, starting at 1. SaveGame
        /// stores it as a single byte.
        /// </summary>
        int current_level = 1;
        /// <summary>
        /// Raw level number previewed by the editor's selection menu. Next raises it with no limit
        /// and Previous stops at 1.
        /// </summary>
        int current_level_editor = 1;
        /// <summary>
        /// Set when a pause-menu choice resumes play, so an A button that is still held does not
        /// make the hero jump. UpdateGame clears it once A is released.
        /// </summary>
        bool reset_state = false;

        bool PreGlobalPause = false;
        /// <summary>
        /// When true, Draw dims the frame and shows a disconnect message. UpdateNotIntro resets it
        /// to false at the start of every frame.
        /// </summary>
        bool GamePadDisconected = false;

        /// <summary>
        /// Gamepad whose state is read each frame. The intro sets it to whichever of the four pads
        /// pressed Start or A.
        /// </summary>
        PlayerIndex controllingPlayer = PlayerIndex.One;

        Texture2D logo;
        /// <summary>
        /// Sky backgrounds chosen by level number: sky1 up to 15, sky2 from 16 to 30, and sky3 from
        /// 31 to 2245.
        /// </summary>
        Texture2D sky1, sky2, sky3;
        Texture2D pixel;
        Texture2D heroskin;
        Texture2D heroskin2;
        Texture2D heroskin3;

        /// <summary>
        /// MeshList and InstancedMeshList are indexed by position, as the index comments in
        /// LoadContent show, and presets and blocks refer to models by that index. presetList is
        /// the editor's palette of placeable objects.
        /// </summary>
        List<Model> MeshList = new List<Model>();
        List<InstancedModel> InstancedMeshList = new List<InstancedModel>();
        List<Preset> presetList = new List<Preset>();

        /// <summary>
        /// Top-level mode. Which sub-menu is open is tracked separately, through each Menu's
        /// IsActive flag.
        /// </summary>
        enum Screen
        {
            IntroScreen,
            MainMenuScreen,
            GameplayScreen,
            EditorScreen
        }

        /// <summary>
        /// Set by the intro once a gamepad start press is accepted. On the next intro frame it
        /// makes UpdateIntro finish the switch to the main menu.
        /// </summary>
        public bool startPressed = false;
        /// <summary>
        /// Routes Update to UpdateEditor and makes DrawNotIntro draw the editor view. The T key in
        /// the editor clears it for a test run.
        /// </summary>
        public bool editor = false;
        public bool editor_text_mode = false;
        /// <summary>
        /// When true, Playlevel counts positions in the level order and every load goes through
        /// level.GetLevel. When false, Playlevel is passed straight to LoadLevel as a level number,
        /// as in the editor.
        /// </summary>
        public bool PlayByLevelList = false;
        /// <summary>
        /// Level being played or edited. It also picks the sky and the world music, using the same
        /// ranges as the sky textures.
        /// </summary>
        int Playlevel;
        /// <summary>
        /// Frame counter for the closing credits. UpdateGame counts it up only while Playlevel is
        /// 51, and DrawOutroText scrolls by it.
        /// </summary>
        int OutroCount = 0;
        /// <summary>
        /// Name of the track last started by PlayMusic. Asking again for the same track leaves it
        /// playing instead of restarting it.
        /// </summary>
        string played_song = "";
        /// <summary>
        /// Player volumes in the range 0 to 1, changed in steps of 0.1 in the options menu. The
        /// level receives them multiplied by 0.4, so 1.0 becomes 0.4.
        /// </summary>
        float GlobalMusicVolume = 1.0f;
        float GlobalSoundVolume = 1.0f;
        /// <summary>
        /// Intro frame counter. DrawIntro skips the start prompt on every tenth frame, which makes
        /// it blink.
        /// </summary>
        int pushStartCount = 0;
        /// <summary>
        /// Index of the selected editor preset. F3 and F4 step it and wrap around at both ends of
        /// the list.
        /// </summary>
        int current_preset = 0;
        /// <summary>
        /// Id given to blocks placed in the editor. F5 and F6 step it with no bounds.
        /// </summary>
        int global_id = 0;
        /// <summary>
        /// Frames since leaving the intro. It drives the shader Timer parameter and the sway of the
        /// preview level.
        /// </summary>
        int global_count = 0;

        Random random = new Random();

        /// <summary>
        /// Distinct width/height pairs of the display modes, in adapter order. FillResolutionsList
        /// fills it and NextResolution and PreviousResolution walk it.
        /// </summary>
        List<Vector2> resolutions = new List<Vector2>();

        SoundEffect flip_s;
        SoundEffect read_s;
        SoundEffect teleport_s;
        SoundEffect menumove_s;
        SoundEffect menuselect_s;
        /// <summary>
        /// Looping instance of the read sound. UpdateNotIntro starts and stops it while dialog or
        /// hint text is being revealed.
        /// </summary>
        SoundEffectInstance read_s_Instance;

        /// <summary>
        /// XACT objects. The engine must be updated every frame, which Update does, and
        /// musicCategory carries the music volume.
        /// </summary>
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        Cue musicCue;
        AudioCategory musicCategory;

        PopUp mainHint;
        PopUp editor_text_hint;

        /// <summary>
        /// PartManager instance. LoadContent adds its meshes, UpdateNotIntro updates it,
        /// DrawNotIntro draws it, and UpdateGame calls its Cubum method when dynamite is placed.
        /// </summary>
        PartManager pm;
        /// <summary>
        /// bumEffect is applied once per level.fxList entry in Draw. pauseEffect supplies the
        /// Pause, GBlur, Blur, Static and StaticBW techniques, which the draw methods pick by name.
        /// </summary>
        Effect bumEffect;
        Effect pauseEffect;
        Effect colorEffect;
        /// <summary>
        /// Render targets used in sequence each frame: preview holds the selection-screen level,
        /// blurbackground the backdrop, rTrg the scene, finalScreen the scene after screen effects,
        /// and lastScreen the composed frame that fades copy from.
        /// </summary>
        RenderTarget2D rTrg;//render target
        RenderTarget2D preview;
        RenderTarget2D finalScreen;
        RenderTarget2D lastScreen;
        RenderTarget2D blurbackground;
        /// <summary>
        /// Active transitions. Each holds a copy of lastScreen taken by AddToFade, is drawn over
        /// the new frame in Draw, and is removed by Update once its count drops below zero.
        /// </summary>
        List<ScreenFade> Fades = new List<ScreenFade>();
        /// <summary>
        /// Cooldown in frames for left and right on the options and level-select screens. It is
        /// decremented every frame, an action fires only while it is below zero, and the action
        /// then sets it back to 16.
        /// </summary>
        int options_pause = 0;
        /// <summary>
        /// Set by WaitDeviceToSelect depending on whether a connected storage device was chosen.
        /// </summary>
        bool nodevice = true;

        /// <summary>
        /// All menus are created in LoadContent. Which one receives input is decided by its
        /// IsActive flag, and the update code checks each flag in turn, so every menu whose flag is
        /// true reacts to the key.
        /// </summary>
        Menu pauseMenu, mainMenu, unlockMenu, creditsMenu, optionsMenu, exitMenu, awardsMenu, leveleditorMenu, selectLevelMenu, selectLevelEditorMenu;

        Screen currentScreen = Screen.IntroScreen;

        Dialog dialog;
        /// <summary>
        /// Pending storage-selector call, polled by WaitDeviceToSelect. It must be set before that
        /// method runs.
        /// </summary>
        IAsyncResult result;
        StorageDevice storageDevice;

        bool WaitSaveDevice = false;
        bool loading = false;
        /// <summary>
        /// Starts true. CheckKey clears it on a matching key, and UpdateNotIntro clears it when
        /// Guide.IsTrialMode is false; its value is copied into level.trial and levelShow.trial.
        /// </summary>
        bool trial = true;
        #endregion

        /// <summary>
        /// Key text: four digits, a dash and four digits once fully typed. AddToKey builds it and
        /// CheckKey compares it.
        /// </summary>
        public string licenseKey = "";

        /// <summary>
        /// Reads the saved display settings before the graphics device exists, so the preferred
        /// back-buffer size and full-screen flag take effect at startup. It then fixes the update
        /// rate and adds the bloom component.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            // LoadSetting on the next line replaces these values, copying the preferred
            // back-buffer size into width and height.
            width = 1024; height = 728;
            LoadSetting();

            // Fixed step of 60 updates per second. Per-frame amounts such as the 0.06 velocity
            // steps and the frame counters assume this rate.
            TargetElapsedTime = TimeSpan.FromSeconds(1 / 60f);
            Playlevel = 24;
            // editor is still false here, so this block always runs: the game starts at the intro,
            // playing by level order from position 0.
            if (!editor)
            {
                PlayByLevelList = true;
                Playlevel = 0;
                currentScreen = Screen.IntroScreen;
            }
            bloom = new BloomComponent(this);
            Components.Add(bloom);
            bloom.Settings = BloomSettings.PresetSettings[6];
        }

        protected override void Initialize()
        {
            // LoadLicenseKey runs before base.Initialize, which calls LoadContent, so trial is
            // already settled when the main menu is built. At this point CheckKey finds mainMenu
            // still null and skips its menu rebuild and key save.
            LoadLicenseKey();
            base.Initialize();
        }

        /// <summary>
        /// Loads all effects, fonts, textures, models and sounds, builds the menus, render targets,
        /// levels and cameras, and hands shared sound instances to the level objects. The order of
        /// the model lists fixes the indices used everywhere else.
        /// </summary>
        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            bumEffect = Content.Load<Effect>("fx\\cabum");
            pauseEffect = Content.Load<Effect>("fx\\pause");
            colorEffect = Content.Load<Effect>("fx\\colorfilter");

            spriteFont = Content.Load<SpriteFont>("textures\\font1");
            xboxFont = Content.Load<SpriteFont>("textures\\xbox");
            //--------MAIN_MENU-------------
            mainMenu = new Menu(new Vector2(140, 280));
            // Item texts double as identifiers. UpdateNotIntro compares selected against these
            // exact strings, so renaming an item means changing those comparisons too.
            mainMenu.AddItem("Start Game");
            mainMenu.AddItem("Options");
            mainMenu.AddItem("Credits");
            // The unlock entry is added only in trial mode. CheckKey and the trial-mode test in
            // UpdateNotIntro rebuild the list without it.
            if(trial)
            mainMenu.AddItem("Unlock Full Game");
            mainMenu.AddItem("Level Editor");
            mainMenu.AddItem("Exit");
            mainMenu.IsActive = true;
            //--------UNLOCK-------------
            unlockMenu = new Menu(new Vector2(140, 280));
            unlockMenu.AddItem("Buy Now");
            unlockMenu.AddItem("Enter License Key");
            unlockMenu.AddItem("Back");
            //--------PAFUSE_MENU---------
            pauseMenu = new Menu(new Vector2(140, 280));
            // At runtime the header is replaced with the dead or level-complete text, and reset to
            // this one when the player pauses.
            pauseMenu.SetHeader("Game Paused");
            pauseMenu.AddItem("Continue");
            pauseMenu.AddItem("Restart Level");
            pauseMenu.AddItem("Back To Menu");
            exitMenu = new Menu(new Vector2(140, 340));
            exitMenu.AddItem("Yes");
            exitMenu.AddItem("No");
            exitMenu.SetHeader("Are You Sure?");
            //--------CREDITE_MENU-----------
            creditsMenu = new Menu(new Vector2(140, 440));
            creditsMenu.AddItem("Back");
            //--------AWARDS_MENU----------
            awardsMenu = new Menu(new Vector2(140, 210));
            awardsMenu.AddItem("Back");
            //--------LEVELEDITOR_MENU------
            leveleditorMenu = new Menu(new Vector2(140, 210));
            leveleditorMenu.AddItem("Back");
            //--------MAP_SELECT_MENU------
            selectLevelMenu = new Menu(new Vector2(-1280, 210));
            // Play is the only item. The level itself is chosen with left and right in
            // UpdateNotIntro.
            selectLevelMenu.AddItem("Play");
            //--------MAP_SELECT_MENU_EDITOR-
            selectLevelEditorMenu = new Menu(new Vector2(140, 210));
            // Next and Previous change current_level_editor and reload the preview, Edit opens the
            // editor, and Back returns to the main menu.
            selectLevelEditorMenu.AddItem("Edit");
            selectLevelEditorMenu.AddItem("Next");
            selectLevelEditorMenu.AddItem("Previous");
            selectLevelEditorMenu.AddItem("Back");
            selectLevelEditorMenu.SetHeader("Select Level");
            //--------OPTIONS_MENU-------------
            optionsMenu = new Menu(new Vector2(140, 280));
            // Sound Volume, Music Volume, Resolution and Full Screen react to left and right. Back
            // and Apply Resolution react to Enter.
            optionsMenu.AddItem("Sound Volume");
            optionsMenu.AddItem("Music Volume");
            optionsMenu.AddItem("Resolution");
            optionsMenu.AddItem("Full Screen");
            optionsMenu.AddItem("Apply Resolution");
            optionsMenu.AddItem("Back");



            // Every target here has a 24-bit depth buffer and an 8-bit stencil buffer, because 3D
            // models are drawn into them.
            rTrg = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            // Half size: 400x300 at 800x600. DrawNotIntro shows it at 80% of that size in the
            // selection screens.
            preview = new RenderTarget2D(GraphicsDevice, width / 2, height / 2, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            blurbackground = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            finalScreen = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);
            lastScreen = new RenderTarget2D(GraphicsDevice, width, height, false, SurfaceFormat.Color, DepthFormat.Depth24Stencil8);

            sky1 = Content.Load<Texture2D>("textures\\sky1");
            sky2 = Content.Load<Texture2D>("textures\\sky2");
            sky3 = Content.Load<Texture2D>("textures\\sky3");
            logo = Content.Load<Texture2D>("textures\\newlogo");
            pixel = Content.Load<Texture2D>("textures\\pixel");
            heroskin = Content.Load<Texture2D>("textures\\heroskin");
            heroskin2 = Content.Load<Texture2D>("textures\\heroskin2");
            heroskin3 = Content.Load<Texture2D>("textures\\heroskin3");

            // The scale factors are read once here, so the dialog keeps the layout of the
            // resolution chosen at startup.
            dialog = new Dialog("psss...", pixel, k_width, k_height);

            mainHint = new PopUp(pixel);
            // Each pop-up is shown once and then marked inactive, so it starts hidden. Later Show
            // or EditorShow calls set the real text and position.
            mainHint.Show(new Vector2(300, 200), "Null", k_width, k_height);
            mainHint.IsActive = false;
            editor_text_hint = new PopUp(pixel);
            editor_text_hint.Show(new Vector2(300, 200), "Null", k_width, k_height);
            editor_text_hint.IsActive = false;
            //------models-------
            MeshList.Add(Content.Load<Model>("models\\block1"));//0
            MeshList.Add(Content.Load<Model>("models\\block1_1"));//1
            MeshList.Add(Content.Load<Model>("models\\block1_2"));//2
            MeshList.Add(Content.Load<Model>("models\\lestnica"));//3
            MeshList.Add(Content.Load<Model>("models\\gold"));//4
            MeshList.Add(Content.Load<Model>("models\\kirka"));//5
            MeshList.Add(Content.Load<Model>("models\\box"));//6
            MeshList.Add(Content.Load<Model>("models\\rope"));//7
            MeshList.Add(Content.Load<Model>("models\\block_bg"));//8
            MeshList.Add(Content.Load<Model>("models\\shtik_up"));//9
            MeshList.Add(Content.Load<Model>("models\\shtik_down"));//10
            MeshList.Add(Content.Load<Model>("models\\shtik_left"));//11
            MeshList.Add(Content.Load<Model>("models\\shtik_right"));//12
            MeshList.Add(Content.Load<Model>("models\\block1_3"));//13
            MeshList.Add(Content.Load<Model>("models\\block1_4"));//14
            MeshList.Add(Content.Load<Model>("models\\rune"));//15
            MeshList.Add(Content.Load<Model>("models\\lesnticafixed"));//16
            MeshList.Add(Content.Load<Model>("models\\lift"));//17
            MeshList.Add(Content.Load<Model>("models\\sign"));//18
            MeshList.Add(Content.Load<Model>("models\\skull"));//19
            MeshList.Add(Content.Load<Model>("models\\skull2"));//20
            MeshList.Add(Content.Load<Model>("models\\shot"));//21
            MeshList.Add(Content.Load<Model>("models\\block_gold"));//22
            MeshList.Add(Content.Load<Model>("models\\dynamite"));//23
            MeshList.Add(Content.Load<Model>("models\\block_solid"));//24
            MeshList.Add(Content.Load<Model>("models\\skoba_left"));//25
            MeshList.Add(Content.Load<Model>("models\\skoba_right"));//26
            MeshList.Add(Content.Load<Model>("models\\mine"));//27
            MeshList.Add(Content.Load<Model>("models\\skull3"));//28
            MeshList.Add(Content.Load<Model>("models\\npc1"));//29
            MeshList.Add(Content.Load<Model>("models\\npc2"));//30
            MeshList.Add(Content.Load<Model>("models\\skelet"));//31
            MeshList.Add(Content.Load<Model>("models\\block11"));//32
            MeshList.Add(Content.Load<Model>("models\\block11_1"));//33
            MeshList.Add(Content.Load<Model>("models\\block11_2"));//34
            MeshList.Add(Content.Load<Model>("models\\block11_3"));//35
            MeshList.Add(Content.Load<Model>("models\\block_gold1"));//36
            MeshList.Add(Content.Load<Model>("models\\block21"));//37
            MeshList.Add(Content.Load<Model>("models\\block21_1"));//38
            MeshList.Add(Content.Load<Model>("models\\block21_2"));//39
            MeshList.Add(Content.Load<Model>("models\\block21_3"));//40
            MeshList.Add(Content.Load<Model>("models\\block_gold2"));//41
            MeshList.Add(Content.Load<Model>("models\\decor1"));//42
            MeshList.Add(Content.Load<Model>("models\\decor2"));//43
            MeshList.Add(Content.Load<Model>("models\\decor3"));//44
            MeshList.Add(Content.Load<Model>("models\\decor4"));//45
            MeshList.Add(Content.Load<Model>("models\\decor5"));//46
            // Index 47 reuses the gold model, whereas InstancedMeshList holds at 47 the star mesh
            // that levelStars uses.
            MeshList.Add(Content.Load<Model>("models\\gold"));//47
            MeshList.Add(Content.Load<Model>("models\\decor6"));//48
            MeshList.Add(Content.Load<Model>("models\\decor7"));//49
            // Each preset gives a display name, a scale and an index into MeshList. Placing one in
            // the editor creates a Block with that scale and index. Several presets share a mesh
            // and differ in scale or name, such as Skull and SmallSkullsGenerator, both on mesh
            // 20.
            presetList.Add(new Preset("Block", new Vector3(0.8f, 0.65f, 1f), 0));
            presetList.Add(new Preset("BlockGreenUP", new Vector3(0.8f, 0.65f, 1f), 1));
            presetList.Add(new Preset("BlockGreenDown", new Vector3(0.8f, 0.65f, 1f), 2));
            presetList.Add(new Preset("BlockDoubleGreen", new Vector3(0.8f, 0.65f, 1f), 13));
            presetList.Add(new Preset("BlockGold", new Vector3(0.85f, 0.65f, 1f), 22));
            presetList.Add(new Preset("RockBlock", new Vector3(0.8f, 0.65f, 1f), 24));
            presetList.Add(new Preset("PlatformBlock", new Vector3(0.8f, 0.65f, 0.5f), 14));
            presetList.Add(new Preset("Lift", new Vector3(0.7f, 0.65f, 0.5f), 17));
            presetList.Add(new Preset("Ladder", new Vector3(0.8f, 0.7f, 0.8f), 3));
            presetList.Add(new Preset("LadderFixed", new Vector3(0.8f, 0.7f, 0.8f), 16));
            presetList.Add(new Preset("SkobaLeft", new Vector3(1f, 0.6f, 0.2f), 25));
            presetList.Add(new Preset("SkobaRight", new Vector3(1f, 0.6f, 0.2f), 26));

            presetList.Add(new Preset("Gold", new Vector3(0.4f, 0.4f, 0.2f), 4));
            presetList.Add(new Preset("Rune", new Vector3(0.4f, 0.4f, 0.2f), 15));
            presetList.Add(new Preset("Kirka", new Vector3(0.5f, 0.5f, 0.2f), 5));
            presetList.Add(new Preset("Rope", new Vector3(0.85f, 0.5f, 0.2f), 7));
            presetList.Add(new Preset("Mine", new Vector3(0.6f, 0.6f, 0.6f), 27));

            presetList.Add(new Preset("PikeUP", new Vector3(0.8f, 0.65f, 1f), 9));
            presetList.Add(new Preset("PikeDOWN", new Vector3(0.8f, 0.65f, 1f), 10));
            presetList.Add(new Preset("PikeLEFT", new Vector3(0.8f, 0.65f, 1f), 11));
            presetList.Add(new Preset("PikeRIGHT", new Vector3(0.8f, 0.65f, 1f), 12));

            presetList.Add(new Preset("WayPoint", new Vector3(0.2f, 0.2f, 0.2f), 6));
            presetList.Add(new Preset("Sign", new Vector3(0.7f, 0.65f, 0.2f), 18));
            presetList.Add(new Preset("Skull", new Vector3(0.9f, 1f, 1f), 20));
            presetList.Add(new Preset("SmallSkullsGenerator", new Vector3(0.45f, 0.45f, 1f), 20));
            presetList.Add(new Preset("FireSkull", new Vector3(0.85f, 1.1f, 1f), 19));
            presetList.Add(new Preset("SmallFireSkullsGenerator", new Vector3(0.49f, 0.54f, 0.99f), 19));
            presetList.Add(new Preset("MegaSkull", new Vector3(0.85f, 1.1f, 1f), 28));
            presetList.Add(new Preset("SmallMegaSkullsGenerator", new Vector3(0.49f, 0.54f, 0.99f), 28));
            presetList.Add(new Preset("Skelet", new Vector3(1.2f, 1f, 0.5f), 31));
            presetList.Add(new Preset("Dynamite", new Vector3(0.8f, 0.55f, 1f), 23));
            presetList.Add(new Preset("NPC1", new Vector3(0.45f, 0.5f, 0.5f), 29));
            presetList.Add(new Preset("WorldMaster", new Vector3(0.45f, 0.5f, 0.5f), 30));
            presetList.Add(new Preset("Listok", new Vector3(0.6f, 0.6f, 1.1f), 42));
            presetList.Add(new Preset("Listok2", new Vector3(0.6f, 0.6f, 1.1f), 43));
            presetList.Add(new Preset("Listok3", new Vector3(0.6f, 0.6f, 1.1f), 44));
            presetList.Add(new Preset("ColdListva1", new Vector3(0.6f, 0.6f, 1.1f), 45));
            presetList.Add(new Preset("ColdListva2", new Vector3(0.6f, 0.6f, 1.1f), 46));
            presetList.Add(new Preset("ColdListva3", new Vector3(0.6f, 0.6f, 1.1f), 48));
            presetList.Add(new Preset("SmallSkulz", new Vector3(0.6f, 0.6f, 1.1f), 49));

            // Same order as MeshList, so an index means the same object in both lists, except at
            // 47.
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block1")));//0
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block1_1")));//1
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block1_2")));//2
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\lestnica")));//3
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\gold")));//4
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\kirka")));//5
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\box")));//6
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\rope")));//7
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block_bg")));//8
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\shtik_up")));//9
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\shtik_down")));//10
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\shtik_left")));//11
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\shtik_right")));//12
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block1_3")));//13
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block1_4")));//14
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\rune")));//15
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\lesnticafixed")));//16
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\lift")));//17
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\sign")));//18
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\skull")));//19
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\skull2")));//20
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\shot")));//21
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block_gold")));//22
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\dynamite")));//23
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block_solid")));//24
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\skoba_left")));//25
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\skoba_right")));//26
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\mine")));//27
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\skull3")));//28
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\npc1")));//29
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\npc2")));//30
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\skelet")));//31
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block11")));//32
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block11_1")));//33
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block11_2")));//34
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block11_3")));//35
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block_gold1")));//36
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block21")));//37
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block21_1")));//38
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block21_2")));//39
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block21_3")));//40
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\block_gold2")));//41
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\decor1")));//42
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\decor2")));//43
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\decor3")));//44
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\decor4")));//45
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\decor5")));//46
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\star")));//47
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\decor6")));//48
            InstancedMeshList.Add(new InstancedModel(Content.Load<Model>("models\\instancing\\decor7")));//49
            // Each instanced model needs the graphics device before it can be drawn.
            foreach (InstancedModel m in InstancedMeshList) m.Initialize(GraphicsDevice);

            pm = new PartManager();
            pm.AddPartMesh(new InstancedModel(Content.Load<Model>("models\\instancing\\parts\\part1")), graphics.GraphicsDevice);
            pm.AddPartMesh(new InstancedModel(Content.Load<Model>("models\\instancing\\parts\\part2")), graphics.GraphicsDevice);
            pm.AddPartMesh(new InstancedModel(Content.Load<Model>("models\\instancing\\parts\\part3")), graphics.GraphicsDevice);
            pm.AddPartMesh(new InstancedModel(Content.Load<Model>("models\\instancing\\parts\\part4")), graphics.GraphicsDevice);
            pm.AddPartMesh(new InstancedModel(Content.Load<Model>("models\\instancing\\parts\\part5")), graphics.GraphicsDevice);
            pm.AddPartMesh(new InstancedModel(Content.Load<Model>("models\\instancing\\parts\\block1")), graphics.GraphicsDevice);
            // Editor cursor, drawn with the box mesh at index 6.
            cursor = new Block(Vector3.Zero, new Vector3(0.65f, 0.65f, 0.4f), 6, 0, MeshList);
            // Built with the editor flag, which is false at this point.
            level = new Level(MeshList, InstancedMeshList, editor, heroskin, heroskin2, heroskin3, false);
            level.pm = pm;
            level.NPCMesh = new FrameModel(0.12f);
            // Frames are listed 1, 2, 3, 2, 1, so the animation plays forward and then back. The
            // hero's stand and rope animations repeat frames the same way.
            level.NPCMesh.AddFrame(Content.Load<Model>("models\\npcanim\\npc1_1"));
            level.NPCMesh.AddFrame(Content.Load<Model>("models\\npcanim\\npc1_2"));
            level.NPCMesh.AddFrame(Content.Load<Model>("models\\npcanim\\npc1_3"));
            level.NPCMesh.AddFrame(Content.Load<Model>("models\\npcanim\\npc1_2"));
            level.NPCMesh.AddFrame(Content.Load<Model>("models\\npcanim\\npc1_1"));
            level.skeletMesh = new FrameModel(0.12f);
            level.skeletMesh.AddFrame(Content.Load<Model>("models\\enemyanim\\skelet"));
            level.skeletMesh.AddFrame(Content.Load<Model>("models\\enemyanim\\skelet1"));
            level.skeletMesh.AddFrame(Content.Load<Model>("models\\enemyanim\\skelet"));
            level.skeletMesh.AddFrame(Content.Load<Model>("models\\enemyanim\\skelet2"));
            level.hero.mesh = new FrameModel(0f);
            level.hero.mesh.AddFrame(Content.Load<Model>("models\\heroanim\\hero1"));
            level.hero.mesh.AddFrame(Content.Load<Model>("models\\heroanim\\hero2"));
            level.hero.mesh.AddFrame(Content.Load<Model>("models\\heroanim\\hero1"));
            level.hero.mesh.AddFrame(Content.Load<Model>("models\\heroanim\\hero3"));
            level.hero.mesh_jump = new FrameModel(0f);
            level.hero.mesh_jump.AddFrame(Content.Load<Model>("models\\heroanim\\hero_jump"));
            level.hero.mesh_lest = new FrameModel(0f);
            level.hero.mesh_lest.AddFrame(Content.Load<Model>("models\\heroanim\\hero_lest1"));
            level.hero.mesh_lest.AddFrame(Content.Load<Model>("models\\heroanim\\hero_lest2"));
            level.hero.mesh_stand = new FrameModel(0.15f);
            level.hero.mesh_stand.AddFrame(Content.Load<Model>("models\\heroanim\\hero_stand1"));
            level.hero.mesh_stand.AddFrame(Content.Load<Model>("models\\heroanim\\hero_stand2"));
            level.hero.mesh_stand.AddFrame(Content.Load<Model>("models\\heroanim\\hero_stand3"));
            level.hero.mesh_stand.AddFrame(Content.Load<Model>("models\\heroanim\\hero_stand2"));
            level.hero.mesh_stand.AddFrame(Content.Load<Model>("models\\heroanim\\hero_stand1"));
            level.hero.mesh_rope = new FrameModel(0f);
            level.hero.mesh_rope.AddFrame(Content.Load<Model>("models\\heroanim\\hero_rope1"));
            level.hero.mesh_rope.AddFrame(Content.Load<Model>("models\\heroanim\\hero_rope2"));
            level.hero.mesh_rope.AddFrame(Content.Load<Model>("models\\heroanim\\hero_rope3"));
            level.hero.mesh_rope.AddFrame(Content.Load<Model>("models\\heroanim\\hero_rope2"));
            level.hero.mesh_skoba = new FrameModel(0f);
            level.hero.mesh_skoba.AddFrame(Content.Load<Model>("models\\heroanim\\hero_skoba1"));
            level.hero.mesh_skoba.AddFrame(Content.Load<Model>("models\\heroanim\\hero_skoba2"));
            // Preview instance. It is built with true as its last argument instead of level's
            // false, its hero is removed, and it is built right away so the selection screen has
            // something to show.
            levelShow = new Level(MeshList, InstancedMeshList, editor, heroskin, heroskin2, heroskin3, true);
            levelShow.hero = null;
            levelShow.LoadLevel(current_level);
            levelShow.BuildLevelForGame();

            // level.GetLevel maps a position in the level order to the value LoadLevel takes.
            // Position 0 is the level shown behind the menus.
            level.LoadLevel(level.GetLevel(0));

            // Rain instances the box mesh and the star field uses the star mesh at index 47; both
            // are drawn with camera_editor.
            levelRain = new Rain(400, InstancedMeshList[6]);
            levelStars = new BackList(InstancedMeshList[47]);

            Viewport viewport = graphics.GraphicsDevice.Viewport;
            // All three cameras use the viewport's aspect ratio; 800/600 gives about 1.333.
            camera = new Camera((float)viewport.Width / (float)viewport.Height, Vector3.Zero);
            camera_editor = new Camera((float)viewport.Width / (float)viewport.Height, Vector3.Zero);
            camera_preview = new Camera((float)viewport.Width / (float)viewport.Height, Vector3.Zero);
            // Starting depth only. UpdateNotIntro sets this Z to camera_distance + 20 every frame.
            camera_preview.position = new Vector3(0, 0, 70f);

            teleport_s = Content.Load<SoundEffect>("sounds\\teleport");

            // editor is false here, so level 0 is built for play and animates behind the menus.
            if (editor == false)
                level.BuildLevelForGame();

            // XACT project, wave bank and sound bank. The menu cue is fetched here but not
            // started. PlayMusic starts it later because played_song is still empty.
            audioEngine = new AudioEngine("Content\\Music\\MegaRunnerMusic.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\Music\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Music\\Sound Bank.xsb");
            musicCue = soundBank.GetCue("menu");
            musicCategory = audioEngine.GetCategory("Music");
            flip_s = Content.Load<SoundEffect>("sounds\\flip");
            level.collect_s = Content.Load<SoundEffect>("sounds\\collect2");
            level.collect_s2 = Content.Load<SoundEffect>("sounds\\collect");
            level.dig_s = Content.Load<SoundEffect>("sounds\\dig");
            menumove_s = Content.Load<SoundEffect>("sounds\\menu_move");
            menuselect_s = Content.Load<SoundEffect>("sounds\\menu_select");
            read_s = Content.Load<SoundEffect>("sounds\\read");
            // Looped, so a single Play keeps sounding until UpdateNotIntro stops it once the text
            // is fully shown.
            read_s_Instance = read_s.CreateInstance();
            read_s_Instance.IsLooped = true;
            level.bum_s = Content.Load<SoundEffect>("sounds\\bum");
            SoundEffect falling_s = Content.Load<SoundEffect>("sounds\\falling");
            // The level receives single instances, so each of these sounds plays only one copy at
            // a time.
            level.fallInstance = falling_s.CreateInstance();
            SoundEffect jump_s = Content.Load<SoundEffect>("sounds\\jump");
            level.jumpInstance = jump_s.CreateInstance();
            SoundEffect dead_s = Content.Load<SoundEffect>("sounds\\dead");
            level.deadInstance = dead_s.CreateInstance();
            SoundEffect footstep = Content.Load<SoundEffect>("sounds\\footstep");
            level.footstepInstance = footstep.CreateInstance();
            level.footstepInstance.IsLooped = true;
            // Both level objects share the same footstep instance, so whichever level is being
            // updated controls that one sound.
            levelShow.footstepInstance = level.footstepInstance;

            // Long thin bars using the alphabox mesh, one vertical and one horizontal, crossing at
            // the origin.
            center_v = new Block(Vector3.Zero, new Vector3(0.2f, 100f, 0.01f), 6, 0, MeshList);
            center_v.mesh = Content.Load<Model>("models\\alphabox");
            center_h = new Block(Vector3.Zero, new Vector3(100f, 0.2f, 0.01f), 6, 0, MeshList);
            center_h.mesh = Content.Load<Model>("models\\alphabox");

            // Both snapshots start out equal, so the first frame sees no key going down.
            now = Keyboard.GetState();
            pre = Keyboard.GetState();
        }

        /// <summary>
        /// Picks the world track from Playlevel: up to 15 plays world1, 16 to 30 plays world2, and
        /// 31 to 2245 plays world3. For example, Playlevel 20 gives world2. Above 2245 nothing
        /// changes. Asking for the track that is already playing does nothing, since both this
        /// method and PlayMusic compare against played_song.
        /// </summary>
        public void PlayMusicWorld()
        {
            if (Playlevel <= 15)
            {
                if (played_song != "world1")
                {
                    PlayMusic("world1");
                }
            }
            if (Playlevel <= 30 && Playlevel > 15)
            {
                if (played_song != "world2")
                {
                    PlayMusic("world2");
                }
            }
            if (Playlevel <= 2245 && Playlevel > 30)
            {
                if (played_song != "world3")
                {
                    PlayMusic("world3");
                }
            }
        }

        /// <summary>
        /// Switches music by stopping the current cue at once and fetching a fresh cue from the
        /// sound bank, because an XACT cue cannot be played again once it has stopped. Only the
        /// four names tested here map to cues. played_song records the request, so repeated calls
        /// are ignored.
        /// </summary>
        public void PlayMusic(string track)
        {
            
            if (played_song != track)
            {
                musicCue.Stop(AudioStopOptions.Immediate);
                if (track == "menu")
                {
                    musicCue = soundBank.GetCue("menu");
                }
                if (track == "world1")
                {
                    musicCue = soundBank.GetCue("world1");
                }
                if (track == "world2")
                {
                    musicCue = soundBank.GetCue("world2");
                }
                if (track == "world3")
                {
                    musicCue = soundBank.GetCue("world3");
                }
                played_song = track;
                musicCue.Play();
            }
        }

        /// <summary>
        /// Clears any dialog left over from the previous level. It is called after every level
        /// load: it resets the level's dialog flag and text, returns the dialog box to its first
        /// state, and sets the hero's origin to (-200, -200, 0).
        /// </summary>
        private void KillDialog()
        {
            level.hero.origin =  new Vector3(-200, -200, 0);
            level.dialog_show = false;
            level.dialog_text = "";
            dialog.Init();
            dialog.state = 0;
        }

        protected override void UnloadContent()
        {
            
        }

        public void SelectStorage()
        {
        }

        /// <summary>
        /// Polls the storage selector held in result. Once the call is complete it ends the
        /// selector. With a connected device it marks a device as present and loads the save;
        /// otherwise nodevice is set to true. result must not be null when this runs.
        /// </summary>
        public void WaitDeviceToSelect()
        {

            if (result.IsCompleted)
            {
                WaitSaveDevice = false;
                storageDevice = StorageDevice.EndShowSelector(result);
                if (storageDevice != null && storageDevice.IsConnected)
                {
                    nodevice = false;
                    LoadGame();
                }
                else
                {
                    nodevice = true;
                }
            }
        }

        /// <summary>
        /// The message box is requested only while the Guide is hidden, because BeginShowMessageBox
        /// throws when the Guide is already visible. The call returns at once and the box's answer
        /// is not read.
        /// </summary>
        public void StorageDisconnected()
        {
            if (!Guide.IsVisible)
            {
                List<string> o = new List<string>();
                o.Add("OK");
                Guide.BeginShowMessageBox("WARNING!", "Selected Storage Device Disconnected!!!\nNo Save/Load available!!!", o, 0, MessageBoxIcon.Warning, null, null);
            }
        }

        /// <summary>
        /// Reads the save file written by SaveGame: one byte of completed levels, one byte of
        /// current level, then the sound and music volumes as 4-byte floats, 10 bytes in all. If
        /// the store raises IsolatedStorageException, the defaults are used: no levels done, level
        /// 1, sound 0.8, music 1.0. Either way the level receives the volumes scaled by 0.4, so 0.8
        /// becomes 0.32.
        /// </summary>
        public void LoadGame()
        {
            try
            {

                IsolatedStorageFile userStorage = IsolatedStorageFile.GetMachineStoreForAssembly();
                BinaryReader fileIn = new BinaryReader(userStorage.OpenFile("save.sav", System.IO.FileMode.Open));

                completed_levels = fileIn.ReadByte();
                current_level = fileIn.ReadByte();
                GlobalSoundVolume = fileIn.ReadSingle();
                GlobalMusicVolume = fileIn.ReadSingle();

                fileIn.Close();

            }
            catch (IsolatedStorageException)
            {
                completed_levels = 0;
                current_level = 1;
                GlobalSoundVolume = 0.8f;
                GlobalMusicVolume = 1.0f;
            }

            level.soundvolume = GlobalSoundVolume * 0.4f;
            level.music_volume = GlobalMusicVolume * 0.4f;
        }

        /// <summary>
        /// Writes the same 10-byte layout that LoadGame reads; FileMode.Create replaces any older
        /// file. The two level values are cast to byte, so each is stored unchanged only while it
        /// stays between 0 and 255.
        /// </summary>
        public void SaveGame()
        {
            IsolatedStorageFile userStorage = IsolatedStorageFile.GetMachineStoreForAssembly();
            BinaryWriter fileOut = new BinaryWriter(userStorage.OpenFile("save.sav", System.IO.FileMode.Create));

            fileOut.Write((byte)completed_levels);
            fileOut.Write((byte)current_level);
            fileOut.Write(GlobalSoundVolume);
            fileOut.Write(GlobalMusicVolume);

            fileOut.Close();
        }

        /// <summary>
        /// Highest level finished when playing by level order. Play starts a level only when
        /// current_level is at most completed_levels + 1.
        /// </summary>
        public int completed_levels = 0;

        /// <summary>
        /// BinaryWriter.Write(string) stores a length prefix before the characters, which is the
        /// form LoadLicenseKey reads back with ReadString.
        /// </summary>
        public void SaveLicenceKey()
        {
            BinaryWriter fileOut = new BinaryWriter(File.OpenWrite("license.key"));
            fileOut.Write(licenseKey);
            fileOut.Close();
        }
        
        /// <summary>
        /// First compares the byte lengths of several bundled level files with fixed values and
        /// calls Exit on any mismatch. Exit only requests shutdown, so the method carries on.
        /// </summary>
        public void LoadLicenseKey()
        {
            FileInfo info = new FileInfo("Content/levels/level1.lvl");
            if (info.Length != 2527) this.Exit();
            
            FileInfo info2 = new FileInfo("Content/levels/level4.lvl");
            if (info2.Length != 2657) this.Exit();

            FileInfo info3 = new FileInfo("Content/levels/level15.lvl");
            if (info3.Length != 3873) this.Exit();

            FileInfo info4 = new FileInfo("Content/levels/level10.lvl");
            if (info4.Length != 4538) this.Exit();

            FileInfo info5 = new FileInfo("Content/levels/level5.lvl");
            if (info5.Length != 3975) this.Exit();

            FileInfo info6 = new FileInfo("Content/levels/level22.lvl");
            if (info6.Length != 3057) this.Exit();

            FileInfo info7 = new FileInfo("Content/levels/tlevel28.lvl");
            if (info7.Length != 1189) this.Exit();

            // Reads the stored key as a length-prefixed string from the title's content and checks
            // it with CheckKey. A missing file leaves the key empty and the game in trial mode.
            try
            {
                BinaryReader fileIn = new BinaryReader(TitleContainer.OpenStream("license.key"));

                licenseKey = fileIn.ReadString();

                fileIn.Close();
                CheckKey();
            }
            catch (System.IO.FileNotFoundException)
            {
                licenseKey = "";
            }
        }

        /// <summary>
        /// Writes the full-screen flag, then the preferred width and height, 9 bytes in all, in the
        /// order LoadSetting reads them.
        /// </summary>
        public void SaveSettings()
        {
            IsolatedStorageFile userStorage = IsolatedStorageFile.GetMachineStoreForAssembly();
            BinaryWriter fileOut = new BinaryWriter(userStorage.OpenFile("settings.ini", System.IO.FileMode.Create));

            fileOut.Write(graphics.IsFullScreen);
            fileOut.Write(graphics.PreferredBackBufferWidth);
            fileOut.Write(graphics.PreferredBackBufferHeight);

            fileOut.Close();
        }

        /// <summary>
        /// Returns the index in resolutions of the preferred back-buffer size, or 0 when that size
        /// is not listed. With 800x600 unlisted, NextResolution then moves to index 1.
        /// </summary>
        private int GetCurrentRes()
        {
            for (int i = 0; i < resolutions.Count; i++)
            {
                if (graphics.PreferredBackBufferWidth == resolutions[i].X && graphics.PreferredBackBufferHeight == resolutions[i].Y)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// Only the preferred size changes. ApplyChanges is not called, so the new size appears in
        /// the options text and takes effect after Apply Resolution restarts the game. At the last
        /// index the size stays the same.
        /// </summary>
        public void NextResolution()
        {
            int current = GetCurrentRes();

            if (current < resolutions.Count - 1)
            {
                current++;
                graphics.PreferredBackBufferWidth = (int)resolutions[current].X;
                graphics.PreferredBackBufferHeight = (int)resolutions[current].Y;
            }
        }

        /// <summary>
        /// Mirror of NextResolution. At index 0, which includes an unlisted size, nothing changes.
        /// </summary>
        public void PreviousResolution()
        {
            int current = GetCurrentRes();

            if (current > 0)
            {
                current--;
                graphics.PreferredBackBufferWidth = (int)resolutions[current].X;
                graphics.PreferredBackBufferHeight = (int)resolutions[current].Y;
            }
        }

        /// <summary>
        /// Collects each width/height pair once, because the adapter lists the same size several
        /// times for different formats. The order follows the adapter's list.
        /// </summary>
        public void FillResolutionsList()
        {
            resolutions.Clear();

            foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                bool found = false;
                foreach (Vector2 vector in resolutions)
                {
                    if ((int)vector.X == mode.Width && (int)vector.Y == mode.Height) found = true;
                }
                if (!found) resolutions.Add(new Vector2(mode.Width, mode.Height));
            }
        }

        /// <summary>
        /// Fills the resolution list, then reads settings.ini: full-screen flag, width, height. On
        /// IsolatedStorageException it falls back to an 800x600 window and saves that at once.
        /// width, height and the scale factors come from the result; 1024x768 gives k_width 0.8 and
        /// k_height about 1.067.
        /// </summary>
        public void LoadSetting()
        {
            FillResolutionsList();

            try
            {
                IsolatedStorageFile userStorage = IsolatedStorageFile.GetMachineStoreForAssembly();
                BinaryReader fileIn = new BinaryReader(userStorage.OpenFile("settings.ini", System.IO.FileMode.Open));

                graphics.IsFullScreen = fileIn.ReadBoolean();
                graphics.PreferredBackBufferWidth = fileIn.ReadInt32();
                graphics.PreferredBackBufferHeight = fileIn.ReadInt32();

                fileIn.Close();

            }
            catch (IsolatedStorageException)
            {
                graphics.IsFullScreen = false;
                graphics.PreferredBackBufferWidth = 800;
                graphics.PreferredBackBufferHeight = 600;
                SaveSettings();
            }

            width = graphics.PreferredBackBufferWidth;
            height = graphics.PreferredBackBufferHeight;
            k_width = width / 1280f;
            k_height = height / 720f;
        }

        /// <summary>
        /// Regenerates the accepted keys from a Random seeded with a constant, so the sequence is
        /// the same on every run. It makes 99 candidates, each four digits, a dash and four digits,
        /// and Next(0, 9) yields digits 0 to 8 only. On a match trial is cleared. If the menus
        /// already exist, the levels' trial flags are updated, the main menu is rebuilt without the
        /// unlock entry, and the key is saved. The loop keeps going after a match.
        /// </summary>
        public void CheckKey()
        {
            Random r = new Random(1000);
            string correct = "";
            for (int i = 1; i < 100; i++)
            {
                correct = "";
                for (int e = 0; e < 4; e++)
                {
                    correct += r.Next(0, 9).ToString();
                }
                correct += "-";
                for (int e = 0; e < 4; e++)
                {
                    correct += r.Next(0, 9).ToString();
                }
                if (licenseKey == correct)
                {
                    trial = false;
                    if (mainMenu != null)
                    {
                        level.trial = levelShow.trial = trial;
                        mainMenu.Clear();
                        mainMenu.AddItem("Start Game");
                        mainMenu.AddItem("Options");
                        mainMenu.AddItem("Credits");
                        mainMenu.AddItem("Level Editor");
                        mainMenu.AddItem("Exit");
                        SaveLicenceKey();
                    }
                }
            }
        }

        /// <summary>
        /// Next slot to fill, from 1 to 10. Slots 1 to 4 and 6 to 9 take digits, slot 5 is the
        /// dash, and slot 10 means the key is complete.
        /// </summary>
        int currentKeyPosition = 1;
        bool enterKey = false;
        /// <summary>
        /// Appends one digit while the key is incomplete. Trace: starting from slot 1, four digits
        /// bring the slot to 5, which appends the dash and jumps to 6; four more digits reach 10,
        /// which runs CheckKey. Digits typed at slot 10 are ignored.
        /// </summary>
        public void AddToKey(int num)
        {
            if (currentKeyPosition < 10)
            {
                licenseKey += num.ToString();
                currentKeyPosition++;
                if (currentKeyPosition == 5)
                {
                    licenseKey += "-";
                    currentKeyPosition = 6;
                }
                if (currentKeyPosition == 10)
                {
                    CheckKey();
                }
            }
        }

        /// <summary>
        /// Runs one frame after the intro, in this order: key entry and trial state, menu and level
        /// updates, camera, dialog and hint handling, Escape, then screen-specific input for menus,
        /// gameplay or the editor. escapeHandled and enterHandled mark a press as used once a menu
        /// has acted on it, and the later menu checks that test the flag ignore that press.
        /// </summary>
        public void UpdateNotIntro(GameTime gameTime)
        {
            // Nothing in this method sets it to true, so the main block below runs every frame and
            // PreGlobalPause stays false.
            bool global_pause = false;
            GamePadDisconected = false;
            if (!mainMenu.IsActive)
            {
                // Enter is taken on release here. Once all eight digits are typed, it closes key
                // entry and returns to the main menu.
                if (now.IsKeyUp(Keys.Enter) && pre.IsKeyDown(Keys.Enter))
                {
                    if (currentKeyPosition == 10)
                    {
                        if (enterKey)
                        {
                            enterKey = false;
                            AddToFade();
                            mainMenu.IsActive = true;
                        }
                    }
                }
            }
            // Digit keys count on release, and each one is passed to AddToKey while key entry is
            // open.
            if (trial)
            {
                if (enterKey)
                {
                    if (now.IsKeyUp(Keys.D0) && pre.IsKeyDown(Keys.D0))
                    {
                        AddToKey(0);
                    }
                    if (now.IsKeyUp(Keys.D1) && pre.IsKeyDown(Keys.D1))
                    {
                        AddToKey(1);
                    }
                    if (now.IsKeyUp(Keys.D2) && pre.IsKeyDown(Keys.D2))
                    {
                        AddToKey(2);
                    }
                    if (now.IsKeyUp(Keys.D3) && pre.IsKeyDown(Keys.D3))
                    {
                        AddToKey(3);
                    }
                    if (now.IsKeyUp(Keys.D4) && pre.IsKeyDown(Keys.D4))
                    {
                        AddToKey(4);
                    }
                    if (now.IsKeyUp(Keys.D5) && pre.IsKeyDown(Keys.D5))
                    {
                        AddToKey(5);
                    }
                    if (now.IsKeyUp(Keys.D6) && pre.IsKeyDown(Keys.D6))
                    {
                        AddToKey(6);
                    }
                    if (now.IsKeyUp(Keys.D7) && pre.IsKeyDown(Keys.D7))
                    {
                        AddToKey(7);
                    }
                    if (now.IsKeyUp(Keys.D8) && pre.IsKeyDown(Keys.D8))
                    {
                        AddToKey(8);
                    }
                    if (now.IsKeyUp(Keys.D9) && pre.IsKeyDown(Keys.D9))
                    {
                        AddToKey(9);
                    }
                    // Backspace removes one character. When that brings the slot back to 5, it
                    // also removes the character before it, so from "1234-" at slot 6 one press
                    // leaves "123" at slot 4.
                    if (now.IsKeyUp(Keys.Back) && pre.IsKeyDown(Keys.Back))
                    {
                        if (currentKeyPosition > 1)
                        {
                            licenseKey = licenseKey.Substring(0, licenseKey.Length - 1);
                            currentKeyPosition -= 1;
                            if (currentKeyPosition == 5)
                            {
                                licenseKey = licenseKey.Substring(0, licenseKey.Length - 1);
                                currentKeyPosition -= 1;
                            }
                        }
                    }
                }

                // When the platform reports a full license, trial ends, the levels are updated,
                // and the main menu is rebuilt without the unlock entry and made active. This runs
                // only while trial is true, so it happens at most once.
                if (!Guide.IsTrialMode)
                {
                    trial = false;
                    level.trial = levelShow.trial = false;
                    mainMenu.Clear();
                    mainMenu.AddItem("Start Game");
                    mainMenu.AddItem("Options");
                    mainMenu.AddItem("Credits");
                    mainMenu.AddItem("Level Editor");
                    mainMenu.AddItem("Exit");
                    mainMenu.IsActive = true;
                }
            }
            PreGlobalPause = global_pause;
            if (!global_pause)
            {
                // global_count feeds the shader timers and the preview sway. options_pause keeps
                // falling below zero until the next left or right action resets it.
                global_count++;
                options_pause--;

                // On the main menu screen every menu is updated, whether active or not. On the
                // gameplay screen only pauseMenu is updated.
                if (currentScreen == Screen.MainMenuScreen)
                {
                    mainMenu.Update(gameTime);
                    creditsMenu.Update(gameTime);
                    optionsMenu.Update(gameTime);
                    exitMenu.Update(gameTime);
                    awardsMenu.Update(gameTime);
                    selectLevelMenu.Update(gameTime);
                    selectLevelEditorMenu.Update(gameTime);
                    pauseMenu.Update(gameTime);
                    unlockMenu.Update(gameTime);
                }
                if (currentScreen == Screen.GameplayScreen)
                {
                    // Death or completion opens the pause menu with a matching header. The
                    // IsActive test makes this happen once, and completion also plays the teleport
                    // sound at pitch -1.
                    if (level.hero.dead)
                    {
                        if (!pauseMenu.IsActive)
                        {
                            pauseMenu.IsActive = true;
                            pauseMenu.SetHeader("You Dead");
                        }
                    }
                    if (level.hero.comp)
                    {
                        if (!pauseMenu.IsActive)
                        {
                            pauseMenu.IsActive = true;
                            pauseMenu.SetHeader("Level Complete");
                            teleport_s.Play(level.soundvolume, -1f, 0);
                        }
                    }
                    pauseMenu.Update(gameTime);
                }

                // pm receives the rotation from the previous frame, because rotation is recomputed
                // on the next lines.
                pm.Update(gameTime, rotation);
                
                mainHint.Update(gameTime, spriteFont);
                editor_text_hint.Update(gameTime, spriteFont);

                // The level's angles are in degrees: angle_h becomes yaw and angle_v becomes
                // pitch.
                rotation = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(level.angle_h), MathHelper.ToRadians(level.angle_v), 0);
                // Only one level runs: levelShow while the level-select menu is open, level
                // otherwise. The preview sways by 0.02·sin(global_count·0.1) radians, a full swing
                // about every 63 frames, roughly one second at 60 updates per second.
                if (!selectLevelMenu.IsActive)
                {
                    level.Update(gameTime, rotation, level.rotating, graphics.GraphicsDevice, camera);
                }
                if (selectLevelMenu.IsActive)
                {
                    levelShow.Update(gameTime, Matrix.CreateRotationY(0.02f * (float)Math.Sin(global_count * 0.1f) ), level.rotating, graphics.GraphicsDevice, camera);
                }
                levelRain.Update(gameTime);
                levelStars.Update(gameTime);

                // The camera looks at a tenth of the hero's position, so a hero at (50, 20) gives
                // target (5, 2). While the hero is dead the target stays where it was, and in the
                // editor the cursor takes over.
                if (level.hero.dead == false)
                {
                    camera.target = level.hero.position * 0.1f;
                }
                if (editor == true)
                {
                    camera.target = cursor.position * 0.1f;
                }

                // Depth comes from the level's camera_distance, brought 6 units closer in
                // gameplay; a distance of 30 gives 24.
                camera.position.Z = level.camera_distance;
                if (currentScreen == Screen.GameplayScreen)
                {
                    camera.position.Z = level.camera_distance - 6;
                }
                camera.Update(gameTime);

                // The preview camera sits 20 units further back than the level camera's base
                // distance.
                camera_preview.position.Z = level.camera_distance + 20;
                camera_preview.Update(gameTime);

                // The looped reading sound plays while a dialog page is still being typed
                // (show_next false) or the hint has not yet revealed all its text. It plays at 60%
                // of the sound volume and the lowest pitch, and stops otherwise.
                if ((level.dialog_show && !dialog.show_next) || (mainHint.IsActive && mainHint.draw_text.Length != mainHint.text.Length))
                {
                    read_s_Instance.Volume = level.soundvolume * 0.6f;
                    read_s_Instance.Pitch = -1f;
                    if (read_s_Instance.State == SoundState.Stopped) read_s_Instance.Play();
                }
                else
                {
                    if (read_s_Instance.State == SoundState.Playing) read_s_Instance.Stop();
                }

                // The hint follows level.read_sign. It is shown with the sign's text at a fixed
                // design position when the flag rises, and hidden when the flag falls.
                if (level.read_sign == true)
                {
                    if (!mainHint.IsActive)
                    {   
                        mainHint.Show(new Vector2(650, 620), level.read_text, k_width, k_height);
                    }
                }
                else
                {
                    if (mainHint.IsActive)
                    {
                        mainHint.Hide();
                    }
                }

                // An open level dialog is shown and advanced by a press of Space or A. When the
                // dialog closes itself, the level flag and both texts are cleared so it is not
                // reopened on the next frame.
                if (level.dialog_show == true)
                {
                    if (!dialog.IsActive)
                    {
                        dialog.Show(level.dialog_text);
                    }
                    dialog.Update(gameTime, spriteFont);

                    if (now.IsKeyDown(Keys.Space) && pre.IsKeyUp(Keys.Space) || (now_xbox.Buttons.A == ButtonState.Pressed && pre_xbox.Buttons.A == ButtonState.Released))
                    {
                        dialog.NextPage();
                    }

                    if (!dialog.IsActive)
                    {
                        level.dialog_show = false;
                        dialog.text = "";
                        dialog.draw_text = "";
                    }
                }

                // Escape or B, on the main menu screen or in a paused game, closes the open
                // sub-menu. The checks run in a fixed order and the first match sets
                // escapeHandled, so a menu activated by an earlier check in the same frame is left
                // alone. For example, Escape on the main menu opens exitMenu, and the exitMenu
                // check below then skips.
                bool escapeHandled = false;
                if (currentScreen == Screen.MainMenuScreen || level.pause)
                {
                    if ((now.IsKeyDown(Keys.Escape) && pre.IsKeyUp(Keys.Escape)) || (now_xbox.Buttons.B == ButtonState.Pressed && pre_xbox.Buttons.B == ButtonState.Released))
                    {
                        menumove_s.Play(level.soundvolume, 0, 0);
                        if (enterKey)
                        {
                            if (!escapeHandled)
                            {
                                enterKey = false;
                                licenseKey = "";
                                currentKeyPosition = 1;
                                AddToFade();
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        if (mainMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                AddToFade();
                                mainMenu.IsActive = false;
                                exitMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        if (unlockMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                AddToFade();
                                unlockMenu.IsActive = false;
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        // Leaving options by Escape saves progress and settings, just as the Back
                        // item does.
                        if (optionsMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                SaveGame();
                                SaveSettings();
                                AddToFade();
                                optionsMenu.IsActive = false;
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        if (awardsMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                AddToFade();
                                awardsMenu.IsActive = false;
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        if (creditsMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                AddToFade();
                                creditsMenu.IsActive = false;
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        // Leaving level select saves progress and switches back to the menu music.
                        if (selectLevelMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                AddToFade();
                                SaveGame();
                                selectLevelMenu.IsActive = false;
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                                PlayMusic("menu");
                            }
                        }
                        if (selectLevelEditorMenu.IsActive)
                        { 
                            if (!escapeHandled)
                            {
                                AddToFade();
                                selectLevelEditorMenu.IsActive = false;
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        if (exitMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                AddToFade();
                                exitMenu.IsActive = false;
                                mainMenu.IsActive = true;
                                escapeHandled = true;
                            }
                        }
                        // Escape on the pause menu resumes play. escapeHandled then stops the
                        // block below from pausing again in the same frame.
                        if (pauseMenu.IsActive)
                        {
                            if (!escapeHandled)
                            {
                                level.pause = false;
                                pauseMenu.IsActive = false;
                                escapeHandled = true;
                            }
                        }
                    }
                }

                // An Escape or Start press not used above toggles pause in gameplay, when no
                // dialog is open and the hero is neither dead nor finished. In editor mode it
                // saves the level under Playlevel and closes the game.
                if (escapeHandled == false && !level.dialog_show)
                {
                    if ((now.IsKeyDown(Keys.Escape) && pre.IsKeyUp(Keys.Escape)) || (now_xbox.Buttons.Start == ButtonState.Pressed && pre_xbox.Buttons.Start == ButtonState.Released))
                    {
                        if (editor == true)
                        {
                            level.SaveLevel(Playlevel);
                            this.Exit();
                        }
                        else
                        {
                            if (!level.dialog_show)
                            {
                                if (currentScreen == Screen.GameplayScreen)
                                {
                                    if (!level.hero.dead)
                                    {
                                        if (!level.hero.comp)
                                        {
                                            level.pause = !level.pause;
                                            if (level.pause)
                                            {
                                                pauseMenu.SetHeader("Game Paused");
                                                pauseMenu.IsActive = true;
                                            }
                                            else
                                            {
                                                pauseMenu.IsActive = false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The editor takes over all input. Otherwise gameplay input runs only while the
                // game is not paused, and the menu screens are handled below.
                if (editor == true) UpdateEditor(gameTime);
                else
                {

                    if (currentScreen == Screen.GameplayScreen && level.pause == false)
                    {
                        UpdateGame(gameTime);
                    }
                    if (currentScreen == Screen.MainMenuScreen)
                    {
                        // Up and down are held-key tests, not edges. Each menu moves only while
                        // its own pause value is zero or less, which paces the repeat. The stick
                        // and D-pad work the same way, with a 0.4 threshold.
                        if ((now.IsKeyDown(Keys.Up) || now_xbox.ThumbSticks.Left.Y > 0.4f || now_xbox.DPad.Up == ButtonState.Pressed))
                        {
                            if (mainMenu.IsActive)
                            {
                                if (mainMenu.pause <= 0)
                                {
                                    mainMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (optionsMenu.IsActive)
                            {
                                if (optionsMenu.pause <= 0)
                                {
                                    optionsMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (creditsMenu.IsActive)
                            {
                                if (creditsMenu.pause <= 0)
                                {
                                    creditsMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (exitMenu.IsActive)
                            {
                                if (exitMenu.pause <= 0)
                                {
                                    exitMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (selectLevelMenu.IsActive)
                            {
                                if (selectLevelMenu.pause <= 0)
                                {
                                    selectLevelMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (selectLevelEditorMenu.IsActive)
                            {
                                if (selectLevelEditorMenu.pause <= 0)
                                {
                                    selectLevelEditorMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }

                            if (unlockMenu.IsActive)
                            {
                                if (unlockMenu.pause <= 0)
                                {
                                    unlockMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                        }
                        if ((now.IsKeyDown(Keys.Down) || now_xbox.ThumbSticks.Left.Y < -0.4f || now_xbox.DPad.Down == ButtonState.Pressed))
                        {
                            if (mainMenu.IsActive)
                            {
                                if (mainMenu.pause <= 0)
                                {
                                    mainMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (optionsMenu.IsActive)
                            {
                                if (optionsMenu.pause <= 0)
                                {
                                    optionsMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (creditsMenu.IsActive)
                            {
                                if (creditsMenu.pause <= 0)
                                {
                                    creditsMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (exitMenu.IsActive)
                            {
                                if (exitMenu.pause <= 0)
                                {
                                    exitMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (selectLevelMenu.IsActive)
                            {
                                if (selectLevelMenu.pause <= 0)
                                {
                                    selectLevelMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if (selectLevelEditorMenu.IsActive)
                            {
                                if (selectLevelEditorMenu.pause <= 0)
                                {
                                    selectLevelEditorMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }

                            if (unlockMenu.IsActive)
                            {
                                if (unlockMenu.pause <= 0)
                                {
                                    unlockMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                        }
                        // While options are open, the volumes are pushed to the level every frame
                        // so changes are heard at once. Left and right fire on a key-press edge,
                        // but a tilted stick repeats: after an action options_pause is 16, and the
                        // next action fires 17 frames later, when it has dropped below zero.
                        if (optionsMenu.IsActive == true)
                        {
                            level.soundvolume = GlobalSoundVolume * 0.4f;
                            level.music_volume = GlobalMusicVolume * 0.4f;
                            if ((now.IsKeyDown(Keys.Left) && pre.IsKeyUp(Keys.Left)) || (now_xbox.DPad.Left == ButtonState.Pressed && pre_xbox.DPad.Left == ButtonState.Released) || now_xbox.ThumbSticks.Left.X < -0.2f || now_xbox.ThumbSticks.Right.X < -0.2f)
                            {
                                if (options_pause < 0)
                                {
                                    options_pause = 16;
                                    // Volumes move in steps of 0.1 and are clamped to the range 0
                                    // to 1; 0.05 minus 0.1 is set to 0.
                                    if (optionsMenu.selected == "Sound Volume")
                                    {
                                        if (GlobalSoundVolume > 0)
                                        {
                                            menumove_s.Play(level.soundvolume, 1, 0);
                                            GlobalSoundVolume -= 0.1f;
                                            if (GlobalSoundVolume < 0) GlobalSoundVolume = 0f;
                                   
                                        }
                                    }
                                    // Full screen is toggled and applied immediately, unlike the
                                    // resolution.
                                    if (optionsMenu.selected == "Full Screen")
                                    {
                                        if (graphics.IsFullScreen)
                                        {
                                            graphics.IsFullScreen = false;
                                        }
                                        else
                                        {
                                            graphics.IsFullScreen = true;
                                        }
                                        graphics.ApplyChanges();
                                    }
                                    // Only the preferred size changes here. It is applied through
                                    // Apply Resolution.
                                    if (optionsMenu.selected == "Resolution")
                                    {
                                        PreviousResolution();
                                    }
                                    if (optionsMenu.selected == "Music Volume")
                                    {
                                        if (GlobalMusicVolume > 0)
                                        {
                                            menumove_s.Play(level.soundvolume, 1, 0);
                                            GlobalMusicVolume -= 0.1f;
                                            if (GlobalMusicVolume < 0) GlobalMusicVolume = 0f;
                                        }
                                    }
                                }
                            }
                            if ((now.IsKeyDown(Keys.Right) && pre.IsKeyUp(Keys.Right)) || (now_xbox.DPad.Right == ButtonState.Pressed && pre_xbox.DPad.Right == ButtonState.Released) || now_xbox.ThumbSticks.Left.X > 0.2f || now_xbox.ThumbSticks.Right.X > 0.2f)
                            {
                                if (options_pause < 0)
                                {
                                    options_pause = 16;
                                    if (optionsMenu.selected == "Sound Volume")
                                    {
                                        if (GlobalSoundVolume < 1f)
                                        {
                                            menumove_s.Play(level.soundvolume, 1, 0);
                                            GlobalSoundVolume += 0.1f;
                                            if (GlobalSoundVolume > 1f) GlobalSoundVolume = 1f;
                                        }
                                    }
                                    if (optionsMenu.selected == "Music Volume")
                                    {
                                        if (GlobalMusicVolume < 1f)
                                        {
                                            menumove_s.Play(level.soundvolume, 1, 0);
                                            GlobalMusicVolume += 0.1f;
                                            if (GlobalMusicVolume > 1f) GlobalMusicVolume = 1f;
                                        }
                                    }
                                    if (optionsMenu.selected == "Resolution")
                                    {
                                        NextResolution();
                                    }
                                    if (optionsMenu.selected == "Full Screen")
                                    {
                                        if (graphics.IsFullScreen)
                                        {
                                            graphics.IsFullScreen = false;
                                        }
                                        else
                                        {
                                            graphics.IsFullScreen = true;
                                        }
                                        graphics.ApplyChanges();
                                    }
                                }
                            }
                        }
                        // Left and right step current_level and reload the preview through the
                        // level order. The lower limit is 1. The upper limit is the last index of
                        // level.levelsOrder in the full game and 7 in trial mode.
                        if (selectLevelMenu.IsActive == true)
                        {
                            if ((now.IsKeyDown(Keys.Left) && pre.IsKeyUp(Keys.Left)) || (now_xbox.DPad.Left == ButtonState.Pressed && pre_xbox.DPad.Left == ButtonState.Released) || now_xbox.ThumbSticks.Left.X < -0.2f || now_xbox.ThumbSticks.Right.X < -0.2f)
                            {
                                if (options_pause < 0 && current_level > 1)
                                {
                                    options_pause = 16;
                                    menumove_s.Play(level.soundvolume, 1, 0);
                                    current_level--;
                                    levelShow.LoadLevel(level.GetLevel(current_level));
                                    levelShow.BuildLevelForGame();
                                }
                            }
                            if (!trial)
                            {
                                if ((now.IsKeyDown(Keys.Right) && pre.IsKeyUp(Keys.Right)) || (now_xbox.DPad.Right == ButtonState.Pressed && pre_xbox.DPad.Right == ButtonState.Released) || now_xbox.ThumbSticks.Left.X > 0.2f || now_xbox.ThumbSticks.Right.X > 0.2f)
                                {
                                    if (options_pause < 0 && current_level < level.levelsOrder.Count - 1)
                                    {
                                        options_pause = 16;
                                        menumove_s.Play(level.soundvolume, 1, 0);
                                        current_level++;
                                        levelShow.LoadLevel(level.GetLevel(current_level));
                                        levelShow.BuildLevelForGame();
                                    }
                                }
                            }
                            else
                            {
                                if ((now.IsKeyDown(Keys.Right) && pre.IsKeyUp(Keys.Right)) || (now_xbox.DPad.Right == ButtonState.Pressed && pre_xbox.DPad.Right == ButtonState.Released) || now_xbox.ThumbSticks.Left.X > 0.2f || now_xbox.ThumbSticks.Right.X > 0.2f)
                                {
                                    if (options_pause < 0 && current_level < 7)
                                    {
                                        options_pause = 16;
                                        menumove_s.Play(level.soundvolume, 1, 0);
                                        current_level++;
                                        levelShow.LoadLevel(level.GetLevel(current_level));
                                        levelShow.BuildLevelForGame();
                                    }
                                }
                            }
                        }

                        // Enter or A on the main menu screen. The select sound plays for any
                        // press, and each open menu handles the choice in turn.
                        bool enterHandled = false;

                        if (((now.IsKeyDown(Keys.Enter) && pre.IsKeyUp(Keys.Enter)) || (now_xbox.Buttons.A == ButtonState.Pressed && pre_xbox.Buttons.A == ButtonState.Released)))
                        {
                            menuselect_s.Play(level.soundvolume, 1, 0);
                            if (mainMenu.IsActive)
                            {
                                if (!enterHandled)
                                {
                                    // The main menu closes first, and the chosen item opens its
                                    // sub-menu. Start Game reloads progress, so the preview starts
                                    // at the saved current_level. Level Editor previews level
                                    // number 0.
                                    mainMenu.IsActive = false;
                                    AddToFade();

                                    if (mainMenu.selected == "Credits")
                                    {
                                        creditsMenu.IsActive = true;
                                    }
                                    if (mainMenu.selected == "Options")
                                    {
                                        optionsMenu.IsActive = true;
                                    }
                                    if (mainMenu.selected == "Awards")
                                    {
                                        awardsMenu.IsActive = true;
                                    }
                                    if (mainMenu.selected == "Unlock Full Game")
                                    {
                                        unlockMenu.IsActive = true;
                                    }
                                    if (mainMenu.selected == "Start Game")
                                    {
                                        LoadGame();

                                        levelShow.LoadLevel(level.GetLevel(current_level));
                                        levelShow.BuildLevelForGame();

                                        selectLevelMenu.IsActive = true;
                                    }
                                    if (mainMenu.selected == "Level Editor")
                                    {
                                        levelShow.LoadLevel(0);
                                        levelShow.BuildLevelForGame();
                                        selectLevelEditorMenu.IsActive = true;
                                    }
                                    if (mainMenu.selected == "Change Storage Device")
                                    {
                                        SelectStorage();
                                        mainMenu.IsActive = true;
                                    }
                                    if (mainMenu.selected == "Exit")
                                    {
                                        exitMenu.IsActive = true;
                                    }
                                    enterHandled = true;
                                }
                            }
                            if (selectLevelMenu.IsActive == true)
                            {
                                if (selectLevelMenu.selected == "Play")
                                {
                                    if (!enterHandled)
                                    {
                                        // A level beyond the first unfinished one is locked: with
                                        // completed_levels at 3, levels up to 4 start, while level
                                        // 5 only plays the low-pitch move sound. Otherwise the
                                        // game switches to gameplay on that level by order, with
                                        // world music and a cleared dialog.
                                        if (completed_levels + 1 < current_level)
                                        {
                                            menumove_s.Play(level.soundvolume, -1, 0);
                                        }
                                        else
                                        {
                                            AddToFade();

                                            selectLevelMenu.IsActive = false;

                                            editor = false; PlayByLevelList = true;
                                            level.editor_mode = false;
                                            currentScreen = Screen.GameplayScreen;
                                            Playlevel = current_level;
                                            PlayMusicWorld();

                                            level.LoadLevel(level.GetLevel(Playlevel));
                                            level.BuildLevelForGame();
                                            KillDialog();
                                            teleport_s.Play(level.soundvolume, 0, 0);
                                        }
                                    }
                                }
                                if (selectLevelMenu.selected == "Back")
                                {
                                    AddToFade();
                                    SaveGame();
                                    PlayMusic("menu");
                                    level.LoadLevel(0);
                                    level.BuildLevelForGame();
                                    KillDialog();
                                    selectLevelMenu.IsActive = false;
                                    mainMenu.IsActive = true;
                                    enterHandled = true;
                                }
                            }
                            if (selectLevelEditorMenu.IsActive == true && !enterHandled)
                            {
                                // Edit opens the editor on the level number returned by
                                // level.GetLevelsCount, used as a raw number (PlayByLevelList
                                // false). The level is loaded but not built for play.
                                if (selectLevelEditorMenu.selected == "Edit")
                                {

                                    current_level_editor = level.GetLevelsCount();
                                    selectLevelEditorMenu.IsActive = false;
                                    Playlevel = current_level_editor;
                                    editor = true; PlayByLevelList = false;
                                    currentScreen = Screen.EditorScreen;
                                    level.editor_mode = true;
                                    level.LoadLevel(Playlevel);
                                }
                                // Next and Previous set enterHandled, so the checks below ignore
                                // the press. Previous stops at level 1.
                                if (selectLevelEditorMenu.selected == "Next")
                                {

                                    current_level_editor++;
                                    levelShow.LoadLevel(current_level_editor);
                                    levelShow.BuildLevelForGame();
                                    enterHandled = true;
                                }
                                if (selectLevelEditorMenu.selected == "Previous")
                                {
                                    if (current_level_editor > 1)
                                    {
                                        current_level_editor--;
                                        levelShow.LoadLevel(current_level_editor);
                                        levelShow.BuildLevelForGame();
                                        enterHandled = true;
                                    }
                                }
                                // Back reloads the last played level, through the level order or
                                // by raw number depending on PlayByLevelList, so that level shows
                                // behind the menu.
                                if (selectLevelEditorMenu.selected == "Back")
                                {
                                    level.LoadLevel(PlayByLevelList ? level.GetLevel(Playlevel) : Playlevel);
                                    level.BuildLevelForGame();
                                    KillDialog();
                                    selectLevelEditorMenu.IsActive = false;
                                    mainMenu.IsActive = true;
                                    enterHandled = true;
                                }
                            }

                            if (optionsMenu.IsActive)
                            {
                                if (optionsMenu.selected == "Back")
                                {
                                    SaveGame();
                                    SaveSettings();
                                    AddToFade();
                                    optionsMenu.IsActive = false;
                                    mainMenu.IsActive = true;
                                    enterHandled = true;
                                }

                                // Apply Resolution saves the settings, starts a new process of the
                                // same executable, which reads the new size in its constructor,
                                // and exits this one.
                                if (optionsMenu.selected == "Apply Resolution")
                                {
                                    SaveGame();
                                    SaveSettings();
                                    Process.Start(Environment.ProcessPath);
                                    this.Exit();
                                }
                            }
                            // Enter always closes the awards or credits menu. The main menu comes
                            // back only when Back, their only item, is selected.
                            if (awardsMenu.IsActive)
                            {
                                if (!enterHandled)
                                {
                                    awardsMenu.IsActive = false;
                                    if (awardsMenu.selected == "Back")
                                    {
                                        AddToFade();
                                        mainMenu.IsActive = true;
                                    }
                                    enterHandled = true;
                                }
                            }
                            if (creditsMenu.IsActive)
                            {
                                if (!enterHandled)
                                {
                                    creditsMenu.IsActive = false;
                                    if (creditsMenu.selected == "Back")
                                    {
                                        AddToFade();
                                        mainMenu.IsActive = true;
                                    }
                                    enterHandled = true;
                                }
                            }
                            if (unlockMenu.IsActive == true)
                            {
                                if (!enterHandled)
                                {
                                    unlockMenu.IsActive = false;
                                    if (unlockMenu.selected == "Back")
                                    {
                                        AddToFade();
                                        mainMenu.IsActive = true;
                                    }
                                    // Enter License Key opens digit entry with an empty key at
                                    // slot 1. No menu is active until Enter after a full key, or
                                    // Escape, returns to the main menu.
                                    if (unlockMenu.selected == "Enter License Key")
                                    {
                                        enterKey = true;
                                        licenseKey = "";
                                        currentKeyPosition = 1;
                                    }
                                    // Buy Now hands the buy.url file to the shell and exits the
                                    // game.
                                    if (unlockMenu.selected == "Buy Now")
                                    {
                                        Process.Start(new ProcessStartInfo("buy.url") { UseShellExecute = true });
                                        this.Exit();
                                    }
                                    enterHandled = true;
                                }
                            }
                            if (exitMenu.IsActive)
                            {
                                if (!enterHandled)
                                {
                                    exitMenu.IsActive = false;
                                    // No returns to the main menu; Yes exits.
                                    if (exitMenu.selected == "No") mainMenu.IsActive = true;
                                    if (exitMenu.selected == "Yes") this.Exit();
                                    enterHandled = true;
                                }
                            }
                        }
                    }

                    // While the game is paused, the hero is dead or the level is finished, the
                    // pause menu takes Up/Down and Enter/A. Keys repeat while held, paced by
                    // pauseMenu's pause value, but the stick counts only on the frame it crosses
                    // 0.1 from below.
                    if (currentScreen == Screen.GameplayScreen)
                    {
                        if (level.pause == true || level.hero.dead == true || level.hero.comp == true)
                        {
                            if ((now.IsKeyDown(Keys.Up) || (now_xbox.ThumbSticks.Left.Y > 0.1f && pre_xbox.ThumbSticks.Left.Y < 0.1f) || now_xbox.DPad.Up == ButtonState.Pressed))
                            {
                                if (pauseMenu.pause <= 0)
                                {
                                    pauseMenu.Prev();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if ((now.IsKeyDown(Keys.Down) || (now_xbox.ThumbSticks.Left.Y < -0.1f && pre_xbox.ThumbSticks.Left.Y > -0.1f) || now_xbox.DPad.Down == ButtonState.Pressed))
                            {
                                if (pauseMenu.pause <= 0)
                                {
                                    pauseMenu.Next();
                                    menumove_s.Play(level.soundvolume, 0, 0);
                                }
                            }
                            if ((now.IsKeyDown(Keys.Enter) && pre.IsKeyUp(Keys.Enter)) || (now_xbox.Buttons.A == ButtonState.Pressed && pre_xbox.Buttons.A == ButtonState.Released))
                            {
                                // Continue resumes play, and reset_state stops the held A from
                                // making the hero jump. After a death the same level reloads.
                                // After completion Playlevel advances, along with current_level
                                // when playing by order, completed_levels rises to at least
                                // Playlevel − 1, and progress is saved. Finishing position 4 gives
                                // Playlevel 5 and completed_levels 4.
                                if (pauseMenu.selected == "Continue")
                                {
                                    level.pause = !level.pause;
                                    pauseMenu.IsActive = false;
                                    reset_state = true;
                                    if (level.hero.dead == true && level.hero.comp == false)
                                    {
                                        AddToFade();
                                        level.LoadLevel(PlayByLevelList ? level.GetLevel(Playlevel) : Playlevel);
                                        level.BuildLevelForGame();
                                        KillDialog();
                                        teleport_s.Play(level.soundvolume, 0, 0);
                                    }
                                    if (level.hero.dead == false && level.hero.comp == true)
                                    {
                                        AddToFade();
                                        Playlevel++;
                                        if (PlayByLevelList) current_level++;
                                        PlayMusicWorld();
                                        if (PlayByLevelList && completed_levels < Playlevel - 1)
                                        {
                                            completed_levels = Playlevel - 1;
                                        }
                                        level.LoadLevel(PlayByLevelList ? level.GetLevel(Playlevel) : Playlevel);
                                        level.BuildLevelForGame();
                                        KillDialog();
                                        teleport_s.Play(level.soundvolume, 0, 0);
                                        SaveGame();
                                    }
                                }
                                // Restart reloads the current level the same way as after a death.
                                if (pauseMenu.selected == "Restart Level")
                                {
                                    level.pause = !level.pause;
                                    pauseMenu.IsActive = false;
                                    AddToFade();
                                    level.LoadLevel(PlayByLevelList ? level.GetLevel(Playlevel) : Playlevel);
                                    level.BuildLevelForGame();
                                    KillDialog();
                                    teleport_s.Play(level.soundvolume, 0, 0);
                                    reset_state = true;
                                }
                                // Back To Menu loads level 0 behind the menu, switches to the main
                                // menu screen and reopens level select on current_level.
                                if (pauseMenu.selected == "Back To Menu")
                                {
                                    AddToFade();
                                    level.pause = false;
                                    pauseMenu.IsActive = false;
                                    level.LoadLevel(0);
                                    level.BuildLevelForGame();
                                    KillDialog();
                                    currentScreen = Screen.MainMenuScreen;
                                    levelShow.LoadLevel(level.GetLevel(current_level));
                                    levelShow.BuildLevelForGame();
                                    selectLevelMenu.IsActive = true;
                                }
                            }
                        }
                    }
                }
                
            }
        }

        /// <summary>
        /// Runs the title screen: a fixed camera, animated rain and stars, and a wait for a start
        /// press. Enter leaves at once: intro is cleared, pre is set to now so the same Enter does
        /// not count as a new press, and Update is called again so the main menu runs within this
        /// frame. A gamepad Start or A records that pad, loads the save and sets startPressed; the
        /// following frame takes the else branch to finish the switch.
        /// </summary>
        public void UpdateIntro(GameTime gameTime)
        {
            camera_editor.position.Z = 38;
            camera.position.X = 0;
            camera_editor.Update(gameTime);
            pushStartCount++;
            levelRain.Update(gameTime);
            levelStars.Update(gameTime);
            if (startPressed == false)
            {
                // All four pads are checked so that any of them can take control; the loop stops
                // at the first pad found pressed.
                for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                {
                    if (GamePad.GetState(p).Buttons.Start == ButtonState.Pressed||
                         (GamePad.GetState(p).Buttons.A == ButtonState.Pressed))
                    {
                        currentScreen = Screen.MainMenuScreen;
                        // Played at a fixed volume, before LoadGame has read the saved volumes.
                        menuselect_s.Play(0.16f, 0, 0);
                        controllingPlayer = p;
                        LoadGame();
                        startPressed = true;
                        PlayMusic("menu");
                        level.trial = levelShow.trial = trial;
                        if (trial)
                        mainMenu.AddItem("Unlock Full Game");
                        mainMenu.AddItem("Exit");
                        break;
                    }
                }
                if (now.IsKeyDown(Keys.Enter) && !pre.IsKeyDown(Keys.Enter))
                {
                    currentScreen = Screen.MainMenuScreen;
                    LoadGame();
                    startPressed = true;
                    intro = false;
                    pre = now;
                    Update(gameTime);
                    menuselect_s.Play(level.soundvolume, 0, 0);
                    AddToFade();
                    PlayMusic("menu");
                    level.trial = levelShow.trial = trial;
                   
                }
            }
            else
            {
                // Second frame after a gamepad start: fade, leave the intro and run a main-path
                // Update at once. pre_xbox is set so the same button is not read as a new press.
                AddToFade();
                intro = false;
                currentScreen = Screen.MainMenuScreen;
                pre_xbox = now_xbox;
                Update(gameTime);
                SelectStorage();
            }
        }

        /// <summary>
        /// Starts a transition: a new ScreenFade receives a copy of lastScreen, the frame shown
        /// before the change, which Draw overlays until the fade ends. It switches the render
        /// target and then resets it to the back buffer, so it belongs in update code, not inside a
        /// draw pass.
        /// </summary>
        public void AddToFade()
        {
            Fades.Add(new ScreenFade(GraphicsDevice, width, height));
            GraphicsDevice.SetRenderTarget(Fades[Fades.Count - 1].tex);
            spriteBatch.Begin();
            spriteBatch.Draw(lastScreen, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();
            GraphicsDevice.SetRenderTarget(null);
        }

        /// <summary>
        /// Advances the fades and removes finished ones; the index steps back after RemoveAt so the
        /// next fade is not skipped. It then reads input, runs the intro or main update, rotates
        /// the input snapshots, counts the frame rate, updates XACT and reapplies the volumes.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            for (int i = 0; i < Fades.Count; i++)
            {
                ScreenFade f = Fades[i];
                f.Update(gameTime);
                if (f.count < 0)
                {
                    Fades.RemoveAt(i--);
                }
            }
            
            now = Keyboard.GetState();
                now_xbox = GamePad.GetState(controllingPlayer);

                if (intro == false)
                {
                    UpdateNotIntro(gameTime);
                }
                else
                {
                    UpdateIntro(gameTime);
                }

                // The snapshots are rotated only after all update code has run, so edge tests
                // inside it compare this frame with the last one.
                pre = now;
                pre_xbox = now_xbox;
                elapsedTime += gameTime.ElapsedGameTime;
                if (elapsedTime > TimeSpan.FromSeconds(1))
                {
                    elapsedTime -= TimeSpan.FromSeconds(1);
                    frameRate = frameCounter;
                    frameCounter = 0;
                }
                // XACT needs Update once per frame. Volumes are reapplied every frame at 40%, so
                // music at 0.5 gives a category volume of 0.2.
                audioEngine.Update();
                level.music_volume = GlobalMusicVolume * 0.4f;
                level.soundvolume = GlobalSoundVolume * 0.4f;
                musicCategory.SetVolume(level.music_volume);
                base.Update(gameTime);
            
        }

        /// <summary>
        /// Draws the title screen. The sky and particles go into rTrg, which is copied to
        /// finalScreen through the pause technique. Then come the logo and a start prompt that is
        /// skipped on every tenth value of pushStartCount. Draw later copies finalScreen to
        /// lastScreen.
        /// </summary>
        public void DrawIntro(GameTime gameTime)
        {
            GraphicsDevice.SetRenderTarget(rTrg);
            GraphicsDevice.Clear(Color.Black);

                spriteBatch.Begin();
                spriteBatch.Draw(sky1, new Rectangle(0, 0, width, height), Color.White);
                spriteBatch.End();
                
                levelRain.Draw(camera_editor);
                levelStars.Draw(camera_editor);
            GraphicsDevice.SetRenderTarget(finalScreen);
            GraphicsDevice.Clear(Color.Black);


            pauseEffect.CurrentTechnique = pauseEffect.Techniques["PauseTechnique"];
            spriteBatch.Begin(SpriteSortMode.Deferred,BlendState.Opaque,null,null,null,pauseEffect);
            spriteBatch.Draw(rTrg, new Rectangle(0, 0, width, height), Color.White);
            spriteBatch.End();

            
            spriteBatch.Begin();
            
            // Sizes and positions are design pixels times the scale factors; at 800x600 the logo
            // is 400 pixels wide at x 200.
            spriteBatch.Draw(logo, new Rectangle((int)(320 * k_width), (int)(-200 * k_height), (int)(640 * k_width), (int)(640 * k_height)), Color.White);
            if (pushStartCount%10 != 0)
            {
                spriteBatch.DrawString(spriteFont, "Press Enter To Start", new Vector2(500 * k_width, 380 * k_height), Color.YellowGreen, 0, Vector2.Zero, k_width, SpriteEffects.None, 1);
                spriteBatch.DrawString(spriteFont, "Push START on XBOX controller", new Vector2(420 * k_width, 420 * k_height), Color.YellowGreen, 0, Vector2.Zero, k_width, SpriteEffects.None, 1);
            }

            spriteBatch.End();
        }

        //--------------------------MAIN_LOOP--------------------------
        public void DrawNotIntro(GameTime gameTime)
        {
            // Renders a non-intro frame in passes. The selection preview goes into preview and the
            // backdrop into blurbackground. The blurred backdrop plus the scene and HUD go into
            // rTrg. Finally rTrg with screen effects, the preview and the menus go into
            // finalScreen. Draw then composes finalScreen into lastScreen and the back buffer.
            GraphicsDevice.SetRenderTarget(preview);
            GraphicsDevice.Clear(Color.Black);

            // Preview pass, only while a selection menu is open. The sky follows current_level by
            // the same ranges used elsewhere, and four 2-pixel white strips frame the image.
            if (selectLevelMenu.IsActive || selectLevelEditorMenu.IsActive)
            {
                 
                spriteBatch.Begin();
                if (current_level <= 15)
                {
                    spriteBatch.Draw(sky1, new Rectangle(0, 0, preview.Width, preview.Height), Color.AliceBlue);
                }
                if (current_level <= 30 && current_level > 15)
                {
                    spriteBatch.Draw(sky2, new Rectangle(0, 0, preview.Width, preview.Height), Color.AliceBlue);
                }
                if (current_level <= 2245 && current_level > 30)
                {
                    spriteBatch.Draw(sky3, new Rectangle(0, 0, preview.Width, preview.Height), Color.AliceBlue);
                }

                spriteBatch.End();

                levelShow.DrawGameMode(camera_preview, levelShow.rotation, creditsMenu.IsActive);

                spriteBatch.Begin();

                spriteBatch.Draw(pixel, new Rectangle(0, 0, 2, preview.Height), Color.White);
                spriteBatch.Draw(pixel, new Rectangle(preview.Width - 2, 0, 2, preview.Height), Color.White);
                spriteBatch.Draw(pixel, new Rectangle(0, 0, preview.Width, 2), Color.White);
                spriteBatch.Draw(pixel, new Rectangle(0, preview.Height - 2, preview.Width, 2), Color.White);

                spriteBatch.End();
            }

            #region Draw_Background
            GraphicsDevice.SetRenderTarget(blurbackground);
            GraphicsDevice.Clear(Color.Black);

            // Backdrop pass: the sky chosen by Playlevel, plus a translucent rectangle in the
            // editor. The float Color constructor clamps to 0–1, so those 25f components give
            // white at 0.2 alpha.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            if (Playlevel <= 15)
                spriteBatch.Draw(sky1, new Rectangle(0, 0, width, height), Color.White);
            if (Playlevel <= 30 && Playlevel > 15)
                spriteBatch.Draw(sky2, new Rectangle(0, 0, width, height), Color.White);
            if (Playlevel <= 2245 && Playlevel > 30)
                spriteBatch.Draw(sky3, new Rectangle(0, 0, width, height), Color.White);
            
            //Drawing Rect

            if (editor)
                spriteBatch.Draw(pixel, new Rectangle(128, 72, 1024, 576), new Color(25f, 25f, 25f, 0.2f));
              
            spriteBatch.End();
            // SpriteBatch leaves its own device states behind, so the 3D backdrop sets additive
            // blending and read-only depth itself. The axis bars, rain, stars and phantoms then
            // add light without writing depth.
            GraphicsDevice.BlendState = BlendState.Additive;
            GraphicsDevice.DepthStencilState = DepthStencilState.DepthRead;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            {
                if (level.has_vertical == 1)
                    center_v.DrawAlpha(camera, rotation, 0.2f);

                if (level.has_horizontal == 1)
                    center_h.DrawAlpha(camera, rotation, 0.2f);

                levelRain.Draw(camera_editor);
                levelStars.Draw(camera_editor);
                
                if (currentScreen == Screen.GameplayScreen)
                {
                    level.DrawPhantoms(camera, rotation, creditsMenu.IsActive);
                }
            }
            #endregion
            GraphicsDevice.SetRenderTarget(rTrg);
            GraphicsDevice.Clear(Color.Black);

                // The backdrop reaches the scene only through the GBlur technique.
                pauseEffect.CurrentTechnique = pauseEffect.Techniques["GBlurTechnique"];
                spriteBatch.Begin(SpriteSortMode.Immediate,BlendState.AlphaBlend,null,null,null,pauseEffect);
                spriteBatch.Draw(blurbackground, new Rectangle(0, 0, width, height), Color.White);
                spriteBatch.End();
            
            // Opaque blending with full depth, for the solid scene.
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            {
                pm.Draw(camera);

                // The editor draws the current preset with camera_editor, the level in editor
                // mode, and the cursor. Play mode draws the level in game mode.
                if (editor)
                {
                    presetList[current_preset].Draw(camera_editor, MeshList[presetList[current_preset].number_in_meshlist]);
                    level.DrawEditorMode(camera, rotation, spriteBatch, spriteFont, GraphicsDevice);
                    cursor.Draw(camera, Matrix.Identity, 0.2f);
                }
                else
                {
                    level.DrawGameMode(camera, rotation, creditsMenu.IsActive);
                }
            }
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            if (editor)
            {
                // Editor HUD: a translucent panel showing the preset name, the current id, and the
                // level number and name.
                spriteBatch.Draw(pixel, new Rectangle((int)(20 * k_width), (int)(610 * k_height), (int)(400 * k_width), (int)(100 * k_height)), new Color(255f, 255f, 255f, 0.2f));

                spriteBatch.DrawString(spriteFont, presetList[current_preset].name, new Vector2((int)(160 * k_width), (int)(650 * k_height)), Color.Gold);
                spriteBatch.DrawString(spriteFont, "ID: " + global_id.ToString(), new Vector2((int)(160 * k_width), (int)(630 * k_height)), Color.Gold);

                spriteBatch.DrawString(spriteFont, "Level: " + Playlevel.ToString() + "\n" + level.level_name, new Vector2((int)(20 * k_width), (int)(20 * k_height)), Color.Lime);
            }
            spriteBatch.End();
            
            frameCounter++;

            if (mainHint.IsActive && currentScreen == Screen.GameplayScreen)
            {
                mainHint.Draw(spriteBatch,spriteFont,xboxFont);
            }
            if (editor_text_hint.IsActive)
            {
                editor_text_hint.Draw(spriteBatch, spriteFont, xboxFont);
            }

            // One model per carried kirka and per dynamite, placed one unit apart from x = -18, so
            // three items sit at -18, -17 and -16.
            for (int i = 0; i < level.hero.kirkaCount; i++)
            {
                camera_editor.DrawModel(MeshList[5], new Vector3(0.3f, 0.3f, 0.1f), new Vector3(-18 + i, 8, 4));
            }
            for (int i = 0; i < level.hero.dynamiteCount; i++)
            {
                camera_editor.DrawModel(MeshList[23], new Vector3(0.5f, 0.38f, 0.1f), new Vector3(-18 + i, 8, 4));
            }
            DrawOutroText();
            GraphicsDevice.SetRenderTarget(finalScreen);
            GraphicsDevice.Clear(Color.Black);

            // During active play and in the editor, rTrg is copied as it is. Menus, pause, death
            // and completion go through PauseTechnique, with a Timer taken from global_count.
            if ((currentScreen == Screen.GameplayScreen && level.pause == false && level.hero.dead == false && level.hero.comp == false) || currentScreen == Screen.EditorScreen)
            {
                spriteBatch.Begin();

                spriteBatch.Draw(rTrg, new Rectangle(0, 0, width, height), Color.White);
                dialog.Draw(spriteBatch, spriteFont, xboxFont);
                spriteBatch.End();
            }
            else
            {
                pauseEffect.CurrentTechnique = pauseEffect.Techniques["PauseTechnique"];
                pauseEffect.Parameters["Timer"].SetValue(global_count * 0.1f);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, pauseEffect);
                spriteBatch.Draw(rTrg, new Rectangle(0, 0, width, height), Color.White);
                if (currentScreen == Screen.GameplayScreen) dialog.Draw(spriteBatch, spriteFont, xboxFont);
                spriteBatch.End();
            }

            // During a turn, rTrg is drawn again through the blur technique. The width follows the
            // angle turned so far: 0.12 · sin(180° − turned), which is 0 at the start, 0.12 at 90°
            // and 0 again at 180°. The vertical value wins if both directions are set, and -0.16
            // is used if neither is.
            if (level.rotating)
            {
                pauseEffect.Parameters["Timer"].SetValue(global_count * 0.01f);
                pauseEffect.CurrentTechnique = pauseEffect.Techniques["BlurTechnique"];
                float blurwidth = -0.16f;
                if (level.rotDir_h != 0)
                {
                    blurwidth = 0.12f * (float)Math.Sin(MathHelper.ToRadians(180 - Math.Abs(level.angle_h - level.old_angle_h)));
                }
                if (level.rotDir_v != 0)
                {
                    blurwidth = 0.12f * (float)Math.Sin(MathHelper.ToRadians(180 - Math.Abs(level.angle_v - level.old_angle_v)));
                }
                pauseEffect.Parameters["BlurWidth"].SetValue(blurwidth);
                spriteBatch.Begin(SpriteSortMode.Deferred,BlendState.Opaque,null,null,null,pauseEffect);
                spriteBatch.Draw(rTrg, new Rectangle(0, 0, width, height), Color.White);
                spriteBatch.End();                
            }
            // The preview is drawn at 80% size, centred and shifted down by 20 design pixels; at
            // 800x600 the 400x300 target becomes 320x240 at (240, 196). Locked levels use the
            // black-and-white technique, decided by the same test as the Play check.
            if (selectLevelMenu.IsActive || selectLevelEditorMenu.IsActive)
            {
                pauseEffect.Parameters["Timer"].SetValue(global_count * 0.01f);
                pauseEffect.CurrentTechnique = pauseEffect.Techniques["StaticTechnique"];
                if (completed_levels + 1 < current_level)
                {
                    pauseEffect.CurrentTechnique = pauseEffect.Techniques["StaticBWTechnique"];
                }
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, pauseEffect);
                spriteBatch.Draw(preview, new Rectangle((int)(width / 2 - preview.Width * 0.8f / 2), (int)(height / 2 - preview.Height * 0.8f / 2 + 20*k_height), (int)(preview.Width * 0.8f), (int)(preview.Height * 0.8f)), Color.White);
                spriteBatch.End();  
            }

            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

            // On the main menu screen, Draw is called for every menu, whether active or not.
            if (currentScreen == Screen.MainMenuScreen)
            {
                spriteBatch.DrawString(spriteFont, "www.studio.example", new Vector2(5 * k_width, 700 * k_height), Color.White, 0, Vector2.Zero, k_height*0.5f, SpriteEffects.None, 1);
                spriteBatch.Draw(logo, new Rectangle((int)(384 * k_width), (int)(-100 * k_height), (int)(512 * k_width), (int)(512 * k_width)), Color.White);

                mainMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                creditsMenu.Draw(spriteBatch, spriteFont, k_height, k_width);
                
                optionsMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                exitMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                awardsMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                selectLevelMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                selectLevelEditorMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                pauseMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                unlockMenu.Draw(spriteBatch, spriteFont, k_height, k_width);

                if (selectLevelMenu.IsActive)
                {
                    spriteBatch.DrawString(spriteFont, "Use Cursor keys to select a level", new Vector2(350 * k_width, 560 * k_height), Color.White, 0, Vector2.Zero, k_width*1.2f, SpriteEffects.None, 1);
                }
            }
            // Options values. Each volume bar is a 400-wide frame with a fill of 390 × volume, so
            // 0.5 fills 195 design pixels. The resolution shown is the preferred size, which may
            // not be applied yet.
            if (optionsMenu.IsActive)
            {
                spriteBatch.Draw(pixel, new Rectangle((int)(650 * k_width), (int)(295 * k_height), (int)(400 * k_width), (int)(40 * k_height)), Color.White);
                spriteBatch.Draw(pixel, new Rectangle((int)(655 * k_width), (int)(300 * k_height), (int)(390 * GlobalSoundVolume * k_width), (int)(30 * k_height)), Color.Lime);

                spriteBatch.Draw(pixel, new Rectangle((int)(650 * k_width), (int)(345 * k_height), (int)(400 * k_width), (int)(40 * k_height)), Color.White);
                spriteBatch.Draw(pixel, new Rectangle((int)(655 * k_width), (int)(350 * k_height), (int)(390 * GlobalMusicVolume * k_width), (int)(30 * k_height)), Color.Lime);

                spriteBatch.DrawString(spriteFont, graphics.PreferredBackBufferWidth.ToString() + "x" + graphics.PreferredBackBufferHeight.ToString(), new Vector2(650 * k_width, 380 * k_height), Color.Gold, 0, Vector2.Zero, k_width*2.0f, SpriteEffects.None, 1);
                if (graphics.IsFullScreen)
                {
                    spriteBatch.DrawString(spriteFont, "Yes", new Vector2(650 * k_width, 430 * k_height), Color.LimeGreen, 0, Vector2.Zero, k_width*2.0f, SpriteEffects.None, 1);
                }
                else
                {
                    spriteBatch.DrawString(spriteFont, "No", new Vector2(650 * k_width, 430 * k_height), Color.Lavender, 0, Vector2.Zero, k_width*2.0f, SpriteEffects.None, 1);
                }
            }
            if (creditsMenu.IsActive)
            {
                spriteBatch.DrawString(spriteFont, "Game By Alex Morrow", new Vector2(320 * k_width, 280 * k_height), Color.LimeGreen, 0, Vector2.Zero, k_width * 2.0f, SpriteEffects.None, 1);
                spriteBatch.DrawString(spriteFont, "Music By Sam Fielding", new Vector2(320 * k_width, 340 * k_height), Color.Lime, 0, Vector2.Zero, k_width * 2.0f, SpriteEffects.None, 1);
            }
            if (currentScreen == Screen.GameplayScreen)
            {
                pauseMenu.Draw(spriteBatch, spriteFont, k_height, k_width);
            }
            // Key entry text. Once a key is accepted and trial is cleared, the acceptance line
            // appears as well.
            if (enterKey)
            {
                spriteBatch.DrawString(spriteFont, "Please Enter Your License Key", new Vector2(290 * k_width, 360 * k_height), Color.White, 0, Vector2.Zero, k_width * 1.8f, SpriteEffects.None, 1);
                spriteBatch.DrawString(spriteFont, licenseKey, new Vector2(540 * k_width, 400 * k_height), Color.YellowGreen, 0, Vector2.Zero, k_width * 1.8f, SpriteEffects.None, 1);
                
                if (!trial)
                {
                    spriteBatch.DrawString(spriteFont, "License Key Accepted", new Vector2(470 * k_width, 440 * k_height), Color.Gold, 0, Vector2.Zero, k_width * 1.4f, SpriteEffects.None, 1);
                }
            }
            if (currentScreen == Screen.GameplayScreen)
            {
                spriteBatch.DrawString(spriteFont, level.level_name, new Vector2(20 * k_width, 20 * k_height), Color.LimeGreen, 0, Vector2.Zero, k_width*1.0f, SpriteEffects.None, 1);
            }
            spriteBatch.End();
        }

        /// <summary>
        /// Scrolls the logo and closing text up from the bottom of the title-safe area by 0.75 ·
        /// OutroCount · k_height pixels. They are drawn only on the gameplay screen while
        /// OutroCount is positive, and the text starts 400 design pixels below the logo. After 600
        /// frames the logo's top is 450 design pixels above the bottom. UpdateGame resets the count
        /// after 3400 frames, about 57 seconds at 60 updates per second.
        /// </summary>
        private void DrawOutroText()
        {
            Rectangle safeRectangle = graphics.GraphicsDevice.Viewport.TitleSafeArea;
            if (OutroCount > 0 && currentScreen == Screen.GameplayScreen)
            {
                spriteBatch.Begin();
                spriteBatch.Draw(logo, new Rectangle((int)(safeRectangle.Left + 120 * k_width), (int)(safeRectangle.Bottom - OutroCount * 0.75f * k_height), (int)(512 * k_width), (int)(512 * k_height)), Color.White);
                spriteBatch.DrawString(spriteFont, "\nCode,Levels And Models:\nAlex Morrow\n\nMusic:\nSam Fielding\n\n\nBeta Testers:\n\nNora Bell\nTom Reyes\nBen Carter\n\n\nSpecial Thanks To:\n\nHugo Lane\nEli Stone\nMax Hale\nRay Dunn (Indie Portal)\nJoe Pike (Game Blog)\nDan Webb\nLeo Grant\nKen Holt\nXNA Team\n\n\nPowered By XNA GameStudio 4.0\n\n\nThanks For Playing!\nSee Ya!", new Vector2(safeRectangle.Left + 120 * k_width, safeRectangle.Bottom + 400 * k_height - OutroCount * 0.75f * k_height), Color.LightBlue, 0, Vector2.Zero, k_height * 1.6f, SpriteEffects.None, 1);
                spriteBatch.End();
            }
        }

        /// <summary>
        /// Draws the intro or main frame into finalScreen, then composes it into lastScreen with
        /// the trial label; the static technique is applied only on the gameplay screen at
        /// Playlevel 510. Finally it draws lastScreen to the back buffer with bloom, and the fades
        /// and the level's fx entries on top.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            if (intro == false)
            {
                DrawNotIntro(gameTime);
            }
            else
            {
                DrawIntro(gameTime);
            }
            
            pauseEffect.Parameters["Timer"].SetValue(global_count * 0.01f);
            pauseEffect.CurrentTechnique = pauseEffect.Techniques["StaticTechnique"];
            // lastScreen keeps the composed frame. AddToFade copies it in the next Update, so a
            // fade starts from exactly what was on screen.
            GraphicsDevice.SetRenderTarget(lastScreen);
            if (Playlevel == 510 && currentScreen == Screen.GameplayScreen)
            {
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, null, null, null, pauseEffect);
            }
            else
            {
                spriteBatch.Begin(SpriteSortMode.Immediate,BlendState.NonPremultiplied);
            }
            spriteBatch.Draw(finalScreen, new Rectangle(0, 0, width, height), Color.White);
            if (trial)
            {
                spriteBatch.DrawString(spriteFont, "Trial Mode", new Vector2((int)(20 * k_width), (int)(20 * k_height)), Color.Lime);
            }
            spriteBatch.End();

            // BeginDraw is called before the final draws to the back buffer, and base.Draw at the
            // end runs the bloom component's own Draw.
            bloom.BeginDraw();
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            // When the pad is flagged as disconnected, the frame is tinted grey and a message is
            // drawn over it.
            if (GamePadDisconected)
            {
                spriteBatch.Draw(lastScreen, new Rectangle(0, 0, width, height), Color.Gray);

                spriteBatch.DrawString(spriteFont, "GamePad Disconnected", new Vector2(320 * k_width, 380 * k_height), Color.YellowGreen, 0, Vector2.Zero, k_width * 2.0f, SpriteEffects.None, 1);
            }
            else
            {
                spriteBatch.Draw(lastScreen, new Rectangle(0, 0, width, height), Color.White);
            }
            foreach (ScreenFade f in Fades)
            {
                f.Draw(spriteBatch);
            }
            spriteBatch.End();

            
            // Each level fx entry redraws lastScreen through bumEffect. width is sin(alphaFrame) ·
            // size and mag is 2 − 2 · alphaFrame, so mag is 1 at alphaFrame 0.5. The centre is the
            // entry's position divided by the screen size: x 400 on an 800-wide screen gives 0.5.
            foreach (BumFX f in level.fxList)
            {

                bumEffect.Parameters["width"].SetValue((float)Math.Sin(f.alphaFrame) * f.size);
                bumEffect.Parameters["mag"].SetValue(2f - (float)f.alphaFrame * 2f);
                bumEffect.Parameters["xcenter"].SetValue(f.position.X / width);
                bumEffect.Parameters["ycenter"].SetValue(f.position.Y / height);

                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, null, null, null, bumEffect);
                spriteBatch.Draw(lastScreen, new Rectangle(0, 0, width, height), new Color(255f, 255f, 255f, 0));
                spriteBatch.End();

            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Handles editor input for one frame. Outside text mode, keys move the cursor, place or
        /// delete blocks, and switch presets, ids, levels and axes; F11 starts typing into the sign
        /// under the cursor. In text mode, typed keys build editor_input_text and F11 writes it
        /// back. Most keys are tested on the press edge, so holding one acts only once.
        /// </summary>
        public void UpdateEditor(GameTime gameTime)
        {
            
            float s = 1;
            camera_editor.position.Z = 38;
            camera.position.X = 0;
            camera_editor.Update(gameTime);
            // Left Alt gives fine steps: the arrow step of 2 becomes 0.2.
            if (now.IsKeyDown(Keys.LeftAlt)) s = 0.1f;
            // F11 enters text mode only over a sign, starting with the sign's current text;
            // GetSign returns "NoSign" when there is none. A second F11 stores the text and hides
            // the hint.
            if (now.IsKeyDown(Keys.F11) && !pre.IsKeyDown(Keys.F11))
            {
                if (editor_text_mode == false)
                {
                    editor_input_text = level.GetSign(cursor.position);
                    if (editor_input_text != "NoSign")
                    {
                        editor_text_mode = true;
                        input_text_pause = 0;
                    }
                }
                else
                {
                    level.SetSign(cursor.position, editor_input_text);
                    editor_text_mode = false;
                    editor_text_hint.Hide();
                }
            }
            if (editor_text_mode == false)
            {
                if (now.IsKeyDown(Keys.Left) && !pre.IsKeyDown(Keys.Left))
                {
                    cursor.position += new Vector3(-2 * s, 0, 0);
                    // Right Alt together with an arrow shifts all blocks by the same offset as the
                    // cursor.
                    if (now.IsKeyDown(Keys.RightAlt))
                    {
                        level.MoveBlocks(new Vector3(-2 * s, 0, 0));
                    }
                }
                if (now.IsKeyDown(Keys.Right) && !pre.IsKeyDown(Keys.Right))
                {
                    cursor.position += new Vector3(2 * s, 0, 0);
                    if (now.IsKeyDown(Keys.RightAlt))
                    {
                        level.MoveBlocks(new Vector3(2 * s, 0, 0));
                    }
                }
                if (now.IsKeyDown(Keys.Up) && !pre.IsKeyDown(Keys.Up))
                {
                    cursor.position += new Vector3(0, 2 * s, 0);
                    if (now.IsKeyDown(Keys.RightAlt))
                    {
                        level.MoveBlocks(new Vector3(0, 2 * s, 0));
                    }
                }
                if (now.IsKeyDown(Keys.Down) && !pre.IsKeyDown(Keys.Down))
                {
                    cursor.position += new Vector3(0, -2 * s, 0);
                    if (now.IsKeyDown(Keys.RightAlt))
                    {
                        level.MoveBlocks(new Vector3(0, -2 * s, 0));
                    }
                }
                // Number-pad arrows move the cursor by 0.4, with or without Alt.
                if (now.IsKeyDown(Keys.NumPad8) && !pre.IsKeyDown(Keys.NumPad8))
                {
                    cursor.position += new Vector3(0, 0.4f, 0);
                }
                if (now.IsKeyDown(Keys.NumPad2) && !pre.IsKeyDown(Keys.NumPad2))
                {
                    cursor.position += new Vector3(0, -0.4f, 0);
                }
                if (now.IsKeyDown(Keys.NumPad4) && !pre.IsKeyDown(Keys.NumPad4))
                {
                    cursor.position += new Vector3(-0.4f, 0, 0);
                }
                if (now.IsKeyDown(Keys.NumPad6) && !pre.IsKeyDown(Keys.NumPad6))
                {
                    cursor.position += new Vector3(0.4f, 0, 0);
                }
                // Plus and minus bring the camera closer or move it further away by one unit.
                if (now.IsKeyDown(Keys.Add) && !pre.IsKeyDown(Keys.Add))
                {
                    level.camera_distance--;
                }
                if (now.IsKeyDown(Keys.Subtract) && !pre.IsKeyDown(Keys.Subtract))
                {
                    level.camera_distance++;
                }
                if (now.IsKeyDown(Keys.Delete) && !pre.IsKeyDown(Keys.Delete))
                {
                    level.FreeAll();
                }
                // Presets wrap around: with 40 presets, F4 at index 39 goes to 0, and F3 at 0 goes
                // to 39.
                if (now.IsKeyDown(Keys.F4) && !pre.IsKeyDown(Keys.F4))
                {
                    current_preset++;
                    if (current_preset > presetList.Count - 1)
                    {
                        current_preset = 0;
                    }
                }
                if (now.IsKeyDown(Keys.F3) && !pre.IsKeyDown(Keys.F3))
                {
                    current_preset--;
                    if (current_preset < 0)
                    {
                        current_preset = presetList.Count - 1;
                    }
                }
                if (now.IsKeyDown(Keys.F5) && !pre.IsKeyDown(Keys.F5))
                {
                    global_id--;
                }
                if (now.IsKeyDown(Keys.F6) && !pre.IsKeyDown(Keys.F6))
                {
                    global_id++;
                }
                if (now.IsKeyDown(Keys.F12) && !pre.IsKeyDown(Keys.F12))
                {
                    level.hero.SwitchType();
                }
                // F9 and F10 save the current level, then load the previous or next raw level
                // number.
                if (now.IsKeyDown(Keys.F9) && !pre.IsKeyDown(Keys.F9))
                {
                    level.SaveLevel(Playlevel);
                    Playlevel--;
                    level.LoadLevel(Playlevel);
                }
                
                if (now.IsKeyDown(Keys.F10) && !pre.IsKeyDown(Keys.F10))
                {
                    level.SaveLevel(Playlevel);
                    Playlevel++;
                    level.LoadLevel(Playlevel);
                }
                if (now.IsKeyDown(Keys.F1) && !pre.IsKeyDown(Keys.F1))
                {
                    if (editor_text_hint.IsActive)
                    {
                        editor_text_hint.Hide();
                    }
                    else
                    {
                        editor_text_hint.EditorShow(new Vector2(250, 160), "Editor Help\nF1 Show/hide Help\nF3-F4 Change presets\nF5-F6 Change global id\nF7-F8 Switch v/h axies on/off\nNumlock +- Change camera zoom\nCursor keys - move cursor 1.0\nNumlock cursor or LeftAlt+cursor - move cursor 0.4f\nS - Hero start position\nT - Test/Untest Level\nF11 Switch input text mode\nF9-F10 Switch beetwen levels\nF12 Switch strangers\nSign With ID=-1 - Level name", k_width, k_height);
                    }
                }
                // Print Screen saves finalScreen, which still holds the frame drawn before this
                // Update, as a JPEG under Content/levels/ss, named after the level number.
                if (now.IsKeyDown(Keys.PrintScreen) && !pre.IsKeyDown(Keys.PrintScreen))
                {
                    using (Stream stream = File.OpenWrite("Content/levels/ss/level" + Playlevel.ToString() + ".jpg"))
                    {
                        finalScreen.SaveAsJpeg(stream, width, height);
                    }
                }
                // Space deletes whatever is at the cursor.
                if (now.IsKeyDown(Keys.Space) && !pre.IsKeyDown(Keys.Space))
                {
                    level.DeleteBlock(cursor.position);
                }
                // Number-pad 0 adds the preset block without deleting first, so blocks can stack
                // at one spot.
                if (now.IsKeyDown(Keys.NumPad0) && !pre.IsKeyDown(Keys.NumPad0))
                {
                    level.AddBlock(new Block(cursor.position, presetList[current_preset].scale, presetList[current_preset].number_in_meshlist, global_id,MeshList));
                }
                // Enter replaces the block at the cursor. For the sign preset (mesh 18),
                // DeleteBlock receives 18 as an extra argument; other presets use the one-argument
                // form. A new block with the preset's scale and mesh and the current global_id is
                // then added.
                if (now.IsKeyDown(Keys.Enter) && !pre.IsKeyDown(Keys.Enter))
                {
                    if (presetList[current_preset].number_in_meshlist != 18)
                    {
                        level.DeleteBlock(cursor.position);
                    }
                    else
                    {
                        level.DeleteBlock(cursor.position, 18);
                    }
                    level.AddBlock(new Block(cursor.position, presetList[current_preset].scale, presetList[current_preset].number_in_meshlist, global_id, MeshList));
                }
                // F7 and F8 toggle the level's horizontal and vertical axes. UpdateGame allows
                // turns only on axes set to 1.
                if (now.IsKeyDown(Keys.F7) && !pre.IsKeyDown(Keys.F7))
                {
                    if (level.has_horizontal == 1) level.has_horizontal = 0;
                    else level.has_horizontal = 1;
                }
                if (now.IsKeyDown(Keys.F8) && !pre.IsKeyDown(Keys.F8))
                {
                    if (level.has_vertical == 1) level.has_vertical = 0;
                    else level.has_vertical = 1;
                }
                // S puts the hero's start position at the cursor.
                if (now.IsKeyDown(Keys.S) && !pre.IsKeyDown(Keys.S))
                {
                    level.hero.position = cursor.position;
                }
                // T leaves the editor for a test run: the level is saved, reloaded and built for
                // play. Since editor is now false, Escape in gameplay only pauses.
                if (now.IsKeyDown(Keys.T) && !pre.IsKeyDown(Keys.T))
                {
                    editor = false;
                    pauseMenu.IsActive = false;
                    level.editor_mode = false;
                    currentScreen = Screen.GameplayScreen;
                    level.SaveLevel(Playlevel);
                    level.LoadLevel(Playlevel);
                    level.BuildLevelForGame();
                    KillDialog();
                    teleport_s.Play(level.soundvolume, 0, 0);
                }
            }
            else
            {
                // In text mode the hint shows the text as it is typed. Only the first pressed key
                // is read, and input_text_pause spaces out accepted keys: special keys set it to
                // 5, plain keys to 8, and it counts down once per frame.
                editor_text_hint.EditorShow(new Vector2(800, 200), editor_input_text, k_width, k_height);
                Keys[] keysPressed = now.GetPressedKeys();
                bool caps = false;
                if (now.IsKeyDown(Keys.LeftShift) || now.IsKeyDown(Keys.RightShift)) caps = true;
                if (keysPressed.Length > 0)
                {
                    if (input_text_pause <= 0)
                    {

                        // Backspace removes the last character, if there is one.
                        if (keysPressed[0] == Keys.Back)
                        {
                            if (editor_input_text.Length > 0)
                                editor_input_text = editor_input_text.Remove(editor_input_text.Length - 1, 1);
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.Space)
                        {
                            editor_input_text += " ";
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.OemPeriod)
                        {
                            editor_input_text += ".";
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.OemQuotes)
                        {
                            editor_input_text += "'";
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.OemComma)
                        {
                            editor_input_text += ",";
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.OemQuestion)
                        {
                            editor_input_text += "?";
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.OemMinus)
                        {
                            editor_input_text += "-";
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.OemSemicolon)
                        {
                            editor_input_text += ";";
                            input_text_pause = 5;
                        }
                        if (keysPressed[0] == Keys.Enter)
                        {
                            editor_input_text += "\n";
                            input_text_pause = 5;
                        }
                        // Shift and F11 on their own only start the pause, so the F11 still held
                        // right after entering text mode is not typed.
                        if (keysPressed[0] == Keys.LeftShift || keysPressed[0] == Keys.F11)
                        {
                            input_text_pause = 5;
                        }
                        // With Shift, digit keys 1 to 8 add !, @, #, $, %, ^, & and *, each tested
                        // below.
                        if (keysPressed[0] == Keys.D3)
                        {
                            if (caps)
                            {
                                editor_input_text += "#";
                                input_text_pause = 5;
                            }
                        }

                        if (keysPressed[0] == Keys.D8)
                        {
                            if (caps)
                            {
                                editor_input_text += "*";
                                input_text_pause = 5;
                            }
                        }

                        if (keysPressed[0] == Keys.D2)
                        {
                            if (caps)
                            {
                                editor_input_text += "@";
                                input_text_pause = 5;
                            }
                        }

                        if (keysPressed[0] == Keys.D4)
                        {
                            if (caps)
                            {
                                editor_input_text += "$";
                                input_text_pause = 5;
                            }
                        }

                        if (keysPressed[0] == Keys.D5)
                        {
                            if (caps)
                            {
                                editor_input_text += "%";
                                input_text_pause = 5;
                            }
                        }
                        if (keysPressed[0] == Keys.D6)
                        {
                            if (caps)
                            {
                                editor_input_text += "^";
                                input_text_pause = 5;
                            }
                        }

                        if (keysPressed[0] == Keys.D7)
                        {
                            if (caps)
                            {
                                editor_input_text += "&";
                                input_text_pause = 5;
                            }
                        }

                        if (keysPressed[0] == Keys.D1)
                        {
                            if (caps)
                            {
                                editor_input_text += "!";
                                input_text_pause = 5;
                            }
                        }
                        // Without Shift, a digit key adds its digit. The key name is D followed by
                        // the digit, so Keys.D5 gives '5' from index 1.
                        if (keysPressed[0] == Keys.D9 || keysPressed[0] == Keys.D8 || keysPressed[0] == Keys.D7 ||
                             keysPressed[0] == Keys.D6 || keysPressed[0] == Keys.D5 || keysPressed[0] == Keys.D4 ||
                              keysPressed[0] == Keys.D3 || keysPressed[0] == Keys.D0 || keysPressed[0] == Keys.D1 ||
                               keysPressed[0] == Keys.D2)
                        {
                            if (!caps)
                            {
                                editor_input_text += keysPressed[0].ToString()[1];
                                input_text_pause = 5;
                            }
                        }
                        // Any key not handled above still has a pause of 0 and adds its key name,
                        // lower-cased without Shift: Keys.A adds "a", or "A" with Shift.
                        if (input_text_pause == 0)
                        {
                            if (!caps)
                            {
                                editor_input_text += keysPressed[0].ToString().ToLower();
                            }
                            else
                            {
                                editor_input_text += keysPressed[0].ToString();
                            }
                            input_text_pause = 8;
                        }
                    }
                }
                // Counts the pause down once per frame. After a plain key sets it to 8, a held key
                // repeats every 8 frames.
                if (input_text_pause > 0) input_text_pause--;
            }
        }

        // Replaces the effects used on a model with clones of a new effect.

        private static void ChangeEffectUsedByModel(Model model, Effect replacementEffect)
        {
            // Every distinct effect on the model's meshes is cloned once from the replacement and
            // recorded in one map shared by all meshes. Mesh parts that shared an effect therefore
            // share the same clone afterwards. The foreach casts each effect to BasicEffect, so
            // any other effect type throws InvalidCastException.
            Dictionary<Effect, Effect> effectMapping = new Dictionary<Effect, Effect>();

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (BasicEffect oldEffect in mesh.Effects)
                {
                    if (!effectMapping.ContainsKey(oldEffect))
                    {
                        Effect newEffect = replacementEffect.Clone();
                        effectMapping.Add(oldEffect, newEffect);
                    }
                }

                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = effectMapping[part.Effect];
                }
            }
        }

        /// <summary>
        /// Gameplay input and the turning animation for one frame. It counts the outro, positions
        /// the cameras, advances any 180° turn, starts new turns from keys or the right stick, and
        /// moves the hero. New turns need no dialog, a live hero and an unfinished level, and hero
        /// movement also waits for any turn to finish.
        /// </summary>
        public void UpdateGame(GameTime gameTime)
        {
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Outro frames count only on Playlevel 51, and go back to 0 past 3400, which restarts
            // the scroll.
            if (Playlevel == 51)
            {
                OutroCount++;
            }
            else
            {
                OutroCount = 0;
            }
            if (OutroCount > 3400) OutroCount = 0;

            // Level 0, the one behind the menus, uses a closer editor camera and shifts the main
            // camera 10 units along X.
            if (Playlevel == 0)
            {
                camera_editor.position.Z = 20;
                camera.position.X = 10;
            }
            else
            {
                camera_editor.position.Z = 38;
                camera.position.X = 0;
            }
            camera_editor.Update(gameTime);
            // A turn advances 400 degrees per second: at 1/60 s per frame that is about 6.7
            // degrees, so 180 degrees take 27 frames. The angle is clamped to exactly old ± 180.
            // If IsFreeRota accepts the hero's position, or this was already the return turn, the
            // turn ends. Otherwise a low flip sound plays and the level turns back the other way,
            // ending where it began.
            if (level.rotating == true)
            {
                if (level.rotDir_h != 0)
                {
                    level.angle_h += level.rotDir_h * 400 * elapsed;
                    if (level.rotDir_h > 0)
                    {
                        if (level.angle_h >= level.old_angle_h + 180)
                        {
                            level.rotDir_h = 0;
                            level.angle_h = level.old_angle_h + 180;
                            if (level.IsFreeRota(level.hero.position) || level.backrotating == true)
                            {
                                level.rotating = false;
                                level.backrotating = false;
                            }
                            else
                            {
                                flip_s.Play(level.soundvolume, -1f, 0);
                                level.old_angle_h = level.angle_h;
                                level.rotDir_h = -1;
                                level.rotating = true;
                                level.backrotating = true;
                            }
                        }
                    }
                    else
                    {
                        if (level.angle_h <= level.old_angle_h - 180)
                        {
                            level.rotDir_h = 0;
                            level.angle_h = level.old_angle_h - 180;
                            if (level.IsFreeRota(level.hero.position) || level.backrotating == true)
                            {
                                level.rotating = false;
                                level.backrotating = false;
                            }
                            else
                            {
                                flip_s.Play(level.soundvolume, -1f, 0);
                                level.old_angle_h = level.angle_h;
                                level.rotDir_h = 1;
                                level.rotating = true;
                                level.backrotating = true;
                            }
                        }
                    }
                }

                // The same steps for turns around the horizontal axis, using angle_v.
                if (level.rotDir_v != 0)
                {
                    level.angle_v += level.rotDir_v * 400 * elapsed;
                    if (level.rotDir_v > 0)
                    {
                        if (level.angle_v >= level.old_angle_v + 180)
                        {
                            level.rotDir_v = 0;
                            level.angle_v = level.old_angle_v + 180;
                            if (level.IsFreeRota(level.hero.position) || level.backrotating == true)
                            {
                                level.rotating = false;
                                level.backrotating = false;
                            }
                            else
                            {
                                flip_s.Play(level.soundvolume, -1f, 0);
                                level.old_angle_v = level.angle_v;
                                level.rotDir_v = -1;
                                level.rotating = true;
                                level.backrotating = true;
                            }
                        }
                    }
                    else
                    {
                        if (level.angle_v <= level.old_angle_v - 180)
                        {
                            level.rotDir_v = 0;
                            level.angle_v = level.old_angle_v - 180;
                            if (level.IsFreeRota(level.hero.position) || level.backrotating == true)
                            {
                                level.rotating = false;
                                level.backrotating = false;
                            }
                            else
                            {
                                flip_s.Play(level.soundvolume, -1f, 0);
                                level.old_angle_v = level.angle_v;
                                level.rotDir_v = 1;
                                level.rotating = true;
                                level.backrotating = true;
                            }
                        }
                    }
                }
            }
            // has_vertical allows turns of angle_h, and has_horizontal allows turns of angle_v,
            // which also give the hero a small jump.
            if (level.dialog_show == false && level.hero.dead == false && level.hero.comp == false)
            {
                // Z starts a turn on whichever axis the level has. With both axes, the first test
                // sets rotating, so the second one does not fire.
                if (now.IsKeyDown(Keys.Z) && level.rotating == false && level.has_vertical == 1)
                {
                    level.old_angle_h = level.angle_h;
                    level.rotDir_h = 1;
                    level.rotDir_v = 0;
                    level.rotating = true;
                    flip_s.Play(level.soundvolume, 0, 0);
                }
                if (now.IsKeyDown(Keys.Z) && level.rotating == false && level.has_horizontal == 1)
                {
                    level.old_angle_v = level.angle_v;
                    level.rotDir_v = 1;
                    level.rotDir_h = 0;
                    level.rotating = true;
                    flip_s.Play(level.soundvolume, 0, 0);
                    level.hero.DoSmallJump();
                }

                // Keys and the right stick beyond 0.5 pick the direction. They are held tests, but
                // rotating blocks a new turn until the current one ends.
                if (now.IsKeyDown(Keys.D) || now_xbox.ThumbSticks.Right.X > 0.5f)
                {
                    if (level.rotating == false && level.has_vertical == 1)
                    {
                        level.old_angle_h = level.angle_h;
                        level.rotDir_h = 1;
                        level.rotDir_v = 0;
                        level.rotating = true;
                        flip_s.Play(level.soundvolume, 0, 0);
                    }
                }
                if (now.IsKeyDown(Keys.A) || now_xbox.ThumbSticks.Right.X < -0.5f)
                {
                    if (level.rotating == false && level.has_vertical == 1)
                    {
                        level.old_angle_h = level.angle_h;
                        level.rotDir_h = -1;
                        level.rotDir_v = 0;
                        level.rotating = true;
                        flip_s.Play(level.soundvolume, 0, 0);
                    }
                }
                if (now.IsKeyDown(Keys.W) || now_xbox.ThumbSticks.Right.Y > 0.5f)
                {
                    if (level.rotating == false && level.has_horizontal == 1)
                    {
                        level.old_angle_v = level.angle_v;
                        level.rotDir_v = 1;
                        level.rotDir_h = 0;
                        level.rotating = true;
                        flip_s.Play(level.soundvolume, 0, 0);
                        level.hero.DoSmallJump();
                    }
                }
                if (now.IsKeyDown(Keys.S) || now_xbox.ThumbSticks.Right.Y < -0.5f)
                {
                    if (level.rotating == false && level.has_horizontal == 1)
                    {
                        level.old_angle_v = level.angle_v;
                        level.rotDir_v = -1;
                        level.rotDir_h = 0;
                        level.rotating = true;
                        flip_s.Play(level.soundvolume, 0, 0);
                        level.hero.DoSmallJump();
                    }
                }
            }

            if (OutroCount == 0)
            {
                if (level.dialog_show == false)
                {
                    if (level.rotating == false)
                    {
                        if (level.hero.dead == false && level.hero.comp == false)
                        {
                            // Movement input waits until the hero's scale_count reaches 50.
                            if (level.hero.scale_count >= 50)//--чтобы герой стоял после телепорта
                            {
                                // Each held direction adds 0.06 to the horizontal velocity per
                                // frame, except while OnSkoba.
                                if (level.hero.OnSkoba == false)
                                {
                                    if (now.IsKeyDown(Keys.Left) || now_xbox.ThumbSticks.Left.X < -0.1f || now_xbox.DPad.Left == ButtonState.Pressed)
                                    {
                                        level.hero.velocity.X += -0.06f;
                                    }
                                }
                                if (level.hero.OnSkoba == false)
                                {
                                    if (now.IsKeyDown(Keys.Right) || now_xbox.ThumbSticks.Left.X > 0.1f || now_xbox.DPad.Right == ButtonState.Pressed)
                                    {
                                        level.hero.velocity.X += 0.06f;
                                    }
                                }
                                // Up climbs only when level.CanLestUp allows it. Down descends on
                                // a ladder and lets go of a rope or skoba, setting NotRopeCount or
                                // skobaCount to 10.
                                if (now.IsKeyDown(Keys.Up) || now_xbox.ThumbSticks.Left.Y > 0.1f || now_xbox.DPad.Up == ButtonState.Pressed)
                                {
                                    if (level.CanLestUp())
                                    {
                                        level.hero.lest_speed += 0.04f;
                                    }
                                }
                                if (now.IsKeyDown(Keys.Down) || now_xbox.ThumbSticks.Left.Y < -0.1f || now_xbox.DPad.Down == ButtonState.Pressed)
                                {
                                    if (level.hero.OnLest)
                                    {
                                        level.hero.lest_speed -= 0.04f;
                                    }
                                    if (level.hero.OnRope)
                                    {
                                        level.hero.OnRope = false;
                                        level.hero.NotRopeCount = 10;
                                    }
                                    if (level.hero.OnSkoba)
                                    {
                                        level.hero.OnSkoba = false;
                                        level.hero.skobaCount = 10;
                                    }
                                }
                                // reset_state clears once A is up, so the A press that picked a
                                // pause-menu item cannot also make the hero jump.
                                if (reset_state == true)
                                {
                                    if (now_xbox.Buttons.A == ButtonState.Released)
                                    {
                                        reset_state = false;
                                    }
                                }
                                // && binds tighter than ||, so reset_state gates only the A
                                // button; Space, and the right trigger past 0.1, always jump.
                                if (now.IsKeyDown(Keys.Space) || now_xbox.Buttons.A == ButtonState.Pressed && reset_state == false || now_xbox.Triggers.Right > 0.1f)
                                {
                                    level.hero.DoJump();
                                }
                                // X on a press edge digs. With dynamite in stock it also calls
                                // pm.Cubum at the hero, places a dynamite 0.2 above the hero, and
                                // uses one up.
                                if ((now.IsKeyDown(Keys.X) && pre.IsKeyUp(Keys.X)) || (now_xbox.Buttons.X == ButtonState.Pressed && pre_xbox.Buttons.X == ButtonState.Released))
                                {
                                    level.HeroDig();
                                    if (level.hero.dynamiteCount > 0)
                                    {
                                        pm.Cubum(level.hero.position, 10, 3, 0, 180, 20, 1, 2);
                                        level.PlaceDynamite((level.hero.position + new Vector3(0, 0.2f, 0)), 0);
                                        level.hero.dynamiteCount--;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
