/*
 * Plays the game through csGame with text commands such as "click path", "drag path target", "wait
 * seconds" and "resize width height", then checks what is shown, the text of lines, and positions
 * and rotations read from the scene through csCommands.Find. Each fact starts with ToStudy, which
 * runs the story from a new game into the study, then opens puzzles from the study's hotspots.
 * AssertSolvedAndBack is the shared check after a solve. Menu, Save and ToMainMenu reach the pause
 * menu, slot 1 and the main menu, and ToStudy can take the same game again for a second new game.
 */
using UnityEngine;
using Xunit;

/// <summary>The study's puzzles, opened from its hotspots, through the example's scene.</summary>
public class PuzzleTests
{
    /// <summary>
    /// Paths are child names joined by '/'; STUDY and P end in '/' so that a name can be appended
    /// straight on.
    /// </summary>
    private const string STUDY = "Canvas/World/WorldShaker/Backgrounds/World_Study/";
    private const string P = "Canvas/World/HUD/Puzzles/";
    private const string BOTTOM = "Canvas/World/HUD/BottomDialog/Dialog";
    private const string HINTS = "Canvas/World/HUD/HintContainer";
    /// <summary>
    /// The quotation marks are part of the line's text, and lines are matched with Assert.Contains.
    /// </summary>
    private const string SOLVED = "\"It opened! Let us look at the rest.\"";

    /// <summary>A new game through the story to the hall, then through the study door.</summary>
    private static csGame ToStudy(csGame game = null)
    {
        // A game passed in, such as one left at the main menu by ToMainMenu, is reused, so one
        // csGame can play several new games in a row.
        game = game ?? new csGame();
        game.NewGame();
        // Seven lines, each followed by a 1.5 second wait; then the second choice, the study door
        // and one more line. Asserting that Blocks is shown confirms that the study was reached.
        for (int i = 0; i < 7; i++)
        {
            game.NextLine();
            game.Do("wait 1.5");
        }
        game.Do("click Canvas/World/HUD/ChoiceDialog/Choice2", "wait 1.5", "click Canvas/World/WorldShaker/Backgrounds/World_Hall/StudyDoor", "wait 1.5");
        game.NextLine();
        game.Do("wait 1");
        Assert.True(game.Shown(STUDY + "Blocks"));
        return game;
    }

    /// <summary>Solved puzzles lead to a line, then back to the study.</summary>
    private static void AssertSolvedAndBack(csGame game)
    {
        game.Do("wait 1.5");
        // The bottom dialog is shown only after some solves; it is clicked away first so that the
        // talk text can be read.
        if (game.Shown(BOTTOM))
        {
            game.Do("click " + BOTTOM, "wait 0.4");
        }
        Assert.Contains(SOLVED, game.Line(csGame.TALK_TEXT));
        game.NextLine();
        game.Do("wait 1");
    }

    private static Vector3 Pos(string strPath)
    {
        return csCommands.Find(strPath).transform.position;
    }

    /// <summary>A point at an offset from an object's centre, for a drag's end.</summary>
    private static string At(string strPath, int x, int y)
    {
        Vector3 v = Pos(strPath);
        // The y sum is in parentheses because after the comma string the + would append digits:
        // for a centre at (500.7, 300.2) with offset 30, 20 this gives "530,320", not "530,30020".
        return (int)v.x + x + "," + ((int)v.y + y);
    }

    private static float RotZ(string strPath)
    {
        // Rotation is read as Euler z in degrees, so the facts compare it with 0, 90 or a range.
        return csCommands.Find(strPath).transform.rotation.eulerAngles.z;
    }

    /// <summary>Opens a menu from the pause menu's items.</summary>
    private static void Menu(csGame game, string strItem)
    {
        // The menu button is clicked only when the items are hidden, so a menu already open is not
        // clicked again.
        if (!game.Shown("Canvas/World/HUD/PauseMenu/Items"))
        {
            game.Do("click Canvas/World/HUD/PauseMenu/MenuButton", "wait 0.5");
        }
        game.Do("click Canvas/World/HUD/PauseMenu/Items/" + strItem, "wait 1");
    }

