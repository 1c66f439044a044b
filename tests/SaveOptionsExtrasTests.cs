/*
 * Drives the example scene through csGame command strings such as "click path", "wait seconds",
 * "slide path value", "key Name" and "resize w h". It checks that saves write slot files and show
 * their date and thumbnail, that loads restore story state, and that options and language persist.
 * It also checks that extras unlock and that a window resize moves the background characters. Each
 * test owns one csGame in a using block, and game.Start() runs the scene again over the same data
 * folder, which is how persistence across runs is checked. Assertions read game.Line, which gives
 * the object's path followed by its quoted text or bracketed tags (null for an empty slot's Date),
 * and game.Shown.
 */
using System;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Save and load, the options and the languages, the extras and a change of window size, through the example's scene.</summary>
public class SaveOptionsExtrasTests
{
    /// <summary>
    /// Scene paths of the menus and the yes/no dialog; the click commands and csCommands.Find both
    /// take these full paths.
    /// </summary>
    private const string LOAD = "Canvas/Menus/Load";
    private const string CONFIG = "Canvas/Menus/Config";
    private const string EXTRA = "Canvas/Menus/Extra";
    private const string YES_NO = "Canvas/YesNoDialog";

    /// <summary>
    /// Paths inside the in-game HUD and world. HALL is the background whose Cupboard is clicked in
    /// the language test, and BIG_TEXT is the full-size talk text whose font and line are checked
    /// there.
    /// </summary>
    private const string CHOICE = "Canvas/World/HUD/ChoiceDialog";
    private const string HALL = "Canvas/World/WorldShaker/Backgrounds/World_Hall";
    private const string INV = "Canvas/World/HUD/Inventory";
    private const string BIG_TEXT = "Canvas/World/HUD/CharacterTalk/TalkFull/Text";

    /// <summary>
    /// Name of the sprite on the Image at strPath, compared with the per-language asset names after
    /// a language switch.
    /// </summary>
    private static string SpriteOf(string strPath)
    {
        return csCommands.Find(strPath).GetComponent<Image>().sprite.name;
    }

    /// <summary>
    /// Name of the TextMeshPro font asset on the object at strPath, used to see that a language
    /// switch replaced the font.
    /// </summary>
    private static string FontOf(string strPath)
    {
        return csCommands.Find(strPath).GetComponent<TextMeshProUGUI>().font.name;
    }

    /// <summary>From a new game's first line to the line shown on Garden_Path.</summary>
    private static void ToGardenPath(csGame game)
    {
        // Six advances bring a new game to the Garden_Path line, so the count is tied to the
        // story's opening lines. The 2 s wait gives that step time to show its line before callers
        // read it.
        for (int i = 0; i < 6; i++)
        {
            game.NextLine();
        }
        game.Do("wait 2");
    }

    [Fact]
    public void Save_SlotShowsDateAndThumbnail_FileInDataFolder_UsedSlotAsksFirst_PagesSwitch()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            game.Do("click " + csGame.TALK + "/Save", "wait 1.5");
            // In save mode only the swap to load is offered, so ToSave is hidden; the screenshot
            // taken now is kept so its pixels can be compared with the slot's thumbnail.
            Assert.False(game.Shown(LOAD + "/ToSave"));
            Sprite spShot = game.scene.mainGame.GetScreenshot();
            Assert.NotNull(spShot);

            // Page and slot are counted from zero in the file name: Page2 Slot3 gives
            // save_1-2.wsSave, just as Page1 Slot2 gives save_0-1 in the load test.
            game.Do("click " + LOAD + "/Page2", "click " + LOAD + "/Slot3");
            string strFile = Path.Combine(game.strData, "save_1-2.wsSave");
            Assert.True(File.Exists(strFile));
            // The line reads as path then quoted text, so Split('"')[1] takes the text between the
            // first pair of quotes, which must parse as a date within a minute of now.
            string strDate = game.Line(LOAD + "/Slot3/Date").Split('"')[1];
            Assert.True(Math.Abs((DateTime.Now - DateTime.Parse(strDate)).TotalMinutes) < 1, strDate);
            Image imThumb = csCommands.Find(LOAD + "/Slot3/Thumb").GetComponent<Image>();
            Assert.True(imThumb.enabled);
            // Equal raw texture bytes show the thumbnail is built from the same pixels as the
            // screenshot.
            Assert.Equal(spShot.texture.GetRawTextureData(), imThumb.sprite.texture.GetRawTextureData());
            Sprite spThumb = imThumb.sprite;

