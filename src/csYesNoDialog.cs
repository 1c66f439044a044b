using System;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// Asks a yes or no question; each button hides the dialog, then calls its callback.
/// </summary>
public class csYesNoDialog : MenuBase
{
    public csMainGame mainGame;
    public TextMeshProUGUI tfText;
    public GameObject goBtnYes;
    public GameObject goBtnNo;

    private Func<int> m_onAccept;
    private Func<int> m_onCancel;

    public void SetShowDialog(bool bShow, string strKey, Func<int> onAccept, Func<int> onCancel)
    {
        print("csYesNoDialog::SetShowDialog bShow = " + bShow + ", strKey = " + strKey);
        m_onAccept = onAccept;
        m_onCancel = onCancel;
        if (bShow)
        {
            tfText.text = mainGame.getLoc(strKey);
            // Yes takes the selection: Return, KeypadEnter or Space answer what is selected, once,
            // as the event system presses it.
            EventSystem.current.SetSelectedGameObject(goBtnYes);
        }
        mainGame.SetActiveAndFade(bShow, gameObject, null, 0);
    }

    public void OnBtnYes()
    {
        mainGame.SetActiveAndFade(false, gameObject, null, 0);
        // Nothing stays selected on the hidden dialog, so the screen behind takes the keys again.
        EventSystem.current.SetSelectedGameObject(null);
        if (m_onAccept != null)
        {
            m_onAccept();
        }
    }

    public void OnBtnNo()
    {
        mainGame.SetActiveAndFade(false, gameObject, null, 0);
        EventSystem.current.SetSelectedGameObject(null);
        if (m_onCancel != null)
        {
            m_onCancel();
        }
    }

    public override void HandleBackAction()
    {
        OnBtnNo();
    }

    public override void HandleInputNav()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(goBtnYes);
        }
    }
}
