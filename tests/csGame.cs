using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one scene at a time, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A run of the game in the example's scene, on a data folder of its own, driven by the player's
/// commands.
/// </summary>
public class csGame : IDisposable
{
    public readonly string strData;
    public csScene scene;
    public csCommands commands;

    public csGame(string strDataFolder = null)
    {
        strData = strDataFolder ?? Path.Combine(Path.GetTempPath(), "csGameTest_" + Guid.NewGuid().ToString("N"));
        Start();
    }

    /// <summary>Starts the game (again) on the same data folder and waits for its first screen.</summary>
    public void Start()
    {
        EngineHost.CloseLog();
        scene = csScene.Build(strData);
        commands = new csCommands(scene);
        Do("wait 1");
    }

    /// <summary>Runs the commands; fails on anything the game logged as an exception.</summary>
    public string Do(params string[] arrCommands)
    {
        string strAll = "";
        foreach (string strCommand in arrCommands)
        {
            string strOut = commands.Run(strCommand);
            // Only show prints; anything else said is a command that could not be done.
            Assert.True(strCommand == "show" || strOut.Replace("The game has quit.\n", "") == "", strCommand + ": " + strOut);
            strAll += strOut;
        }
        return strAll;
    }

    public string Show()
    {
        return csCommands.Show();
    }

    /// <summary>The line that the screen shows for an object, or null when it is not shown.</summary>
    public string Line(string strPath)
    {
        return Show().Split('\n').FirstOrDefault(s => s.StartsWith(strPath + " ") || s == strPath);
    }

    public bool Shown(string strPath)
    {
        GameObject go = csCommands.Find(strPath);
        return go != null && go.activeInHierarchy;
    }

    public const string MAIN_MENU = "Canvas/Menus/MainMenu";
    public const string TALK = "Canvas/World/HUD/CharacterTalk";
    public const string TALK_TEXT = "Canvas/World/HUD/CharacterTalk/TalkSmall/Text";

    /// <summary>From a first start: English, then New game, waiting for the first line.</summary>
    public void NewGame()
    {
        if (Shown("Canvas/Menus/FirstDialog"))
        {
            Do("click Canvas/Menus/FirstDialog/English", "wait 1");
        }
        Do("click " + MAIN_MENU + "/New", "wait 1.5");
    }

    /// <summary>Lets the line finish appearing, then clicks the text box for the next one.</summary>
    public void NextLine()
    {
        Do("wait 3", "click " + TALK, "wait 0.5");
    }

    public void Dispose()
    {
        EngineHost.CloseLog();
        try { Directory.Delete(strData, true); } catch (IOException) { }
    }
}
