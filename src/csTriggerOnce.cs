/*
 * Hides a target for good once a named world-presence flag exists. OnTriggerOnce records the flag
 * and hides the target, each enable hides or shows the target by the flag, and a main-menu enter
 * or load shows it again.
 */
using UnityEngine;

// Script that allows you to trigger a 
// gameObject only once, store that fact
// using csMainGame::AddWorldPresence
// functionality, then destroy a target 
// gameObject (or not)

public class csTriggerOnce : MonoBehaviour
{
    public csMainGame csMainGame;
    public GameObject goTarget;
    public string strUniqueName;

    public bool bDisableOnTrigger = true;

    //----------------------------------------------------------------
    void Start()
    {
        if (csMainGame == null)
            csMainGame = FindObjectOfType<csMainGame>();

        // A new game or a load shows the target again without checking the flag.
        this.csMainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);
        this.csMainGame.eventLoad.AddListener(onEventMainMenuEnter);
    }

    //-----------------------------------------------------------------
    void onEventMainMenuEnter()
    {
        goTarget.SetActive(true);
    }

    //--------------------------------------------------------------
    void OnEnable()
    {
        if (csMainGame == null)
            csMainGame = FindObjectOfType<csMainGame>();

        if (bDisableOnTrigger)
        {
            // The target is visible only while the flag has not been recorded.
            goTarget.SetActive(!csMainGame.GetHasWorldPresence(strUniqueName));
        }
    }

    //--------------------------------------------------------------
    public void OnTriggerOnce()
    {
        // The flag is recorded even when the target is not hidden.
        this.csMainGame.AddWorldPresence(strUniqueName, true);
        if (bDisableOnTrigger)
        {
            goTarget.SetActive(false);
        }
    }
}