    private static void ToMainMenu(csGame game)
    {
        Menu(game, "Config");
        // Exit asks for confirmation, and Yes leads to the main menu after the 1.5 second wait.
        game.Do("click Canvas/Menus/Config/Exit", "wait 0.3", "click Canvas/YesNoDialog/Yes", "wait 1.5");
    }

    /// <summary>Saves in slot 1 and goes back to the game, or loads slot 1.</summary>
    private static void Save(csGame game, bool bLoad)
    {
        Menu(game, bLoad ? "Load" : "Save");
        // Slot1 of the Load menu serves both saving and loading. After a save, Back returns to the
        // game; after a load, nothing more is clicked, as the facts go on in the study straight
        // away.
        game.Do("click Canvas/Menus/Load/Slot1", "wait 1");
        if (!bLoad)
        {
            game.Do("click Canvas/Menus/Load/Back", "wait 1");
        }
    }

    [Fact]
    public void Locks_ButtonSequenceByItsButton_LimitWrongAndRight_AndAKnobOpensTheNextPuzzle()
    {
        // Disposing the game at the end of the using block runs even when an assertion fails.
        using (csGame game = ToStudy())
        {
            string L = P + "Puzzle_PatternButtons/";
            game.Do("click " + STUDY + "PatternButtons", "wait 0.5");
            Assert.Contains("\"Press the four buttons in the right order, then Check.\"", game.Line(L + "Description"));
            // Two presses then Check is a wrong answer, and the line is shown in the bottom
            // dialog.
            game.Do("click " + L + "Button1", "click " + L + "Button2", "click " + L + "Check", "wait 0.4");
            Assert.Contains("\"Nothing happens. That is not right.\"", game.Line(BOTTOM + "/Text"));
            game.Do("click " + BOTTOM, "wait 0.4");
            // Six presses and Check give the jam line, the press limit, which differs from the
            // wrong-order line above.
            for (int i = 0; i < 6; i++)
            {
                game.Do("click " + L + "Button1");
            }
            game.Do("click " + L + "Check", "wait 0.4");
            Assert.Contains("\"The buttons jam. Start again.\"", game.Line(BOTTOM + "/Text"));
            // After the dialog is dismissed, the order 3, 1, 4, 2 then Check solves, and the first
            // puzzle solved without skipping earns the achievement.
            game.Do("click " + BOTTOM, "click " + L + "Button3", "click " + L + "Button1", "click " + L + "Button4", "click " + L + "Button2", "click " + L + "Check");
            AssertSolvedAndBack(game);
            Assert.Contains("achievement: Puzzle Master", game.Show());

            // the bells, checked at each ring with no press limit: a wrong ring starts again
            string B = P + "Puzzle_Bells/";
            // The second ring is already wrong, and the line comes with no Check button; a wrong
            // ring starts the order over, so 2, 3, 1 then solves.
            game.Do("click " + STUDY + "Bells", "click " + B + "Bell2", "click " + B + "Bell1", "wait 0.4");
            Assert.Contains("\"Nothing happens. That is not right.\"", game.Line(BOTTOM + "/Text"));
            game.Do("click " + BOTTOM, "wait 0.4", "click " + B + "Bell2", "click " + B + "Bell3", "click " + B + "Bell1");
            AssertSolvedAndBack(game);

            // the knob starts at 90 degrees; at 0 it is two degrees from its password of 358
            string K = P + "Puzzle_Knob/";
            game.Do("click " + STUDY + "Knob", "click " + K + "TurnRight", "click " + K + "TurnRight", "click " + K + "Check");
            // Check still being shown means the knob did not open.
            Assert.True(game.Shown(K + "Check"));
            game.Do("click " + K + "TurnRight", "click " + K + "Check", "wait 0.1");
            Assert.False(game.Shown(K + "Check"));
            // Opening the knob shows the colours puzzle at once, with no line and no return to the
            // study in between.
            Assert.True(game.Shown(P + "Puzzle_Colors/Lamp1"));
        }
    }

