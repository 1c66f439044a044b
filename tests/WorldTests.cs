/*
 * Plays the game through csGame's commands into the hall, then checks what the screen, the
 * inventory and a save file show. ToHall must come first in each test; OpenCupboard needs the hall
 * on screen, and Load needs SaveAndLeave to have written Slot1 first. Slot numbers follow the
 * inventory's order. After the cupboard that order is lamp, rope, coin, map, gem, letter, key, and
 * removing an item moves the later ones down a slot. Each test runs on its own csGame and data
 * folder, disposed by its using block.
 */
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The hall (world background 1001), its hotspots and the inventory, played through the story:
/// Intro adds letter, key and lamp and deletes letter and key, then Crossroad, Garden_Path and
/// Choice_Step's second row lead to the hall; its cupboard (World_Cupboard) adds rope, coin, map,
/// gem, letter and key.
/// </summary>
public class WorldTests
{
    private const string HALL = "Canvas/World/WorldShaker/Backgrounds/World_Hall";
    private const string INV = "Canvas/World/HUD/Inventory";
    private const string BAR = INV + "/Bar";
    private const string BOTTOM = "Canvas/World/HUD/BottomDialog/Dialog";

    /// <summary>
    /// The seven NextLine calls step through the talk lines before the choice dialog appears.
    /// Choice2 picks its second row.
    /// </summary>
    private static void ToHall(csGame game)
    {
        game.NewGame();
        for (int i = 0; i < 7; i++)
        {
            game.NextLine();
        }
        game.Do("wait 1.5", "click Canvas/World/HUD/ChoiceDialog/Choice2", "wait 1.5");
    }

    private static void OpenCupboard(csGame game)
    {
        // The cupboard's click first marks the trigger once, then loads World_Cupboard, whose talk
        // text is checked next.
        game.Do("click " + HALL + "/Cupboard", "wait 1.5");
        Assert.Contains("\"The cupboard", game.Line(csGame.TALK_TEXT));
        // The inventory stays hidden while a character talks.
        Assert.False(game.Shown(INV));
        // Six lines of the cupboard step; the closing wait lets the hall come back.
        for (int i = 0; i < 6; i++)
        {
            game.NextLine();
        }
        game.Do("wait 1.5");
    }

    /// <summary>Saves in the first slot, leaves for the main menu, then (on Load) loads it.</summary>
    private static void SaveAndLeave(csGame game)
    {
        // Opens the pause menu, saves in Slot1, exits the load screen, and confirms leaving with
        // Yes.
        game.Do("click Canvas/World/HUD/PauseMenu/MenuButton", "click Canvas/World/HUD/PauseMenu/Items/Save", "wait 1.5",
            "click Canvas/Menus/Load/Slot1", "wait 0.5", "click Canvas/Menus/Load/Exit", "wait 0.5", "click Canvas/YesNoDialog/Yes", "wait 1.5");
        Assert.True(game.Shown(csGame.MAIN_MENU));
    }

    private static void Load(csGame game)
    {
        // The longer final wait lets the loaded hall appear before it is asserted.
        game.Do("click " + csGame.MAIN_MENU + "/Load", "wait 1.5", "click Canvas/Menus/Load/Slot1", "wait 2");
        Assert.True(game.Shown(HALL));
    }

    private static bool Held(csGame game, string strItem)
    {
        // Asks the inventory itself rather than the screen, so it also sees items the bar does not
        // show.
        return game.scene.inventory.CheckCollectedItem(strItem, false);
    }

