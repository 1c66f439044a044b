/*
 * Parses the localisation and story-script text assets into per-language lookup tables, then hands
 * out translated strings and game steps for the active language. Init must run first. It fills
 * three localisation dictionaries from one shared asset, and LoadGameSteps fills three step
 * dictionaries, one per language. SetLocale then points m_mapLoc, m_mapGameSteps and the static
 * font at one language's set, and getLoc and getGameStep read through those pointers. getGameStep
 * also resolves quoted conditional step references by asking csMainGame about world presence, and
 * getLoc consumes observer keys that lead to an achievement.
 */
using UnityEngine;
using TMPro;
using System;
using System.Linq;
using System.Collections.Generic;

public class csDB : MonoBehaviour {

    public csMainGame csMainGame;

    [Space(20)]
    public TextAsset taGameStepsEN;
    public TextAsset taGameStepsCN;
    public TextAsset taGameStepsCNT;

    /// <summary>
    /// One asset holds every language: segments are separated by ~LOC~, and each segment gives
    /// Name, EN, CN and CNT in that order.
    /// </summary>
    public TextAsset taLoc;

    /// <summary>
    /// Static, so it is shared across instances; SetLocale sets it to the chosen language's font
    /// asset, and it stays null until a locale has been set.
    /// </summary>
    public static TMP_FontAsset font;

    [Space(20)]
    public TMP_FontAsset fontEN;
    public TMP_FontAsset fontCN;
    public TMP_FontAsset fontCNT;

    /// <summary>
    /// Name of the step at chapter 1, step 1 of a steps asset. Init loads English, then Simplified,
    /// then Traditional Chinese, so the value left here comes from the last of those assets that
    /// has such a step.
    /// </summary>
    public static string strFirstStepName = "";

    [Space(20)]
    public GameObject goBG_container;

    /// <summary>
    /// One shared object serves every step whose background number is 1000 or less; LoadGameSteps
    /// deactivates it while parsing.
    /// </summary>
    [Space(20)]
    public GameObject goBG_static;

    /// <summary>
    /// Indexed by background number minus WORLD_DELIMITER, so a step with BG 1004 uses element 4.
    /// </summary>
    [Space(20)]
    public GameObject[] arrMainWorldBGs = new GameObject[0];

    [Space(10)]
    public int[] arrVideoStepIndexes = new int[0];

    // Static array that specifies which GO to active when the game command to load the static BG
    [System.Serializable]
    public class StaticBackgrounInfo
    {
        public Sprite spBG;
        public GameObject[] arrGameObjectsToActivate;
    }

    /// <summary>
    /// Indexed directly by a step's background number when that number is 1000 or below; the chosen
    /// entry is stored on the step as bgInfo.
    /// </summary>
    [Space(20)]
    public StaticBackgrounInfo[] arrMainStaticBGInfos = new StaticBackgrounInfo[0];

    public Sprite[] arrMainStaticBGs = new Sprite[0];

    public Sprite[] arrBGChars = new Sprite[0];

    /// <summary>
    /// Element 0 is also the default foreground image for substeps that give no FG char img, so
    /// this array needs at least one element whenever a substep is parsed.
    /// </summary>
    public Sprite[] arrFGChars = new Sprite[0];

    // FG or BG character images
    [Space(20)]
    public GameObject goFG_char_container;

    /// <summary>
    /// Background numbers strictly above this select a world background; numbers equal to it or
    /// below select a static one.
    /// </summary>
    [Space(20)]
    public const int WORLD_DELIMITER = 1000;

    [Space(20)]
    private const string LOC_SPLIT = "~LOC~";
    /// <summary>
    /// Locale identifiers are the same strings that mark each language inside a localisation
    /// segment, so SetLocale receives these markers as values.
    /// </summary>
    public const string LOC_EN = "EN = ";
    public const string LOC_CN = "CN = ";
    public const string LOC_CNT = "CNT = ";
    /// <summary>
    /// Filled once by Init. Dictionary.Add throws on a repeated key, so each Name must appear only
    /// once in the localisation asset.
    /// </summary>
    Dictionary<string, string> m_mapLocEN = new Dictionary<string, string>();
    Dictionary<string, string> m_mapLocCN = new Dictionary<string, string>();
    Dictionary<string, string> m_mapLocCNT = new Dictionary<string, string>();
    /// <summary>
    /// Points at one of the three maps above once SetLocale has run; it is null before that, and
    /// getLoc handles that case by forcing English.
    /// </summary>
    Dictionary<string, string> m_mapLoc;
    /// <summary>
    /// Keys of segments that begin with OBSERVER_MARK. getLoc removes each key it is asked for, and
    /// an empty list requests the Observer achievement.
    /// </summary>
    List<string> m_listObserver = new List<string>();
    public List<string> GetListObserver() { return m_listObserver; }
    /// <summary>
    /// Replaces the list object itself, so later removals by getLoc act on the list passed in.
    /// </summary>
    public void SetListObserver(List<string> listObserver) { m_listObserver = listObserver; }
    string m_strCurLoc;

