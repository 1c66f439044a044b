/*
 * Shows or hides a bottom dialog panel through csMainGame's fade helper. On show, the given key is
 * translated with getLoc before display, and clicking the panel fades it out.
 */
using UnityEngine;
using TMPro; 

public class csDialogBottom : MonoBehaviour {
    public csMainGame mainGame;
    public TextMeshProUGUI tfDialog;
    public GameObject goDialog;

    public float FADE_TIME_S = 0.3f;

    // Use this for initialization
    void Start () {
		
	} // Start

    public void ShowDialog(bool bShow, string strText) {
        mainGame.SetActiveAndFade(bShow, goDialog, null, FADE_TIME_S, null);
        if (bShow) {
            tfDialog.text = mainGame.getLoc(strText);
        } // else
    } // ShowDialog

    public void OnClick() {
        mainGame.SetActiveAndFade(false, goDialog, null, FADE_TIME_S, null);
    } // onClick
} // class
