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
        }
        mainGame.SetActiveAndFade(bShow, gameObject, null, 0);
    }

    public void OnBtnYes()
    {
        mainGame.SetActiveAndFade(false, gameObject, null, 0);
        if (m_onAccept != null)
        {
            m_onAccept();
        }
    }

    public void OnBtnNo()
    {
        mainGame.SetActiveAndFade(false, gameObject, null, 0);
        if (m_onCancel != null)
        {
            m_onCancel();
        }
    }

    public override void HandleAdvanceAction()
    {
        OnBtnYes();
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
