using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hall's hotspots (world background 1001): buttons that load a step or show a bottom
/// message, a cupboard used once, targets shown by an event or an item, a sound chooser, a door
/// with its own cursor, and drop targets for the inventory's items. Hotspots lie apart, clear of
/// the inventory bar at the bottom and the pause menu at the top right.
/// </summary>
public partial class csScene
{
    public csDragEnable dragChest, dragWindow;
    public csDragEnableMulti dragAltar;
    public csEnableIfInventory enableIfMap;
    public csSFXChooser sfxDrawer;

    partial void BuildWorldHotspots(GameObject goHall, GameObject goStudy)
    {
        // messages at the top: a bottom message, an item's description, a sound by an item held
        Btn("Portrait", goHall, -600, 250, 200, 200, null, () => mainGame.ShowDialogBottom("World_Portrait"), "hall_portrait");
        Btn("Shelf", goHall, -300, 250, 200, 160, null, () => mainGame.ShowDialogBottomForItem("rope"), "hall_shelf");
        Button btnDrawer = Btn("Drawer", goHall, 0, 250, 200, 120, null, null, "hall_drawer");
        sfxDrawer = btnDrawer.gameObject.AddComponent<csSFXChooser>();
        sfxDrawer.m_csAudioPlayerSFX = audioSFX;
        sfxDrawer.strItemToCheck = "coin";
        sfxDrawer.strYesItem = "sfx_found";
        sfxDrawer.strNoItem = "sfx_empty";
        btnDrawer.onClick.AddListener(sfxDrawer.PlaySound);

        // the door loads a step and shows its own cursor while the pointer is over it
        Button btnDoor = Btn("Door", goHall, 600, 100, 220, 320, null, () => mainGame.OnDirectStepLoad("World_Porch"), "hall_door");
        Texture2D txDoor = new Texture2D(32, 32);
        txDoor.name = "cursor_door";
        btnDoor.gameObject.AddComponent<csCursorHandler>().txCursor = txDoor;

        // the cupboard is opened once for good; its glint shows until then, the open cupboard after
        Image imOpen = Img("CupboardOpen", goHall, -650, -100, 240, 300, "hall_cupboard_open", false);
        Image imGlint = Img("CupboardGlint", goHall, -650, 80, 60, 60, "hall_glint", false);
        Button btnCupboard = Btn("Cupboard", goHall, -650, -100, 240, 300, null, null, "hall_cupboard");
        csTriggerOnce trigger = btnCupboard.gameObject.AddComponent<csTriggerOnce>();
        trigger.csMainGame = mainGame;
        trigger.goTarget = btnCupboard.gameObject;
        trigger.strUniqueName = "World_Cupboard_Opened";
        btnCupboard.onClick.AddListener(trigger.OnTriggerOnce);
        btnCupboard.onClick.AddListener(() => mainGame.OnDirectStepLoad("World_Cupboard"));
        EnableIfTriggerOnce(goHall, "IfCupboardOpened", imOpen.gameObject, true);
        EnableIfTriggerOnce(goHall, "IfCupboardClosed", imGlint.gameObject, false);

        // chalk marks that only the map shows
        Image imMarks = Img("MapMarks", goHall, 0, -20, 300, 80, "hall_chalk_marks", false);
        enableIfMap = Node("IfMap", goHall, 0, 0, 10, 10).AddComponent<csEnableIfInventory>();
        enableIfMap.strInventoryItem = "map";
        enableIfMap.goTarget = imMarks.gameObject;

        // drop targets: the chest wants the key and opens over itself, gone once opened; the window
        // takes the rope to a step, the altar takes the coin and the gem
        dragChest = Img("Chest", goHall, -250, -200, 220, 180, "hall_chest").gameObject.AddComponent<csDragEnable>();
        dragChest.csMainGame = mainGame;
        dragChest.strItemActivateLock = "key";
        dragChest.bDisableEnablederOnDrop = true;
        dragChest.goLockedItem = Btn("ChestOpen", goHall, -250, -200, 220, 180, null, () => mainGame.ShowDialogBottom("World_Chest_Empty"), "hall_chest_open").gameObject;

        dragWindow = Img("Window", goHall, 250, -150, 220, 220, "hall_window").gameObject.AddComponent<csDragEnable>();
        dragWindow.csMainGame = mainGame;
        dragWindow.arrItemStepLoads = new List<string> { "rope" };
        dragWindow.strStepLoad = "World_Window";

        GameObject goAltar = Img("Altar", goHall, 650, -200, 260, 200, "hall_altar").gameObject;
        dragAltar = goAltar.AddComponent<csDragEnableMulti>();
        dragAltar.csMainGame = mainGame;
        dragAltar.arrStrItemLocks = new[] { "coin", "gem" };
        dragAltar.arrGoLockedItems = new[]
        {
            Img("CoinPlaced", goAltar, -60, 20, 80, 80, "hall_coin_placed", false).gameObject,
            Img("GemPlaced", goAltar, 60, 20, 80, 80, "hall_gem_placed", false).gameObject,
        };
    }

    private void EnableIfTriggerOnce(GameObject goHall, string strName, GameObject goTarget, bool bIfTriggered)
    {
        csEnableIfTriggerOnce enableIf = Node(strName, goHall, 0, 0, 10, 10).AddComponent<csEnableIfTriggerOnce>();
        enableIf.csMainGame = mainGame;
        enableIf.strTriggerOnceName = "World_Cupboard_Opened";
        enableIf.bEnableIfTreggeredOnce = bIfTriggered;
        enableIf.goTarget = goTarget;
    }

    /// <summary>The hall's scripts that use the inventory, linked once BuildInventory made it.</summary>
    partial void LinkWorldInventory();

    partial void LinkWorldInventory()
    {
        dragChest.csInventory = inventory;
        dragWindow.csInventory = inventory;
        dragAltar.csInventory = inventory;
        enableIfMap.csInventory = inventory;
        sfxDrawer.m_csInventory = inventory;
    }
}