    [Fact]
    public void Locks_ColoursTogglesImagesAndWheels_OpenOnTheirPattern_AWrongToggleTurnsAllOff()
    {
        using (csGame game = ToStudy())
        {
            string C = P + "Puzzle_Colors/";
            // Three clicks on Lamp1 leave it blue, and no dialog appears while the pattern is
            // still unfinished.
            game.Do("click " + STUDY + "Colors", "click " + C + "Lamp1", "click " + C + "Lamp1", "click " + C + "Lamp1", "click " + C + "Lamp2", "click " + C + "Lamp3");
            Assert.Equal(Color.blue, csCommands.Find(C + "Lamp1").GetComponent<UnityEngine.UI.Button>().colors.normalColor);
            Assert.False(game.Shown(BOTTOM));
            // The last Lamp3 click completes the pattern and solves it.
            game.Do("click " + C + "Lamp3");
            AssertSolvedAndBack(game);

            string T = P + "Puzzle_Toggles/";
            game.Do("click " + STUDY + "Toggles", "click " + T + "Lever3", "click " + T + "Lever2");
            // Lever2 is out of order after Lever3, so every lever, Lever3 included, is expected to
            // be off again.
            Assert.Contains("[not on]", game.Line(T + "Lever3"));
            game.Do("click " + T + "Lever3", "click " + T + "Lever1", "click " + T + "Lever4", "click " + T + "Lever2");
            AssertSolvedAndBack(game);

            string I = P + "Puzzle_Images/";
            game.Do("click " + STUDY + "Images", "click " + I + "Tile1", "click " + I + "Tile2");
            // The first two clicks turn Tile2 to the moon image; one more click on it solves.
            Assert.Contains("[tile_moon]", game.Line(I + "Tile2"));
            game.Do("click " + I + "Tile2");
            AssertSolvedAndBack(game);

            string W = P + "Puzzle_Wheels/";
            game.Do("click " + STUDY + "Wheels", "click " + W + "Up1", "click " + W + "Up1", "click " + W + "Up1", "click " + W + "Down2");
            // Wheel 2 going down once is expected to show 9.
            Assert.Contains("\"9\"", game.Line(W + "Wheel2/Digit"));
            game.Do("click " + W + "Up3");
            AssertSolvedAndBack(game);
        }
    }

    [Fact]
    public void Pieces_DraggedNearTheirOutlinesSnap_ClicksTurn_AndPlacedTheyLoadTheStep()
    {
        using (csGame game = ToStudy())
        {
            string Q = P + "Puzzle_Pieces/";
            // The drag ends 30 px right of and 20 px above AnswerLeft's centre, and the piece is
            // expected to snap exactly onto the outline and stay shown.
            game.Do("click " + STUDY + "Pieces", "drag " + Q + "PieceA " + At(Q + "AnswerLeft", 30, 20));
            Assert.Equal(Pos(Q + "AnswerLeft"), Pos(Q + "PieceA"));
            Assert.True(game.Shown(Q + "PieceA"));
            game.Do("click " + Q + "PieceA");
            // A click turns the piece, and after this one its rotation is expected to be 0.
            Assert.Equal(0, RotZ(Q + "PieceA"));
            game.Do("drag " + Q + "PieceB " + Q + "AnswerRight");
            AssertSolvedAndBack(game);
        }
    }

