/*
 * Builds one GameObject holding csMainGame and csDB, and hands csDB three step scripts made from
 * one template with the locale name in place of {0}, a localisation table, background objects and
 * sprites. It then runs Init under a culture that writes decimal commas. Each fact reads what Init
 * built: chapters, steps and substeps with their numbers and links to the given objects, localised
 * text, and next-step names that depend on the world presences csMainGame holds. xUnit makes a new
 * instance for each fact, so each fact runs on a fresh scene in its own temporary folder, and
 * Dispose removes that folder.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>csDB.Init as csMainGame.Start calls it, on a small script and table.</summary>
public class DBTests : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps the folders of different facts apart; EngineHost.NewScene is
    /// given it and Dispose deletes it.
    /// </summary>
    private readonly string m_strData = Path.Combine(Path.GetTempPath(), "csDBTest_" + Guid.NewGuid().ToString("N"));
    private readonly csMainGame m_mainGame;
    private readonly csDB m_db;

    /// <summary>
    /// Filled in with string.Format, so this text must hold no braces other than {0}. The doubled
    /// quotes of the verbatim string become single ones, and NextStep reads "Seen","Yes","No". The
    /// facts expect First's BG value to pick goBG_static and World's to pick arrMainWorldBGs[1].
    /// </summary>
    private const string STEPS = @"~CHAPTER~
~STEP~
Name = First
BG to load = 0
Music = 2
AutoContinueTime = 1.5
NextStep = ""Seen"",""Yes"",""No""
~SUBSTEP~
CharName = Anna
FG char img = 1
BG scale1 = 0.8
Music = 3
Text = Hello {0}.
~SUBSTEP~
CharName = Ben
Delete item = key, rope
Text = Second line.
~CHAPTER~
~STEP~
Name = World
BG to load = 1001
NextStep = ""Seen"",""Other"",""Yes"",""No""
~STEP~
Name = Yes
BG to load = 0
~STEP~
Name = No
BG to load = 0
";

    /// <summary>
    /// The facts expect the line before the first ~LOC~ to be skipped, and they expect the
    /// OBSERVER_MARK entry to leave GetListObserver empty after a lookup.
    /// </summary>
    private const string LOC = @"// header, skipped
~LOC~
OBSERVER_MARK
Name = Greeting
EN = Hello
CN = 你好
CNT = 妳好
~LOC~
Name = Bye
EN = Bye
CN = 再见
CNT = 再見
";

    public DBTests()
    {
        EngineHost.NewScene(m_strData);
        GameObject go = new GameObject("Game");
        m_mainGame = go.AddComponent<csMainGame>();
        m_db = go.AddComponent<csDB>();
        // Set by hand so that csDB sees the same csMainGame whose world presences the facts change
        // later.
        m_db.csMainGame = m_mainGame;
        m_db.taGameStepsEN = new TextAsset(string.Format(STEPS, "EN"));
        m_db.taGameStepsCN = new TextAsset(string.Format(STEPS, "CN"));
        m_db.taGameStepsCNT = new TextAsset(string.Format(STEPS, "CNT"));
        m_db.taLoc = new TextAsset(LOC);
        m_db.goBG_static = new GameObject("Static");
        m_db.arrMainStaticBGInfos = new[] { new csDB.StaticBackgrounInfo() };
        // Index 0 is left null; only index 1 is expected to be picked, by World.
        m_db.arrMainWorldBGs = new[] { null, new GameObject("WorldBG") };
        m_db.arrFGChars = new[] { new Sprite(), new Sprite() };
        // The script's dotted decimals read the same on a system that writes a decimal comma.
        CultureInfo ciBefore = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        // The finally puts the culture back even if Init throws, so later facts run under the
        // culture they started with.
        try { m_db.Init(); } finally { CultureInfo.CurrentCulture = ciBefore; }
        // Each fact starts in English, which GetLoc_UnknownKeyComesBackAsItself relies on for
        // "Hello".
        m_db.SetLocale(csDB.LOC_EN);
    }

    public void Dispose()
    {
        // The log is closed before Directory.Delete, whose true argument removes the folder with
        // everything in it.
        EngineHost.CloseLog();
        Directory.Delete(m_strData, true);
    }

    [Fact]
    public void Init_ReadsChaptersStepsAndSubstepsInEveryLanguage()
    {
        Assert.Equal("First", csDB.strFirstStepName);
        csDB.cGameStep step = m_db.getGameStep("First");
        Assert.Equal(1, step.iChapter);
        Assert.Equal(1, step.iStep);
        Assert.Equal(2, step.iMusicIDX);
        Assert.Same(m_db.goBG_static, step.goBG);
        Assert.Equal(2, step.arrSubSteps.Count);
        // Both values are written with dots in the script and were read under de-DE, so 1.5 and
        // 0.8 here show that the parse did not follow the current culture.
        Assert.Equal((1.5f, 0.8f), (step.fAutoContinueTime, step.arrSubSteps[0].fCharScale1));
        Assert.Equal(3, step.arrSubSteps[0].iMusicIDX);
        // "Hello {0}." formatted for EN becomes "Hello EN.", and the stored text is expected to
        // end with a newline.
        Assert.Equal("Hello EN.\n", step.arrSubSteps[0].strText);
        Assert.Same(m_db.arrFGChars[1], step.arrSubSteps[0].spCharFG);
        // The item list is kept as the raw text after the equals sign, comma and space included.
        Assert.Equal("key, rope", step.arrSubSteps[1].strItemDelete);
        csDB.cGameStep world = m_db.getGameStep("World");
        Assert.Equal(2, world.iChapter);
        Assert.Same(m_db.arrMainWorldBGs[1], world.goBG);

        // One Init loads all three scripts; switching the locale changes which one getGameStep
        // answers from, with no second Init.
        m_db.SetLocale(csDB.LOC_CNT);
        Assert.Equal("Hello CNT.\n", m_db.getGameStep("First").arrSubSteps[0].strText);
        Assert.Equal("妳好", m_db.getLoc("Greeting"));
        m_db.SetLocale(csDB.LOC_CN);
        Assert.Equal("再见", m_db.getLoc("Bye"));
    }

    [Fact]
    public void GetLoc_UnknownKeyComesBackAsItself_AndMarkedKeysAreSeen()
    {
        Assert.Equal("Hello", m_db.getLoc("Greeting"));
        // The spaces are trimmed, and a key missing from the table comes back as the trimmed key
        // itself.
        Assert.Equal("No_Such_Key", m_db.getLoc(" No_Such_Key "));
        Assert.Empty(m_db.GetListObserver());
    }

    [Fact]
    public void GetGameStep_ConditionalFormsFollowWorldPresence_AndUnknownNamesThrow()
    {
        // Without "Seen", First's three-part form gives its last name, "No"; with "Seen" present
        // it gives "Yes".
        Assert.Equal("No", m_db.getGameStep(m_db.getGameStep("First").strNextStep).strName);
        m_mainGame.AddWorldPresence("Seen");
        Assert.Equal("Yes", m_db.getGameStep(m_db.getGameStep("First").strNextStep).strName);
        Assert.Equal("Yes", m_db.getGameStep(m_db.getGameStep("World").strNextStep).strName);
        // World's four-part form is expected to give "Yes" with "Seen" alone and "No" once "Other"
        // is present too.
        m_mainGame.AddWorldPresence("Other");
        Assert.Equal("No", m_db.getGameStep(m_db.getGameStep("World").strNextStep).strName);
        // "MainMenu" gives a step although no script defines one by that name.
        Assert.Equal("MainMenu", m_db.getGameStep("MainMenu").strName);
        Assert.Throws<Exception>(() => m_db.getGameStep("Nowhere"));
        // A two-part conditional form passed straight in throws, just as an unknown name does.
        Assert.Throws<Exception>(() => m_db.getGameStep("\"Seen\",\"Yes\""));
    }
}