    /// <summary>
    /// Section markers for the steps assets: text is split on chapters, then on steps, then on
    /// substeps.
    /// </summary>
    const string CHAPTER = "~CHAPTER~";
    const string STEP = "~STEP~";
    const string SUBSTEP = "~SUBSTEP~";

    const string NAME = "Name = ";
    const string BG_TO_LOAD = "BG to load = ";
    const string CHOICE = "Choice = ";
    const string AUTO_CONTINUE_TIME = "AutoContinueTime = ";
    const string NEXT_STEP = "NextStep = ";
    const string STEAM = "steam = ";
    const string GALLERY_IDX = "Gallery index = ";
    const string ENDING_IDX = "Ending index = ";
    const string FG_CHAR_IMG = "FG char img = ";
    const string BG_CHAR_IMG_1 = "BG char img1 = ";
    const string BG_CHAR_IMG_2 = "BG char img2 = ";
    const string BG_CHAR_IMG_3 = "BG char img3 = ";
    const string BG_CHAR_X_OFFSET_1 = "BG x offset1 = ";
    const string BG_CHAR_X_OFFSET_2 = "BG x offset2 = ";
    const string BG_CHAR_X_OFFSET_3 = "BG x offset3 = ";
    const string BG_CHAR_Y_OFFSET_1 = "BG y offset1 = ";
    const string BG_CHAR_Y_OFFSET_2 = "BG y offset2 = ";
    const string BG_CHAR_Y_OFFSET_3 = "BG y offset3 = ";
    const string BG_CHAR_SCALE_1 = "BG scale1 = ";
    const string BG_CHAR_SCALE_2 = "BG scale2 = ";
    const string BG_CHAR_SCALE_3 = "BG scale3 = ";
    const string ITEM_ADD = "Add item = ";
    const string ITEM_DELETE = "Delete item = ";
    const string CHAR_NAME = "CharName = ";
    const string SFX_NAME = "SFX name = ";
    /// <summary>
    /// Must be the last field of a substep: its value runs from here to the end of the substep and
    /// can span several lines.
    /// </summary>
    const string TEXT = "Text = ";
    /// <summary>
    /// Flag with no value; its presence anywhere in a substep turns on big text.
    /// </summary>
    const string USE_BIG_TEXT = "Use Big Text";
    const string MUSIC = "Music = ";
    const string VIDEO_OVERLAY = "VideoOverlay = ";
    const string DELAY = "Delay = ";
    const string SHAKE = "Shake = ";

    /// <summary>
    /// Per-language step maps filled by LoadGameSteps. Each language holds its own cGameStep
    /// objects, so a value written on one language's step does not appear on another's.
    /// </summary>
    Dictionary<string, cGameStep> m_mapGameStepsEN = new Dictionary<string, cGameStep>();
    Dictionary<string, cGameStep> m_mapGameStepsCN = new Dictionary<string, cGameStep>();
    Dictionary<string, cGameStep> m_mapGameStepsCNT = new Dictionary<string, cGameStep>();
    /// <summary>
    /// Step map of the active language, chosen by SetLocale.
    /// </summary>
    Dictionary<string, cGameStep> m_mapGameSteps;
    /// <summary>
    /// Returned by getGameStep for the name MainMenu when no parsed step carries that name; Init
    /// only sets its name.
    /// </summary>
    private cGameStep gsMainMenu = new cGameStep();