    [Fact]
    public void Pieces_TheSecondAnswerSetSolves_APieceDroppedOverAnotherSendsItBack()
    {
        using (csGame game = ToStudy())
        {
            string Q = P + "Puzzle_Pieces/";
            // Turning PieceA first lets it fit either outline, which this fact relies on for the
            // second answer set.
            game.Do("click " + STUDY + "Pieces", "click " + Q + "PieceA");
            Vector3 v3StartB = Pos(Q + "PieceB");
            // Dropping PieceA on the outline that PieceB already fills sends PieceB back to where
            // it started.
            game.Do("drag " + Q + "PieceB " + Q + "AnswerLeft", "drag " + Q + "PieceA " + Q + "AnswerLeft");
            Assert.Equal(v3StartB, Pos(Q + "PieceB"));
            // The swapped placement, A right and B left, is the second answer set and solves.
            game.Do("drag " + Q + "PieceA " + Q + "AnswerRight", "drag " + Q + "PieceB " + Q + "AnswerLeft");
            AssertSolvedAndBack(game);
        }
    }

    [Fact]
    public void Pieces_ADialTurnedRoundItsCentre_SwapsAndUpsDowns_Solve()
    {
        using (csGame game = ToStudy())
        {
            string D = P + "Puzzle_Dial/";
            game.Do("click " + STUDY + "Dial");
            Assert.False(game.Shown(D + "DrawerOpen"));
            // from the handle at the ring's right to high above its centre, in steps of 80 px and
            // 300 px past where the drag began: a quarter turn
            game.Do("drag " + D + "Ring/Handle " + At(D + "Ring", 0, 400));
            // The turn follows the drag in steps, so only a range near a quarter turn is expected.
            Assert.InRange(RotZ(D + "Ring"), 75, 105);
            Assert.True(game.Shown(D + "DrawerOpen"));
            // a drag begun in the ring's clear middle turns nothing where nothing lies beneath, and
            // the hub alone where it lies over the wheel; each part is whole again after
            float fRing = RotZ(D + "Ring");
            game.Do("drag " + At(D + "Ring", 80, 0) + " " + At(D + "Ring", 0, -80));
            Assert.Equal(fRing, RotZ(D + "Ring"));
            game.Do("drag " + At(D + "Ring", 30, 0) + " " + At(D + "Ring", 0, 60));
            Assert.Equal(fRing, RotZ(D + "Ring"));
            Assert.InRange(RotZ(D + "Hub"), 30, 120);
            // The wheel beneath the hub is expected to stay unturned.
            Assert.Equal(0, RotZ(D + "Wheel"));
            foreach (string strPart in new[] { "Ring", "Hub", "Wheel" })
            {
                Assert.Equal(1f, csCommands.Find(D + strPart).GetComponent<CanvasGroup>().alpha);
            }
            // Closing takes a short animation; the 0.6 second wait is used after every Close
            // before another hotspot is clicked.
            game.Do("click " + D + "Close", "wait 0.6");

            string W = P + "Puzzle_Swap/";
            // Clicking two tiles in turn swaps them, and this swap solves.
            game.Do("click " + STUDY + "Swap", "click " + W + "TileMoon", "click " + W + "TileSun");
            AssertSolvedAndBack(game);

            string U = P + "Puzzle_UpsDowns/";
            game.Do("click " + STUDY + "UpsDowns", "click " + U + "Up1", "click " + U + "Up2", "click " + U + "Down1");
            // After Up1, Up2 and Down1, the Up1 piece is expected at Top1's height; one more Up1
            // solves.
            Assert.Equal(Pos(U + "Top1").y, Pos(U + "Up1").y);
            game.Do("click " + U + "Up1");
            AssertSolvedAndBack(game);
        }
    }