            game.Do("click " + LOAD + "/Page1");
            // Page1 Slot3 is unused, so after the switch its Date line is null and its thumbnail
            // Image disabled, none of Page2's contents left behind.
            Assert.Null(game.Line(LOAD + "/Slot3/Date"));
            Assert.False(csCommands.Find(LOAD + "/Slot3/Thumb").GetComponent<Image>().enabled);

            // Opened from the options, a used slot is written over only after a yes.
            game.Do("click " + LOAD + "/Back", "wait 1.5");
            // One more line before saving again gives the overwrite something new to write, which
            // the byte comparison below depends on.
            game.NextLine();
            game.Do("wait 1.5", "click " + csGame.TALK + "/Config", "wait 1.5", "click " + CONFIG + "/Save", "wait 1.5",
                "click " + LOAD + "/Page2", "click " + LOAD + "/Slot3");
            Assert.Equal(YES_NO + "/Text \"Write over this save?\"", game.Line(YES_NO + "/Text"));
            // The thumbnails and screenshot shown before are destroyed when replaced.
            Assert.False(spThumb || spThumb.texture || spShot || spShot.texture);
            // The bytes are kept to show that No leaves the file as it was while Yes rewrites it.
            byte[] arrBefore = File.ReadAllBytes(strFile);
            game.Do("click " + YES_NO + "/No");
            Assert.False(game.Shown(YES_NO));
            Assert.Equal(arrBefore, File.ReadAllBytes(strFile));
            game.Do("click " + LOAD + "/Slot3", "click " + YES_NO + "/Yes");
            Assert.NotEqual(arrBefore, File.ReadAllBytes(strFile));
        }
    }

    [Fact]
    public void Load_FromMenuAndGame_BringsBackStepItemsPresenceObserverDiaryMusic_EmptySlotNothing_LaterStartFindsIt()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            ToGardenPath(game);
            csScene scene = game.scene;
            // Page 3 goes into the save, and page 1 is set afterwards so that reading 3 after the
            // load proves it came from the file.
            scene.mainGame.notifyDiaryPage(3);
            game.Do("click " + csGame.TALK + "/Save", "wait 1.5", "click " + LOAD + "/Slot1");
            scene.mainGame.notifyDiaryPage(1);

            // The swap button turns the save menu into the load menu and back.
            game.Do("click " + LOAD + "/ToLoad", "wait 1.5");
            Assert.True(game.Shown(LOAD + "/TitleLoad"));
            game.Do("click " + LOAD + "/ToSave", "wait 1.5");
            Assert.True(game.Shown(LOAD + "/TitleSave"));

            // The main menu clears the game; the yes/no key is seen for Observer.
            game.Do("click " + LOAD + "/Exit", "click " + YES_NO + "/Yes", "wait 1.5");
            // After the return to the main menu neither the key nor Intro's presence is left, so
            // what the load shows below can only come from the save.
            Assert.DoesNotContain("GotoMainMenuConfirm", scene.db.GetListObserver());
            Assert.False(scene.mainGame.GetHasWorldPresence("Intro"));
            game.Do("click " + csGame.MAIN_MENU + "/Load", "wait 1.5");
            // Opened from the main menu the load menu has no swap to save, and a click on the
            // empty Slot2 keeps the menu open.
            Assert.False(game.Shown(LOAD + "/ToSave"));
            game.Do("click " + LOAD + "/Slot2", "wait 1.5");
            Assert.True(game.Shown(LOAD + "/TitleLoad"));

            game.Do("click " + LOAD + "/Slot1", "wait 2.5");
            Assert.Equal(csGame.TALK_TEXT + " \"The garden path is lit.\"", game.Line(csGame.TALK_TEXT));
            // Inventory save data comes back as arrays of item names: lamp in the first, letter
            // and key in the second.
            Assert.Equal(new[] { new[] { "lamp" }, new[] { "letter", "key" } }, scene.inventory.GetSaveData());
            Assert.True(scene.mainGame.GetHasWorldPresence("Intro") && scene.mainGame.GetHasWorldPresence("Crossroad"));
            Assert.Contains("GotoMainMenuConfirm", scene.db.GetListObserver());
            Assert.Equal(3, scene.mainGame.getDiaryPage());
            Assert.Contains("[playing music_tense, looping]", game.Line("Audio/MusicPlayer"));

            // A later start on the same data folder finds the slot, and loads it in the game too;
            // a damaged save beside it shows as an empty slot.
            File.WriteAllText(Path.Combine(game.strData, "save_0-1.wsSave"), "not a save");
            // The scene runs again over the same data folder, so the save written above and the
            // damaged file are both read.
            game.Start();
            game.Do("click " + csGame.MAIN_MENU + "/New", "wait 1.5", "click " + csGame.TALK + "/Load", "wait 1.5");
            Assert.NotNull(game.Line(LOAD + "/Slot1/Date"));
            // save_0-1 is Page1 Slot2, so the unreadable file leaves that slot without a date.
            Assert.Null(game.Line(LOAD + "/Slot2/Date"));
            game.Do("click " + LOAD + "/Slot1", "wait 2.5");
            Assert.Equal(csGame.TALK_TEXT + " \"The garden path is lit.\"", game.Line(csGame.TALK_TEXT));
            Assert.Equal(new[] { "lamp" }, game.scene.inventory.GetSaveData()[0]);
        }
    }

    [Fact]
    public void Items_ALinesChangesHappenOnceWhenItIsReached_NotAgainWhenAMenuOrALoadShowsIt()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            game.NextLine();
            // The letter line is reached, then shown again when the options close and again after
            // loading Slot1, and the inventory must still hold a single letter. Three more lines
            // then leave lamp as the first array's only item.
            game.Do("wait 2", "click " + csGame.TALK + "/Config", "wait 1.5", "click " + CONFIG + "/Back", "wait 2",
                "click " + csGame.TALK + "/Save", "wait 1.5", "click " + LOAD + "/Slot1", "click " + LOAD + "/ToLoad", "wait 1.5", "click " + LOAD + "/Slot1", "wait 4");
            Assert.Contains("\"I found a letter under the door.\"", game.Line(csGame.TALK_TEXT));
            Assert.Equal(new[] { "letter" }, game.scene.inventory.GetSaveData()[0]);
            for (int i = 0; i < 3; i++)
            {
                game.NextLine();
            }
            Assert.Equal(new[] { "lamp" }, game.scene.inventory.GetSaveData()[0]);
        }
    }

    [Fact]
    public void Options_SlidersAndScreen_SavedWhenTheMenuClosesAndReadOnTheNextStart()
    {
        using (csGame game = new csGame())
        {
            // Each slide sets a slider's value and each click a screen mode; the audio volumes
            // follow the sliders at once.
            game.Do("click Canvas/Menus/FirstDialog/English", "wait 1.5", "click " + csGame.MAIN_MENU + "/Config", "wait 1.5",
                "slide " + CONFIG + "/SFX 0.2", "slide " + CONFIG + "/Music 0.3", "slide " + CONFIG + "/TextSpeed 1", "slide " + CONFIG + "/AutoSpeed 0.9",
                "click " + CONFIG + "/Fullscreen");
            Assert.Equal(0.2f, game.scene.audioSFX.audioSource.volume);
            Assert.Equal(0.3f, game.scene.audioMusic.audioSource.volume);
            Assert.True(Screen.fullScreen);
            // Fullscreen runs at 1920x1080, and the window highlight moves onto the chosen button.
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Assert.Equal(game.scene.configMenu.btnFullscreen.transform.position, game.scene.configMenu.goWindowHL.transform.position);
            game.Do("click " + CONFIG + "/Window");
            Assert.False(Screen.fullScreen);
            // Fullscreen is chosen again before Back, since closing the menu is what stores the
            // options checked after the restart.
            game.Do("click " + CONFIG + "/Fullscreen", "click " + CONFIG + "/Back", "wait 1.5");

            // Text speed at the top shows a line whole at once; the auto-play wait is 4.2 s x 0.1.
            game.Do("click " + csGame.MAIN_MENU + "/New", "wait 1.5");
            Assert.Equal(csGame.TALK_TEXT + " \"Welcome to the old house on the hill.\"", game.Line(csGame.TALK_TEXT));
            // With AutoSpeed at 0.9 the wait is 0.42 s, so the text is still shown at 0.3 s and no
            // longer shown at 0.6 s.
            game.Do("click " + csGame.TALK + "/Auto", "wait 0.3");
            Assert.True(game.Shown(csGame.TALK_TEXT));
            game.Do("wait 0.3");
            Assert.False(game.Shown(csGame.TALK_TEXT));

            game.Start();
            csConfigMenu config = game.scene.configMenu;
            // After Start the sliders hold the stored values and the music volume follows its
            // slider.
            Assert.Equal(new[] { 0.2f, 0.3f, 1f, 0.9f }, new[] { config.sliderSFX.value, config.sliderMusic.value, config.sliderText.value, config.sliderAuto.value });
            Assert.Equal(0.3f, game.scene.audioMusic.audioSource.volume);
            Assert.True(Screen.fullScreen);
        }
    }

    [Fact]
    public void Options_AnUnreadableFile_FallsBackToTheDefaults()
    {
        // A fresh data folder holds an options file without its closing brace. Reading fails as a
        // whole, so even the readable SFX value 0.1 is not applied.
        string strData = Path.Combine(Path.GetTempPath(), "csGameTest_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(strData);
        File.WriteAllText(Path.Combine(strData, "options.wsSave"), "{\"fSliderSFX\":0.1,\"strLocale\":\"CN = \"");
        using (csGame game = new csGame(strData))
        {
            // With the defaults the language dialog shows again, SFX is 0.5 and the locale is the
            // default.
            Assert.True(game.Shown("Canvas/Menus/FirstDialog"));
            Assert.Equal(0.5f, game.scene.configMenu.sliderSFX.value);
            Assert.Equal("EN = ", game.scene.mainGame.GetLocale());
        }
    }

    [Fact]
    public void Languages_SwitchLinesDialogsInventoryPictureFontsAndSwitchers_AtTheSameLine_AndComeBackOnTheNextStart()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            game.NextLine();
            game.NextLine();
            // CN_T is chosen while a line is showing; title, logo and the fonts of the options and
            // the big text box change at once.
            game.Do("wait 2", "click " + csGame.TALK + "/Config", "wait 1.5", "click " + CONFIG + "/CN_T");
            Assert.Equal("title_CNT", SpriteOf(csGame.MAIN_MENU + "/Title"));
            Assert.Equal("logo_CNT", SpriteOf("Canvas/World/HUD/Logo"));
            Assert.Equal("font_CNT", FontOf(CONFIG + "/Back/Label"));
            Assert.Equal("font_CNT", FontOf(BIG_TEXT));

            // The line shown goes on in the new language, not from the step's first line again.
            game.Do("click " + CONFIG + "/Back", "wait 4");
            // The big text box carries on with the line it showed, now in the new language, and
            // the letter taken earlier is still the only item.
            Assert.Equal(BIG_TEXT + " \"雷聲滾過屋頂，每扇窗戶都在框裡震動。\"", game.Line(BIG_TEXT));
            Assert.Equal(new[] { "letter" }, game.scene.inventory.GetSaveData()[0]);

            for (int i = 0; i < 5; i++)
            {
                game.NextLine();
            }
            game.Do("wait 1.5");
            // Five lines on, the choice labels also come from the new language; Choice2 and then
            // the hall's Cupboard lead on through six more lines.
            Assert.Contains("\"走左邊的路\"", game.Line(CHOICE + "/Choice1/Label"));
            game.Do("click " + CHOICE + "/Choice2", "wait 1.5", "click " + HALL + "/Cupboard", "wait 1.5");
            for (int i = 0; i < 6; i++)
            {
                game.NextLine();
            }
            game.Do("wait 1.5", "click " + INV + "/Bag", "wait 0.5", "click " + INV + "/Bar/Slot5", "wait 0.5");
            // Bag opens the inventory and Slot5 holds the letter, whose icon, text and picture all
            // use the CNT assets.
            Assert.Contains("[icon_letter_CNT]", game.Line(INV + "/Bar/Slot5"));
            Assert.Contains("[icon_letter_CNT]", game.Line(INV + "/Info/Icon"));
            Assert.Contains("\"一封用紅蠟封口的信。\"", game.Line(INV + "/Info/Text"));
            game.Do("click " + INV + "/Info/Picture", "wait 0.5");
            Assert.Contains("[picture_letter_CNT]", game.Line("Canvas/World/HUD/PictureDialog/Picture"));
            game.Do("key Escape", "click " + INV + "/Bar/Slot5", "wait 0.5", "click Canvas/World/HUD/PauseMenu/MenuButton", "click Canvas/World/HUD/PauseMenu/Items/Config", "wait 1.5",
                "click " + CONFIG + "/Exit");
            // The options' Exit, reached from the pause menu, asks its question in the current
            // language and font.
            Assert.Equal(YES_NO + "/Text \"返回主選單？\"", game.Line(YES_NO + "/Text"));
            Assert.Equal("font_CNT", FontOf(YES_NO + "/Text"));

            // Back in English, a new game starts the step left in the other language at its first line.
            game.Do("click " + YES_NO + "/Yes", "wait 1.5", "click " + csGame.MAIN_MENU + "/Config", "wait 1.5", "click " + CONFIG + "/English", "click " + CONFIG + "/Back", "wait 1.5",
                "click " + csGame.MAIN_MENU + "/New", "wait 3");
            Assert.Equal(csGame.TALK_TEXT + " \"Welcome to the old house on the hill.\"", game.Line(csGame.TALK_TEXT));
            // CN_T is chosen again and the menu closed, so the language is stored and the next
            // Start shows the main menu in it.
            game.Do("click " + csGame.TALK + "/Config", "wait 1.5", "click " + CONFIG + "/CN_T", "click " + CONFIG + "/Back", "wait 1.5");

            game.Start();
            Assert.Contains("[title_CNT]", game.Line(csGame.MAIN_MENU + "/Title"));
            Assert.Equal("font_CNT", FontOf(csGame.MAIN_MENU + "/New/Label"));
        }
    }

    [Fact]
    public void Extras_AStepUnlocksItsEntries_KeptWithoutASave_GalleryShowsImagesInTurn_EndingReplaysItsStep()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            ToGardenPath(game);
            game.NextLine();
            // Choice1 leads to the ending. No save is made, so anything the Extra menu shows after
            // Start was kept on its own.
            game.Do("wait 1.5", "click Canvas/World/HUD/ChoiceDialog/Choice1", "wait 5");
            Assert.Contains("\"And so the night ends.\"", game.Line(csGame.TALK_TEXT));

            game.Start();
            game.Do("click " + csGame.MAIN_MENU + "/Extra", "wait 1.5");
            Assert.True(game.Shown(EXTRA + "/GalleryPage1/Picture1"));
            Assert.False(game.Shown(EXTRA + "/GalleryPage1/Picture2"));
            // Each overlay click shows the entry's next image, a then b, and a click after the
            // last one closes the overlay.
            game.Do("click " + EXTRA + "/GalleryPage1/Picture1");
            Assert.Contains("[gallery_0_a]", game.Line(EXTRA + "/GalleryOverlay"));
            game.Do("click " + EXTRA + "/GalleryOverlay");
            Assert.Contains("[gallery_0_b]", game.Line(EXTRA + "/GalleryOverlay"));
            game.Do("click " + EXTRA + "/GalleryOverlay");
            Assert.False(game.Shown(EXTRA + "/GalleryOverlay"));

            game.Do("click " + EXTRA + "/Page2");
            Assert.False(game.Shown(EXTRA + "/GalleryPage1/Picture1"));
            // Three Escapes close the overlay opened from Picture7 but leave the Extra menu itself
            // shown.
            game.Do("click " + EXTRA + "/GalleryPage2/Picture7", "key Escape", "key Escape", "key Escape");
            Assert.False(game.Shown(EXTRA + "/GalleryOverlay"));
            Assert.True(game.Shown(EXTRA));

            game.Do("click " + EXTRA + "/Endings");
            Assert.False(game.Shown(EXTRA + "/GalleryPage1"));
            Assert.True(game.Shown(EXTRA + "/EndingsPage1/Ending1"));
            Assert.False(game.Shown(EXTRA + "/EndingsPage1/Ending2"));
            // Ending1 plays its step again up to the ending line.
            game.Do("click " + EXTRA + "/EndingsPage1/Ending1", "wait 2.5");
            Assert.Contains("\"And so the night ends.\"", game.Line(csGame.TALK_TEXT));
        }
    }

    [Fact]
    public void Resize_PlacesTheBackgroundCharactersAgainForTheNewSize()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            Transform tChar = game.scene.mainGame.goMainCharBG1Container.transform;
            // At 1920 wide the container sits 400 left of the centre 960. After 1280x800 that
            // offset scales by 1280/1920, giving 640 - 266.67 = 373.33, while y becomes 400 - 50 x
            // 800/1200 = 366.67.
            Assert.Equal(960 - 400, tChar.position.x, 0.01f);
            game.Do("resize 1280 800", "wait 0.1");
            Assert.Equal(640 - 400 * 1280 / 1920f, tChar.position.x, 0.01f);
            Assert.Equal(400 - 50 * 800 / 1200f, tChar.position.y, 0.01f);
        }
    }
}
