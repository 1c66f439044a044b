/*
 * Builds the game's whole UI hierarchy in code and wires each component's fields to the objects
 * and other components it uses, then returns the scene with every part reachable from public
 * fields. Build starts a fresh engine scene, runs BuildAll and only then loads it, so every object
 * exists before loading begins. BuildAll makes the game object with csMainGame and csDB, then the
 * audio players, the canvas, the world, the HUD and the menus. It then adds the overlays and the
 * database content. Later builders read fields set by earlier ones (audioSFX, charTalk,
 * goHUDBlurContainer, configMenu, loadMenu), so the call order matters. Placeholder art comes from
 * Art, which caches one small white sprite per name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The game's scene, built from the real classes and wired as the field names tell. Art, sound
/// and video are blank placeholders named for what they stand for. Positions are screen pixels
/// from the canvas centre.
/// </summary>
public partial class csScene
{
    public GameObject goGame, goCanvas, goWorld, goHud, goMenus;
    public csMainGame mainGame;
    public csDB db;
    public csConfigMenu configMenu;
    public csMainMenu mainMenu;
    public csLoadMenu loadMenu;
    public csExtraMenu extraMenu;
    public csLog log;
    public csCharTalk charTalk;
    public csInventory inventory;
    public csAudioPlayer audioMusic, audioSFX;
    public csVideoOverlay videoOverlay;

    /// <summary>
    /// Cache of placeholder sprites by name, filled by Art. A name asked for twice gets the same
    /// Sprite instance, so arrays such as arrMainStaticBGInfos and arrMainStaticBGs share sprites.
    /// </summary>
    private Dictionary<string, Sprite> m_mapArt = new Dictionary<string, Sprite>();

    /// <summary>Builds and loads the scene on a fresh engine, with its data folder.</summary>
    public static csScene Build(string strDataFolder)
    {
        // The objects are created between NewScene and LoadScene, so they belong to the fresh
        // scene that LoadScene then loads.
        EngineHost.NewScene(strDataFolder);
        csScene scene = new csScene();
        scene.BuildAll();
        EngineHost.LoadScene();
        return scene;
    }

    // ---- placeholders and plain UI parts
    public Sprite Art(string strName)
    {
        Sprite sp;
        // A cache hit returns the stored sprite at once. A miss builds a 4 by 4 white texture
        // named after the asset, wraps it in a sprite and stores it.
        if (!m_mapArt.TryGetValue(strName, out sp))
        {
            Texture2D tex = new Texture2D(4, 4);
            tex.name = strName;
            // Sixteen entries, one per pixel of the 4 by 4 texture. SetPixels needs the array
            // length to match the texture size.
            Color[] arrWhite = new Color[16];
            for (int i = 0; i < arrWhite.Length; i++)
            {
                arrWhite[i] = Color.white;
            }
            tex.SetPixels(arrWhite);
            // Apply uploads the pixels set above. Without it the texture keeps its initial
            // contents.
            tex.Apply();
            // The pivot is the bottom-left corner (Vector2.zero), at 100 pixels per unit, covering
            // the whole 4 by 4 texture.
            sp = Sprite.Create(tex, new Rect(0, 0, 4, 4), Vector2.zero, 100);
            m_mapArt[strName] = sp;
        }
        return sp;
    }

    /// <summary>
    /// Creates a named object, optionally under a parent, at (x, y) from the parent's centre with
    /// size w by h. When no size is given, the object is 100 by 100.
    /// </summary>
    public static GameObject Node(string strName, GameObject goParent, float x = 0, float y = 0, float w = 100, float h = 100)
    {
        GameObject go = new GameObject(strName);
        if (goParent != null)
        {
            // SetParent with worldPositionStays false keeps the local values set next as given,
            // relative to the parent.
            go.transform.SetParent(goParent.transform, false);
        }
        go.transform.localPosition = new Vector3(x, y, 0);
        ((RectTransform)go.transform).sizeDelta = new Vector2(w, h);
        return go;
    }

    public Image Img(string strName, GameObject goParent, float x, float y, float w, float h, string strArt, bool bRaycast = true)
    {
        Image im = Node(strName, goParent, x, y, w, h).AddComponent<Image>();
        // A null art name leaves the Image without a sprite rather than creating a placeholder.
        // The character and thumbnail images use this, and their sprites are set later.
        im.sprite = strArt == null ? null : Art(strArt);
        // Passing false lets clicks pass through to what lies behind, as the frame, highlights and
        // character images do.
        im.raycastTarget = bRaycast;
        return im;
    }

    public static TextMeshProUGUI Text(string strName, GameObject goParent, float x, float y, float w, float h, string strText = "")
    {
        // The text starts as strText, which defaults to the empty string. Callers that keep the
        // returned component fill it later.
        TextMeshProUGUI tf = Node(strName, goParent, x, y, w, h).AddComponent<TextMeshProUGUI>();
        tf.text = strText;
        return tf;
    }

    public Button Btn(string strName, GameObject goParent, float x, float y, float w, float h, string strLabel, UnityAction onClick, string strArt = "button_frame")
    {
        // The button's background is an Img that uses strArt. A null strArt gives a button with no
        // sprite, as the inventory and slot buttons use.
        Image im = Img(strName, goParent, x, y, w, h, strArt);
        Button btn = im.gameObject.AddComponent<Button>();
        // A null onClick gives a button with no listener.
        if (onClick != null)
        {
            btn.onClick.AddListener(onClick);
        }
        // A null label adds no text child. An empty string still adds one, which is how the choice
        // buttons get a TextMeshProUGUI for GetComponentInChildren to find.
        if (strLabel != null)
        {
            // The label is a child named "Label" that covers the whole button at its centre.
            Text("Label", im.gameObject, 0, 0, w, h, strLabel);
        }
        return btn;
    }

    /// <summary>
    /// Adds a CanvasGroup to the component's object and returns the same component, so it can wrap
    /// a builder call inline.
    /// </summary>
    public static T Faded<T>(T c) where T : Component
    {
        c.gameObject.AddComponent<CanvasGroup>();
        return c;
    }

    public static void SetPrivate(object o, string strField, object oValue)
    {
        // Looks up an instance field by exact name, public or not, and sets it. If no field has
        // that name, GetField returns null and SetValue throws a NullReferenceException.
        o.GetType().GetField(strField, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, oValue);
    }

    public static TextAsset Data(string strFile)
    {
        // Reads the whole file from the Data folder beside the application's base directory. A
        // missing file makes File.ReadAllText throw, which stops the build.
        return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", strFile)));
    }

    // ---- the scene
    private void BuildAll()
    {
        // The root object has no parent. csMainGame and csDB live on it and hold references to
        // each other.
        goGame = Node("Game", null);
        mainGame = goGame.AddComponent<csMainGame>();
        db = goGame.AddComponent<csDB>();
        // The aspect controller sits on the same root object and is handed to csMainGame.
        mainGame.AspectController = goGame.AddComponent<AspectRatioController>();
        mainGame.m_csDB = db;
        db.csMainGame = mainGame;
        mainGame.strBuildVersion = "1.0";
        mainGame.strSaveVersion = "3";

        GameObject goAudio = Node("Audio", null);
        // Clips are indexed by array position. Each SFX clip is given a length of 1 and each music
        // clip a length of 60.
        audioSFX = MakeAudio("SFXPlayer", goAudio, new[] { "sfx_door", "sfx_thunder", "sfx_chime", "sfx_found", "sfx_empty" }, 1f);
        audioMusic = MakeAudio("MusicPlayer", goAudio, new[] { "music_silence", "music_menu", "music_calm", "music_tense" }, 60f);
        // Index 1 is "music_menu" in the music array above.
        audioMusic.IDX_MENU_MUSIC = 1;
        mainGame.m_csAudioPlayerSFX = audioSFX;
        mainGame.m_csAudioPlayerMusic = audioMusic;

        // The canvas is placed at the screen centre and sized to the screen. Children then use
        // positions from that centre, as the class summary states.
        goCanvas = Node("Canvas", null, Screen.width / 2f, Screen.height / 2f, Screen.width, Screen.height);
        goCanvas.AddComponent<Canvas>();
        // csResolutionTracker sits on the canvas object itself.
        goCanvas.AddComponent<csResolutionTracker>();

        // The world must come first, because BuildHud parents the HUD under goWorld. The HUD must
        // come before the menus, because BuildMenus links the log into charTalk.
        BuildWorld();
        BuildHud();
        BuildMenus();

        // Built after the menus so that loadMenu exists for the link below. As a later child of
        // the canvas than World and Menus, the dialog draws over them.
        GameObject goYesNo = Img("YesNoDialog", goCanvas, 0, 0, 1920, 1200, "dim_backdrop").gameObject;
        csYesNoDialog yesNo = goYesNo.AddComponent<csYesNoDialog>();
        yesNo.mainGame = mainGame;
        Img("Box", goYesNo, 0, 0, 700, 320, "dialog_box");
        yesNo.tfText = Text("Text", goYesNo, 0, 60, 640, 120);
        // Yes and No close together: an arrow from one finds the other before a button behind.
        yesNo.goBtnYes = Btn("Yes", goYesNo, -110, -100, 200, 70, "Yes", yesNo.OnBtnYes).gameObject;
        // The same dialog object is shared by csMainGame and the load menu.
        yesNo.goBtnNo = Btn("No", goYesNo, 110, -100, 200, 70, "No", yesNo.OnBtnNo).gameObject;
        mainGame.goYesNoDialog = goYesNo;
        loadMenu.goYesNo = goYesNo;

        // The blocker and frame are the canvas's last UI children, so they draw over everything
        // else. The frame image ignores raycasts, so it never blocks clicks.
        mainGame.goBlocker = Faded(Img("Blocker", goCanvas, 0, 0, 1920, 1200, "black")).gameObject;
        mainGame.goFrame = Img("Frame", goCanvas, 0, 0, 1920, 1200, "frame", false).gameObject;

        // The database content comes last, after every object that csDB arrays or containers refer
        // to has been built.
        BuildDB();

        // The game object comes last, so that the scripts under the canvas get their Start (the
        // backlog's language listener among them) before csMainGame.Start hides the menus.
        goGame.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Creates one object holding an AudioSource and a csAudioPlayer. The player gets one clip per
    /// name, each with the given length.
    /// </summary>
    private csAudioPlayer MakeAudio(string strName, GameObject goParent, string[] arrClips, float fLength)
    {
        GameObject go = Node(strName, goParent);
        csAudioPlayer player = go.AddComponent<csAudioPlayer>();
        player.audioSource = go.AddComponent<AudioSource>();
        player.arrClips = new AudioClip[arrClips.Length];
        for (int i = 0; i < arrClips.Length; i++)
        {
            // Clip i carries arrClips[i]'s name, so the index order of the name array is the index
            // order the player sees.
            player.arrClips[i] = new AudioClip { name = arrClips[i], length = fLength };
        }
        return player;
    }

    private void BuildDB()
    {
        // One game-steps file per language (EN, CN and CNT) plus the Loc.txt localisation file,
        // each read through Data.
        db.taGameStepsEN = Data("GameSteps_EN.txt");
        db.taGameStepsCN = Data("GameSteps_CN.txt");
        db.taGameStepsCNT = Data("GameSteps_CNT.txt");
        db.taLoc = Data("Loc.txt");
        db.fontEN = new TMP_FontAsset { name = "font_EN" };
        db.fontCN = new TMP_FontAsset { name = "font_CN" };
        db.fontCNT = new TMP_FontAsset { name = "font_CNT" };
        // Index 0 in both character arrays is a "none" sprite, followed by the named characters.
        // The background list has one more character than the foreground list.
        db.arrBGChars = new[] { Art("char_none"), Art("char_anna"), Art("char_ben"), Art("char_cleo") };
        db.arrFGChars = new[] { Art("fg_none"), Art("fg_anna"), Art("fg_ben") };
    }

    private void BuildWorld()
    {
        // The world fills the 1920 by 1200 layout. The shaker sits between it and the backgrounds
        // and characters, so csShake moves both together.
        goWorld = Node("World", goCanvas, 0, 0, 1920, 1200);
        mainGame.goAllWorld = goWorld;
        mainGame.goWorldShaker = Node("WorldShaker", goWorld, 0, 0, 1920, 1200);
        mainGame.goWorldShaker.AddComponent<csShake>();
        GameObject goBGs = Node("Backgrounds", mainGame.goWorldShaker, 0, 0, 1920, 1200);
        mainGame.goAllWorldBG = goBGs;
        db.goBG_container = goBGs;

        // The static background starts without a sprite and is later given one from the static
        // background entries.
        Image imStatic = Img("StaticBG", goBGs, 0, 0, 1920, 1200, null);
        mainGame.goMainStaticBG = imStatic.gameObject;
        mainGame.imMainStaticBG = imStatic;
        db.goBG_static = imStatic.gameObject;
        GameObject goLantern = Img("Lantern", imStatic.gameObject, 600, 200, 120, 240, "lantern", false).gameObject;
        // The lantern starts hidden. Only the garden entry below lists it among the objects to
        // activate.
        goLantern.SetActive(false);
        // Entries 0, 1 and 2 are black, room and garden. arrMainStaticBGs repeats the same three
        // sprites in the same order, so an index means the same background in both arrays.
        db.arrMainStaticBGInfos = new[]
        {
            new csDB.StaticBackgrounInfo { spBG = Art("bg_black"), arrGameObjectsToActivate = new GameObject[0] },
            new csDB.StaticBackgrounInfo { spBG = Art("bg_room"), arrGameObjectsToActivate = new GameObject[0] },
            new csDB.StaticBackgrounInfo { spBG = Art("bg_garden"), arrGameObjectsToActivate = new[] { goLantern } },
        };
        db.arrMainStaticBGs = new[] { Art("bg_black"), Art("bg_room"), Art("bg_garden") };

        GameObject goHall = Faded(Img("World_Hall", goBGs, 0, 0, 1920, 1200, "world_hall")).gameObject;
        GameObject goStudy = Faded(Img("World_Study", goBGs, 0, 0, 1920, 1200, "world_study")).gameObject;
        // Index 0 holds null, and the hall and study are at 1 and 2. Each world background also
        // gets its own CanvasGroup from Faded.
        db.arrMainWorldBGs = new GameObject[] { null, goHall, goStudy };
        BuildWorldHotspots(goHall, goStudy);

        // The characters follow the backgrounds under the shaker, so they draw over them and shake
        // with them.
        GameObject goChars = Node("Characters", mainGame.goWorldShaker, 0, 0, 1920, 1200);
        db.goFG_char_container = goChars;
        // Each of the three background character slots has a 400 by 800 container with an image of
        // the same size inside. csMainGame receives the container, the image and the image's
        // object for each slot.
        mainGame.goMainCharBG1Container = Node("CharBG1Container", goChars, 0, 0, 400, 800);
        mainGame.imMainCharBG1 = Img("CharBG1", mainGame.goMainCharBG1Container, 0, 0, 400, 800, null, false);
        mainGame.goMainCharBG1 = mainGame.imMainCharBG1.gameObject;
        mainGame.goMainCharBG2Container = Node("CharBG2Container", goChars, 0, 0, 400, 800);
        mainGame.imMainCharBG2 = Img("CharBG2", mainGame.goMainCharBG2Container, 0, 0, 400, 800, null, false);
        mainGame.goMainCharBG2 = mainGame.imMainCharBG2.gameObject;
        mainGame.goMainCharBG3Container = Node("CharBG3Container", goChars, 0, 0, 400, 800);
        mainGame.imMainCharBG3 = Img("CharBG3", mainGame.goMainCharBG3Container, 0, 0, 400, 800, null, false);
        mainGame.goMainCharBG3 = mainGame.imMainCharBG3.gameObject;
        // The foreground character sits at the lower left, 700 left and 300 down from the centre.
        mainGame.imMainCharFG = Img("CharFG", goChars, -700, -300, 400, 500, null, false);
        mainGame.goMainCharFG = mainGame.imMainCharFG.gameObject;

        // The video overlay is a child of the world itself, not of the shaker, so it does not move
        // with the shake. It is created before the HUD, so the HUD draws over it.
        GameObject goVideo = Node("VideoOverlay", goWorld, 0, 0, 1920, 1200);
        goVideo.AddComponent<CanvasGroup>();
        videoOverlay = goVideo.AddComponent<csVideoOverlay>();
        videoOverlay.mainGame = mainGame;
        videoOverlay.videoPlayer = goVideo.AddComponent<VideoPlayer>();
        videoOverlay.rawImage = goVideo.AddComponent<RawImage>();
        // The video image ignores raycasts, so clicks reach the HUD and world beneath it.
        videoOverlay.rawImage.raycastTarget = false;
        // Three overlays, each a named clip with a material. The first two loop, and "video_flash"
        // plays once.
        videoOverlay.arrVideos = new List<csVideoOverlay.VideoOverlayItem>
        {
            new csVideoOverlay.VideoOverlayItem { video = new VideoClip { name = "video_none", length = 1 }, material = new Material(null) { name = "mat_none" }, bLooping = true },
            new csVideoOverlay.VideoOverlayItem { video = new VideoClip { name = "video_rain", length = 3 }, material = new Material(null) { name = "mat_rain" }, bLooping = true },
            new csVideoOverlay.VideoOverlayItem { video = new VideoClip { name = "video_flash", length = 1.5 }, material = new Material(null) { name = "mat_flash" }, bLooping = false },
        };
        mainGame.goVideoOverlay = goVideo;
    }

    /// <summary>Hotspots of the world backgrounds, in csScene.World.cs.</summary>
    partial void BuildWorldHotspots(GameObject goHall, GameObject goStudy);

    /// <summary>The puzzles, in m_arrPuzzles, in csScene.Puzzles.cs.</summary>
    partial void BuildPuzzles(GameObject goPuzzles);

    private void BuildHud()
    {
        // The HUD is a child of the world, so hiding or moving goAllWorld also affects the HUD.
        goHud = Node("HUD", goWorld, 0, 0, 1920, 1200);
        mainGame.goAllHud = goHud;

        // the text box, with the HUD buttons along its top
        Image imTalk = Faded(Img("CharacterTalk", goHud, 0, -390, 1800, 300, "textbox"));
        GameObject goTalk = imTalk.gameObject;
        charTalk = goTalk.AddComponent<csCharTalk>();
        mainGame.goMainCharacterTalk = goTalk;
        mainGame.imMainCharacterTalk = imTalk;
        mainGame.btnCharTalk = goTalk.AddComponent<Button>();
        mainGame.btnCharTalk.onClick.AddListener(charTalk.OnFGCharTextClick);
        mainGame.m_csCharTalk = charTalk;
        charTalk.mainGame = mainGame;
        charTalk.goThis = goTalk;
        // Two views share the box: a small one with name and text, and a full 1600 by 800 panel
        // placed 390 above the box's centre.
        charTalk.goCharTalkSM = Node("TalkSmall", goTalk, 0, 0, 1800, 300);
        charTalk.tfCharNameSM = Text("Name", charTalk.goCharTalkSM, -700, 100, 300, 50);
        charTalk.tfCharTalkSM = Text("Text", charTalk.goCharTalkSM, 0, -20, 1600, 200);
        charTalk.goCharTalkFull = Img("TalkFull", goTalk, 0, 390, 1600, 800, "textbox_full").gameObject;
        charTalk.tfCharNameFull = Text("Name", charTalk.goCharTalkFull, -600, 350, 300, 50);
        charTalk.tfCharTalkFull = Text("Text", charTalk.goCharTalkFull, 0, 0, 1400, 600);
        // The HUD buttons sit along the top edge of the box at 130-pixel steps from x 200 to 850.
        // Auto and Skip each get a thin highlight bar at y 160 above them.
        charTalk.btnCSkipTo = Btn("Skip", goTalk, 330, 125, 120, 40, "Skip", mainGame.OnHUDSkip);
        Btn("Auto", goTalk, 200, 125, 120, 40, "Auto", mainGame.OnHUDAutoplay);
        charTalk.goAutoPlayHL = Img("AutoHL", goTalk, 200, 160, 120, 10, "highlight", false).gameObject;
        charTalk.goSkipToHL = Img("SkipHL", goTalk, 330, 160, 120, 10, "highlight", false).gameObject;
        Btn("Log", goTalk, 460, 125, 120, 40, "Log", mainGame.OnHUDLog);
        Btn("Save", goTalk, 590, 125, 120, 40, "Save", mainGame.OnHUDSave);
        Btn("Load", goTalk, 720, 125, 120, 40, "Load", mainGame.OnHUDLoad);
        Btn("Config", goTalk, 850, 125, 120, 40, "Config", mainGame.OnHUDConfig);

        // pause menu, shown on world steps
        mainGame.m_goPauseMenu = Node("PauseMenu", goHud, 850, 450, 200, 300);
        Btn("MenuButton", mainGame.m_goPauseMenu, 0, 100, 160, 60, "Menu", mainGame.OnHUDToggleMenu);
        mainGame.m_goPauseMenuItems = Node("Items", mainGame.m_goPauseMenu, 0, -60, 200, 240);
        Btn("Config", mainGame.m_goPauseMenuItems, 0, 60, 160, 50, "Config", mainGame.OnHUDConfig);
        Btn("Save", mainGame.m_goPauseMenuItems, 0, 0, 160, 50, "Save", mainGame.OnHUDSave);
        Btn("Load", mainGame.m_goPauseMenuItems, 0, -60, 160, 50, "Load", mainGame.OnHUDLoad);

        // blur behind puzzles and the item info, then the puzzles and their hints
        RawImage rawBlur = Faded(Node("HUDBlur", goHud, 0, 0, 1920, 1200).AddComponent<RawImage>());
        SetPrivate(rawBlur.gameObject.AddComponent<csShaderSingleDraw>(), "m_Shader", new Shader { name = "shader_blur" });
        // Stored on csMainGame before BuildInventory runs, because BuildInventory copies this
        // reference into the inventory.
        mainGame.goHUDBlurContainer = rawBlur.gameObject;

        mainGame.m_goPuzzles = Node("Puzzles", goHud, 0, 0, 1920, 1200);
        mainGame.m_goPuzzles.AddComponent<CanvasGroup>();
        // The puzzle list starts as an empty array before BuildPuzzles runs, so the field is never
        // null.
        mainGame.m_arrPuzzles = new csMainGame.PuzzleInfo[0];
        BuildPuzzles(mainGame.m_goPuzzles);

        // The hint button passes true into OnShowPuzzleHintContainer through a lambda, since a
        // UnityAction takes no argument.
        mainGame.m_goPuzzleHintButton = Faded(Btn("HintButton", goHud, -850, 450, 140, 60, "Hint", () => mainGame.OnShowPuzzleHintContainer(true))).gameObject;
        GameObject goSkip = Node("SkipPuzzle", goHud, -850, 370, 160, 80);
        csTimedButton timed = goSkip.AddComponent<csTimedButton>();
        timed.mainGame = mainGame;
        // The skip timer is set to 5 seconds, with a thin Scrollbar under the button.
        timed.iTimeSeconds = 5;
        timed.mButton = Btn("Button", goSkip, 0, 10, 140, 50, "Skip puzzle", timed.OnSkip);
        timed.mScrollbar = Node("Timer", goSkip, 0, -30, 140, 10).AddComponent<Scrollbar>();
        mainGame.m_goSkipPuzzles = goSkip;
        GameObject goHints = Faded(Img("HintContainer", goHud, 0, 0, 900, 400, "hint_box")).gameObject;
        csPuzzleHintContainer hints = goHints.AddComponent<csPuzzleHintContainer>();
        hints.mainGame = mainGame;
        hints.tmpText = Text("Text", goHints, 0, 40, 800, 200);
        // The hint arrows pass -1 and +1 to OnScroll.
        hints.goBtnLeft = Btn("Left", goHints, -300, -140, 120, 60, "<", () => hints.OnScroll(-1)).gameObject;
        hints.goBtnRight = Btn("Right", goHints, 300, -140, 120, 60, ">", () => hints.OnScroll(1)).gameObject;
        Btn("Close", goHints, 0, -140, 160, 60, "Close", hints.OnCloseBtn);
        mainGame.m_goPuzzleHintContainer = goHints;

        BuildInventory();

        // dialogs over the game
        GameObject goChoice = Img("ChoiceDialog", goHud, 0, 0, 1920, 1200, "dim_backdrop").gameObject;
        csChoiceDialog choice = goChoice.AddComponent<csChoiceDialog>();
        choice.mainGame = mainGame;
        choice.goSelf = goChoice;
        Button[] arrChoiceButtons = new Button[4];
        // Rows sit at y 240, 100, -40 and -180, so row i is at 240 - i * 140.
        for (int i = 0; i < 4; i++)
        {
            // The loop variable is copied because the lambda captures variables, not values.
            // Without the copy, every button would see i after the loop ends, 4, and call
            // OnBtn_Accept(4).
            int iRow = i;
            arrChoiceButtons[i] = Btn("Choice" + (i + 1), goChoice, 0, 240 - i * 140, 900, 100, "", () => choice.OnBtn_Accept(iRow));
        }
        // Each choice button's text is the "Label" child that Btn made from the empty label.
        choice.goBtn1 = arrChoiceButtons[0].gameObject; choice.tmpText1 = choice.goBtn1.GetComponentInChildren<TextMeshProUGUI>();
        choice.goBtn2 = arrChoiceButtons[1].gameObject; choice.tmpText2 = choice.goBtn2.GetComponentInChildren<TextMeshProUGUI>();
        choice.goBtn3 = arrChoiceButtons[2].gameObject; choice.tmpText3 = choice.goBtn3.GetComponentInChildren<TextMeshProUGUI>();
        choice.goBtn4 = arrChoiceButtons[3].gameObject; choice.tmpText4 = choice.goBtn4.GetComponentInChildren<TextMeshProUGUI>();
        // Each choice is a name plus its rows of text key and target step. Some rows have an empty
        // step name. Choice_Path has four rows, matching the four buttons, and Story_Choice has
        // three.
        choice.m_arrChoiceDialogs = new[]
        {
            new csChoiceDialog.cChoice { strChoiceName = "Choice_Path", arrChoiceRows = new[]
            {
                new csChoiceDialog.cChoiceRow { strText = "Choice_Path_Left", strStepName = "Left_Path" },
                new csChoiceDialog.cChoiceRow { strText = "Choice_Path_Right", strStepName = "Hall" },
                new csChoiceDialog.cChoiceRow { strText = "Choice_Path_Stay", strStepName = "" },
                new csChoiceDialog.cChoiceRow { strText = "Story_Choice_Detour", strStepName = "Story_Fork" },
            } },
            new csChoiceDialog.cChoice { strChoiceName = "Story_Choice", arrChoiceRows = new[]
            {
                new csChoiceDialog.cChoiceRow { strText = "Story_Choice_Well", strStepName = "Story_Well" },
                new csChoiceDialog.cChoiceRow { strText = "Story_Choice_Home", strStepName = "Story_Back" },
                new csChoiceDialog.cChoiceRow { strText = "Story_Choice_Wait", strStepName = "" },
            } },
        };
        mainGame.goChoiceDialog = goChoice;

        // The bottom dialog's visible part is a label-less button with its own text, so a click on
        // the message calls OnClick. The outer node holds csDialogBottom.
        GameObject goBottom = Node("BottomDialog", goHud, 0, -450, 1400, 160);
        csDialogBottom bottom = goBottom.AddComponent<csDialogBottom>();
        bottom.mainGame = mainGame;
        bottom.goDialog = Faded(Btn("Dialog", goBottom, 0, 0, 1400, 160, null, bottom.OnClick, "message_box")).gameObject;
        bottom.tfDialog = Text("Text", bottom.goDialog, 0, 0, 1300, 120);
        mainGame.goBottomDialog = goBottom;
        mainGame.m_csBottomDialog = bottom;

        GameObject goPicture = Img("PictureDialog", goHud, 0, 0, 1920, 1200, "dim_backdrop").gameObject;
        csPictureDialog picture = goPicture.AddComponent<csPictureDialog>();
        picture.mainGame = mainGame;
        picture.goSelf = goPicture;
        picture.imMain = Img("Picture", goPicture, 0, 40, 1000, 900, null);
        Btn("Close", goPicture, 0, -500, 200, 70, "Close", picture.OnBtn_Close);
        // One image set, index 0, with one sprite per language.
        picture.arrImages = new[] { new csPictureDialog.cImages { img_EN = Art("picture_letter_EN"), img_CN = Art("picture_letter_CN"), img_CNT = Art("picture_letter_CNT") } };
        mainGame.goPictureDialog = goPicture;

        // The logo starts on the English sprite. csLocaleSwitcher holds the three language sprites
        // for its image.
        GameObject goLogo = Img("Logo", goHud, -850, 540, 160, 60, "logo_EN", false).gameObject;
        csLocaleSwitcher logo = goLogo.AddComponent<csLocaleSwitcher>();
        logo.imTarget = goLogo.GetComponent<Image>();
        logo.spEnglish = Art("logo_EN"); logo.spCN_S = Art("logo_CN"); logo.spCN_T = Art("logo_CNT");
    }

    private void BuildInventory()
    {
        // The inventory strip is at y -480. Its children are placed relative to it, not to the
        // canvas centre.
        GameObject goInv = Node("Inventory", goHud, 0, -480, 1920, 240);
        inventory = goInv.AddComponent<csInventory>();
        inventory.mainGame = mainGame;
        mainGame.m_csInventory = inventory;
        mainGame.goInventory = goInv;
        inventory.goHUDBlurContainer = mainGame.goHUDBlurContainer;
        // The bag button sits outside the bar at the far left and toggles the display.
        Btn("Bag", goInv, -850, 0, 140, 140, "Bag", inventory.ToggleDisply, "bag");

        // The bar with the slots and scroll buttons is the display container, with its own
        // CanvasGroup.
        GameObject goBar = Node("Bar", goInv, 0, 0, 1300, 240);
        goBar.AddComponent<CanvasGroup>();
        inventory.goInventoryDisplayContainer = goBar;
        Image imBarBG = Img("InventoryBG", goBar, 0, 0, 1300, 240, "inventory_bar");
        // The bar's background carries csInventoryBGHandler, which is given the bar's
        // RectTransform and the canvas. The same object is also the inventory's mouse-exit object.
        csInventoryBGHandler bgHandler = imBarBG.gameObject.AddComponent<csInventoryBGHandler>();
        bgHandler.inventory = inventory;
        bgHandler.imgRectTransform = (RectTransform)imBarBG.transform;
        bgHandler.parentCanvas = goCanvas.GetComponent<Canvas>();
        inventory.goMouseExitHandler = imBarBG.gameObject;
        inventory.goButtonUp = Btn("Up", goBar, 580, 50, 80, 80, "^", inventory.OnScrollUp).gameObject;
        inventory.goButtonDown = Btn("Down", goBar, 580, -50, 80, 80, "v", inventory.OnScrollDown).gameObject;

        // Six visible slots. Slot i is at x = -500 + i * 180, so slot 0 is at -500 and slot 5 at
        // 400.
        const int SLOTS = 6;
        inventory.arrGOInventoryDisplay = new GameObject[SLOTS];
        inventory.arrGOInventoryPositions = new GameObject[SLOTS];
        for (int i = 0; i < SLOTS; i++)
        {
            // The slot index is copied for the lambda, for the same capture reason as the choice
            // rows.
            int iSlot = i;
            float x = -500 + i * 180;
            // Each slot has a 10 by 10 position marker at its centre, kept in a parallel array
            // with the same index.
            inventory.arrGOInventoryPositions[i] = Node("SlotPos" + i, goBar, x, 0, 10, 10);
            // Slot buttons have no label and no art. They are drag sources that report to the
            // inventory, at 0.8 alpha while dragged.
            Button btnSlot = Btn("Slot" + i, goBar, x, 0, 150, 150, null, () => inventory.OnShowItem(iSlot), null);
            csDragHandler drag = btnSlot.gameObject.AddComponent<csDragHandler>();
            drag.cBeginEndDragHandler = inventory;
            drag.bResetAfterDrag = true;
            drag.fDragAlpha = 0.8f;
            inventory.arrGOInventoryDisplay[i] = btnSlot.gameObject;
        }

        // The info panel is at 520 above the strip, which is at -480, so it sits 40 above the
        // canvas centre.
        GameObject goInfo = Faded(Img("Info", goInv, 0, 520, 900, 520, "info_box")).gameObject;
        inventory.goInventoryInfoContainer = goInfo;
        inventory.imInventoryInfo = Img("Icon", goInfo, 0, 90, 300, 300, null, false);
        inventory.tfInfo = Text("Text", goInfo, 0, -140, 800, 120);
        inventory.goButtonPictureDialog = Btn("Picture", goInfo, 330, -210, 180, 60, "Look", inventory.ShowPicture).gameObject;

        // Seven item definitions for six slots. Only "letter" has picture link 0, the single image
        // set of the picture dialog, and the rest have -1.
        inventory.arrItemDefs = new[]
        {
            Item("letter", 0), Item("key", -1), Item("lamp", -1), Item("rope", -1), Item("coin", -1), Item("map", -1), Item("gem", -1),
        };
        // Runs after arrItemDefs is set.
        LinkWorldInventory();
    }

    /// <summary>
    /// Builds an item from one name. The description key is "Item_" + name, the collect message is
    /// empty, and the three icons use "icon_" + name plus a language suffix. For "key" those are
    /// icon_key, icon_key_CN and icon_key_CNT.
    /// </summary>
    private csInventory.InventoryItem Item(string strName, int iPicture)
    {
        return new csInventory.InventoryItem
        {
            strName = strName,
            strDescription = "Item_" + strName,
            strCollectMsg = "",
            iPictureDialogLink = iPicture,
            imIcon = Art("icon_" + strName),
            imIconCN = Art("icon_" + strName + "_CN"),
            imIconCNT = Art("icon_" + strName + "_CNT"),
        };
    }

    private void BuildMenus()
    {
        // Every menu panel is a child of Menus, which is a sibling of World under the canvas. It
        // is created after World, so the menus draw over the world.
        goMenus = Node("Menus", goCanvas, 0, 0, 1920, 1200);
        mainGame.goAllMenus = goMenus;

        // main menu, built first so that the first dialog can call it
        GameObject goMain = Img("MainMenu", goMenus, 0, 0, 1920, 1200, "bg_menu").gameObject;
        mainMenu = goMain.AddComponent<csMainMenu>();
        mainMenu.mainGame = mainGame;
        mainGame.goMainMenu = goMain;
        GameObject goTitle = Img("Title", goMain, 0, 400, 800, 200, "title_EN", false).gameObject;
        csLocaleSwitcher title = goTitle.AddComponent<csLocaleSwitcher>();
        title.imTarget = goTitle.GetComponent<Image>();
        title.spEnglish = Art("title_EN"); title.spCN_S = Art("title_CN"); title.spCN_T = Art("title_CNT");
        // The five main-menu buttons are at y 150 down to -250 in 100-pixel steps, mapped in order
        // to OnBtn1 through OnBtn5.
        mainMenu.goNew = Btn("New", goMain, 0, 150, 400, 80, "New Game", mainMenu.OnBtn1).gameObject;
        mainMenu.goLoad = Btn("Load", goMain, 0, 50, 400, 80, "Load", mainMenu.OnBtn2).gameObject;
        mainMenu.goConfig = Btn("Config", goMain, 0, -50, 400, 80, "Options", mainMenu.OnBtn3).gameObject;
        mainMenu.goExtra = Btn("Extra", goMain, 0, -150, 400, 80, "Extras", mainMenu.OnBtn4).gameObject;
        mainMenu.goExit = Btn("Exit", goMain, 0, -250, 400, 80, "Exit", mainMenu.OnBtn5).gameObject;
        mainMenu.tfBuild = Text("Build", goMain, 700, -500, 400, 50);

        // The first dialog's language buttons call the main menu's handlers, which is why the main
        // menu is built before it.
        GameObject goFirst = Img("FirstDialog", goMenus, 0, 0, 1920, 1200, "bg_first").gameObject;
        Text("Text", goFirst, 0, 200, 800, 100, "Choose your language / 选择语言 / 選擇語言");
        Btn("English", goFirst, 0, 50, 400, 80, "English", mainMenu.OnBtnEnglish);
        Btn("CN_S", goFirst, 0, -50, 400, 80, "简体中文", mainMenu.OnBtnCN_S);
        Btn("CN_T", goFirst, 0, -150, 400, 80, "繁體中文", mainMenu.OnBtnCN_T);
        mainGame.goFirstDialog = goFirst;

        // The config menu must exist before the main menu takes its reference. BuildConfig also
        // needs the audio players made in BuildAll.
        BuildConfig();
        mainMenu.configMenu = configMenu;
        // BuildExtra must follow BuildConfig, since it links the extra menu into configMenu.
        BuildLoad();
        BuildExtra();

        GameObject goLog = Img("Log", goMenus, 0, 0, 1920, 1200, "bg_log").gameObject;
        log = goLog.AddComponent<csLog>();
        log.mainGame = mainGame;
        // The log text sits in a Content node inside the ScrollRect's object.
        GameObject goScroll = Node("Scroll", goLog, 0, 0, 1600, 1000);
        log.scrollRect = goScroll.AddComponent<ScrollRect>();
        log.goTextContainer = Node("Content", goScroll, 0, 0, 1600, 1000);
        log.tfLog = Text("Text", log.goTextContainer, 0, 0, 1600, 1000);
        Btn("Back", goLog, -800, 520, 160, 60, "Back", log.OnBtnBack);
        mainGame.goLog = goLog;
        mainGame.m_csLog = log;
        // charTalk was set in BuildHud, which runs before BuildMenus.
        charTalk.m_csLog = log;
    }

    private void BuildConfig()
    {
        GameObject goConfig = Img("Config", goMenus, 0, 0, 1920, 1200, "bg_config").gameObject;
        // The config panel starts inactive, as do the load and extra panels.
        goConfig.SetActive(false);
        configMenu = goConfig.AddComponent<csConfigMenu>();
        configMenu.mainGame = mainGame;
        configMenu.AudioPlayerSFX = audioSFX;
        configMenu.AudioPlayerMusic = audioMusic;
        mainGame.goConfig = goConfig;
        mainGame.m_csConfigMenu = configMenu;
        // The sliders are at y 300, 200, 100 and 0, each wired to its own setter.
        configMenu.sliderSFX = Slide("SFX", goConfig, 300, configMenu.SetVolumeSFX);
        configMenu.sliderMusic = Slide("Music", goConfig, 200, configMenu.SetVolumeMusic);
        configMenu.sliderText = Slide("TextSpeed", goConfig, 100, configMenu.SetSpeedText);
        configMenu.sliderAuto = Slide("AutoSpeed", goConfig, 0, configMenu.SetSpeedAuto);
        configMenu.btnWindow = Btn("Window", goConfig, -150, -120, 250, 70, "Window", configMenu.OnBtnWindow);
        configMenu.btnFullscreen = Btn("Fullscreen", goConfig, 150, -120, 250, 70, "Full screen", configMenu.OnBtnFullscreen);
        // The window highlight starts over the Window button at x -150. The language highlight
        // starts over English at x -300.
        configMenu.goWindowHL = Img("WindowHL", goConfig, -150, -120, 260, 80, "highlight", false).gameObject;
        configMenu.btnEnglish = Btn("English", goConfig, -300, -240, 250, 70, "English", configMenu.OnBtnEnglish);
        configMenu.btnCN_S = Btn("CN_S", goConfig, 0, -240, 250, 70, "简体中文", configMenu.OnBtnCN_S);
        configMenu.btnCN_T = Btn("CN_T", goConfig, 300, -240, 250, 70, "繁體中文", configMenu.OnBtnCN_T);
        configMenu.goLocHL = Img("LocHL", goConfig, -300, -240, 260, 80, "highlight", false).gameObject;
        configMenu.goSave = Btn("Save", goConfig, -300, -380, 200, 70, "Save", configMenu.OnBtnSave).gameObject;
        Btn("Load", goConfig, 0, -380, 200, 70, "Load", configMenu.OnBtnLoad);
        Btn("Exit", goConfig, 300, -380, 200, 70, "Exit", configMenu.OnBtnExit);
        Btn("Back", goConfig, -800, 520, 160, 60, "Back", configMenu.OnBtnBack);
    }

    /// <summary>
    /// Adds a text label at x -400 and a 600 by 40 slider at x 100 on row y, with onChange added to
    /// onValueChanged.
    /// </summary>
    private Slider Slide(string strName, GameObject goParent, float y, UnityAction<float> onChange)
    {
        Text(strName + "Label", goParent, -400, y, 300, 60, strName);
        Slider slider = Img(strName, goParent, 100, y, 600, 40, "slider").gameObject.AddComponent<Slider>();
        slider.onValueChanged.AddListener(onChange);
        return slider;
    }

    private void BuildLoad()
    {
        GameObject goLoad = Img("Load", goMenus, 0, 0, 1920, 1200, "bg_load").gameObject;
        goLoad.SetActive(false);
        loadMenu = goLoad.AddComponent<csLoadMenu>();
        loadMenu.mainGame = mainGame;
        mainGame.goLoad = goLoad;
        // Both titles share one spot, as do the two swap buttons, which both call OnBtnSwapStates.
        loadMenu.goTitleSave = Text("TitleSave", goLoad, 0, 520, 400, 80, "Save").gameObject;
        loadMenu.goTitleLoad = Text("TitleLoad", goLoad, 0, 520, 400, 80, "Load").gameObject;
        loadMenu.goBtnSave = Btn("ToSave", goLoad, 800, 520, 200, 60, "To save", loadMenu.OnBtnSwapStates).gameObject;
        loadMenu.goBtnLoad = Btn("ToLoad", goLoad, 800, 520, 200, 60, "To load", loadMenu.OnBtnSwapStates).gameObject;
        // The page highlight starts at page 1's position.
        loadMenu.goPageHL = Img("PageHL", goLoad, -200, -480, 110, 70, "highlight", false).gameObject;
        loadMenu.arrPages = new GameObject[3];
        for (int i = 0; i < loadMenu.arrPages.Length; i++)
        {
            int iPage = i;
            // The three page buttons are at x -200, 0 and 200, labelled 1 to 3, and pass a 0-based
            // page index.
            loadMenu.arrPages[i] = Btn("Page" + (i + 1), goLoad, -200 + i * 200, -480, 100, 60, "" + (i + 1), () => loadMenu.OnBtnPage(iPage)).gameObject;
        }
        loadMenu.arrSlotDisplays = new csLoadMenu.cSlotDisplay[6];
        for (int i = 0; i < 6; i++)
        {
            int iSlot = i;
            // Six slots in a 3 by 2 grid, with the column from i % 3 and the row from i / 3. For
            // slot 4, x = -560 + 1 * 560 = 0 and y = 220 - 1 * 420 = -200.
            float x = -560 + (i % 3) * 560, y = 220 - (i / 3) * 420;
            Button btnSlot = Btn("Slot" + (i + 1), goLoad, x, y, 500, 380, null, () => loadMenu.OnBtnSlot(iSlot), "slot_frame");
            loadMenu.arrSlotDisplays[i] = new csLoadMenu.cSlotDisplay
            {
                go = btnSlot.gameObject,
                im = Img("Thumb", btnSlot.gameObject, 0, 40, 488, 270, null, false),
                tfDescription = Text("Date", btnSlot.gameObject, 0, -150, 480, 50),
            };
        }
        Btn("Back", goLoad, -800, 520, 160, 60, "Back", loadMenu.OnBtnBack);
        Btn("Exit", goLoad, 800, -520, 160, 60, "Exit", loadMenu.OnBtnExit);
    }

    private void BuildExtra()
    {
        GameObject goExtra = Img("Extra", goMenus, 0, 0, 1920, 1200, "bg_extra").gameObject;
        goExtra.SetActive(false);
        extraMenu = goExtra.AddComponent<csExtraMenu>();
        extraMenu.mainGame = mainGame;
        mainGame.goExtra = goExtra;
        mainGame.m_csExtra = extraMenu;
        configMenu.extraMenu = extraMenu;
        Btn("Gallery", goExtra, -300, 500, 250, 70, "Gallery", extraMenu.OnBtnGallery);
        Btn("Endings", goExtra, 0, 500, 250, 70, "Endings", extraMenu.OnBtnEndings);
        extraMenu.goGalleryHL = Img("GalleryHL", goExtra, -300, 460, 250, 10, "highlight", false).gameObject;
        extraMenu.goEndingsHL = Img("EndingsHL", goExtra, 0, 460, 250, 10, "highlight", false).gameObject;
        Btn("Page1", goExtra, -100, -500, 100, 60, "1", extraMenu.OnBtnPage0);
        Btn("Page2", goExtra, 100, -500, 100, 60, "2", extraMenu.OnBtnPage1);
        extraMenu.goPageHL1 = Img("PageHL1", goExtra, -100, -540, 100, 10, "highlight", false).gameObject;
        extraMenu.goPageHL2 = Img("PageHL2", goExtra, 100, -540, 100, 10, "highlight", false).gameObject;

        // Six gallery frames on the same grid as the picture buttons, from Col and Row.
        extraMenu.arrBGs = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            extraMenu.arrBGs[i] = Img("Frame" + (i + 1), goExtra, Col(i), Row(i), 520, 320, "gallery_frame", false).gameObject;
        }
        extraMenu.goGalleryPage0 = Node("GalleryPage1", goExtra, 0, 0, 1920, 1200);
        extraMenu.goGalleryPage1 = Node("GalleryPage2", goExtra, 0, 0, 1920, 1200);
        extraMenu.goEndingsPage0 = Node("EndingsPage1", goExtra, 0, 0, 1920, 1200);
        extraMenu.goEndingsPage1 = Node("EndingsPage2", goExtra, 0, 0, 1920, 1200);

        // One sprite list per gallery picture, seven in all. Entry 2 has none and entry 6 has
        // three.
        string[][] arrGallerySprites = { new[] { "gallery_0_a", "gallery_0_b" }, new[] { "gallery_1_a" }, new string[0], new[] { "gallery_3_a" },
            new[] { "gallery_4_a" }, new[] { "gallery_5_a" }, new[] { "gallery_6_a", "gallery_6_b", "gallery_6_c" } };
        extraMenu.arrGalleryDisplay = new csExtraMenu.cGalleryDisplay[arrGallerySprites.Length];
        for (int i = 0; i < arrGallerySprites.Length; i++)
        {
            int iIdx = i;
            // Pictures 0 to 5 go on the first page. Picture 6 wraps to the second page at grid
            // position 6 % 6 = 0, the top-left cell.
            GameObject goPage = i < 6 ? extraMenu.goGalleryPage0 : extraMenu.goGalleryPage1;
            Button btn = Btn("Picture" + (i + 1), goPage, Col(i % 6), Row(i % 6), 500, 300, null, () => extraMenu.OnBtnDisplayClick(iIdx), "gallery_thumb_" + i);
            extraMenu.arrGalleryDisplay[i] = new csExtraMenu.cGalleryDisplay
            {
                go = btn.gameObject,
                im = btn.GetComponent<Image>(),
                arr_sprites = Array.ConvertAll(arrGallerySprites[i], Art),
            };
        }
        // Three ending buttons on the first endings page. The third has an empty step name.
        string[] arrEndingSteps = { "Ending_Step", "Dark_Path", "" };
        extraMenu.arrEndingsDisplay = new csExtraMenu.cEndingDisplay[arrEndingSteps.Length];
        for (int i = 0; i < arrEndingSteps.Length; i++)
        {
            int iIdx = i;
            Button btn = Btn("Ending" + (i + 1), extraMenu.goEndingsPage0, Col(i), Row(i), 500, 300, "Ending " + (i + 1), () => extraMenu.OnBtnDisplayClick(iIdx), "ending_thumb_" + i);
            extraMenu.arrEndingsDisplay[i] = new csExtraMenu.cEndingDisplay { go = btn.gameObject, strStepName = arrEndingSteps[i] };
        }

        // A full-screen, label-less button with no art, created after the pages so it draws over
        // them. Its Image is kept for the menu's use.
        extraMenu.goGalleryOverlay = Btn("GalleryOverlay", goExtra, 0, 0, 1920, 1200, null, () => extraMenu.OnBtnDisplayClick(0), null).gameObject;
        extraMenu.imGalleryOverlay = extraMenu.goGalleryOverlay.GetComponent<Image>();
        extraMenu.goBack = Btn("Back", goExtra, -800, 520, 160, 60, "Back", extraMenu.OnBtnBack).gameObject;
        Btn("Exit", goExtra, 800, -520, 160, 60, "Exit", extraMenu.OnBtnExit);
    }

    /// <summary>
    /// Three columns 560 apart and rows 400 apart, with i % 3 choosing the column and i / 3 the
    /// row. For i = 4, Col = 0 and Row = 220 - 400 = -180.
    /// </summary>
    private static float Col(int i) { return -560 + (i % 3) * 560; }
    private static float Row(int i) { return 220 - (i / 3) * 400; }
}
