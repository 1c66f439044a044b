/*
 * Runs the example scene from boot through the story and out again with csGame, acting only
 * through its command strings. It checks the first language dialog, the main menu and build line,
 * line reveal and delayed lines, branches and auto-continue, and the quit and return-to-menu
 * questions. It also checks keyboard control of menus, text and the yes/no dialog. Each test owns
 * one csGame in a using block and reads state through game.Line, game.Shown, the scene's
 * components, EventSystem.current and EngineHost.QuitRequested.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

/// <summary>Boot, a new game and the story, leaving, and the keys, through the example's scene.</summary>
public class StartTests
{
    private const string YES_NO = "Canvas/YesNoDialog";

    [Fact]
    public void Boot_FirstDialogLeadsToMainMenu_AndTheNextStartGoesStraightThere()
    {
        using (csGame game = new csGame())
        {
            // On a first start only the language dialog is shown, not the main menu.
            Assert.True(game.Shown("Canvas/Menus/FirstDialog"));
            Assert.False(game.Shown(csGame.MAIN_MENU));
            game.Do("click Canvas/Menus/FirstDialog/English", "wait 1.5");
            Assert.False(game.Shown("Canvas/Menus/FirstDialog"));
            Assert.Equal(csGame.MAIN_MENU + "/Build \"Build Version 1.0-3\"", game.Line(csGame.MAIN_MENU + "/Build"));
            // The main menu selects New, so arrow keys and Return work without a click.
            Assert.Same(game.scene.mainMenu.goNew, EventSystem.current.currentSelectedGameObject);

            // The language chosen is stored, so the next Start goes straight to the main menu.
            game.Start();
            Assert.False(game.Shown("Canvas/Menus/FirstDialog"));
            Assert.True(game.Shown(csGame.MAIN_MENU + "/New"));
        }
    }

    [Fact]
    public void NewGame_ShowsTheFirstStep_AClickFinishesTheLineThenGoesOn_ADelayedLineComesLater()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            Assert.Contains("[bg_room]", game.Line("Canvas/World/WorldShaker/Backgrounds/StaticBG"));
            Assert.Contains("[char_anna]", game.Line("Canvas/World/WorldShaker/Characters/CharBG1Container/CharBG1"));
            Assert.Contains("[fg_anna]", game.Line("Canvas/World/WorldShaker/Characters/CharFG"));
            // The reveal is still running right after NewGame: the line has begun but does not yet
            // hold its last word.
            string strPartial = game.Line(csGame.TALK_TEXT);
            Assert.StartsWith(csGame.TALK_TEXT + " \"Welcome", strPartial);
            Assert.DoesNotContain("hill.", strPartial);

            // A click during the reveal finishes the line instead of moving on.
            game.Do("click " + csGame.TALK);
            Assert.Equal(csGame.TALK_TEXT + " \"Welcome to the old house on the hill.\"", game.Line(csGame.TALK_TEXT));

            // The next click moves on to a delayed line, so the talk box is hidden at 0.5 s and
            // shows Ben by 1.1 s.
            game.Do("click " + csGame.TALK, "wait 0.5");
            Assert.False(game.Shown(csGame.TALK));
            game.Do("wait 0.6");
            Assert.Equal(csGame.TALK + "/TalkSmall/Name \"Ben\"", game.Line(csGame.TALK + "/TalkSmall/Name"));
            Assert.Contains("[char_ben]", game.Line("Canvas/World/WorldShaker/Characters/CharBG2Container/CharBG2"));

            // A click in the last moments of a line's reveal goes on, and the next line appears from its start.
            game.Do("wait 3", "click " + csGame.TALK, "wait 2.3", "click " + csGame.TALK, "wait 0.3");
            Assert.StartsWith(csGame.TALK_TEXT + " \"Take this", game.Line(csGame.TALK_TEXT));
            Assert.DoesNotContain("gate.", game.Line(csGame.TALK_TEXT));
        }
    }

    [Fact]
    public void Story_BranchesOnWorldPresence_AutoContinues_AndReturnsToTheMainMenu()
    {
        using (csGame game = new csGame())
        {
            game.NewGame();
            // Five advances, with the third done by two Return keys instead of NextLine, followed
            // by a wait that lands on the lantern line.
            for (int i = 0; i < 5; i++)
            {
                if (i == 2)
                {
                    // Two advances on consecutive frames while the third line appears: no exception
                    // from the reveal cut short, and the next line shows whole.
                    game.Do("key Return", "key Return", "wait 3");
                    Assert.Equal(csGame.TALK_TEXT + " \"Take this key, it opens the garden gate.\"", game.Line(csGame.TALK_TEXT));
                    continue;
                }
                game.NextLine();
            }
            game.Do("wait 1.5");
            Assert.Contains("\"Two paths meet at the lantern.\"", game.Line(csGame.TALK_TEXT));
            Assert.True(game.Shown("Canvas/World/WorldShaker/Backgrounds/StaticBG/Lantern"));

            // Intro was played, so the conditional takes its first branch, then the second form
            // takes Choice_Step as Dark_Path was never seen.
            game.NextLine();
            game.Do("wait 1.5");
            Assert.Contains("\"The garden path is lit.\"", game.Line(csGame.TALK_TEXT));
            game.NextLine();
            game.Do("wait 1.5");
            Assert.True(game.Shown("Canvas/World/HUD/ChoiceDialog"));
            // Choice1 leads to a black screen that moves on by itself after its delay.
            game.Do("click Canvas/World/HUD/ChoiceDialog/Choice1", "wait 1.2");
            Assert.Contains("[bg_black]", game.Line("Canvas/World/WorldShaker/Backgrounds/StaticBG"));
            // The auto-continue does not fire under a menu; it starts again on the way back.
            game.Do("click " + csGame.TALK + "/Config", "wait 3");
            Assert.True(game.Shown("Canvas/Menus/Config"));
            game.Do("click Canvas/Menus/Config/Back", "wait 1.5");
            Assert.Contains("[bg_black]", game.Line("Canvas/World/WorldShaker/Backgrounds/StaticBG"));

            // 2.5 s more passes the black step to the ending, back on bg_room.
            game.Do("wait 2.5");
            Assert.Contains("\"And so the night ends.\"", game.Line(csGame.TALK_TEXT));
            Assert.Contains("[bg_room]", game.Line("Canvas/World/WorldShaker/Backgrounds/StaticBG"));
            // Slot1 is saved at the ending, with no music playing, for the load at the end of the
            // test.
            game.Do("click " + csGame.TALK + "/Save", "wait 1.5", "click Canvas/Menus/Load/Slot1", "click Canvas/Menus/Load/Back", "wait 1.5");

            // The line after the ending goes back to the main menu and hides the world, and no
            // save is reported as available.
            game.NextLine();
            game.Do("wait 1.5");
            Assert.True(game.Shown(csGame.MAIN_MENU));
            Assert.False(game.Shown("Canvas/World"));
            Assert.False(game.scene.mainGame.GetSaveAvailable());

            // The save made with no music stops the music of the game it is loaded into.
            game.Do("click " + csGame.MAIN_MENU + "/New", "wait 1.5", "click " + csGame.TALK + "/Load", "wait 1.5", "click Canvas/Menus/Load/Slot1", "wait 2.5");
            Assert.Contains("\"And so the night ends.\"", game.Line(csGame.TALK_TEXT));
            // ?? "" covers a null line when the music player shows nothing.
            Assert.DoesNotContain("playing", game.Line("Audio/MusicPlayer") ?? "");
        }
    }

    [Fact]
    public void Exit_AsksFirst_NoCloses_YesQuitsFromTheMenu_AndReturnsToTheMenuFromTheGame()
    {
        using (csGame game = new csGame())
        {
            // From the main menu Exit asks to quit, and No closes the question with no quit
            // requested.
            game.Do("click Canvas/Menus/FirstDialog/English", "wait 1.5", "click " + csGame.MAIN_MENU + "/Exit");
            Assert.Equal(YES_NO + "/Text \"Quit the game?\"", game.Line(YES_NO + "/Text"));
            game.Do("click " + YES_NO + "/No");
            Assert.False(game.Shown(YES_NO));
            Assert.False(EngineHost.QuitRequested);

            // From the game, the options' Exit asks to return to the main menu instead of
            // quitting.
            game.Do("click " + csGame.MAIN_MENU + "/New", "wait 1.5", "click " + csGame.TALK + "/Config", "wait 1.5", "click Canvas/Menus/Config/Exit");
            Assert.Equal(YES_NO + "/Text \"Return to the main menu?\"", game.Line(YES_NO + "/Text"));
            game.Do("click " + YES_NO + "/Yes", "wait 1.5");
            Assert.False(game.Shown(YES_NO));
            Assert.True(game.Shown(csGame.MAIN_MENU));

            // Yes on the main menu's quit question sets EngineHost.QuitRequested.
            game.Do("click " + csGame.MAIN_MENU + "/Exit", "click " + YES_NO + "/Yes");
            Assert.True(EngineHost.QuitRequested);
        }
    }

    [Fact]
    public void MenuKeys_ArrowsMoveTheSelection_ReturnPressesTheSelectedButton()
    {
        using (csGame game = new csGame())
        {
            // Two DownArrows from New select Config, and Return presses it.
            game.Do("click Canvas/Menus/FirstDialog/English", "wait 1.5", "key DownArrow", "key DownArrow");
            Assert.Contains("[selected]", game.Line(csGame.MAIN_MENU + "/Config"));
            game.Do("key Return", "wait 1.5");
            Assert.True(game.Shown("Canvas/Menus/Config"));

            // Back in the main menu New is selected again, and Return starts a new game.
            game.Do("key Escape", "wait 1.5", "key Return", "wait 1.5");
            Assert.True(game.Shown(csGame.TALK));
        }
    }

    [Fact]
    public void YesNoKeys_ReturnOnExitOnlyAsks_NoByArrowCloses_YesQuits()
    {
        using (csGame game = new csGame())
        {
            // Four DownArrows from New reach Exit, and Return there only opens the question.
            game.Do("click Canvas/Menus/FirstDialog/English", "wait 1.5", "key DownArrow", "key DownArrow", "key DownArrow", "key DownArrow", "key Return");
            Assert.True(game.Shown(YES_NO));
            Assert.False(EngineHost.QuitRequested);

            // RightArrow moves to No, and Return on it closes the question without quitting.
            game.Do("key RightArrow", "key Return");
            Assert.False(game.Shown(YES_NO));
            Assert.False(EngineHost.QuitRequested);
            // With the dialog closed, RightArrow leaves New selected.
            game.Do("key RightArrow");
            Assert.Contains("[selected]", game.Line(csGame.MAIN_MENU + "/New"));

            // Escape opens the quit question, and Return answers it with its preselected Yes.
            game.Do("key Escape", "key Return");
            Assert.True(EngineHost.QuitRequested);
        }
    }

    [Fact]
    public void Keys_AdvanceTheText_OpenOptionsAndLog_GoBack_AndAnswerTheYesNoDialog()
    {
        using (csGame game = new csGame())
        {
            game.Do("click Canvas/Menus/FirstDialog/English", "wait 1.5");
            // With the selection cleared, an arrow key must select New again.
            EventSystem.current.SetSelectedGameObject(null);
            game.Do("key RightArrow");
            Assert.Same(game.scene.mainMenu.goNew, EventSystem.current.currentSelectedGameObject);
            // Escape on the main menu opens the quit question, and a second Escape closes it
            // without quitting.
            game.Do("key Escape");
            Assert.True(game.Shown(YES_NO));
            game.Do("key Escape");
            Assert.False(game.Shown(YES_NO));
            Assert.False(EngineHost.QuitRequested);

            // Space finishes the first line's reveal and Return moves on, so Ben's name shows
            // after the delay.
            game.Do("click " + csGame.MAIN_MENU + "/New", "wait 1.5", "key Space", "key Return", "wait 1.2");
            Assert.Contains("\"Ben\"", game.Line(csGame.TALK + "/TalkSmall/Name"));

            // Escape in the game opens the options, and Escape there goes back; the delayed line
            // then waits its full delay again.
            game.Do("key Escape", "wait 1.5");
            Assert.True(game.Shown("Canvas/Menus/Config"));
            // Back in the game, the delayed line comes again after its delay.
            game.Do("key Escape", "wait 2.5");
            Assert.False(game.Shown("Canvas/Menus/Config"));
            Assert.True(game.Shown(csGame.TALK));

            // Tab opens the log, and after its Back the talk box returns once the wait has passed.
            game.Do("key Tab", "wait 1.5");
            Assert.True(game.Shown("Canvas/Menus/Log"));
            game.Do("click Canvas/Menus/Log/Back", "wait 2.5");
            Assert.True(game.Shown(csGame.TALK));

            // Space answers the return-to-menu question with Yes.
            game.Do("click " + csGame.TALK + "/Config", "wait 1.5", "click Canvas/Menus/Config/Exit", "key Space", "wait 1.5");
            Assert.True(game.Shown(csGame.MAIN_MENU));

            // left on its second line, the first step starts again at its first line
            game.Do("click " + csGame.MAIN_MENU + "/New", "wait 1.5");
            Assert.Contains("\"Anna\"", game.Line(csGame.TALK + "/TalkSmall/Name"));
        }
    }
}