    /// <summary>
    /// Switches the active localisation map, step map and shared font together. It returns false
    /// and changes nothing when the locale is already current and bForce is false. bForce applies a
    /// locale again even if it is current. A string matching none of the three markers is still
    /// stored as current and returns true, but the previous maps and font stay in place.
    /// </summary>
    public bool SetLocale(string strLocale, bool bForce=false) {
        Debug.print("csDB::SetLocale strLocale = [" + strLocale + "], m_strCurLoc = [" + m_strCurLoc + "]");
        if (m_strCurLoc == strLocale && bForce == false) {
            return false;
        } // else

        m_strCurLoc = strLocale;
        switch (m_strCurLoc) {
        case LOC_EN:
            m_mapLoc = m_mapLocEN;
            m_mapGameSteps = m_mapGameStepsEN;
            font = fontEN;
            break;

        case LOC_CN:
            m_mapLoc = m_mapLocCN;
            m_mapGameSteps = m_mapGameStepsCN;
            font = fontCN;
            break;

        case LOC_CNT:
            m_mapLoc = m_mapLocCNT;
            m_mapGameSteps = m_mapGameStepsCNT;
            font = fontCNT;
            break;
        }

        return true;
    }

    public string GetLocale() {
        return m_strCurLoc;
    }

    /// <summary>
    /// Must run before any lookup. It builds the localisation maps and the observer list, then the
    /// step maps for all three languages. A segment that lacks a language marker makes IndexOf
    /// return -1, and Substring then rejects the negative length with an exception.
    /// </summary>
    public void Init() {
        int iIdxStart = 0;
        int iIdxEnd = 0;

        gsMainMenu.strName = "MainMenu";

        // Loc stuff
        string[] arrLoc = taLoc.text.Split(new string[] { LOC_SPLIT }, System.StringSplitOptions.None);
        Debug.print("csDB::Init LOC arrLoc.length = " + arrLoc.Length);
        // Each segment yields one key with three translations.
        for (int i = 0; i < arrLoc.Length; i++) {
            string strSegment = arrLoc[i].Trim();
            // Blank segments, such as the empty piece before a leading ~LOC~, are skipped, and so
            // are segments starting with //.
            if (strSegment == "" || strSegment.IndexOf("//") == 0) {
                continue;
            }

            // The key is the text between Name = and EN = ; for example, Name = BTN_OK EN = OK
            // gives the key BTN_OK.
            iIdxStart = strSegment.IndexOf(NAME) + NAME.Length;
            iIdxEnd = strSegment.IndexOf(LOC_EN);
            string strNameKey = strSegment.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
            // Only a segment that begins with OBSERVER_MARK, written before its Name = field,
            // registers its key as an observer key.
            if (strSegment.IndexOf("OBSERVER_MARK") == 0) {
                m_listObserver.Add(strNameKey);
            }

            // English first
            iIdxStart = iIdxEnd + LOC_EN.Length;
            // The CN search starts after the English value, so the three values must appear in the
            // order EN, CN, CNT.
            iIdxEnd = strSegment.IndexOf(LOC_CN, iIdxStart);
            string strEN = strSegment.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
            m_mapLocEN.Add(strNameKey, strEN);

            // CN next
            iIdxStart = iIdxEnd + LOC_CN.Length;
            iIdxEnd = strSegment.IndexOf(LOC_CNT, iIdxStart);
            string strCN = strSegment.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
            m_mapLocCN.Add(strNameKey, strCN);

            // CN Traditional from here to end
            iIdxStart = iIdxEnd + LOC_CNT.Length;
            // Traditional Chinese runs to the end of the segment, so it must be the last value.
            iIdxEnd = strSegment.Length;
            string strCNT = strSegment.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
            m_mapLocCNT.Add(strNameKey, strCNT);
        } // for strSegment
        Debug.print("csDB::Init m_listObserver.count = " + m_listObserver.Count());

        // Main steps parsing
        LoadGameSteps(taGameStepsEN.text, m_mapGameStepsEN);
        LoadGameSteps(taGameStepsCN.text, m_mapGameStepsCN);
        LoadGameSteps(taGameStepsCNT.text, m_mapGameStepsCNT);

        // Cross check lines for bad encoding, i.e. a character was encoded wrongly making the entire line invalid
        {
            var arrEnLines = taGameStepsEN.text.Split(new string[] { "\n" }, System.StringSplitOptions.None);
            Debug.print("csDB::Init() arrEnLines.length = " + arrEnLines.Length);
            for (int iLine = 0; iLine < arrEnLines.Length; ++iLine) {
                var str = arrEnLines[iLine];
                for (int iChr = 0; iChr < str.Length; ++iChr) {
                    if (str[iChr] > 255) {
                        Debug.print("***WARNING*** Bad English at: line = " + (iLine + 1) + ", char = " + (iChr + 1) + ". Line: \n" + str);
                    }
                }
            }
        }
        
    } // Init



