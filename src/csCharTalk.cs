/*
 * Shows a speaker name and a line of dialogue in one of two TextMeshPro panels, and reveals the
 * line by raising character vertex alphas in a coroutine. StartTextAnim picks the panel and logs
 * the line, then starts the reveal, the auto-play timer or a delayed skip click. OnFGCharTextClick
 * either completes a running reveal or asks mainGame for the next line. Auto-play's CoAutoPlayNext
 * and skip-to's Invoke both end in OnFGCharTextClick. The click handler and the reveal coroutine
 * share bAnimatingText, the character indices and m_strLastText.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class csCharTalk : MonoBehaviour
{
    public csMainGame mainGame;
    public csLog m_csLog;
    public GameObject goThis;
    public GameObject goCharTalkSM, goCharTalkFull;
    public GameObject goAutoPlayHL, goSkipToHL;
    public Button btnCSkipTo;

    public TextMeshProUGUI tfCharTalkSM, tfCharNameSM;
    public TextMeshProUGUI tfCharTalkFull, tfCharNameFull;
    private TextMeshProUGUI tfCharTalk, tfCharName;

    private float fEpsilon = .001f;
    private float fTextAnimSpeed = .025f;
    const float MAX_TEXT_AUTO_SPEED = .05f;
    private float fAutoPlayWait = 1f;
    const float MAX_AUTO_PLAY_WAIT = 4.20f;

    /// <summary>
    /// Init raises values below .1 back to .1, as the Range attribute only limits the inspector.
    /// </summary>
    [Range(.1f, 1f)]
    public float SKIP_WAIT = .1f;

    /// <summary>
    /// Each tick adds 255 / 5 = 51 alpha, so a character needs five ticks to reach full alpha and
    /// about five characters fade at once.
    /// </summary>
    private int iRolloverCharacterSpread = 5;

    /// <summary>
    /// iCurChar is the head of the reveal; each tick fades from iStartCharRange up to it, and the
    /// start moves up as characters reach full alpha.
    /// </summary>
    private int iCurChar;
    private int iStartCharRange;
    private int m_iCharCount;
    private bool bAnimatingText;

    public void Init()
    {
        if (SKIP_WAIT < .1f) SKIP_WAIT = .1f;

        goAutoPlayHL.SetActive(false);
        goSkipToHL.SetActive(false);
        goCharTalkFull.SetActive(false);
        goCharTalkSM.SetActive(false);
        tfCharTalk = null;
    }

    /// <summary>
    /// During a reveal, this shows the whole line; otherwise it asks mainGame for the next line.
    /// Auto-play and skip-to also advance through here.
    /// </summary>
    public void OnFGCharTextClick()
    {
        print("csCharTalk::OnFGCharTextClick bAnimatingText = " + bAnimatingText + ", iCurChar = " + iCurChar + ", iStartCharRange = " + iStartCharRange + ", m_iCharCount = " + m_iCharCount);

        // Stopping the timer first means a click never leaves another advance queued.
        SetupAutoPlayNext(false);
        if (bAnimatingText)
        {
            bAnimatingText = false;
            
            // Clearing first makes the reassignment a change, so the text is regenerated from the
            // stored line instead of keeping the faded alphas.
            tfCharTalk.text = "";
            tfCharTalk.text = m_strLastText;

            // Within two characters of the end the click also moves on: 40 characters with
            // iCurChar at 38 gives 2, so the next line loads. Otherwise the full line stays, and
            // auto-play, if on, restarts its timer.
            if (Mathf.Abs(m_iCharCount - iCurChar) < 3)
            {
                mainGame.OnFGCharTextNext();
            }
            else
            {
                SetupAutoPlayNext(true);
            }

            return;
        }
        else
        {
            mainGame.OnFGCharTextNext();
        }
    }

    // core text speed
    public void SetSpeedText(float fSpeedText)
    {
        fSpeedText = 1f - fSpeedText;
        fTextAnimSpeed = MAX_TEXT_AUTO_SPEED * fSpeedText;

        if (MAX_TEXT_AUTO_SPEED - fTextAnimSpeed < fEpsilon)
        {
            fTextAnimSpeed = MAX_TEXT_AUTO_SPEED;
        }

        print("csCharTalk::SetSpeedText fTextAnimSpeed = " + fTextAnimSpeed + ", raw fSpeedText = " + fSpeedText);
    }

    /// <summary>
    /// Same inverse mapping for the wait: .5 gives 2.1 seconds, 1 gives no wait and 0 gives the
    /// 4.2-second maximum.
    /// </summary>
    public void SetSpeedAuto(float fSpeedAuto)
    {
        fSpeedAuto = 1f - fSpeedAuto;
        fAutoPlayWait = MAX_AUTO_PLAY_WAIT * fSpeedAuto;

        if (MAX_AUTO_PLAY_WAIT - fAutoPlayWait < fEpsilon)
        {
            fAutoPlayWait = MAX_AUTO_PLAY_WAIT;
        }

        print("csCharTalk::SetSpeedText fAutoPlayWait = " + fAutoPlayWait + ", raw fSpeedAuto = " + fSpeedAuto);
    }

    private bool bAutoPlayEnabled = false;
    private IEnumerator coAutoPlay = null;
    private IEnumerator coAnimText = null;

    /// <summary>
    /// In skip-to mode each non-blank line advances after SKIP_WAIT, without a reveal.
    /// </summary>
    private bool bSkipToEnabled = false;
    private Color ColorTint;

    public bool GetAutoPlayEnabled()
    {
        return bAutoPlayEnabled;
    }

    public bool ToggleAutoPlayEnabled()
    {
        SetAutoPlayEnabled(!bAutoPlayEnabled);
        return bAutoPlayEnabled;
    }

    public void SetAutoPlayEnabled(bool bEnabled)
    {
        print("csCharTalk::SetAutoPlayEnabled bEnabled = " + bEnabled);

        bAutoPlayEnabled = bEnabled;

        // Starts the timer straight away only when the current line is already fully shown;
        // otherwise the reveal starts it when it finishes. Turning it off stops a pending timer.
        if (!bAnimatingText && bAutoPlayEnabled)
        {
            SetupAutoPlayNext(true);
        }
        else if (!bAutoPlayEnabled)
        {
            SetupAutoPlayNext(false);
        }

        goAutoPlayHL.SetActive(bAutoPlayEnabled);
        // Only the skip-to highlight is hidden here; bSkipToEnabled keeps its value.
        goSkipToHL.SetActive(false);
    }

    public bool GetSkipToEnabled()
    {
        return bSkipToEnabled;
    }

    public bool ToggleSkipToEnabled()
    {
        SetSkipToEnabled(!bSkipToEnabled);
        return bSkipToEnabled;
    }

    public void SetSkipToEnabled(bool bEnabled)
    {
        print("csCharTalk::SetSkipToEnabled bEnabled = " + bEnabled);

        bSkipToEnabled = bEnabled;

        // A running reveal is completed so the full line shows before skipping.
        if (bAnimatingText)
        {
            SetupAutoPlayNext(false);
            bAnimatingText = false;

            tfCharTalk.text = "";
            tfCharTalk.text = m_strLastText;
        }
        // The button stays non-interactable while skip-to is on and comes back 0.1 s after it is
        // turned off.
        if (bEnabled) {
            btnCSkipTo.interactable = false;
        } else {
            Invoke("MakeSkipToInteractable", 0.1f);
        }

        // As in SetAutoPlayEnabled, the other mode's highlight is hidden but its flag is not
        // changed.
        goAutoPlayHL.SetActive(false);
        goSkipToHL.SetActive(bSkipToEnabled);

        // Advances at once; each next line then schedules its own advance in StartTextAnim.
        if (bSkipToEnabled)
        {
            OnFGCharTextClick();
        }
    }

    private void MakeSkipToInteractable() {
        btnCSkipTo.interactable = true;
    }

    public void OnClickStopEverthing()
    {
        print("csCharTalk::OnClickStopEverthing");

        // The pending skip click is cancelled before the modes are cleared, so none fires
        // afterwards.
        CancelInvoke("OnFGCharTextClick");
        SetSkipToEnabled(false);
        SetAutoPlayEnabled(false);
    }

    private string m_strLastText = "";

    public void StartTextAnim(string strChar, string strText, bool bUseBigText = false)
    {        
        // The panel changes only when the other panel is showing or none is chosen yet. For
        // example, the first call with bUseBigText false finds tfCharTalk null and picks the small
        // panel.
        if ((goCharTalkSM.activeSelf || tfCharTalk == null) && bUseBigText)
        {
            goCharTalkFull.SetActive(true);
            goCharTalkSM.SetActive(false);
            tfCharTalk = tfCharTalkFull;
            tfCharName = tfCharNameFull;
        }
        else if (goCharTalkFull.activeSelf || tfCharTalk == null)
        {
            if (!bUseBigText)
            {
                goCharTalkFull.SetActive(false);
                goCharTalkSM.SetActive(true);
                tfCharTalk = tfCharTalkSM;
                tfCharName = tfCharNameSM;
            }
        }

        print("csCharTalk::StartTextAnim active yet = " + goThis.activeSelf + ", " + goThis.activeInHierarchy + ", bUseBigText = " + bUseBigText + ", bSkipToEnabled = " + bSkipToEnabled + ", tfCharName valid = " + (tfCharName != null));

        tfCharName.text = strChar;
        tfCharTalk.text = strText;
        m_strLastText = strText;
        SetupAutoPlayNext(false);
        // Stops the previous line's reveal, so only one reveal moves the shared indices.
        if (coAnimText != null) StopCoroutine(coAnimText);
        bAnimatingText = false;

        // Blank or whitespace-only lines are not logged, animated or timed, so they wait for a
        // click.
        if (strText != null && !string.IsNullOrEmpty(strText.Trim()))
        {
            m_csLog.OnLogEvent(strChar + "\n" + strText);

            if (bSkipToEnabled)
            {
                print("csCharTalk::StartTextAnim FAST FORWARD IN " + SKIP_WAIT);

                // That click finds no reveal running and loads the next line, which schedules the
                // next click.
                Invoke("OnFGCharTextClick", SKIP_WAIT);
            }
            else
            {
                if (fTextAnimSpeed > fEpsilon)
                {
                    bAnimatingText = true;

                    coAnimText = AnimateVertexColors();
                    StartCoroutine(coAnimText);
                }
                else
                {
                    SetupAutoPlayNext(true);
                }
            }
        }
    }

    /// <summary>
    /// Hides every character, then each tick fades the band from iStartCharRange to iCurChar and
    /// moves iCurChar on by one, so characters fade in behind a moving head.
    /// </summary>
    public IEnumerator AnimateVertexColors()
    {
        // Need to force the text object to be generated so we have valid data to work with right from the start.
        tfCharTalk.ForceMeshUpdate();

        TMP_TextInfo textInfo = tfCharTalk.textInfo;

        iCurChar = 0;
        iStartCharRange = iCurChar;
        SetCharAlpha(tfCharTalk, 0);

        while (bAnimatingText)
        {
            m_iCharCount = textInfo.characterCount;
            byte fadeSteps = (byte)Mathf.Max(1, 255 / iRolloverCharacterSpread);

            for (int i = iStartCharRange; i <= iCurChar; i++)
            {       
                // Skip characters that are not visible (like white spaces)
                if (!textInfo.characterInfo[i].isVisible)
                    continue;

                // Get the index of the material / sub text object used by this character.
                int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

                // Get the vertex colors of the mesh used by this text element (character or sprite).
                Color32[] vertexColors = textInfo.meshInfo[meshIndex].colors32;

                // Get the index of the first vertex of this character.
                int vertexIndex = textInfo.characterInfo[i].vertexIndex;

                
                // Alpha goes 0, 51, 102, 153, 204, 255 over five ticks; the clamp keeps the sum
                // from wrapping past 255 in the byte cast.
                byte vertFade = (byte)Mathf.Clamp(vertexColors[vertexIndex].a + fadeSteps, 0, 255);

                // Set new alpha values.
                vertexColors[vertexIndex].a = vertFade;
                vertexColors[vertexIndex + 1].a = vertFade;
                vertexColors[vertexIndex + 2].a = vertFade;
                vertexColors[vertexIndex + 3].a = vertFade;

                // Each visit to a character at full alpha moves the band's start up by one.
                if (vertFade == 255)
                {
                    iStartCharRange++;

                    // Within two characters of the end the line counts as done, the same margin
                    // OnFGCharTextClick uses. The 0.1 s pauses let the last fade show before the
                    // text is rebuilt at full alpha and the timer starts.
                    if (iStartCharRange >= m_iCharCount - 2)
                    {
                        tfCharTalk.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

                        yield return new WaitForSeconds(.1f);

                        tfCharTalk.ForceMeshUpdate();

                        yield return new WaitForSeconds(.1f);

                        m_iCharCount = 0;
                        iCurChar = 0;
                        iStartCharRange = 0;

                        bAnimatingText = false;

                        tfCharTalk.text = "";
                        tfCharTalk.text = m_strLastText;

                        print("csCharTalk::AnimateVertexColors DONE");

                        SetupAutoPlayNext(true);
                    }
                }
            }

            tfCharTalk.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);

            // iCurChar stops at the last character, so the band keeps fading until the end
            // condition is met.
            if (iCurChar + 1 < m_iCharCount)
            {
                iCurChar++;
            }

            yield return new WaitForSeconds(fTextAnimSpeed);
        }
    }

    private void SetCharAlpha(TextMeshProUGUI tf, byte iAlpha)
    {
        TMP_TextInfo textInfo = tf.textInfo;

        for (int i = 0; i < textInfo.characterCount; i++)
        {
            // Get the index of the material / sub text object used by this character.
            int meshIndex = textInfo.characterInfo[i].materialReferenceIndex;

            // Get the vertex colors of the mesh used by this text element (character or sprite).
            Color32[] vertexColors = textInfo.meshInfo[meshIndex].colors32;

            // Get the index of the first vertex of this character.
            int vertexIndex = textInfo.characterInfo[i].vertexIndex;

            // Set new alpha values.
            vertexColors[vertexIndex].a = iAlpha;
            vertexColors[vertexIndex + 1].a = iAlpha;
            vertexColors[vertexIndex + 2].a = iAlpha;
            vertexColors[vertexIndex + 3].a = iAlpha;
        }
    }

    /// <summary>
    /// true restarts the timer only when auto-play is on, stopping any earlier one so at most one
    /// is pending; false stops it whatever the mode.
    /// </summary>
    public void SetupAutoPlayNext(bool bSetup)
    {
        print("csCharTalk::SetupAutoPlayNext bSetup = " + bSetup + ", bAutoPlayEnabled = " + bAutoPlayEnabled + ", coAutoPlay valid = " + (coAutoPlay != null));

        if (bSetup)
        {
            if (bAutoPlayEnabled)
            {
                if (coAutoPlay != null) StopCoroutine(coAutoPlay);
                coAutoPlay = CoAutoPlayNext();
                StartCoroutine(coAutoPlay);
            }
        }
        else
        {
            if (coAutoPlay != null) StopCoroutine(coAutoPlay);
        }
    }

    /// <summary>
    /// Waits, then advances by the same path as a click.
    /// </summary>
    public IEnumerator CoAutoPlayNext()
    {
        print("csCharTalk::CoAutoPlayNext waiting for seconds = " + fAutoPlayWait);

        yield return new WaitForSeconds(fAutoPlayWait);

        print("csCharTalk::CoAutoPlayNext DONE");

        OnFGCharTextClick();
    }
}
