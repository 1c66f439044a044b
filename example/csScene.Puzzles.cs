/*
 * Builds every puzzle panel under the given parent, fills in each puzzle component's fields and
 * registers the panels, in build order, as mainGame.m_arrPuzzles. It then adds the hall's study
 * door and a grid of study hotspots, one per panel, each opening its panel by name. Panel is the
 * shared step: it makes the panel image, adds the component, hands it mainGame, adds a close
 * button and records a PuzzleInfo. Lock, Pieces, Piece and Answer build the lock and piece puzzles
 * on top of Panel. Hotspot names must equal panel names without the Puzzle_ prefix.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The puzzles (csMainGame.m_arrPuzzles) and the study's hotspots that open them (world background
/// 1002, reached by the hall's study door). Each puzzle is a panel under HUD/Puzzles, clear of the
/// hint and skip buttons at the top left and of the inventory bar at the bottom.
/// </summary>
public partial class csScene
{
    /// <summary>
    /// Filled by Panel, one entry per panel, in the order the Build methods create them.
    /// </summary>
    private List<csMainGame.PuzzleInfo> m_arrPuzzleInfos = new List<csMainGame.PuzzleInfo>();

    /// <summary>
    /// All Build calls finish before the list is copied, so every panel is listed. The diary arrays
    /// give Anna three pages with a step only on the first, and Ben two pages with none.
    /// </summary>
    partial void BuildPuzzles(GameObject goPuzzles)
    {
        BuildLocks(goPuzzles);
        BuildPieces(goPuzzles);
        BuildBlocks(goPuzzles);
        BuildDiary(goPuzzles, "Puzzle_DiaryAnna", new[] { "Puzzle_DiaryAnna_Memory", "", "" });
        BuildDiary(goPuzzles, "Puzzle_DiaryBen", new[] { "", "" });
        mainGame.m_arrPuzzles = m_arrPuzzleInfos.ToArray();

        // the hall's study door, built after the world, and the study's hotspots
        GameObject goHall = db.arrMainWorldBGs[1];
        GameObject goStudy = db.arrMainWorldBGs[2];
        // The step string is handed over whole, quotes and commas included. Nothing here splits
        // it.
        Btn("StudyDoor", goHall, 300, 250, 160, 200, null, () => mainGame.OnDirectStepLoad("\"Puzzle_Study_Enter\",\"Puzzle_Study\",\"Puzzle_Study_Enter\""), "hall_study_door");
        // Fifteen names, matching the fifteen panels built above. StudyHotspot opens "Puzzle_" +
        // name, so a name with no panel of that name would open nothing built here.
        string[] arrRow1 = { "PatternButtons", "Knob", "Colors", "Toggles", "Images", "Wheels" };
        string[] arrRow2 = { "Pieces", "Dial", "Swap", "UpsDowns", "Chest", "Blocks" };
        string[] arrRow3 = { "DiaryAnna", "DiaryBen", "Bells" };
        string[][] arrRows = { arrRow1, arrRow2, arrRow3 };
        // Hotspot centres are x = -650 + 250·i and y = 300 - 180·row. Wheels, sixth in the first
        // row, lands at (600, 300). Bells, third in the last row, lands at (-150, -60), well left
        // of the hall door at (600, -60).
        for (int iRow = 0; iRow < arrRows.Length; iRow++)
        {
            for (int i = 0; i < arrRows[iRow].Length; i++)
            {
                StudyHotspot(goStudy, arrRows[iRow][i], -650 + i * 250, 300 - iRow * 180);
            }
        }
        Btn("HallDoor", goStudy, 600, -60, 200, 140, null, () => mainGame.OnDirectStepLoad("Hall"), "study_hall_door");
    }

    private void StudyHotspot(GameObject goStudy, string strName, float x, float y)
    {
        // The art key is study_ plus the lower-cased name, so Dial uses study_dial and its click
        // shows Puzzle_Dial.
        Btn(strName, goStudy, x, y, 200, 140, null, () => mainGame.ShowPuzzle(true, "Puzzle_" + strName), "study_" + strName.ToLower());
    }

    /// <summary>A puzzle's panel with its description and close button, listed in m_arrPuzzles.</summary>
    private T Panel<T>(GameObject goPuzzles, string strName, bool bSkip = false, bool bDiary = false) where T : csPuzzleBase
    {
        // Every panel is 1300 by 800 at (0, 60), so all panels occupy the same place.
        GameObject goPanel = Img(strName, goPuzzles, 0, 60, 1300, 800, "puzzle_panel").gameObject;
        T puzzle = goPanel.AddComponent<T>();
        // mainGame is set through SetPrivate by its field name. That string must match the field
        // on the puzzle component.
        SetPrivate(puzzle, "mainGame", mainGame);
        // The close button sits near the top right of the 1300 by 800 panel and calls the puzzle's
        // own OnClose.
        Btn("Close", goPanel, 600, 350, 80, 80, "X", puzzle.OnClose);
        // Only the diaries pass bDiary as true, and only the pattern-button lock passes bSkip as
        // true.
        m_arrPuzzleInfos.Add(new csMainGame.PuzzleInfo { strName = strName, go = goPanel, isDiary = bDiary, bShowSkipAfterTime = bSkip });
        return puzzle;
    }

    private csPuzzleLock Lock(GameObject goPuzzles, string strName, string strNextStep, bool bSkip = false)
    {
        csPuzzleLock lockP = Panel<csPuzzleLock>(goPuzzles, strName, bSkip);
        lockP.tfDescription = Text("Description", lockP.gameObject, 0, 330, 1000, 80, strName + "_Desc");
        lockP.strNextStep = strNextStep;
        // Every lock gets -1 here. The knob lock is the only one that replaces it, with 358.
        lockP.iDegreePassword = -1;
        return lockP;
    }

    private void BuildLocks(GameObject goPuzzles)
    {
        // a sequence of four buttons, checked by its button, with a press limit
        csPuzzleLock lockButtons = Lock(goPuzzles, "Puzzle_PatternButtons", "Puzzle_Solved", true);
        lockButtons.m_arrPassword = new[] { 2, 0, 3, 1 };
        lockButtons.strWrongAnswerMessage = "Puzzle_WrongAnswer";
        lockButtons.iMaxPressed = 6;
        lockButtons.strMaxPressed = "Puzzle_TooManyPresses";
        lockButtons.arrHints = new List<string> { "Puzzle_PatternButtons_Hint1", "Puzzle_PatternButtons_Hint2", "Puzzle_PatternButtons_Hint3" };
        string[] arrLabels = { "I", "II", "III", "IV" };
        for (int i = 0; i < 4; i++)
        {
            // Each pass gets its own copy of the counter. Otherwise every lambda would capture the
            // single variable i and report 4 once the loop has ended.
            int iD = i;
            // Button centres are at x = -375, -125, 125 and 375. At 250 apart, the 200-wide
            // buttons leave 50 between them.
            Btn("Button" + (i + 1), lockButtons.gameObject, -375 + i * 250, 80, 200, 200, arrLabels[i], () => lockButtons.OnBTN(iD), "lock_button");
        }
        Btn("Check", lockButtons.gameObject, 0, -200, 240, 80, "Check", lockButtons.CheckPasswordBtn);

        // a knob, first turned to the left, turned to an angle just short of a full turn, then
        // checked; right, it opens the colour lock
        csPuzzleLock lockKnob = Lock(goPuzzles, "Puzzle_Knob", "puzzle:Puzzle_Colors");
        lockKnob.goKnob = Img("Knob", lockKnob.gameObject, 0, 60, 240, 240, "lock_knob", false).gameObject;
        // The knob starts at 90 degrees. The arrow buttons pass -30 and 30 to OnClickKnob.
        lockKnob.goKnob.transform.rotation = Quaternion.Euler(0, 0, 90);
        lockKnob.iDegreePassword = 358;
        lockKnob.strWrongAnswerMessage = "Puzzle_WrongAnswer";
        lockKnob.iDegreeMargin = 5;
        lockKnob.arrHints = new List<string> { "Puzzle_Knob_Hint1" };
        Btn("TurnLeft", lockKnob.gameObject, -300, 60, 160, 80, "<", () => lockKnob.OnClickKnob(-30));
        Btn("TurnRight", lockKnob.gameObject, 300, 60, 160, 80, ">", () => lockKnob.OnClickKnob(30));
        Btn("Check", lockKnob.gameObject, 0, -200, 240, 80, "Check", lockKnob.CheckPasswordBtn);

        // three bells rung in order, each ring checked, with no press limit
        csPuzzleLock lockBells = Lock(goPuzzles, "Puzzle_Bells", "Puzzle_Solved");
        lockBells.m_arrPassword = new[] { 1, 2, 0 };
        lockBells.bAutoCheckPassword = true;
        lockBells.strWrongAnswerMessage = "Puzzle_WrongAnswer";
        for (int i = 0; i < 3; i++)
        {
            int iD = i;
            Btn("Bell" + (i + 1), lockBells.gameObject, -300 + i * 300, 80, 200, 200, null, () => lockBells.OnBTN(iD), "lock_bell");
        }

        // colour buttons cycled to a pattern
        csPuzzleLock lockColors = Lock(goPuzzles, "Puzzle_Colors", "Puzzle_Solved");
        lockColors.m_arrColors = new[] { Color.red, Color.green, Color.blue };
        lockColors.m_arrPassword = new[] { 2, 0, 1 };
        lockColors.bAutoCheckPassword = true;
        lockColors.m_arrButtonsGO = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject goButton = Btn("Lamp" + (i + 1), lockColors.gameObject, -300 + i * 300, 60, 200, 200, null, null, "lock_lamp").gameObject;
            // The listener is added after Btn returns, because OnColorPress needs the button
            // object itself. goButton is declared inside the loop, so each listener passes its own
            // lamp.
            goButton.GetComponent<Button>().onClick.AddListener(() => lockColors.OnColorPress(goButton));
            lockColors.m_arrButtonsGO[i] = goButton;
        }

        // toggles switched on in order
        csPuzzleLock lockToggles = Lock(goPuzzles, "Puzzle_Toggles", "Puzzle_Solved");
        lockToggles.m_arrPassword = new[] { 2, 0, 3, 1 };
        lockToggles.bAutoCheckPassword = true;
        lockToggles.bInOrderPressOnly = true;
        lockToggles.m_arrButtonsGO = new GameObject[4];
        for (int i = 0; i < 4; i++)
        {
            int iD = i;
            // The Toggle is added to the lever image. Its new bool value is ignored, and only the
            // lever's index reaches OnToggle.
            Toggle toggle = Img("Lever" + (i + 1), lockToggles.gameObject, -375 + i * 250, 60, 160, 240, "lock_lever").gameObject.AddComponent<Toggle>();
            toggle.onValueChanged.AddListener(b => lockToggles.OnToggle(iD));
            lockToggles.m_arrButtonsGO[i] = toggle.gameObject;
        }

        // images cycled to a pattern
        csPuzzleLock lockImages = Lock(goPuzzles, "Puzzle_Images", "Puzzle_Solved");
        lockImages.m_arrImages = new[] { Art("tile_sun"), Art("tile_moon"), Art("tile_star") };
        lockImages.m_arrPassword = new[] { 1, 2, 0 };
        lockImages.bAutoCheckPassword = true;
        lockImages.m_arrButtonBGs = new Image[3];
        for (int i = 0; i < 3; i++)
        {
            int iD = i;
            // Every tile starts with the tile_sun art. Its Image is stored so the lock can change
            // that art.
            lockImages.m_arrButtonBGs[i] = Btn("Tile" + (i + 1), lockImages.gameObject, -300 + i * 300, 60, 200, 200, null, () => lockImages.OnImagePress(iD), "tile_sun").GetComponent<Image>();
        }

        // digit wheels turned up and down
        csPuzzleLock lockWheels = Lock(goPuzzles, "Puzzle_Wheels", "Puzzle_Solved");
        lockWheels.m_arrPassword = new[] { 3, 9, 1 };
        lockWheels.bAutoCheckPassword = true;
        lockWheels.m_arrButtonsGO = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            int iD = i;
            float x = -300 + i * 300;
            GameObject goWheel = Img("Wheel" + (i + 1), lockWheels.gameObject, x, 60, 160, 160, "lock_wheel", false).gameObject;
            // Each wheel shows the text 0 at first. The answer 3, 9, 1 has one digit per wheel.
            Text("Digit", goWheel, 0, 0, 160, 160, "0");
            // The + button sits 150 above the wheel centre and the - button 150 below, both
            // outside the 160-high wheel.
            Btn("Up" + (i + 1), lockWheels.gameObject, x, 210, 120, 80, "+", () => lockWheels.OnButtonUp(iD));
            Btn("Down" + (i + 1), lockWheels.gameObject, x, -90, 120, 80, "-", () => lockWheels.OnButtonDown(iD));
            lockWheels.m_arrButtonsGO[i] = goWheel;
        }
    }

    private csPuzzlePieces Pieces(GameObject goPuzzles, string strName)
    {
        csPuzzlePieces pieces = Panel<csPuzzlePieces>(goPuzzles, strName);
        // Starts empty. Each Piece call grows the array by one, so arrPieces follows the order of
        // the Piece calls.
        pieces.arrPieces = new csPuzzlePieces.cPuzzlePiece[0];
        return pieces;
    }

    /// <summary>A piece with its answer; bDrag gives it a drag handler that reports to the puzzle.</summary>
    private csPuzzlePieces.cPuzzlePiece Piece(csPuzzlePieces pieces, string strName, float x, float y, GameObject goAnswer, bool bDrag = true)
    {
        // The art key is piece_ plus the lower-cased name, so PieceA uses piece_piecea.
        Button btn = Btn(strName, pieces.gameObject, x, y, 160, 160, null, null, "piece_" + strName.ToLower());
        if (bDrag)
        {
            btn.gameObject.AddComponent<CanvasGroup>();
            csDragHandler drag = btn.gameObject.AddComponent<csDragHandler>();
            drag.cBeginEndDragHandler = pieces;
            drag.bDragOnTop = true;
            // A click on a draggable piece is also passed to its drag handler.
            btn.onClick.AddListener(drag.OnClick);
        }
        csPuzzlePieces.cPuzzlePiece piece = new csPuzzlePieces.cPuzzlePiece { goPiece = btn.gameObject, goAnswer = goAnswer };
        // The collection initializer appends the new piece to a copy of the old pieces, and the
        // puzzle gets a new array.
        List<csPuzzlePieces.cPuzzlePiece> arr = new List<csPuzzlePieces.cPuzzlePiece>(pieces.arrPieces) { piece };
        pieces.arrPieces = arr.ToArray();
        return piece;
    }

    private GameObject Answer(csPuzzlePieces pieces, string strName, float x, float y)
    {
        // An answer is an outline image at the spot a piece must reach.
        return Img(strName, pieces.gameObject, x, y, 160, 160, "piece_outline", false).gameObject;
    }

    private void BuildPieces(GameObject goPuzzles)
    {
        // two pieces dragged onto their outlines, either way round, the left one turned by clicks;
        // a piece dropped over another sends that one back; both held within the table's edges;
        // the left outline is drawn a little askew
        csPuzzlePieces pieces = Pieces(goPuzzles, "Puzzle_Pieces");
        pieces.strNextGameStep = "Puzzle_Solved";
        pieces.bUseSecondAnswer = true;
        pieces.bResetItemOnReplace = true;
        pieces.arrHints = new List<string> { "Puzzle_Pieces_Hint1", "Puzzle_Pieces_Hint2" };
        GameObject goLeft = Answer(pieces, "AnswerLeft", -250, 0);
        // 355 degrees is 5 short of a full turn.
        goLeft.transform.rotation = Quaternion.Euler(0, 0, 355);
        GameObject goRight = Answer(pieces, "AnswerRight", 250, 0);
        csPuzzlePieces.cPuzzlePiece pieceA = Piece(pieces, "PieceA", -400, -220, goLeft);
        pieceA.goAnswer2 = goRight;
        // PieceA starts at 90 degrees, and its handler below takes a click rotation step of -90.
        pieceA.goPiece.transform.rotation = Quaternion.Euler(0, 0, 90);
        csDragHandler dragA = pieceA.goPiece.GetComponent<csDragHandler>();
        dragA.bEnableClickToRotate = true;
        dragA.iRotationJump = -90;
        csPuzzlePieces.cPuzzlePiece pieceB = Piece(pieces, "PieceB", 400, -220, goRight);
        pieceB.goAnswer2 = goLeft;
        // Both pieces get the same bounds: x from -600 to 600, and y given as 300, then -300.
        foreach (csPuzzlePieces.cPuzzlePiece piece in pieces.arrPieces)
        {
            csDragHandler drag = piece.goPiece.GetComponent<csDragHandler>();
            drag.v2ConstraintsX = new Vector2(-600, 600);
            drag.v2ConstraintsY = new Vector2(300, -300);
        }

        // a dial turned round its centre by its handle; right, its drawer opens. The ring is clear
        // in its middle, where a wheel and a hub over it, free to turn, show through and take a
        // drag begun there; the parts keep their layers
        csPuzzlePieces dial = Pieces(goPuzzles, "Puzzle_Dial");
        // The dial's only outline, turned to 90 degrees. Only the ring takes it as its answer; the
        // wheel and hub get none.
        GameObject goDialAnswer = Answer(dial, "DialMark", 0, 40);
        goDialAnswer.transform.rotation = Quaternion.Euler(0, 0, 90);
        ((RectTransform)Piece(dial, "Wheel", 0, 40, null).goPiece.transform).sizeDelta = new Vector2(140, 140);
        ((RectTransform)Piece(dial, "Hub", 0, 40, null).goPiece.transform).sizeDelta = new Vector2(80, 80);
        csPuzzlePieces.cPuzzlePiece ring = Piece(dial, "Ring", 0, 40, goDialAnswer);
        ((RectTransform)ring.goPiece.transform).sizeDelta = new Vector2(300, 300);
        // Pixel i sits at column i % 300 and row i / 300, offset by 150 from the centre. i = 45150
        // is at the centre, so it is clear; i = 0 is about 212 out, so it is white. The clear disc
        // is 180 wide, room for the 140-wide wheel and the 80-wide hub.
        Texture2D texRing = new Texture2D(300, 300);
        texRing.name = "piece_ring";
        Color[] arrRing = new Color[300 * 300];
        for (int i = 0; i < arrRing.Length; i++)
        {
            arrRing[i] = new Vector2(i % 300 - 150, i / 300 - 150).magnitude < 90 ? Color.clear : Color.white;
        }
        texRing.SetPixels(arrRing);
        // The sprite covers the whole 300 by 300 texture, with its pivot at the corner and 100
        // pixels per unit.
        ring.goPiece.GetComponent<Image>().sprite = Sprite.Create(texRing, new Rect(0, 0, 300, 300), Vector2.zero, 100);
        // All three parts turn round their centre and are not raised when dragged, so they keep
        // their creation order: wheel, hub, ring.
        foreach (csPuzzlePieces.cPuzzlePiece part in dial.arrPieces)
        {
            csDragHandler drag = part.goPiece.GetComponent<csDragHandler>();
            drag.bRotateRoundCenter = true;
            drag.bDragOnTop = false;
        }
        // The handle is a child of the ring at x 150, the edge of the 300-wide ring, so it moves
        // with the ring.
        Img("Handle", ring.goPiece, 150, 0, 60, 60, "dial_handle");
        // The dial sets no strNextGameStep; it only has this object to activate on completion.
        dial.goActivateOnComplete = Img("DrawerOpen", dial.gameObject, 0, -250, 400, 100, "dial_drawer_open", false).gameObject;

        // three tiles swapped by clicks into place
        csPuzzlePieces swap = Pieces(goPuzzles, "Puzzle_Swap");
        swap.strNextGameStep = "Puzzle_Solved";
        string[] arrTiles = { "TileMoon", "TileSun", "TileStar" };
        // Tile i starts at slot position i and belongs in slot arrAnswerSlot[i]. TileMoon starts
        // at -300 and belongs at 0, TileSun the reverse, and TileStar is already in place at 300.
        // One swap of moon and sun solves it. The slots are created in the order 2, 1, 3.
        int[] arrAnswerSlot = { 1, 0, 2 };
        for (int i = 0; i < 3; i++)
        {
            GameObject goSlot = Answer(swap, "Slot" + (arrAnswerSlot[i] + 1), -300 + arrAnswerSlot[i] * 300, 40);
            GameObject goTile = Piece(swap, arrTiles[i], -300 + i * 300, 40, goSlot, false).goPiece;
            // goTile is local to each pass, so each listener swaps its own tile.
            goTile.GetComponent<Button>().onClick.AddListener(() => swap.OnSwapClick(goTile));
        }

        // pieces moved up and down between three rows each
        csPuzzlePieces upsDowns = Pieces(goPuzzles, "Puzzle_UpsDowns");
        upsDowns.strNextGameStep = "Puzzle_Solved";
        // The top row marks are at y 250, 170 and 90, the bottom ones at -30, -110 and -190, all
        // at x -500.
        upsDowns.m_goPosTop0 = Node("Top0", upsDowns.gameObject, -500, 250, 10, 10);
        upsDowns.m_goPosTop1 = Node("Top1", upsDowns.gameObject, -500, 170, 10, 10);
        upsDowns.m_goPosTop2 = Node("Top2", upsDowns.gameObject, -500, 90, 10, 10);
        upsDowns.m_goBottomTop0 = Node("Bottom0", upsDowns.gameObject, -500, -30, 10, 10);
        upsDowns.m_goBottomTop1 = Node("Bottom1", upsDowns.gameObject, -500, -110, 10, 10);
        upsDowns.m_goBottomTop2 = Node("Bottom2", upsDowns.gameObject, -500, -190, 10, 10);
        // Up1 rises from 90 to 250, Up2 from 90 to 170, and Down1 from -190 to -110. Each keeps
        // its x.
        UpDownPiece(upsDowns, "Up1", -200, 90, 250, true);
        UpDownPiece(upsDowns, "Up2", 0, 90, 170, true);
        UpDownPiece(upsDowns, "Down1", 200, -190, -110, false);

        // a chest that opens for the coin dropped from the inventory; then two pieces to place
        csPuzzlePieces chest = Pieces(goPuzzles, "Puzzle_Chest");
        chest.strNextGameStep = "Puzzle_Solved";
        chest.strItemActivateLock = "coin";
        chest.bUseLockItemWhenOpen = true;
        chest.strPreActivateLock = "Puzzle_Chest_Locked";
        chest.strPostActivateLock = "Puzzle_Chest_Open";
        chest.tfInfo = Text("Info", chest.gameObject, 0, 330, 1000, 80);
        Piece(chest, "Cup", -400, -200, Answer(chest, "CupPlace", -150, 80));
        Piece(chest, "Plate", 400, -200, Answer(chest, "PlatePlace", 150, 80));
    }

    private void UpDownPiece(csPuzzlePieces upsDowns, string strName, float x, float y, float yAnswer, bool bUp)
    {
        GameObject goPiece = Piece(upsDowns, strName, x, y, Answer(upsDowns, strName + "Place", x, yAnswer), false).goPiece;
        ((RectTransform)goPiece.transform).sizeDelta = new Vector2(120, 70);
        // bUp is fixed for each piece when the listener is made, and picks OnClickUps or
        // OnClickDowns.
        goPiece.GetComponent<Button>().onClick.AddListener(() => { if (bUp) upsDowns.OnClickUps(goPiece); else upsDowns.OnClickDowns(goPiece); });
    }

    private void BuildBlocks(GameObject goPuzzles)
    {
        // a 3x3 grid of spaces, row by row from the top; block k belongs in space k, the last space
        // stays empty. Three moves from the answer: space 3 is empty, block 3 in space 4, block 4 in
        // space 7, block 7 in space 8.
        csPuzzleMoveBlocks blocks = Panel<csPuzzleMoveBlocks>(goPuzzles, "Puzzle_Blocks");
        blocks.strNextGameStep = "Puzzle_Solved";
        blocks.arrHints = new List<string> { "Puzzle_Blocks_Hint1", "Puzzle_Blocks_Hint2" };
        // Indexed by block: block k starts in space arrStartSpace[k]. Space 3 appears nowhere in
        // the array, so it starts empty.
        int[] arrStartSpace = { 0, 1, 2, 4, 7, 5, 6, 8 };
        blocks.arrAnswers = new csPuzzleMoveBlocks.cPuzzleAnswers[9];
        blocks.arrPieces = new GameObject[8];
        // SpaceX gives -150, 0 and 150 by column, and SpaceY gives 170, 20 and -130 by row. Space
        // 4 is therefore at (0, 20).
        for (int j = 0; j < 9; j++)
        {
            blocks.arrAnswers[j] = new csPuzzleMoveBlocks.cPuzzleAnswers { goSpace = Img("Space" + j, blocks.gameObject, SpaceX(j), SpaceY(j), 140, 140, "block_space", false).gameObject };
        }
        for (int k = 0; k < 8; k++)
        {
            int iIdx = k;
            // Labels count from 1: block 0 shows 1 and block 7 shows 8.
            blocks.arrPieces[k] = Btn("Block" + k, blocks.gameObject, SpaceX(arrStartSpace[k]), SpaceY(arrStartSpace[k]), 140, 140, "" + (k + 1), () => blocks.OnPieceClick(iIdx), "block").gameObject;
            // Space k's answer is block k. arrAnswers[8] gets no answer, as it is the space meant
            // to stay empty.
            blocks.arrAnswers[k].goAnswer = blocks.arrPieces[k];
        }
    }

    private static float SpaceX(int j) { return -150 + (j % 3) * 150; }
    private static float SpaceY(int j) { return 170 - (j / 3) * 150; }

    private void BuildDiary(GameObject goPuzzles, string strName, string[] arrPageSteps)
    {
        csDiary diary = Panel<csDiary>(goPuzzles, strName, false, true);
        diary.goPrev = Btn("Prev", diary.gameObject, -550, -250, 120, 80, "<", diary.onBtnPrev).gameObject;
        diary.goNext = Btn("Next", diary.gameObject, 550, -250, 120, 80, ">", diary.onBtnNext).gameObject;
        // One entry per step name, empty names included.
        diary.goPages = new csDiary.cDiaryEntry[arrPageSteps.Length];
        for (int i = 0; i < arrPageSteps.Length; i++)
        {
            // Substring(7) drops the seven letters of Puzzle_, so Puzzle_DiaryAnna gives art keys
            // diaryanna_page1 onward. The name must be at least seven characters long. All pages
            // share one place and size, and a click on any page goes to OnDiaryClick.
            GameObject goPage = Btn("Page" + (i + 1), diary.gameObject, 0, 0, 900, 600, null, diary.OnDiaryClick, strName.Substring(7).ToLower() + "_page" + (i + 1)).gameObject;
            diary.goPages[i] = new csDiary.cDiaryEntry { go = goPage, strStepName = arrPageSteps[i] };
        }
    }
}
