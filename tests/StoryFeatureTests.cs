/*
 * Plays the game through its scene with text commands (click, key, wait) sent by csGame, then
 * checks what the screen reports: text rows read through Line, visibility through Shown, and some
 * scene objects read directly. Each test opens its own csGame in a using block, so it starts on a
 * fresh temporary data folder that Dispose deletes. Only the skip test calls Start again on the
 * same folder to see what a second run does with steps already seen. The helpers bundle the clicks
 * and waits that several tests share, and csGame.Do fails a test at once when a command prints
 * anything.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>
/// The story's features, played through the example's scene: auto-play and skip, choices, the
/// backlog, music and sound, the video overlay, the shake, achievements.
/// </summary>
public class StoryFeatureTests
{
    private const string TALK = csGame.TALK;
    private const string CHOICE = "Canvas/World/HUD/ChoiceDialog";
    private const string LOG_TEXT = "Canvas/Menus/Log/Scroll/Content/Text";

    /// <summary>Clicks, then waits.</summary>
    private static void Click(csGame game, string strPath, float fWait = 1.5f)
    {
        // The wait is formatted with InvariantCulture so the command always gets a dot decimal
        // such as 1.5, whatever the current culture.
        game.Do("click " + strPath, "wait " + fWait.ToString(System.Globalization.CultureInfo.InvariantCulture));
    }

    private static string Text(csGame game)
    {
        // Tries the small talk box first, then the full one, and falls back to an empty string so
        // Assert.Contains never gets null; the result keeps the object path in front of the text.
        return game.Line(csGame.TALK_TEXT) ?? game.Line("Canvas/World/HUD/CharacterTalk/TalkFull/Text") ?? "";
    }

    /// <summary>From a first start to the choice of Choice_Step, skipping each step's lines.</summary>
    private static void SkipToFirstChoice(csGame game)
    {
        game.NewGame();
        // On a first run every step is unseen, so each skip press only finishes the step it starts
        // on; three presses cross three steps to reach the first choice.
        for (int i = 0; i < 3; i++)
        {
            game.Do("click " + TALK + "/Skip");
            game.Do("wait 1.5");
        }
        Assert.True(game.Shown(CHOICE));
    }

    /// <summary>A new game's second line, then skip: the rest of Intro goes by, up to Crossroad.</summary>
    private static void SkipFromTheSecondLine(csGame game)
    {
        game.NewGame();
        // Skip starts from the second line here, so the wait of 2 lets that line settle before the
        // press; the rest of the step goes by, up to Crossroad's "Two paths".
        game.NextLine();
        game.Do("wait 2", "click " + TALK + "/Skip", "wait 1.5");
        Assert.Contains("Two paths", Text(game));
    }

    private static int Count(string strText, string strPart)
    {
        // The part is escaped so " / " counts as plain text; matches do not overlap, so "a / b"
        // gives 1, and a log holding one speaker-and-text entry also gives 1.
        return Regex.Matches(strText, Regex.Escape(strPart)).Count;
    }

    [Fact]
    public void AutoPlayAndSkip_AdvanceByThemselves_AndAKeyOrAMouseButtonStopsThem()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            game.Do("click " + TALK + "/Skip");
            // SkipHL is the highlight that shows skip mode is on; a Space press must clear it.
            Assert.True(game.Shown(TALK + "/SkipHL"));
            game.Do("key Space", "wait 3");
            Assert.False(game.Shown(TALK + "/SkipHL"));
            // Keeps the current line so the later wait can prove nothing moved on.
            string strLine = Text(game);
            Assert.Contains("Thunder rolls over the roof", strLine);
            game.Do("wait 5");
            Assert.Equal(strLine, Text(game));

            // Auto-play must reach "Take this key" within 3 s without a click, and a click on the
            // text box then stops it, which the 8 s wait confirms.
            game.Do("click " + TALK + "/Auto");
            Assert.True(game.Shown(TALK + "/AutoHL"));
            game.Do("wait 3");
            Assert.Contains("Take this key", Text(game));
            game.Do("click " + TALK, "wait 3");
            Assert.False(game.Shown(TALK + "/AutoHL"));
            strLine = Text(game);
            game.Do("wait 8");
            Assert.Equal(strLine, Text(game));

            // A click beside the text box turns auto-play off while it waits, and the line stays.
            game.Do("click " + TALK + "/Auto", "wait 1", "click Canvas/World/WorldShaker/Backgrounds/StaticBG", "wait 4");
            Assert.False(game.Shown(TALK + "/AutoHL"));
            Assert.Equal(strLine, Text(game));
        }
    }

    [Fact]
    public void Skip_PassesSeenSteps_AndStopsAtAnUnseenStep_AChoice_AndTheFirstWorldStep()
    {
        using (csGame game = new csGame())
        {
            // first run: every step is new, so skip only gets through the step it starts on
            game.NewGame();
            game.Do("click " + TALK + "/Skip");
            game.Do("wait 1.5");
            Assert.Contains("Two paths", Text(game));
            // Skip-to is off once skip halts on a step not seen before.
            Assert.False(game.scene.charTalk.GetSkipToEnabled());
            for (int i = 0; i < 2; i++)
            {
                game.Do("click " + TALK + "/Skip");
                game.Do("wait 1.5");
            }
            // Choice4 then Choice1 is the route to World_Hall, which the second run takes again.
            Click(game, CHOICE + "/Choice4");
            game.NextLine();
            Click(game, CHOICE + "/Choice1");
            game.NextLine();
            game.Do("wait 1");
            Assert.True(game.Shown("Canvas/World/WorldShaker/Backgrounds/World_Hall"));

            // second run on the same data folder: the seen steps go by until the choice
            game.Start();
            // The rebuilt scene reads the same data folder, so the steps seen on the first run
            // count as seen now.
            Click(game, csGame.MAIN_MENU + "/New");
            game.Do("click " + TALK + "/Skip");
            game.Do("wait 2");
            // One press now crosses every seen step and stops only at the choice, where skip-to
            // turns off.
            Assert.True(game.Shown(CHOICE + "/Choice4"));
            Assert.Contains("Which way shall we go?", Text(game));
            Assert.False(game.scene.charTalk.GetSkipToEnabled());
            Click(game, CHOICE + "/Choice4");
            game.Do("click " + TALK + "/Skip");
            game.Do("wait 1");
            Assert.True(game.Shown(CHOICE + "/Choice3"));
            Assert.False(game.scene.charTalk.GetSkipToEnabled());
            Click(game, CHOICE + "/Choice1");
            game.Do("click " + TALK + "/Skip");
            game.Do("wait 1.5");
            Assert.True(game.Shown("Canvas/World/WorldShaker/Backgrounds/World_Hall"));
            Assert.False(game.scene.charTalk.GetSkipToEnabled());
        }
    }

    [Fact]
    public void Choices_ShowTranslatedRows_ARowLoadsItsStep_ABlankRowOnlyCloses_AnUnknownNameShowsNone()
    {
        using (csGame game = new csGame())
        {
            SkipToFirstChoice(game);
            // Line returns the object path, a space, then the label; splitting at the first space
            // into two parts keeps the whole label, spaces included, for an exact comparison.
            Assert.Equal("\"Take the left path\"", game.Line(CHOICE + "/Choice1/Label").Split(new[] { ' ' }, 2)[1]);
            Assert.Contains("\"Stay a while\"", game.Line(CHOICE + "/Choice3/Label"));
            Assert.Contains("\"Take the long way round\"", game.Line(CHOICE + "/Choice4/Label"));

            // Story_Fork: its step's choice names no dialog, its second line's choice does
            Click(game, CHOICE + "/Choice4");
            // Story_Fork's step choice names no dialog, so the choice box is gone until its second
            // line.
            Assert.False(game.Shown(CHOICE));
            Assert.Contains("Something moves", Text(game));
            game.NextLine();
            Assert.Contains("\"Look down the well\"", game.Line(CHOICE + "/Choice1/Label"));
            Assert.Contains("\"Go home\"", game.Line(CHOICE + "/Choice2/Label"));
            Assert.Contains("\"Wait and listen\"", game.Line(CHOICE + "/Choice3/Label"));
            // This dialog fills only three rows, so Choice4 stays hidden.
            Assert.False(game.Shown(CHOICE + "/Choice4"));

            // Choice3 waits 3 s: the row leaves the dialog closed and the same line on screen.
            Click(game, CHOICE + "/Choice3", 3);
            Assert.False(game.Shown(CHOICE));
            Assert.Contains("Something moves down by the well.", Text(game));

            // The click moves on from that line, and the dialog comes back with its rows.
            game.Do("wait 2", "click " + TALK, "wait 0.5");
            Click(game, CHOICE + "/Choice2");
            Assert.Contains("We go home before the rain.", Text(game));
        }
    }

    [Fact]
    public void Backlog_ShowsEachLineOnceWithItsSpeaker_AndTheMainMenuALoadAndALanguageClearIt()
    {
        using (csGame game = new csGame())
        {
            // a change of language, before the backlog is first opened
            game.NewGame();
            game.NextLine();
            game.Do("wait 1");
            Click(game, TALK + "/Config");
            // CN_S switches the language before the backlog has ever been opened.
            Click(game, "Canvas/Menus/Config/CN_S", 0.1f);
            Click(game, "Canvas/Menus/Config/Back", 3);
            Click(game, TALK + "/Log");
            // Only the current line is logged, with its speaker, in the new language.
            Assert.Equal("\"本 / 我在门下找到一封信。\"", game.Line(LOG_TEXT).Split(new[] { ' ' }, 2)[1]);

            // back to the game, which shows the same line again, and on
            Click(game, "Canvas/Menus/Log/Back", 3);
            Assert.Contains("我在门下找到一封信。", Text(game));
            game.NextLine();
            game.Do("wait 2", "key Tab", "wait 1.5");
            // Tab opens the backlog; both lines are listed once each, in order, each with its
            // speaker, separated by empty entries.
            Assert.Equal("\"本 / 我在门下找到一封信。 /  /  / 安娜 / 雷声滚过屋顶，每扇窗户都在框里震动。\"", game.Line(LOG_TEXT).Split(new[] { ' ' }, 2)[1]);
            Click(game, "Canvas/Menus/Log/Back", 3);

            // a load
            Click(game, TALK + "/Save");
            Click(game, "Canvas/Menus/Load/Slot1", 0.1f);
            Click(game, "Canvas/Menus/Load/Back", 3);
            game.NextLine();
            Click(game, TALK + "/Load");
            Click(game, "Canvas/Menus/Load/Slot1", 3);
            Click(game, TALK + "/Log");
            // After the load, the backlog holds only the loaded line.
            Assert.Equal("\"安娜 / 雷声滚过屋顶，每扇窗户都在框里震动。\"", game.Line(LOG_TEXT).Split(new[] { ' ' }, 2)[1]);
            Click(game, "Canvas/Menus/Log/Back", 3);

            // the main menu
            Click(game, TALK + "/Config");
            Click(game, "Canvas/Menus/Config/Exit", 0.1f);
            Click(game, "Canvas/YesNoDialog/Yes", 2);
            Click(game, csGame.MAIN_MENU + "/New", 3);
            Click(game, TALK + "/Log");
            // Leaving to the main menu and starting again clears the backlog down to the single
            // new line.
            Assert.Equal(1, Count(game.Line(LOG_TEXT), " / "));
        }
    }

    [Fact]
    public void MusicAndSound_MenuMusic_StepAndLineMusicAndEffects_AndMusicStopped()
    {
        using (csGame game = new csGame())
        {
            // English is clicked directly instead of through NewGame, so the menu music can be
            // checked before New is clicked.
            game.Do("click Canvas/Menus/FirstDialog/English", "wait 1");
            Assert.Contains("[playing music_menu, looping]", game.Line("Audio/MusicPlayer"));
            Click(game, csGame.MAIN_MENU + "/New");
            Assert.Contains("[playing music_calm, looping]", game.Line("Audio/MusicPlayer"));
            Assert.Contains("[playing sfx_door]", game.Line("Audio/SFXPlayer"));
            game.NextLine();
            game.NextLine();
            Assert.Contains("[playing music_tense, looping]", game.Line("Audio/MusicPlayer"));
            Assert.Contains("[playing sfx_thunder]", game.Line("Audio/SFXPlayer"));
            game.Do("wait 2");
            // SFXPlayer has no row in the screen output once the thunder sound has ended.
            Assert.Null(game.Line("Audio/SFXPlayer"));
            // the next line keeps the music and plays no sound of its own
            game.NextLine();
            Assert.Contains("[playing music_tense, looping]", game.Line("Audio/MusicPlayer"));
            Assert.Null(game.Line("Audio/SFXPlayer"));

            for (int i = 0; i < 3; i++)
            {
                game.Do("click " + TALK + "/Skip");
                game.Do("wait 1.5");
            }
            Click(game, CHOICE + "/Choice1", 1);
            Assert.Contains("The left path", Text(game));
            // The left path stops the music, so MusicPlayer has no row.
            Assert.Null(game.Line("Audio/MusicPlayer"));
        }
    }

    [Fact]
    public void VideoOverlay_PlaysAndStops_PausesUnderAMenu_HidesAtTheEndOfAClip_AndIsSkipped()
    {
        using (csGame game = new csGame())
        {
            const string VIDEO = "Canvas/World/VideoOverlay";
            csVideoOverlay overlay = game.scene.videoOverlay;
            CanvasGroup cg = overlay.GetComponent<CanvasGroup>();
            game.NewGame();
            // Four lines on from the first is the line that starts video_rain.
            for (int i = 0; i < 4; i++)
            {
                game.NextLine();
            }
            Assert.Contains("[video video_rain]", game.Line(VIDEO));

            Click(game, TALK + "/Config");
            // Under the Config menu the clip pauses and the overlay fades to alpha 0; Back
            // restores alpha 1.
            Assert.True(overlay.videoPlayer.isPaused);
            Assert.Equal(0f, cg.alpha);
            Click(game, "Canvas/Menus/Config/Back", 2);
            Assert.Contains("[video video_rain]", game.Line(VIDEO));
            Assert.Equal(1f, cg.alpha);

            // Moving on to Crossroad ends the clip and disables the raw image.
            game.NextLine();
            game.Do("wait 1.5");
            Assert.Contains("Two paths", Text(game));
            Assert.Null(game.Line(VIDEO));
            Assert.False(overlay.rawImage.enabled);

            // Left_Path plays a clip that does not loop (1.5 s) and goes on after 2 s
            for (int i = 0; i < 2; i++)
            {
                game.Do("click " + TALK + "/Skip");
                game.Do("wait 1.5");
            }
            // The wait of 0.8 s falls inside the 1.5 s clip, so it is still playing.
            Click(game, CHOICE + "/Choice1", 0.8f);
            Assert.Contains("[video video_flash]", game.Line(VIDEO));
            // After 2.3 s in all the clip has ended and the step has gone on, so the overlay is
            // hidden.
            game.Do("wait 1.5");
            Assert.Contains("The left path", Text(game));
            Assert.False(overlay.rawImage.enabled);
            Assert.Null(game.Line(VIDEO));
        }

        // in skip mode the line with the video goes on to the next step at once
        using (csGame game = new csGame())
        {
            SkipFromTheSecondLine(game);
            // In skip mode the video line passes at once and the overlay never shows.
            Assert.False(game.scene.videoOverlay.rawImage.enabled);
            Click(game, TALK + "/Log");
            Assert.Contains("Let us put these away", game.Line(LOG_TEXT));
            // the video line's item changes are made: the bag holds what reading gives
            Assert.Equal(new[] { "lamp" }, game.scene.inventory.GetSaveData()[0]);

            // the step left at its video line starts at its first line in a new game
            game.Do("click Canvas/Menus/Log/Back", "wait 1.5", "click " + TALK + "/Config", "wait 1.5", "click Canvas/Menus/Config/Exit", "click Canvas/YesNoDialog/Yes", "wait 1.5");
            Click(game, csGame.MAIN_MENU + "/New", 3);
            // The new game begins at the first line of the step that was left.
            Assert.Contains("Welcome to the old house", Text(game));
        }
    }

    [Fact]
    public void Shake_ShakesTheWorldForTheLinesSeconds_ThenSettles_ButNotInSkipMode()
    {
        using (csGame game = new csGame())
        {
            Transform tShaker = game.scene.mainGame.goWorldShaker.transform;
            game.NewGame();
            game.NextLine();
            // The click after the line has settled brings up the shaking line; TalkFull shows at
            // that point.
            game.Do("wait 2", "click " + TALK, "wait 0.1");
            Assert.True(game.Shown(TALK + "/TalkFull"));
            // Records a first position so the next check proves the world moves and is not stuck
            // at one offset.
            Vector3 v3First = tShaker.localPosition;
            game.Do("wait 0.5");
            Assert.NotEqual(Vector3.zero, tShaker.localPosition);
            Assert.NotEqual(v3First, tShaker.localPosition);
            game.Do("wait 0.3");
            // After 0.9 s the shake has reached an offset larger than 5.
            Assert.True(tShaker.localPosition.magnitude > 5);
            game.Do("wait 7");
            // After 7 more seconds the line's shake time has passed, the world is back at zero,
            // and the shake flag is off.
            Assert.Equal(Vector3.zero, tShaker.localPosition);
            Assert.False(game.scene.mainGame.goWorldShaker.GetComponent<csShake>().bShakeAcive);
        }

        using (csGame game = new csGame())
        {
            Transform tShaker = game.scene.mainGame.goWorldShaker.transform;
            SkipFromTheSecondLine(game);
            Click(game, TALK + "/Log");
            // The log shows the thunder line was passed in skip mode, yet no shake was started.
            Assert.Contains("Thunder rolls over the roof", game.Line(LOG_TEXT));
            Assert.Equal(Vector3.zero, tShaker.localPosition);
            Assert.False(game.scene.mainGame.goWorldShaker.GetComponent<csShake>().bShakeAcive);
        }
    }

    [Fact]
    public void Achievements_AStepsSteamField_Observer_AndReset()
    {
        using (csGame game = new csGame())
        {
            SkipToFirstChoice(game);
            // Show lists the unlocked achievements; the start step's key is set by the first
            // choice, the fork's key only after Choice4 is picked.
            Assert.Contains("achievement: ACH_STORY_START", game.Show());
            Assert.DoesNotContain("achievement: ACH_STORY_FORK", game.Show());
            Click(game, CHOICE + "/Choice4");
            Assert.Contains("achievement: ACH_STORY_FORK", game.Show());
            Assert.DoesNotContain("achievement: Observer", game.Show());

            // the last marked key: the question asked on leaving the game
            Click(game, TALK + "/Config");
            Click(game, "Canvas/Menus/Config/Exit", 0.1f);
            Assert.Contains("Return to the main menu?", game.Line("Canvas/YesNoDialog/Text"));
            // Observer is unlocked as soon as the exit question appears.
            Assert.Contains("achievement: Observer", game.Show());

            // The reset clears every unlocked achievement, so none is listed afterwards.
            game.scene.mainGame.RESETSteamAchievements();
            Assert.DoesNotContain("achievement:", game.Show());
        }
    }
}
