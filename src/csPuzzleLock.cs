/*
 * A configurable lock puzzle that supports several input styles on one component: button presses
 * checked in order against m_arrPassword, an optional knob angle, color buttons cycling through
 * m_arrColors, toggles pressed in order, image tiles cycling through m_arrImages, and up/down
 * digit wheels. Each style checks on every input when bAutoCheckPassword is set, or else waits for
 * an explicit check such as CheckPasswordBtn. m_arrButtonPressed is the shared record of presses,
 * and Reset clears it. On success OnSolved closes the puzzle, then opens the next puzzle or loads
 * the step named by strNextStep.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.EventSystems;

public class csPuzzleLock : csPuzzleBase
{
    public csMainGame mainGame;

    public TextMeshProUGUI tfDescription;

    public Sprite imClear;

    /// <summary>
    /// Either "puzzle:" followed by a puzzle name, which opens that puzzle next, or a step name
    /// passed to the main game; see OnSolved.
    /// </summary>
    public string strNextStep;

    public string strWrongAnswerMessage;

    /// <summary>
    /// Its meaning depends on the input style: button ids in press order, indexes into m_arrColors
    /// or m_arrImages per button, or digits 0 to 9 per wheel.
    /// </summary>
    [Space(20)]
    public int[] m_arrPassword = new int[0];
    /// <summary>
    /// Zero or less means no press limit; see CheckPassword.
    /// </summary>
    public int iMaxPressed;
    public string strMaxPressed;

    /// <summary>
    /// When set, every input runs its style's check at once; otherwise a check runs only when
    /// called, e.g. from CheckPasswordBtn.
    /// </summary>
    public bool bAutoCheckPassword;

    /// <summary>
    /// Used only by OnToggle with auto-check: toggles must be switched on in password order, and
    /// any mistake clears them all.
    /// </summary>
    [Space(20)]
    public bool bInOrderPressOnly;

    [Space(20)]
    public List<string> arrHints;


    [Space(20)]
    public Color[] m_arrColors;
    public Sprite[] m_arrImages;

    /// <summary>
    /// Knob target angle in degrees; -1 or less, or no knob, skips the angle test. iDegreeMargin is
    /// the allowed difference either way.
    /// </summary>
    [Space(20)]
    public int iDegreePassword;
    public int iDegreeMargin;
    public GameObject goKnob;

    [Space(20)]
    public Image[] m_arrButtonBGs;
    private Sprite[] m_arrButtonBGsOriginal;

    [Space(20)]
    public GameObject[] m_arrButtonsGO;


    /// <summary>
    /// Ids recorded since the last Reset, in order; both button presses and toggles append here.
    /// </summary>
    private List<int> m_arrButtonPressed = new List<int>();

    /// <summary>
    /// Set by the first Init so localization runs once; cleared on main menu entry or load.
    /// </summary>
    private bool m_bInited;

    private string m_strPreLocDescr;

    private List<float> m_arrSaveData;



    public override bool GetHasHints()
    {
        return ((arrHints != null) && (arrHints.Count > 0));
    }

    public override List<string> GetHints()
    {
        return arrHints;
    }

    void Start()
    {
        // Entering the main menu and loading both forget presses and force the next Init to
        // localize again.
        mainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);
        mainGame.eventLoad.AddListener(onEventMainMenuEnter);
    }

    private void onEventMainMenuEnter()
    {
        Reset();
        m_bInited = false;
    }

    public override void SetLocale(string strLocale)
    {
        print("csPuzzleLock::SetLocale " + strLocale);
        // Before Init there is no stored key, so the text is left alone.
        if (m_bInited)
        {
            tfDescription.text = mainGame.getLoc(m_strPreLocDescr);
        }
    }

    public override void Init()
    {
        print("csPuzzleLock::Init m_bInited = " + m_bInited);
        if (!m_bInited)
        {
            m_bInited = true;

            // The original text is kept as the localization key so later locale changes translate
            // from it, not from translated text; an Init after the main menu or a load keeps it.
            m_strPreLocDescr = m_strPreLocDescr ?? tfDescription.text;
            tfDescription.text = mainGame.getLoc(m_strPreLocDescr);

        }

    }

    public override List<float> GetSaveState() {
        return null;
    }

    public override void SetSaveState(List<float> saveData)
    {
        m_arrSaveData = saveData;
    }

    /// <summary>
    /// Presses are cleared on every close, solved or not, so reopening starts with empty input.
    /// </summary>
    public override void OnClose(bool bSolved)
    {
        Reset();
        mainGame.ShowPuzzle(false, null, bSolved);
    }


    /// <summary>
    /// Appends the pressed id. With auto-check every press is tested, so for a 3-digit password the
    /// first two correct presses just wait.
    /// </summary>
    public void OnBTN(int iD)
    {
        m_arrButtonPressed.Add(iD);
        if (bAutoCheckPassword)
        {
            CheckPassword();
        }
    }

    /// <summary>
    /// Manual check: presses are cleared afterwards whatever the result, so each submission starts
    /// fresh.
    /// </summary>
    public void CheckPasswordBtn()
    {
        CheckPassword();
        // just in case they are failures  
        Reset();
    }

    public void CheckPassword()
    {
        // Count must match exactly; a shorter correct prefix does not pass, and with auto-check
        // it waits for the next press.
        bool bMatch = (m_arrPassword.Length == m_arrButtonPressed.Count);
        bool bWaitForMore = bAutoCheckPassword && m_arrButtonPressed.Count < m_arrPassword.Length;
        // Only the overlapping part is compared; e.g. password 4,2,7 with presses 4,2 finds no
        // mismatch, so bMatch stays false on length while bWaitForMore stays true under
        // auto-check.
        for (int iP = 0; iP < m_arrPassword.Length && iP < m_arrButtonPressed.Count; iP++)
        {
            if (m_arrPassword[iP] != m_arrButtonPressed[iP])
            {
                print("csPuzzleLock::CheckPassword fail on iP = " + iP + " pass = " + m_arrPassword[iP] +
                    ", state = " + m_arrButtonPressed[iP]);
                bMatch = false;
                bWaitForMore = false;
                break;
            }
        }

        // The angle test can only turn a match into a failure; it never makes a wrong sequence
        // pass.
        if (iDegreePassword > -1 && goKnob != null)
        {
            // Euler z is between 0 and 360, rounded to whole degrees; the difference is taken
            // either way round, so a password of 350 with margin 15 accepts a knob at 5 too.
            int iCurrent = (int)(goKnob.transform.rotation.eulerAngles.z + 0.5f);
            int iDiff = Mathf.Abs(iCurrent - iDegreePassword);
            bMatch = (bMatch && 
                (iDiff <= iDegreeMargin || 360 - iDiff <= iDegreeMargin));
            print("csPuzzleLock::CheckPassword checking angle m_iDegreePassword = " + iDegreePassword + ", current = " + iCurrent + ", bMatch = " + bMatch);
        }

        if (bMatch)
        {
            print("csPuzzleLock::CheckPassword SUCCESS strNextStep = " + strNextStep);
            OnSolved();

        }
        else
        {
            // After iMaxPressed wrong presses the limit message is shown and input restarts; with
            // auto-check each press is checked, so a correct but shorter prefix still counts
            // toward the limit. Without a limit a wrong entry restarts input at once.
            if (m_arrButtonPressed.Count >= iMaxPressed && iMaxPressed > 0)
            {
                // The limit message takes the place of the wrong-answer message; both use the
                // bottom dialog.
                mainGame.ShowDialogBottom(strMaxPressed);
                Reset();
            }
            else if (!bWaitForMore && !string.IsNullOrEmpty(strWrongAnswerMessage))
            {
                mainGame.ShowDialogBottom(strWrongAnswerMessage);
            }
            // With a limit above zero, a wrong entry under the limit is kept, so later presses add
            // to the same list until the limit clears it.
            if (!bWaitForMore && iMaxPressed <= 0)
            {
                Reset();
            }
        }


    }

    public void OnClickKnob(int iRotationStep)
    {
        if (goKnob != null)
        {
            // Rotates by minus iRotationStep about z; CheckPassword reads the resulting euler z.
            goKnob.transform.Rotate(0, 0, -iRotationStep);
        }

    }

    public void Reset()
    {
        // Clears only the recorded presses; colors, toggles, images, knob and digit text keep
        // their state.
        m_arrButtonPressed.Clear();
    }

    public void OnColorPress(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        OnColorPressPassive(go);  

        if (bAutoCheckPassword)
        {
            CheckColorPassword();
        }

    }

    public void OnColorPressPassive(GameObject go)
    {
        if (go == null)
        {
            return;
        }

        Button b = go.GetComponent<Button>();
        ColorBlock cb = b.colors;

        bool bCyclingFound = false;
        // Finds the current color in the cycle and advances with wraparound; e.g. with 3 colors,
        // index 2 goes back to 0.
        for (int i = 0; i < m_arrColors.Length; i++)
        {
            if (m_arrColors[i] == b.colors.normalColor)
            {

                cb.normalColor = m_arrColors[(i == m_arrColors.Length - 1) ?  0 : i+1];
                bCyclingFound = true;
            }
        }

        // A color outside the cycle, such as the button's starting color, becomes the first cycle
        // color.
        if (!bCyclingFound)
        {
            cb.normalColor = m_arrColors[0];
        }

        // Setting pressed and highlighted equal to normal makes the visible color the cycle color
        // in every button state.
        cb.pressedColor = cb.highlightedColor = cb.normalColor;
        b.colors = cb;

        // so we don't get color artifacts because of olight/pressed
        EventSystem.current.SetSelectedGameObject(null);
    }

    public void CheckColorPassword()
    {
        // Every button in m_arrButtonsGO must show the m_arrColors entry at the index
        // m_arrPassword gives for it. The first mismatch shows the wrong-answer message and stops.
        for (int i = 0; i < m_arrButtonsGO.Length; i++)
        {
            Button b = m_arrButtonsGO[i].GetComponent<Button>();
            ColorBlock cb = b.colors;

            print("csPuzzleLock::CheckColorPassword CHECK m_arrPassword[" + i + "] = " + m_arrPassword[i] +  ", answer color = " + m_arrColors[m_arrPassword[i]] + ", normalColor = " + cb.normalColor);

            if (cb.normalColor != m_arrColors[m_arrPassword[i]])
            {
                print("csPuzzleLock::CheckColorPassword CHECK FAIL");
                if (!string.IsNullOrEmpty(strWrongAnswerMessage))
                {
                    mainGame.ShowDialogBottom(strWrongAnswerMessage);
                }
                return;
            }
        }

        print("csPuzzleLock::CheckColorPassword SUCCESS strNextStep = " + strNextStep);
        OnSolved();
    }

    /// <summary>
    /// Only switching a toggle on is recorded; the order check runs only with both auto-check and
    /// bInOrderPressOnly set.
    /// </summary>
    public void OnToggle(int iD)
    {
        bool bOn = m_arrButtonsGO[iD].GetComponent<Toggle>().isOn;
        if (bOn)
        {
            m_arrButtonPressed.Add(iD);
            if (bAutoCheckPassword)
            {
                print("csPuzzleLock::OnToggle iD = " + iD +
                    ", all pressed = [" +  string.Join(",", m_arrButtonPressed) + "], pass = [" + string.Join(",", m_arrPassword) + "]");

                if (bInOrderPressOnly)
                {
                    bool bRightOrder = true;
                    // Compares the common prefix, so a correct partial order waits for more
                    // toggles; e.g. password 2,0,1 with toggles 2,0 neither solves nor fails.
                    for (int iP = 0; iP < m_arrPassword.Length && iP < m_arrButtonPressed.Count; iP++)
                    {
                        if (m_arrPassword[iP] != m_arrButtonPressed[iP])
                        {
                            print("csPuzzleLock::OnToggle fail on iP = " + iP + " pass = " + m_arrPassword[iP] +
                                ", state = " + m_arrButtonPressed[iP]);
                            bRightOrder = false;
                            break;
                        }
                    }

                    if (m_arrPassword.Length == m_arrButtonPressed.Count && bRightOrder)
                    {
                        print("csPuzzleLock::OnToggle SUCCESS strNextStep = " + strNextStep);
                        OnSolved();
                    }
                    else if (!bRightOrder)
                    {
                        // A wrong toggle clears the recorded presses and switches every toggle off
                        // before the message.
                        Reset();

                        for (int i = 0; i < m_arrButtonsGO.Length; i++)
                        {
                            m_arrButtonsGO[i].GetComponent<Toggle>().isOn = false;
                        }

                        if (!string.IsNullOrEmpty(strWrongAnswerMessage))
                        {
                            mainGame.ShowDialogBottom(strWrongAnswerMessage);
                        }
                    }
                }
            }
        }
        else
        {
            // In order mode, switching any toggle off restarts the whole sequence.
            if (bInOrderPressOnly)
            {
                Reset();
                for (int i = 0; i < m_arrButtonsGO.Length; i++)
                {
                    m_arrButtonsGO[i].GetComponent<Toggle>().isOn = false;
                }
            }
        }
    }


    /// <summary>
    /// Advances the tapped tile to the next image with wraparound. With auto-check it then compares
    /// every tile against its password image.
    /// </summary>
    public void OnImagePress(int idx)
    {
        int iSourceIdx = 0;

        // find where this image currently is
        for (int i = 0; i < m_arrImages.Length; i++)
        {
            // A sprite not in m_arrImages counts as index 0, so the first press shows the second
            // image.
            if (m_arrButtonBGs[idx].sprite == m_arrImages[i])
            {
                iSourceIdx = i;
                break;
            }
        }

        // set to next image 
        int iTg = iSourceIdx + 1;
        if (iTg >= m_arrImages.Length)
        {
            iTg = 0;
        }
        m_arrButtonBGs[idx].sprite = m_arrImages[iTg];


        if (bAutoCheckPassword)
        {

            bool bMatch = true;
            // Compares only as many tiles as both arrays have; e.g. 4 passwords and 3 tiles check
            // 3.
            for (int iP = 0; iP < m_arrPassword.Length && iP < m_arrButtonBGs.Length; iP++)
            {
                if (m_arrButtonBGs[iP].sprite != m_arrImages[m_arrPassword[iP]])
                {
                    print("csPuzzleLock::OnImagePress fail on iP = " + iP + " pass = " + m_arrImages[m_arrPassword[iP]] +
                        ", sprite = " + m_arrButtonBGs[iP].sprite);
                    bMatch = false;
                    break;
                }
            }

            if (bMatch)
            {
                print("csPuzzleLock::OnImagePress SUCCESS strNextStep = " + strNextStep);
                OnSolved();
            }
            else if (!string.IsNullOrEmpty(strWrongAnswerMessage))
            {
                mainGame.ShowDialogBottom(strWrongAnswerMessage);
            }
        }
    }

    /// <summary>
    /// Digit wheel: the child text is parsed as a number, so it must hold a digit; 9 wraps to 0.
    /// </summary>
    public void OnButtonUp(int idx)
    {

        TextMeshProUGUI tftmp = m_arrButtonsGO[idx].GetComponentInChildren<TextMeshProUGUI>();
        int iCurNmb = int.Parse(tftmp.text) + 1;
        if (iCurNmb > 9)
        {
            iCurNmb = 0;
        }
        tftmp.text = iCurNmb.ToString();


        // so it doesn't take spacebar press as new press
        EventSystem.current.SetSelectedGameObject(null);

        if (bAutoCheckPassword)
        {
            CheckPasswordUpDown();
        }

    }

    public void OnButtonDown(int idx)
    {
        TextMeshProUGUI tftmp = m_arrButtonsGO[idx].GetComponentInChildren<TextMeshProUGUI>();
        int iCurNmb = int.Parse(tftmp.text) - 1;
        if (iCurNmb < 0)
        {
            iCurNmb = 9;
        }
        tftmp.text = iCurNmb.ToString();

        // so it doesn't take spacebar press as new press
        EventSystem.current.SetSelectedGameObject(null);

        if (bAutoCheckPassword)
        {
            CheckPasswordUpDown();
        }
    }

    /// <summary>
    /// Every wheel must show its password digit; entries beyond the shorter of the two arrays are
    /// not checked.
    /// </summary>
    private void CheckPasswordUpDown()
    {
        bool bCorrect = true;
        for (int iP = 0; iP < m_arrPassword.Length && iP < m_arrButtonsGO.Length; iP++)
        {
            TextMeshProUGUI tftmp = m_arrButtonsGO[iP].GetComponentInChildren<TextMeshProUGUI>();
            int iCurNmb = int.Parse(tftmp.text);
            if (iCurNmb != m_arrPassword[iP])
            {
                print("csPuzzleLock::CheckPasswordUpDown fail on iP = " + iP + " pass = " + m_arrPassword[iP] +
                    ", iCur = " + iCurNmb);
                bCorrect = false;
                break;
            }
        }

        if (bCorrect)
        {
            OnSolved();
        }
        else
        {
            if (!string.IsNullOrEmpty(strWrongAnswerMessage))
            {
                mainGame.ShowDialogBottom(strWrongAnswerMessage);
            }
        }
    }
    

    /// <summary>
    /// Closes first, hiding this puzzle as solved and clearing presses. It then opens the named
    /// puzzle or loads the step; e.g. "puzzle:Safe" opens the puzzle Safe.
    /// </summary>
    public override void OnSolved(bool bSkipped=false)
    {
        OnClose(true);

        print("csPuzzleLock::OnSolved strNextStep = " + strNextStep);
        if (strNextStep.StartsWith("puzzle:"))
        {
            // Everything after the first colon is the puzzle name.
            string strP = strNextStep.Substring(strNextStep.IndexOf(":") + 1);
            mainGame.ShowPuzzle(true, strP);
        }
        else
        {
            mainGame.OnDirectStepLoad(strNextStep);
        }
    }


}
