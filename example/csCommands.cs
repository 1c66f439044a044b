/*
 * Turns one line of player input into simulated input on the engine host and returns the text the
 * player would see. Run splits the line and dispatches on its first word; the input commands
 * inject a key, pointer event or value, then advance the engine in frames of 1/60 s. Pointer
 * commands first resolve their target through Point, which turns a path or an x,y pair into a
 * screen point, and Covered, which refuses a target whose centre is topped by something else. Find
 * and PathOf convert between slash paths and objects, and Show lists what is visible. Every reply
 * ends with any engine exceptions and a quit notice.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// The player's commands: each runs one frame after it, but wait, which runs the loop at 60
/// frames a second. Returns what the player sees.
/// </summary>
public class csCommands
{
    /// <summary>
    /// One frame is 1/60 s, about 0.0167. Wait divides by it to count frames.
    /// </summary>
    public const float FRAME_TIME = 1f / 60f;
    public csScene scene;
    /// <summary>
    /// Set by Run once EngineHost.QuitRequested is seen; Program then stops reading input.
    /// </summary>
    public bool bQuit;

    public csCommands(csScene sceneBuilt)
    {
        scene = sceneBuilt;
    }

    public string Run(string strLine)
    {
        // Arguments are space-free tokens. A path containing a space is cut at the space, and each
        // case ignores tokens beyond the ones it reads.
        string[] arrArgs = strLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        StringBuilder sb = new StringBuilder();
        if (arrArgs.Length == 0)
        {
            return "";
        }
        // Null means the command ran. Any text is the reason it did not, and is printed instead; a
        // failed command runs no frame.
        string strWhy = null;
        switch (arrArgs[0])
        {
            case "show":
                sb.Append(Show());
                break;
            case "click":
                strWhy = arrArgs.Length < 2 ? "usage: click PATH" : Click(arrArgs[1]);
                break;
            case "key":
                KeyCode key;
                if (arrArgs.Length < 2 || !Enum.TryParse(arrArgs[1], out key))
                {
                    strWhy = "no such key: " + (arrArgs.Length < 2 ? "" : arrArgs[1]);
                    break;
                }
                Input.PressKey(key);
                Frame();
                break;
            case "drag":
                strWhy = arrArgs.Length < 3 ? "usage: drag PATH TO" : Drag(arrArgs[1], arrArgs[2]);
                break;
            case "hover":
                Vector2 v2Hover = Vector2.zero;
                strWhy = arrArgs.Length < 2 ? "usage: hover PATH" : Point(arrArgs[1], out v2Hover);
                if (strWhy == null)
                {
                    EngineHost.QueuePointer(() => EventSystem.current.PointerMove(v2Hover));
                    Frame();
                }
                break;
            case "slide":
                strWhy = arrArgs.Length < 3 ? "usage: slide PATH VALUE" : Slide(arrArgs[1], arrArgs[2]);
                break;
            case "wheel":
                float fWheel;
                if (arrArgs.Length < 2 || !float.TryParse(arrArgs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fWheel))
                {
                    strWhy = "usage: wheel N";
                    break;
                }
                Input.Scroll(fWheel);
                Frame();
                break;
            case "resize":
                int iW, iH;
                // Both sizes must parse and be at least 1. The current fullscreen setting is kept.
                if (arrArgs.Length < 3 || !int.TryParse(arrArgs[1], out iW) || !int.TryParse(arrArgs[2], out iH) || iW < 1 || iH < 1)
                {
                    strWhy = "usage: resize W H";
                    break;
                }
                Screen.SetResolution(iW, iH, Screen.fullScreen);
                Frame();
                break;
            case "wait":
                float fSeconds;
                if (arrArgs.Length < 2 || !float.TryParse(arrArgs[1], NumberStyles.Float, CultureInfo.InvariantCulture, out fSeconds))
                {
                    strWhy = "usage: wait SECONDS";
                    break;
                }
                Wait(fSeconds);
                break;
            case "quit":
                // Runs no frame. bQuit is set further down only if EngineHost reports a quit
                // request.
                Application.Quit();
                break;
            default:
                strWhy = "unknown command: " + arrArgs[0];
                break;
        }
        if (strWhy != null)
        {
            sb.AppendLine(strWhy);
        }
        // Exceptions are collected after every command, including failed ones, so an exception
        // raised during its frames shows with the command that caused it.
        foreach (string strException in EngineHost.TakeExceptions())
        {
            sb.AppendLine("exception: " + strException);
        }
        if (EngineHost.QuitRequested)
        {
            bQuit = true;
            sb.AppendLine("The game has quit.");
        }
        return sb.ToString();
    }

    public void Frame()
    {
        EngineHost.Frame(FRAME_TIME);
    }

    public void Wait(float fSeconds)
    {
        // The frame count is seconds divided by 1/60, rounded. 0.5 gives 30 frames and 0.01 gives
        // 1, since 0.6 rounds up. 0.005 gives 0, and a negative time gives no frames. The loop
        // stops early once a quit is requested.
        int iFrames = (int)Math.Round(fSeconds / FRAME_TIME);
        for (int i = 0; i < iFrames && !EngineHost.QuitRequested; i++)
        {
            Frame();
        }
    }

    /// <summary>The object at a path of names from the scene root, joined by '/'.</summary>
    public static GameObject Find(string strPath)
    {
        // The first name is matched against the roots, and the first match wins. The remaining
        // names, rejoined with /, go to Transform.Find under that root. A path of one name returns
        // the root itself.
        string[] arrNames = strPath.Split('/');
        GameObject goRoot = EngineHost.Roots.FirstOrDefault(go => go.name == arrNames[0]);
        if (goRoot == null)
        {
            return null;
        }
        if (arrNames.Length == 1)
        {
            return goRoot;
        }
        Transform t = goRoot.transform.Find(string.Join("/", arrNames.Skip(1)));
        return t == null ? null : t.gameObject;
    }

    /// <summary>
    /// Walks up the parents, prepending each name. Find(PathOf(go)) returns go when the names along
    /// the path are unique.
    /// </summary>
    public static string PathOf(GameObject go)
    {
        string strPath = go.name;
        for (Transform t = go.transform.parent; t != null; t = t.parent)
        {
            strPath = t.name + "/" + strPath;
        }
        return strPath;
    }

    private string Point(string strTarget, out Vector2 v2Point)
    {
        v2Point = Vector2.zero;
        // A target of exactly two comma parts that both parse as invariant-culture floats is a
        // screen point, with a dot for decimals. Anything else is treated as a path.
        string[] arrXY = strTarget.Split(',');
        float x, y;
        if (arrXY.Length == 2 && float.TryParse(arrXY[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(arrXY[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
        {
            v2Point = new Vector2(x, y);
            return null;
        }
        GameObject go = Find(strTarget);
        if (go == null)
        {
            return "no such object: " + strTarget;
        }
        if (!go.activeInHierarchy)
        {
            return strTarget + " is not shown";
        }
        // The point is the centre of the object's screen rectangle, taken from its RectTransform.
        v2Point = ((RectTransform)go.transform).ScreenRect().center;
        return null;
    }

    /// <summary>Says what lies on top at the object's centre when that is not the object.</summary>
    private string Covered(string strPath, Vector2 v2Point)
    {
        GameObject goTop = EventSystem.current.Topmost(v2Point);
        GameObject go = Find(strPath);
        if (go == null)
        {
            // a point x,y: whatever lies there takes the pointer
            return null;
        }
        // The target counts as reached if the topmost object is the target or any of its
        // descendants, so a button's label child still reaches the button.
        for (Transform t = goTop == null ? null : goTop.transform; t != null; t = t.parent)
        {
            if (t.gameObject == go)
            {
                return null;
            }
        }
        return strPath + " cannot be reached: " + (goTop == null ? "nothing there takes the pointer" : "covered by " + PathOf(goTop));
    }

    private string Click(string strPath)
    {
        Vector2 v2Point;
        // ?? runs Covered only when Point succeeded, so v2Point is already set when Covered reads
        // it.
        string strWhy = Point(strPath, out v2Point) ?? Covered(strPath, v2Point);
        if (strWhy != null)
        {
            return strWhy;
        }
        // Pressed in one frame and released in the next, where the click happens, as with a mouse.
        Input.PressMouseButton(0);
        EngineHost.QueuePointer(() => EventSystem.current.PointerDown(v2Point));
        Frame();
        // The release uses the same point as the press, so both land on the same object.
        EngineHost.QueuePointer(() => EventSystem.current.PointerUp(v2Point));
        Frame();
        return null;
    }

    private string Drag(string strPath, string strTo)
    {
        Vector2 v2From, v2To = Vector2.zero;
        // The source must be shown and uncovered. The destination may be a path or x,y; it is
        // resolved to a point only after the source passes, and is never checked for cover.
        string strWhy = Point(strPath, out v2From) ?? Covered(strPath, v2From) ?? Point(strTo, out v2To);
        if (strWhy != null)
        {
            return strWhy;
        }
        Input.PressMouseButton(0);
        EngineHost.QueuePointer(() => EventSystem.current.PointerDown(v2From));
        Frame();
        // the drag takes hold a few pixels from the press, as under a hand, then follows in steps
        Vector2 v2Hold = v2From + (v2To - v2From) * ((EventSystem.current.pixelDragThreshold + 1) / Mathf.Max(1, (v2To - v2From).magnitude));
        EngineHost.QueuePointer(() => EventSystem.current.PointerMove(v2Hold));
        Frame();
        const int STEPS = 5;
        // Five moves at 1/5 to 5/5 of the way, so the last lands exactly on v2To. Counting the
        // press, the hold and the release, a drag runs eight frames.
        for (int i = 1; i <= STEPS; i++)
        {
            Vector2 v2Step = v2From + (v2To - v2From) * ((float)i / STEPS);
            EngineHost.QueuePointer(() => EventSystem.current.PointerMove(v2Step));
            Frame();
        }
        EngineHost.QueuePointer(() => EventSystem.current.PointerUp(v2To));
        Frame();
        return null;
    }

    private string Slide(string strPath, string strValue)
    {
        GameObject go = Find(strPath);
        float fValue;
        // The checks run in order: a Slider on the object, the object shown, the value a number.
        if (go == null || go.GetComponent<Slider>() == null)
        {
            return "no slider at " + strPath;
        }
        if (!go.activeInHierarchy)
        {
            return strPath + " is not shown";
        }
        if (!float.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out fValue))
        {
            return "not a value: " + strValue;
        }
        // The value is set directly on the Slider, not through the pointer, and then one frame
        // runs.
        go.GetComponent<Slider>().value = fValue;
        Frame();
        return null;
    }

    /// <summary>Each object shown that shows something, by its path.</summary>
    public static string Show()
    {
        StringBuilder sb = new StringBuilder();
        // Each active object gets one line, its path followed by its tags, and only if at least
        // one tag applies.
        foreach (GameObject go in EngineHost.AllObjects().Where(g => g.activeInHierarchy))
        {
            StringBuilder sbLine = new StringBuilder();
            TMP_Text tf = go.GetComponent<TMP_Text>();
            if (tf != null && tf.enabled && tf.VisibleText().Trim() != "")
            {
                // Text counts only when its component is enabled and it is not blank after
                // trimming. Newlines become " / " to keep it on one line.
                sbLine.Append(" \"" + tf.VisibleText().Trim().Replace("\n", " / ") + "\"");
            }
            Image im = go.GetComponent<Image>();
            if (im != null && im.enabled && im.sprite != null)
            {
                // Sprites and textures without a name are described by their size instead.
                sbLine.Append(" [" + (string.IsNullOrEmpty(im.sprite.name) ? "picture " + im.sprite.rect.width + "x" + im.sprite.rect.height : im.sprite.name) + "]");
            }
            RawImage raw = go.GetComponent<RawImage>();
            if (raw != null && raw.enabled && raw.texture != null)
            {
                sbLine.Append(" [" + (string.IsNullOrEmpty(raw.texture.name) ? "texture " + raw.texture.width + "x" + raw.texture.height : raw.texture.name) + "]");
            }
            Selectable sel = go.GetComponent<Selectable>();
            // Buttons are tagged only while enabled, with [off] when not interactable. Toggles,
            // sliders and scrollbars are tagged whatever their enabled state.
            if (sel is Button && sel.enabled)
            {
                sbLine.Append(sel.IsInteractable() ? " [button]" : " [off]");
            }
            if (sel is Toggle)
            {
                sbLine.Append(((Toggle)sel).isOn ? " [on]" : " [not on]");
            }
            if (sel is Slider)
            {
                sbLine.Append(" [slider " + ((Slider)sel).value.ToString("0.00", CultureInfo.InvariantCulture) + "]");
            }
            if (sel is Scrollbar)
            {
                // A scrollbar shows its size, not its value, to two decimals.
                sbLine.Append(" [scrollbar " + ((Scrollbar)sel).size.ToString("0.00", CultureInfo.InvariantCulture) + "]");
            }
            if (go == EventSystem.current.currentSelectedGameObject)
            {
                sbLine.Append(" [selected]");
            }
            VideoPlayer vp = go.GetComponent<VideoPlayer>();
            if (vp != null && vp.clip != null && (vp.isPlaying || vp.isPaused))
            {
                sbLine.Append(" [video " + vp.clip.name + (vp.isPaused ? ", paused" : "") + "]");
            }
            // Every playing source with a clip adds its own tag, so one object can list several.
            foreach (AudioSource src in go.GetComponents<AudioSource>().Where(s => s.isPlaying && s.clip != null))
            {
                sbLine.Append(" [playing " + src.clip.name + (src.loop ? ", looping" : "") + "]");
            }
            if (sbLine.Length > 0)
            {
                sb.AppendLine(PathOf(go) + sbLine);
            }
        }
        // The cursor and the stored achievements are listed after all objects.
        if (Cursor.current != null)
        {
            sb.AppendLine("cursor: " + Cursor.current.name);
        }
        foreach (string strAchievement in Steamworks.SteamUserStats.GetStored())
        {
            sb.AppendLine("achievement: " + strAchievement);
        }
        return sb.ToString();
    }
}