    [Fact]
    public void Blocks_OnlyABlockNextToTheGapMoves_TheRightOrderSolves()
    {
        using (csGame game = ToStudy())
        {
            string B = P + "Puzzle_Blocks/";
            // Only blocks next to the gap move: Block2 goes into Space2, then Block1 into the
            // space just left.
            game.Do("click " + STUDY + "Blocks", "click " + B + "Block2", "click " + B + "Block1");
            Assert.Equal(Pos(B + "Space2"), Pos(B + "Block2"));
            Assert.Equal(Pos(B + "Space1"), Pos(B + "Block1"));
            game.Do("click " + B + "Block3", "click " + B + "Block4");
            // Only Block3's move is checked; Block7 then completes the order.
            Assert.Equal(Pos(B + "Space3"), Pos(B + "Block3"));
            game.Do("click " + B + "Block7");
            AssertSolvedAndBack(game);
        }
    }

    [Fact]
    public void Diary_APageStepLoadsAndTheDiaryOpensAgain_NextOnceSeen_EachDiaryKeepsItsPage_InASaveToo()
    {
        using (csGame game = ToStudy())
        {
            string A = P + "Puzzle_DiaryAnna/", B = P + "Puzzle_DiaryBen/";
            game.Do("click " + STUDY + "DiaryAnna", "wait 0.5");
            Assert.True(game.Shown(A + "Page1"));
            // Next stays hidden until the page's own step has been seen.
            Assert.False(game.Shown(A + "Next"));
            game.Do("click " + A + "Page1", "wait 1.5");
            // Clicking a page loads its step, whose line is shown in the talk text.
            Assert.Contains("\"I wrote this page", game.Line(csGame.TALK_TEXT));
            game.NextLine();
            game.Do("wait 1");
            // When the line ends, the diary opens again on the same page, and Next is now there.
            Assert.True(game.Shown(A + "Page1"));
            game.Do("click " + A + "Next");
            Assert.True(game.Shown(A + "Page2"));
            game.Do("click " + A + "Close", "wait 0.6", "click " + STUDY + "DiaryBen");
            // Ben's diary starts on its own first page, apart from Anna's.
            Assert.True(game.Shown(B + "Page1"));
            game.Do("click " + B + "Close", "wait 0.6");
            Save(game, false);
            game.Do("click " + STUDY + "DiaryAnna");
            // Prev after the save moves Anna's diary back a page; the load below is expected to
            // undo that and show Page2 again.
            game.Do("click " + A + "Prev", "click " + A + "Close", "wait 0.6");

            Save(game, true);
            game.Do("click " + STUDY + "DiaryAnna");
            Assert.True(game.Shown(A + "Page2"));
        }
    }

    [Fact]
    public void HintsAPageAtATimeRememberedPerPuzzle_TheSkipButtonAfterItsTimeSolvesWithoutTheAchievement()
    {
        using (csGame game = ToStudy())
        {
            game.Do("click " + STUDY + "PatternButtons", "click Canvas/World/HUD/HintButton", "wait 0.3");
            // The hint container opens on the first page, with no Left button there.
            Assert.Contains("\"The painting above the desk has four marks.\"", game.Line(HINTS + "/Text"));
            Assert.False(game.Shown(HINTS + "/Left"));
            game.Do("click " + HINTS + "/Right");
            Assert.Contains("\"Read the marks from left to right.\"", game.Line(HINTS + "/Text"));
            game.Do("click " + HINTS + "/Close", "click " + P + "Puzzle_PatternButtons/Close", "wait 0.6");
            game.Do("click " + STUDY + "Knob", "click Canvas/World/HUD/HintButton", "wait 0.3");
            Assert.Contains("\"The arrow should point to the window.\"", game.Line(HINTS + "/Text"));
            // The knob's hints end on their first page, so Right is hidden.
            Assert.False(game.Shown(HINTS + "/Right"));
            game.Do("click " + HINTS + "/Close", "click " + P + "Puzzle_Knob/Close", "wait 0.6");
            // The skip control is expected hidden after the knob is closed.
            Assert.False(game.Shown("Canvas/World/HUD/SkipPuzzle"));

            game.Do("click " + STUDY + "PatternButtons", "click Canvas/World/HUD/HintButton", "wait 0.3");
            // The PatternButtons hints open again on the page left last time.
            Assert.Contains("\"Read the marks from left to right.\"", game.Line(HINTS + "/Text"));
            game.Do("click " + HINTS + "/Close");
            // The skip button is shown off at first and becomes a button after 5 seconds.
            Assert.Contains("[off]", game.Line("Canvas/World/HUD/SkipPuzzle/Button"));
            game.Do("wait 5");
            Assert.Contains("[button]", game.Line("Canvas/World/HUD/SkipPuzzle/Button"));
            game.Do("click Canvas/World/HUD/SkipPuzzle/Button");
            AssertSolvedAndBack(game);
            // A skipped solve does not give the achievement.
            Assert.DoesNotContain("achievement: Puzzle Master", game.Show());

            // A new game can earn it again.
            ToMainMenu(game);
            // The same game goes to the main menu and plays a new game to the study, where solving
            // by hand earns the achievement again.
            ToStudy(game);
            string L = P + "Puzzle_PatternButtons/";
            game.Do("click " + STUDY + "PatternButtons", "click " + L + "Button3", "click " + L + "Button1", "click " + L + "Button4", "click " + L + "Button2", "click " + L + "Check");
            AssertSolvedAndBack(game);
            Assert.Contains("achievement: Puzzle Master", game.Show());
        }
    }

