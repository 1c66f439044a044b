/*
 * Reads an optional data folder from the command line, builds and loads the scene from it, then
 * passes each input line to csCommands and prints what it returns. It stops when input ends or the
 * game quits, and closes the engine log before returning 0.
 */
using System;
using System.IO;

/// <summary>
/// Builds the scene, loads it and reads the player's commands from standard input, one a line.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string strData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Example", "StoryGame");
        // The last --data pair wins. A --data with nothing after it is ignored, because the loop
        // stops one short of the end.
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--data")
            {
                strData = args[i + 1];
            }
        }

        csCommands commands = new csCommands(csScene.Build(strData));
        Console.WriteLine("Scene loaded. Data folder: " + strData + ". Type show, click PATH, key NAME, drag PATH TO, hover PATH, slide PATH VALUE, wheel N, resize W H, wait SECONDS or quit.");
        string strLine;
        while ((strLine = Console.ReadLine()) != null)
        {
            // Blank lines and lines starting with # are skipped: they are not echoed and run no
            // frame.
            if (strLine.Trim() == "" || strLine.TrimStart().StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + strLine.Trim());
            Console.Write(commands.Run(strLine));
            if (commands.bQuit)
            {
                break;
            }
        }
        UnityEngine.EngineHost.CloseLog();
        return 0;
    }
}