    /// <summary>
    /// Parses one language's steps asset into mapGameSteps, keyed by step name. Each field is found
    /// by the first occurrence of its marker and read up to the next newline. The presence test
    /// relies on IndexOf returning -1: start then equals the marker length minus 1, so start minus
    /// the marker length is -1.
    /// </summary>
    private void LoadGameSteps(string strGameSteps, Dictionary<string, cGameStep> mapGameSteps) {
        int iIdxStart = 0;
        int iIdxEnd = 0;

        // Empty pieces are kept, so the chapter number is a position among ~CHAPTER~ markers: text
        // before the first marker is chapter 0, and the first marked chapter is 1.
        string[] arrChapters = strGameSteps.Split(new string[] { CHAPTER }, System.StringSplitOptions.None);

        for (int iChapter = 0; iChapter < arrChapters.Length; iChapter++) {
            string str = arrChapters[iChapter].Trim();
            if (str == "") {
                continue;
            }

            // Steps are numbered the same way within a chapter, so the first ~STEP~ of the first
            // chapter gives iChapter 1 and iStep 1.
            string[] arrSteps = arrChapters[iChapter].Split(new string[] { STEP }, System.StringSplitOptions.None);

            for (int iStep = 0; iStep < arrSteps.Length; iStep++) {
                cGameStep gameStep = new cGameStep();
                gameStep.strRaw = arrSteps[iStep].Trim();
                if (gameStep.strRaw == "") {
                    continue;
                }

                gameStep.iChapter = iChapter;
                gameStep.iStep = iStep;

                // The added newline gives the last line a terminator. Field reads below that skip
                // the -1 check on the newline search depend on it.
                gameStep.strRaw = gameStep.strRaw + "\n";

                iIdxStart = gameStep.strRaw.IndexOf(NAME) + NAME.Length;
                // A step without Name = cannot be keyed, so parsing stops with an exception naming
                // the chapter and step.
                if (iIdxStart - NAME.Length == -1) {
                    throw new Exception("csDB::Parsing ERROR NO NAME! iChapter/iStep = " + iChapter + "/" + iStep + ", gameStep.strRaw = " + gameStep.strRaw);
                }
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                gameStep.strName = gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                if (iChapter == 1 && iStep == 1) {
                    strFirstStepName = gameStep.strName;
                }

                // BG to load is read with int.Parse and no presence check, so every step needs it.
                iIdxStart = gameStep.strRaw.IndexOf(BG_TO_LOAD) + BG_TO_LOAD.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                gameStep.iBG = int.Parse(gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                // Example: 1002 picks arrMainWorldBGs[2], and a null element is only logged. A
                // value of exactly 1000 takes the static branch and indexes
                // arrMainStaticBGInfos[1000].
                if (gameStep.iBG > WORLD_DELIMITER) {
                    gameStep.goBG = arrMainWorldBGs[gameStep.iBG - WORLD_DELIMITER];
                    if (gameStep.goBG == null) {
                        Debug.print("csDB::Parsing name/iChapter/iStep = [" + gameStep.strName + "]/" + iChapter + "/" + iStep + ", iStart /iEnd = " + iIdxStart + ", gameStep.iBG = " + gameStep.iBG);
                    }
                    else {
                        gameStep.goBG.SetActive(false);
                    }
                }
                else {
                    // All static-background steps share goBG_static; the sprite and objects to
                    // activate come from bgInfo.
                    gameStep.goBG = goBG_static;
                    gameStep.goBG.SetActive(false);
                    gameStep.bgInfo = arrMainStaticBGInfos[gameStep.iBG];
                }

                iIdxStart = gameStep.strRaw.IndexOf(NEXT_STEP) + NEXT_STEP.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                // Next step is optional; when it is present, the substep cursor is also reset to
                // 0.
                if (iIdxStart - NEXT_STEP.Length > -1) {
                    gameStep.strNextStep = gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                    gameStep.iCurSubstep = 0;
                }

                // Steam receipt
                iIdxStart = gameStep.strRaw.IndexOf(STEAM) + STEAM.Length;
                // Optional trimmed text; it stays null when absent.
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                if (iIdxStart - STEAM.Length > -1) {
                    gameStep.strSteam = gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                }

                iIdxStart = gameStep.strRaw.IndexOf(AUTO_CONTINUE_TIME) + AUTO_CONTINUE_TIME.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                if (iIdxStart - AUTO_CONTINUE_TIME.Length > -1) {
                    // Parsed with the invariant culture, so a value such as 2.5 reads the same on
                    // machines whose locale uses a comma as decimal separator.
                    gameStep.fAutoContinueTime = float.Parse(gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart), System.Globalization.CultureInfo.InvariantCulture);
                }

                // Position of the first substep marker. Step-level fields below are accepted only
                // when their marker occurs before it, so values written inside substeps are not
                // taken as the step's own. With no substep this becomes int.MaxValue and every
                // position qualifies.
                int iSubstepIdx = gameStep.strRaw.IndexOf(SUBSTEP);
                if (iSubstepIdx == -1) {
                    iSubstepIdx = int.MaxValue;
                }

                iIdxStart = gameStep.strRaw.IndexOf(SFX_NAME) + SFX_NAME.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxStart - SFX_NAME.Length > -1 && iIdxStart < iSubstepIdx) {
                    gameStep.strSfxSoundName = gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                }

                iIdxStart = gameStep.strRaw.IndexOf(MUSIC) + MUSIC.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                if (iIdxStart - MUSIC.Length > -1 && iIdxStart < iSubstepIdx) {
                    gameStep.iMusicIDX = int.Parse(gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                }

                iIdxStart = gameStep.strRaw.IndexOf(VIDEO_OVERLAY) + VIDEO_OVERLAY.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                if (iIdxStart - VIDEO_OVERLAY.Length > -1 && iIdxStart < iSubstepIdx) {
                    gameStep.iVideoOverlayIDx = int.Parse(gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                }

                iIdxStart = gameStep.strRaw.IndexOf(CHOICE) + CHOICE.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxEnd == -1) {
                    iIdxEnd = gameStep.strRaw.Length;
                }
                // Choice also needs at least one character after its marker on that line; an empty
                // Choice = line leaves strChoice null.
                if (iIdxStart - CHOICE.Length > -1 && iIdxStart < iSubstepIdx && iIdxStart < iIdxEnd) {
                    gameStep.strChoice = gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                }

                // Gallery and Ending indexes keep their default of -1 when they are absent or
                // written only inside a substep.
                iIdxStart = gameStep.strRaw.IndexOf(GALLERY_IDX) + GALLERY_IDX.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxStart - GALLERY_IDX.Length > -1 && iIdxStart < iSubstepIdx) {
                    gameStep.iGalleryIdx = int.Parse(gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                }

                iIdxStart = gameStep.strRaw.IndexOf(ENDING_IDX) + ENDING_IDX.Length;
                iIdxEnd = gameStep.strRaw.IndexOf('\n', iIdxStart);
                if (iIdxStart - ENDING_IDX.Length > -1 && iIdxStart < iSubstepIdx) {
                    gameStep.iEndingIdx = int.Parse(gameStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                }

                // Piece 0 of this split is the step header parsed above, so substeps start at
                // index 1; blank pieces are skipped.
                string[] arrSubSteps = gameStep.strRaw.Split(new string[] { SUBSTEP }, System.StringSplitOptions.None);
                for (int i = 1; i < arrSubSteps.Length; i++) {
                    cGameSubStep gameSubStep = new cGameSubStep();
                    gameSubStep.strRaw = arrSubSteps[i].Trim();
                    if (gameSubStep.strRaw == "") {
                        continue;
                    }

                    // The same trailing newline as for the step gives the substep's last field a
                    // terminator.
                    gameSubStep.strRaw = gameSubStep.strRaw + "\n";

                    // SubStep BG Characters
                    iIdxStart = gameSubStep.strRaw.IndexOf(FG_CHAR_IMG) + FG_CHAR_IMG.Length;
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    if (iIdxStart - FG_CHAR_IMG.Length > -1) {
                        gameSubStep.iCharFG = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                        gameSubStep.spCharFG = arrFGChars[gameSubStep.iCharFG];
                    }
                    else {
                        // Without FG char img, the substep falls back to image 0.
                        gameSubStep.iCharFG = 0;
                        gameSubStep.spCharFG = arrFGChars[0];
                    }

                    // Up to three background characters, each optional; an index selects a sprite
                    // from arrBGChars and is also kept as a number.
                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_IMG_1) + BG_CHAR_IMG_1.Length;
                    if (iIdxStart - BG_CHAR_IMG_1.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iCharBG1 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                        gameSubStep.spCharBG1 = arrBGChars[gameSubStep.iCharBG1];
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_IMG_2) + BG_CHAR_IMG_2.Length;
                    if (iIdxStart - BG_CHAR_IMG_2.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iCharBG2 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                        gameSubStep.spCharBG2 = arrBGChars[gameSubStep.iCharBG2];
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_IMG_3) + BG_CHAR_IMG_3.Length;
                    if (iIdxStart - BG_CHAR_IMG_3.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iCharBG3 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                        gameSubStep.spCharBG3 = arrBGChars[gameSubStep.iCharBG3];
                    }

                    // X offsets
                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_X_OFFSET_1) + BG_CHAR_X_OFFSET_1.Length;
                    if (iIdxStart - BG_CHAR_X_OFFSET_1.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iXOffset1 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_X_OFFSET_2) + BG_CHAR_X_OFFSET_2.Length;
                    if (iIdxStart - BG_CHAR_X_OFFSET_2.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iXOffset2 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_X_OFFSET_3) + BG_CHAR_X_OFFSET_3.Length;
                    if (iIdxStart - BG_CHAR_X_OFFSET_3.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iXOffset3 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    // Y offsets
                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_Y_OFFSET_1) + BG_CHAR_Y_OFFSET_1.Length;
                    if (iIdxStart - BG_CHAR_Y_OFFSET_1.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iYOffset1 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_Y_OFFSET_2) + BG_CHAR_Y_OFFSET_2.Length;
                    if (iIdxStart - BG_CHAR_Y_OFFSET_2.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iYOffset2 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_Y_OFFSET_3) + BG_CHAR_Y_OFFSET_3.Length;
                    if (iIdxStart - BG_CHAR_Y_OFFSET_3.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.iYOffset3 = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    // Scale
                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_SCALE_1) + BG_CHAR_SCALE_1.Length;
                    if (iIdxStart - BG_CHAR_SCALE_1.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        // Scales default to 1 in cGameSubStep and are parsed with the invariant
                        // culture, like the other floats.
                        gameSubStep.fCharScale1 = float.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_SCALE_2) + BG_CHAR_SCALE_2.Length;
                    if (iIdxStart - BG_CHAR_SCALE_2.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.fCharScale2 = float.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(BG_CHAR_SCALE_3) + BG_CHAR_SCALE_3.Length;
                    if (iIdxStart - BG_CHAR_SCALE_3.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.fCharScale3 = float.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart), System.Globalization.CultureInfo.InvariantCulture);
                    }

                    // Game data changes
                    iIdxStart = gameSubStep.strRaw.IndexOf(ITEM_ADD) + ITEM_ADD.Length;
                    if (iIdxStart - ITEM_ADD.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.strItemAdd = gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(ITEM_DELETE) + ITEM_DELETE.Length;
                    if (iIdxStart - ITEM_DELETE.Length > -1) {
                        iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                        gameSubStep.strItemDelete = gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart);
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(MUSIC) + MUSIC.Length;
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    if (iIdxStart - MUSIC.Length > -1) {
                        gameSubStep.iMusicIDX = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(VIDEO_OVERLAY) + VIDEO_OVERLAY.Length;
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    if (iIdxStart - VIDEO_OVERLAY.Length > -1) {
                        gameSubStep.iVideoOverlayIDx = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    // UI base
                    gameSubStep.bUseBigText = (gameSubStep.strRaw.IndexOf(USE_BIG_TEXT) == -1) ? false : true;

                    // Data
                    iIdxStart = gameSubStep.strRaw.IndexOf(CHAR_NAME) + CHAR_NAME.Length;
                    // CharName has no presence check, so every substep is expected to carry it.
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    gameSubStep.strCharName = gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart);

                    iIdxStart = gameSubStep.strRaw.IndexOf(SFX_NAME) + SFX_NAME.Length;
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    if (iIdxStart - SFX_NAME.Length > -1) {
                        gameSubStep.strSfxSoundName = gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(DELAY) + DELAY.Length;
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    if (iIdxStart - DELAY.Length > -1) {
                        gameSubStep.iDelay = int.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart));
                    }

                    iIdxStart = gameSubStep.strRaw.IndexOf(SHAKE) + SHAKE.Length;
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    if (iIdxStart - SHAKE.Length > -1) {
                        gameSubStep.fShake = float.Parse(gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart), System.Globalization.CultureInfo.InvariantCulture);
                    }


                    // Text takes everything from after Text = to the end of the substep, including
                    // the added trailing newline. It can therefore span several lines, and any
                    // field written after it becomes part of the text.
                    iIdxStart = gameSubStep.strRaw.IndexOf(TEXT) + TEXT.Length;
                    iIdxEnd = gameSubStep.strRaw.Length;
                    if (iIdxStart - TEXT.Length > -1) {
                        gameSubStep.strText = gameSubStep.strRaw.Substring(iIdxStart, (iIdxEnd - iIdxStart));
                    }

                    // Checker
                    iIdxStart = gameSubStep.strRaw.IndexOf(CHOICE) + CHOICE.Length;
                    iIdxEnd = gameSubStep.strRaw.IndexOf('\n', iIdxStart);
                    if (iIdxEnd == -1) {
                        iIdxEnd = gameSubStep.strRaw.Length;
                    }
                    // As for the step, an empty Choice value is ignored, and a substep with no
                    // Choice line leaves strChoice null.
                    if (iIdxStart - CHOICE.Length > -1 && iIdxStart < iIdxEnd) {
                        gameSubStep.strChoice = gameSubStep.strRaw.Substring(iIdxStart, iIdxEnd - iIdxStart).Trim();
                    }

                    gameStep.arrSubSteps.Add(gameSubStep);
                } // for i - arrSubSteps

                // The indexer overwrites, so when two steps share a name, the one parsed later
                // replaces the earlier one.
                mapGameSteps[gameStep.strName] = gameStep;
            } // for iStep
        } // for iChapter
    } // LoadGameSteps

    /// <summary>
    /// Returns the active language's text for the trimmed key, or the key itself when the key is
    /// unknown. If no locale has been set yet, English is forced first.
    /// </summary>
    public string getLoc(string strKey) {
        if (m_mapLoc == null) {
            Debug.print("csDB::getLoc **WARNING** m_mapLoc is NULL, loc too eary?! Defaulting to ENGLISH ...");
            SetLocale(LOC_EN, true);
        }

        strKey = strKey.Trim();
        Debug.print("csDB::getLoc strKey = " + strKey + ", m_listObserver.count = " + m_listObserver.Count() + ", contains = " + m_listObserver.Contains(strKey));

        // Some locs depend on data
        {
            // Every lookup removes its key from the observer list. Once the list is empty, this
            // call and every later call request the Observer achievement from csMainGame.
            m_listObserver.Remove(strKey);
            if (m_listObserver.Count == 0) {
                csMainGame.SetSteamAchievement("Observer");
            }
        }

        if (m_mapLoc.ContainsKey(strKey)) {
            return m_mapLoc[strKey];
        }
        else {
            Debug.print("csDB::getLoc **WARNING** strKey not found = " + strKey);
            return strKey;
        }
    } // getLoc

    /// <summary>
    /// Resolves a step reference to a parsed step of the active language. A reference containing
    /// double quotes is a condition on world presence and is reduced to a plain step name before
    /// lookup. MainMenu is served by gsMainMenu when no parsed step has that name, and anything
    /// else unresolved throws.
    /// </summary>
    public cGameStep getGameStep(string strNextStep) {
        // Check for special steps
        if (strNextStep.Contains("\"")) {
            // Splitting on quotes puts quoted values at odd indexes. For example, "A,B" "s1" "s2"
            // splits into 7 pieces, with the world list at 1 and the targets at 3 and 5; one more
            // quoted list makes 9 pieces.
            string[] arrParams = strNextStep.Split('"');
            // Seven pieces: the first target is taken only if every listed world is present.
            if (arrParams.Count() == 7) {
                string[] arrIfWorldPresence = arrParams[1].Split(',');
                string strIfHasIt = arrParams[3];
                string strIfDoesntHaveIt = arrParams[5];
                bool bAllOwned = true;
                foreach (string strWorld in arrIfWorldPresence) {
                    bAllOwned = (bAllOwned && csMainGame.GetHasWorldPresence(strWorld));
                }
                if (bAllOwned) {
                    strNextStep = strIfHasIt;
                }
                else {
                    strNextStep = strIfDoesntHaveIt;
                }
            }
            else if (arrParams.Count() == 9) {
                // Nine pieces: the first target is chosen when every world in the first list is
                // present and at least one world in the second list is not. Example: with A and B
                // present and C absent, the lists A and B,C pick the first target.
                string[] arrIfWorldPresence = arrParams[1].Split(',');
                string[] arrIfDoesntHaveWorldPresence = arrParams[3].Split(',');
                string strIfHasIt = arrParams[5];
                string strIfDoesntHaveIt = arrParams[7];

                bool bAllOwned = true;
                foreach (string strWorld in arrIfWorldPresence) {
                    bAllOwned = (bAllOwned && csMainGame.GetHasWorldPresence(strWorld));
                }
                bool bAllZeroOwned = true;
                foreach (string strWorld in arrIfDoesntHaveWorldPresence) {
                    bAllZeroOwned = (bAllZeroOwned && csMainGame.GetHasWorldPresence(strWorld));
                }

                if (bAllOwned && !bAllZeroOwned) {
                    strNextStep = strIfHasIt;
                }
                else {
                    strNextStep = strIfDoesntHaveIt;
                }
            }
            else {
                // Any other count of quote-separated pieces is treated as a malformed reference.
                throw new Exception("csDB::GameStep arrParams not 7 or 9. arrParams = " + strNextStep);
            }
        }

        // A parsed step named MainMenu takes priority over gsMainMenu because the map is checked
        // first.
        if (m_mapGameSteps.ContainsKey(strNextStep)) {
            return m_mapGameSteps[strNextStep];
        }

        // Special cheker
        if (strNextStep == "MainMenu") {
            return gsMainMenu;
        }


        foreach (var item in m_mapGameSteps) {
            if (item.Key == strNextStep)
            {
                return m_mapGameSteps[strNextStep];
            }
        }

        throw new Exception("csDB::getGameStep ERROR not found strNextStep = [" + strNextStep + "]");
    } // getGameStep

    /// <summary>
    /// One dialogue beat within a step, filled by LoadGameSteps from the text between two ~SUBSTEP~
    /// markers. Index fields keep the raw number from the script, and the matching sprite fields
    /// hold the array element that number selected.
    /// </summary>
    public class cGameSubStep {
        public string strRaw;
        public int iCharBG1;
        public int iCharBG2;
        public int iCharBG3;
        public Sprite spCharBG1;
        public Sprite spCharBG2;
        public Sprite spCharBG3;
        public int iXOffset1;
        public int iXOffset2;
        public int iXOffset3;
        public int iYOffset1;
        public int iYOffset2;
        public int iYOffset3;
        public string strItemAdd;
        public string strItemDelete;
        public int iCharFG;
        public Sprite spCharFG;
        public int iMusicIDX;
        public string strSfxSoundName;
        public int iVideoOverlayIDx;
        public string strCharName;
        public string strText;
        public bool bUseBigText;
        public int iDelay;
        public float fShake;
        public string strChoice;
        /// <summary>
        /// Default 1 when the substep gives no scale.
        /// </summary>
        public float fCharScale1 = 1f;
        public float fCharScale2 = 1f;
        public float fCharScale3 = 1f;
    } // cGameSubStep

    /// <summary>
    /// One scripted step, keyed by strName in the step maps. The fields before arrSubSteps come
    /// from the step header, the part before its first ~SUBSTEP~.
    /// </summary>
    public class cGameStep {
        public string strRaw;
        public int iChapter;
        public int iStep;
        public string strName;
        /// <summary>
        /// Above WORLD_DELIMITER this selects goBG from arrMainWorldBGs; otherwise goBG is the
        /// shared static object and bgInfo holds the details.
        /// </summary>
        public int iBG;
        public GameObject goBG;
        public StaticBackgrounInfo bgInfo;
        public string strChoice;
        public string strNextStep;
        public int iMusicIDX;
        public string strSfxSoundName;
        public float fAutoContinueTime;
        public int iVideoOverlayIDx;
        public int iCurSubstep;
        public string strSteam;
        /// <summary>
        /// -1 means the step has no gallery or ending entry.
        /// </summary>
        public int iGalleryIdx = -1;
        public int iEndingIdx = -1;
        /// <summary>
        /// Substeps in script order, as parsed.
        /// </summary>
        public List<cGameSubStep> arrSubSteps = new List<cGameSubStep>();
    } // cGameStep
} // class