    [Fact]
    public void Inventory_AddsAndDeletes_ShowsItsSlots_Scrolls_ShowsInfoAndPicture_ClosesWhenLeft()
    {
        using (csGame game = new csGame())
        {
            ToHall(game);
            Assert.True(game.Shown("Canvas/World/HUD/PauseMenu/MenuButton"));

            // Intro's "Delete item = letter, key" left the lamp alone
            game.Do("click " + INV + "/Bag", "wait 0.5");
            // Only the lamp is left, so Slot1 is hidden and Down is off with nothing to scroll to.
            Assert.Contains("[icon_lamp]", game.Line(BAR + "/Slot0"));
            Assert.False(game.Shown(BAR + "/Slot1"));
            Assert.Contains("[off]", game.Line(BAR + "/Down"));

            // seven items in six slots scroll by the buttons and the wheel
            OpenCupboard(game);
            // Seven items fill the six slots lamp to letter; the key is left over.
            Assert.Contains("[icon_letter]", game.Line(BAR + "/Slot5"));
            // Down moves the view by one: Slot0 becomes rope and Slot5 the key.
            game.Do("click " + BAR + "/Down");
            Assert.Contains("[icon_rope]", game.Line(BAR + "/Slot0"));
            Assert.Contains("[icon_key]", game.Line(BAR + "/Slot5"));
            // One wheel step scrolls back, so the lamp is in Slot0 again.
            game.Do("wheel 1", "wait 0.2");
            Assert.Contains("[icon_lamp]", game.Line(BAR + "/Slot0"));

            // the letter's info, over the blur of the image behind it, with its picture
            RawImage rawBlur = csCommands.Find("Canvas/World/HUD/HUDBlur").GetComponent<RawImage>();
            // A red texture stands behind the blur, so the blurred copy must still be red.
            Texture2D texBehind = new Texture2D(512, 512);
            texBehind.SetPixels(Enumerable.Repeat(Color.red, 512 * 512).ToArray());
            rawBlur.texture = texBehind;
            game.Do("click " + BAR + "/Slot5", "wait 0.5");
            Assert.Contains("[icon_letter]", game.Line(INV + "/Info/Icon"));
            Assert.Contains("\"A letter, sealed with red wax.\"", game.Line(INV + "/Info/Text"));
            Assert.Contains("[texture 512x512]", game.Line("Canvas/World/HUD/HUDBlur"));
            Texture texShown = rawBlur.texture;
            Assert.Equal(Color.red, ((Texture2D)texShown).GetPixel(9, 9));
            // After the wait the copy shown is destroyed (a destroyed Unity object tests false),
            // while the texture behind is kept.
            game.Do("wait 0.1");
            Assert.False((bool)texShown);
            Assert.True((bool)texBehind);
            game.Do("click " + INV + "/Info/Picture", "wait 0.5");
            // The picture's _EN suffix follows the English choice made in NewGame.
            Assert.Contains("[picture_letter_EN]", game.Line("Canvas/World/HUD/PictureDialog/Picture"));
            game.Do("key Escape", "wait 0.5");
            Assert.False(game.Shown("Canvas/World/HUD/PictureDialog"));
            // A second click on the same slot closes the info and its blur.
            game.Do("click " + BAR + "/Slot5", "wait 0.5");
            Assert.False(game.Shown(INV + "/Info"));
            Assert.False(game.Shown("Canvas/World/HUD/HUDBlur"));

            // the lamp has no picture
            game.Do("click " + BAR + "/Slot0", "wait 0.5");
            Assert.Contains("\"An oil lamp, still warm.\"", game.Line(INV + "/Info/Text"));
            Assert.False(game.Shown(INV + "/Info/Picture"));
            game.Do("click " + BAR + "/Slot0", "wait 0.5");

            // Moving the pointer off the bar closes it within half a second.
            game.Do("hover " + BAR + "/Slot0", "hover 960,600", "wait 0.5");
            Assert.False(game.Shown(BAR));
        }
    }

    [Fact]
    public void Hotspots_ShowMessages_PlayBySound_SetTheCursor_LoadAStep_AndTheCupboardGoesForGood()
    {
        using (csGame game = new csGame())
        {
            ToHall(game);
            game.Do("click " + HALL + "/Portrait", "wait 0.5");
            Assert.Contains("\"A portrait of the first owner.", game.Line(BOTTOM + "/Text"));
            // A bottom message closes on a click here and on Space below.
            game.Do("click " + BOTTOM, "wait 0.5");
            Assert.False(game.Shown(BOTTOM));
            game.Do("click " + HALL + "/Shelf", "wait 0.5");
            Assert.Contains("\"A coil of rope.\"", game.Line(BOTTOM + "/Text"));
            game.Do("key Space", "wait 0.5");
            Assert.False(game.Shown(BOTTOM));

            // No coin is held yet, so the drawer plays the no-item sound; after the cupboard it
            // plays the other one.
            game.Do("click " + HALL + "/Drawer");
            Assert.Contains("[playing sfx_empty]", game.Line("Audio/SFXPlayer"));
            game.Do("hover " + HALL + "/Door");
            // Show lists the current cursor only while the door is hovered.
            Assert.Contains("cursor: cursor_door", game.Show());
            game.Do("hover 960,600");
            Assert.DoesNotContain("cursor:", game.Show());

            // the glint shows until the cupboard is opened, the open cupboard and the map's
            // marks after
            Assert.True(game.Shown(HALL + "/CupboardGlint"));
            Assert.False(game.Shown(HALL + "/CupboardOpen"));
            Assert.False(game.Shown(HALL + "/MapMarks"));
            OpenCupboard(game);
            // The button hides itself for good once the trigger has fired.
            Assert.False(game.Shown(HALL + "/Cupboard"));
            Assert.False(game.Shown(HALL + "/CupboardGlint"));
            Assert.True(game.Shown(HALL + "/CupboardOpen"));
            Assert.True(game.Shown(HALL + "/MapMarks"));
            game.Do("click " + HALL + "/Drawer");
            Assert.Contains("[playing sfx_found]", game.Line("Audio/SFXPlayer"));

            GameObject goCupboard = csCommands.Find(HALL + "/Cupboard");
            SaveAndLeave(game);
            // On the main menu the cupboard is active again, so its open state must come back from
            // the save on Load.
            Assert.True(goCupboard.activeSelf);
            // the save names its first item, the lamp, as one that the game does not have
            string strSave = Path.Combine(game.strData, "save_0-0.wsSave");
            csSaveData save;
            using (FileStream fs = File.OpenRead(strSave))
            {
                save = (csSaveData)new BinaryFormatter().Deserialize(fs);
            }
            // Replaces the lamp's name in the first row of the save with a name the game does not
            // know.
            save.arrItemNames[0][0] = "candle";
            using (FileStream fs = File.Create(strSave))
            {
                new BinaryFormatter().Serialize(fs, save);
            }
            Load(game);
            // The unknown name is dropped on load while the other items, such as the rope, still
            // load.
            Assert.False(Held(game, "lamp"));
            Assert.True(Held(game, "rope"));
            Assert.False(game.Shown(HALL + "/Cupboard"));
            Assert.True(game.Shown(HALL + "/CupboardOpen"));
        }
    }

