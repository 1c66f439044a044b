/*
 * Keeps a skip button locked while a scrollbar fills once per second; when it is full, the button
 * unlocks and can mark the current puzzle as skipped and solved. Each enable restarts the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class csTimedButton : MonoBehaviour {
    public  int         iTimeSeconds = 300;    // five minutes
    public  csMainGame  mainGame;
    public  Button      mButton;
    public Scrollbar mScrollbar;

    private int     iTimeCounter; 
    /// <summary>
    /// The bar starts partly filled so it is visible at zero time.
    /// </summary>
    private const float MIN_SIZE = 0.1f;

    //--------------------------------------------------------
    void OnEnable()
    {
        mButton.interactable = false;
        mScrollbar.size = MIN_SIZE;
        iTimeCounter = 0;
        Invoke("OnTime", 1.0f);
    }

    //--------------------------------------------------------
    void OnDisable()
    {
        // Disabling cancels any pending tick, so a later enable starts from zero.
        CancelInvoke();
    }

    //--------------------------------------------------------
    public void OnTime()
    {
        iTimeCounter++;
        // With 300 seconds, the bar reaches 0.99 after about 267 ticks, so the button unlocks
        // before the full time.
        mScrollbar.size = MIN_SIZE + ((float)iTimeCounter / iTimeSeconds);
        if (mScrollbar.size < 0.99f)
        {
            Invoke("OnTime", 1.0f);
        }
        else
        {
            mScrollbar.size = 1.0f;
            mButton.interactable = true;
            CancelInvoke();
        }
    }

    //--------------------------------------------------------
    public void OnSkip()
    {
        print("CsTimeDbutton::OnSkip");
        // The skipped flag is recorded before the puzzle is solved.
        mainGame.SetHasSkippedPuzzle();
        mainGame.GetCurrentPuzzle().OnSolved(true);   // true indicates called by button, hacky
    }
}
