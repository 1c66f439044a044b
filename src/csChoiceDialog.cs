/*
 * Shows up to four answer buttons for a named choice defined in the inspector, with each label
 * passed through mainGame.getLoc. On a press it hides itself and asks mainGame to load the step
 * tied to that answer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class csChoiceDialog : MonoBehaviour
{
    public csMainGame mainGame;
    public GameObject goSelf;
    public GameObject goBtn1;
    public TextMeshProUGUI tmpText1;
    public GameObject goBtn2;
    public TextMeshProUGUI tmpText2;
    public GameObject goBtn3;
    public TextMeshProUGUI tmpText3;
    public GameObject goBtn4;
    public TextMeshProUGUI tmpText4;

    [System.Serializable]
    public class cChoiceRow
    {
        public string strText;
        public string strStepName;
    }

    [System.Serializable]
    public class cChoice
    {
        public string strChoiceName;
        public cChoiceRow[] arrChoiceRows;
    }

    public cChoice[] m_arrChoiceDialogs;

    private cChoice m_curChoiceDialog;

	void Start ()
    {
		
	}

    
    /// <summary>
    /// With bShow, finds the first entry whose name equals strChoice; with no match the dialog is
    /// hidden instead of opened.
    /// </summary>
    public void SetShowDialog(bool bShow, string strChoice)
    {
        print("csChoiceDialog::SetShowDialog bShow = " + bShow + ", strChoice = " + strChoice);

        if (bShow)
        {
            // All buttons are hidden first so ones left from a longer earlier choice do not stay
            // visible. Then one button is shown per row, e.g. two rows show buttons 1 and 2.
            goBtn1.SetActive(false);
            goBtn2.SetActive(false);
            goBtn3.SetActive(false);
            goBtn4.SetActive(false);

            m_curChoiceDialog = null;

            for (int i = 0; i < m_arrChoiceDialogs.Length; i++)
            {
                if(m_arrChoiceDialogs[i].strChoiceName == strChoice)
                {
                    m_curChoiceDialog = m_arrChoiceDialogs[i];
                    break;
                }
            }

            print("csChoiceDialog::SetShowDialog m_curChoiceDialog valid = " + (m_curChoiceDialog != null));

            if(m_curChoiceDialog == null)
            {
                goSelf.SetActive(false);
                return;
            }

            goSelf.SetActive(true);

            if(m_curChoiceDialog.arrChoiceRows.Length > 0)
            {
                goBtn1.SetActive(true);
                tmpText1.text = mainGame.getLoc(m_curChoiceDialog.arrChoiceRows[0].strText);
            }
            if (m_curChoiceDialog.arrChoiceRows.Length > 1)
            {
                goBtn2.SetActive(true);
                tmpText2.text = mainGame.getLoc(m_curChoiceDialog.arrChoiceRows[1].strText);
            }
            if (m_curChoiceDialog.arrChoiceRows.Length > 2)
            {
                goBtn3.SetActive(true);
                tmpText3.text = mainGame.getLoc(m_curChoiceDialog.arrChoiceRows[2].strText);
            }
            if (m_curChoiceDialog.arrChoiceRows.Length > 3)
            {
                goBtn4.SetActive(true);
                tmpText4.text = mainGame.getLoc(m_curChoiceDialog.arrChoiceRows[3].strText);
            }
        }
        else
        {
            goSelf.SetActive(false);
        }
    }

    /// <summary>
    /// idx selects the row, 0 for the first button. The dialog closes even when no choice is
    /// loaded.
    /// </summary>
    public void OnBtn_Accept(int idx)
    {
        goSelf.SetActive(false);

        if(m_curChoiceDialog != null)
        {
            string strStep = m_curChoiceDialog.arrChoiceRows[idx].strStepName;
            print("csChoiceDialog::OnBtn_Accept idx = " + idx + ", strStep = " + strStep);

            if (strStep.Trim() != "")
            {
                mainGame.OnDirectStepLoad(strStep);
            }
        }
    }
}