    [Fact]
    public void Save_PiecesBlocksAndTheOpenedChest_ComeBackOnLoad()
    {
        using (csGame game = ToStudy())
        {
            string B = P + "Puzzle_Blocks/", Q = P + "Puzzle_Pieces/", C = P + "Puzzle_Chest/";
            // First positions are kept for the check after a new game at the end.
            Vector3 v3Block3 = Pos(B + "Block3"), v3PieceB = Pos(Q + "PieceB");
            game.Do("click " + STUDY + "Blocks", "click " + B + "Block3", "click " + B + "Close", "wait 0.6");
            game.Do("click " + STUDY + "Pieces", "click " + Q + "PieceA", "drag " + Q + "PieceB " + Q + "AnswerLeft", "click " + Q + "Close", "wait 0.6");
            game.Do("click " + STUDY + "Chest", "wait 0.3");
            Assert.Contains("\"The chest is locked. A coin might fit the slot.\"", game.Line(C + "Info"));
            Assert.False(game.Shown(C + "Cup"));
            // The coin from the first inventory slot is dragged onto the chest's plate; the lid
            // opens and the cup is shown.
            game.Do("click Canvas/World/HUD/Inventory/Bag", "wait 0.4", "drag Canvas/World/HUD/Inventory/Bar/Slot1 " + C + "PlatePlace");
            Assert.Contains("\"The coin drops in and the lid opens.\"", game.Line(C + "Info"));
            Assert.True(game.Shown(C + "Cup"));
            game.Do("click " + C + "Close", "wait 0.6");
            Save(game, false);

            game.Do("click " + STUDY + "Blocks", "click " + B + "Block4", "click " + B + "Close", "wait 0.6");
            game.Do("click " + STUDY + "Pieces", "click " + Q + "PieceA", "drag " + Q + "PieceB " + Q + "AnswerRight", "click " + Q + "Close", "wait 0.6");
            // The blocks and pieces changed after the save are expected back as saved once slot 1
            // is loaded.
            Save(game, true);

            game.Do("click " + STUDY + "Blocks");
            Assert.Equal(Pos(B + "Space3"), Pos(B + "Block3"));
            // After the load, Block3 is expected in Space3 and Block4 in Space7.
            Assert.Equal(Pos(B + "Space7"), Pos(B + "Block4"));
            game.Do("click " + B + "Close", "wait 0.6", "click " + STUDY + "Pieces");
            Assert.Equal(Pos(Q + "AnswerLeft"), Pos(Q + "PieceB"));
            Assert.Equal(0, RotZ(Q + "PieceA"));
            game.Do("click " + Q + "Close", "wait 0.6", "click " + STUDY + "Chest");
            Assert.True(game.Shown(C + "Cup"));

            // On a later start, a new game after a load opens them in their first state.
            game.Start();
            game.Do("click " + csGame.MAIN_MENU + "/Load", "wait 1.5", "click Canvas/Menus/Load/Slot1", "wait 2",
                "click " + STUDY + "Blocks", "click " + B + "Close", "wait 0.6", "click " + STUDY + "Pieces", "click " + Q + "Close", "wait 0.6");
            ToMainMenu(game);
            ToStudy(game);
            game.Do("click " + STUDY + "Blocks");
            Assert.Equal(v3Block3, Pos(B + "Block3"));
            game.Do("click " + B + "Close", "wait 0.6", "click " + STUDY + "Pieces");
            Assert.Equal(v3PieceB, Pos(Q + "PieceB"));
            Assert.Equal(90, RotZ(Q + "PieceA"));
        }
    }