    [Fact]
    public void Dragging_UnlocksWithTheWantedItem_RefusesAWrongOne_LoadsAStep_AndPutsTheSlotBack()
    {
        using (csGame game = new csGame())
        {
            ToHall(game);
            OpenCupboard(game);
            // The lamp, in Slot0, is not the chest's key: a message shows, the lamp is kept, and
            // the chest stays closed.
            game.Do("click " + INV + "/Bag", "wait 0.5", "drag " + BAR + "/Slot0 " + HALL + "/Chest", "wait 0.5");
            Assert.Contains("\"That does not fit here.\"", game.Line(BOTTOM + "/Text"));
            Assert.True(Held(game, "lamp"));
            Assert.False(game.Shown(HALL + "/ChestOpen"));
            Assert.True(game.Shown(HALL + "/Chest"));

            // the altar takes the coin and the gem, each showing its own object
            game.Do("click " + BOTTOM, "wait 0.5", "click " + INV + "/Bag", "wait 0.5", "drag " + BAR + "/Slot2 " + HALL + "/Altar", "wait 0.5");
            Assert.True(game.Shown(HALL + "/Altar/CoinPlaced"));
            Assert.False(game.Shown(HALL + "/Altar/GemPlaced"));
            game.Do("click " + INV + "/Bag", "wait 0.5");
            // With the coin gone, the gem has moved from Slot4 to Slot3.
            Assert.Contains("[icon_gem]", game.Line(BAR + "/Slot3"));
            game.Do("drag " + BAR + "/Slot3 " + HALL + "/Altar", "wait 0.5");
            Assert.True(game.Shown(HALL + "/Altar/GemPlaced"));
            Assert.False(Held(game, "coin") || Held(game, "gem"));

            // the key, in the last slot shown, opens the chest; the study's coin fills that slot
            // again, and the altar takes it from there too
            game.Do("click " + INV + "/Bag", "wait 0.5", "drag " + BAR + "/Slot4 " + HALL + "/Chest", "wait 0.5");
            Assert.True(game.Shown(HALL + "/ChestOpen"));
            Assert.False(Held(game, "key"));
            Assert.False(game.Shown(BOTTOM));
            game.Do("click " + HALL + "/StudyDoor", "wait 1.5");
            game.NextLine();
            // The study gives a coin that lands in Slot4, the first free slot after the letter.
            game.Do("wait 1", "click Canvas/World/WorldShaker/Backgrounds/World_Study/HallDoor", "wait 1.5", "click " + INV + "/Bag", "wait 0.5", "click " + BAR + "/Slot4", "wait 0.5");
            Assert.Contains("\"An old silver coin.\"", game.Line(INV + "/Info/Text"));
            // Closes the coin's info before dragging it, and the bar closes after the drop.
            game.Do("click " + BAR + "/Slot4", "wait 0.5", "drag " + BAR + "/Slot4 " + HALL + "/Altar", "wait 0.5");
            Assert.False(game.Shown(BAR));
            for (int i = 0; i < 6; i++)
            {
                Transform tSlot = csCommands.Find(BAR + "/Slot" + i).transform;
                // After the drops each slot is back on its marker and takes clicks again.
                Assert.Equal(csCommands.Find(BAR + "/SlotPos" + i).transform.position, tSlot.position);
                Assert.True(tSlot.GetComponent<UnityEngine.UI.Image>().raycastTarget);
            }

            // unlocked for good: locked again on the main menu, open again once loaded
            GameObject goChestOpen = csCommands.Find(HALL + "/ChestOpen");
            SaveAndLeave(game);
            // Leaving resets the chest; Load has to reopen it and show both altar objects from the
            // save.
            Assert.False(goChestOpen.activeSelf);
            Load(game);
            Assert.True(game.Shown(HALL + "/ChestOpen"));
            Assert.True(game.Shown(HALL + "/Altar/CoinPlaced"));
            Assert.True(game.Shown(HALL + "/Altar/GemPlaced"));

            // the rope is one of the window's step loads: no wrong-item message, its step loads
            game.Do("click " + INV + "/Bag", "wait 0.5", "drag " + BAR + "/Slot1 " + HALL + "/Window", "wait 1.5");
            Assert.False(game.Shown(BOTTOM));
            Assert.Contains("\"The rope reaches", game.Line(csGame.TALK_TEXT));
        }
    }
}
