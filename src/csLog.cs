/*
 * Collects log entries into one string shown in a scrollable text field, skipping entries already
 * present. The log is cleared whenever mainGame raises eventLocSet, and both the advance and back
 * actions leave through mainGame.OnGoBack.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class csLog : MenuBase {
    // VARS ----------------------------
    public csMainGame mainGame;
    public TextMeshProUGUI tfLog;
    public GameObject goTextContainer;
    public ScrollRect scrollRect;
    private string m_strFullLog = "\n";
    // SLOTS ----------------------------
    private void Start() { 
        mainGame.eventLocSet.AddListener(Init);
    }//Start()
    private void OnEnable() {
        // Normalized (0,0) is the bottom-left of the ScrollRect, so each opening shows the newest
        // entries at the bottom.
        scrollRect.normalizedPosition = new Vector2(0, 0);
    }//OnEnable()

    // OVERRIDE ----------------------------
    public override void HandleAdvanceAction() {
        OnBtnBack();
    }//HandleAdvanceAction()
    public override void HandleBackAction() {
        OnBtnBack();
    }//HandleBackAction

    // INTERFACED ----------------------------
    public void Init() { 
        m_strFullLog = "\n";
        tfLog.text = m_strFullLog;
    }//Init()

    public void OnLogEvent(string strLog) { 
        // no double-logs! (a whole entry, not a part of one)
        if ((m_strFullLog + "\n\n").Contains("\n\n" + strLog + "\n\n")){
            return;
        }

        m_strFullLog = m_strFullLog + "\n" + "\n" + strLog;
        tfLog.text = m_strFullLog;
    }//OnLogEvent()
    public void OnBtnBack() { 
		mainGame.OnGoBack();
    }
    //---------
}//csLog