    [Fact]
    public void Locale_ANewLanguageReachesTheOpenedLockAndChest_AfterALoadToo()
    {
        using (csGame game = ToStudy())
        {
            string L = P + "Puzzle_PatternButtons/", C = P + "Puzzle_Chest/";
            game.Do("click " + STUDY + "PatternButtons", "click " + L + "Close", "wait 0.6");
            game.Do("click " + STUDY + "Chest", "click Canvas/World/HUD/Inventory/Bag", "wait 0.4", "drag Canvas/World/HUD/Inventory/Bar/Slot1 " + C + "PlatePlace",
                "click " + C + "Close", "wait 0.6");
            Save(game, false);
            Save(game, true);
            game.Do("click " + STUDY + "PatternButtons", "click " + L + "Close", "wait 0.6", "click " + STUDY + "Chest", "click " + C + "Close", "wait 0.6");
            Menu(game, "Config");
            // CN_S switches the language; the opened lock's description and the opened chest's
            // line are then expected in Chinese, after the save and load above.
            game.Do("click Canvas/Menus/Config/CN_S", "click Canvas/Menus/Config/Back", "wait 1");
            game.Do("click " + STUDY + "PatternButtons");
            Assert.Contains("\"按正确的顺序按下四个按钮，然后检查。\"", game.Line(L + "Description"));
            game.Do("click " + L + "Close", "wait 0.6", "click " + STUDY + "Chest");
            Assert.Contains("\"硬币掉了进去，盖子打开了。\"", game.Line(C + "Info"));
        }
    }

    [Fact]
    public void DragLimits_FollowTheScreensHeight()
    {
        using (csGame game = ToStudy())
        {
            // the table's top edge is 300 above the centre at 1200 high: 250 above it at 1000
            game.Do("resize 1920 1000", "click " + STUDY + "Pieces", "drag " + P + "Puzzle_Pieces/PieceA " + At(P + "Puzzle_Pieces/PieceA", 0, 600));
            // At height 1000 the centre is at 500, so the top edge is 500 + 250 = 750, and the
            // drag 600 px up is held there.
            Assert.Equal(750, Pos(P + "Puzzle_Pieces/PieceA").y);
        }
    }

    [Fact]
    public void MainMenu_ANewGameOpensTheDiaryOnItsFirstPage()
    {
        using (csGame game = ToStudy())
        {
            string A = P + "Puzzle_DiaryAnna/";
            game.Do("click " + STUDY + "DiaryAnna", "click " + A + "Page1", "wait 1.5");
            game.NextLine();
            game.Do("wait 1", "click " + A + "Next", "click " + A + "Close", "wait 0.6");
            ToMainMenu(game);
            ToStudy(game);
            game.Do("click " + STUDY + "DiaryAnna");
            // After a new game, Anna's diary opens on Page1 again, though Next had been used
            // before.
            Assert.True(game.Shown(A + "Page1"));
        }
    }
}
