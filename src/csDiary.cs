/*
 * Shows one diary page at a time from goPages and lets the player step through them with the Prev
 * and Next buttons. Init reads the starting page from mainGame, and every button press reports the
 * new page back through notifyDiaryPage. The Next button appears only once the current page has
 * been marked seen, which happens when the player clicks the page. A click on a page that names a
 * step loads that step and closes the diary. Nothing is saved through the save-state methods.
 */
using System.Collections.Generic;
using UnityEngine;

public class csDiary : csPuzzleBase
{
    public csMainGame mainGame;
    public GameObject goPrev;
    public GameObject goNext;
    /// <summary>
    /// Each entry pairs a page object with an optional step to load and a seen flag; the flag gates
    /// the Next button.
    /// </summary>
    public cDiaryEntry[] goPages;

    private int m_iCurrentPage;

    void Start()
    {
        mainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);

    }

    public override void Init()
    {
        // No range check follows, so the stored page must be a valid index into goPages or
        // DisplayCurrentPage will throw.
        m_iCurrentPage = mainGame.getDiaryPage();
        print("csDiary::Init m_iCurrentPage = " + m_iCurrentPage);

        DisableAllPages();

        DisplayCurrentPage();
    }

    public override List<float> GetSaveState()
    {
        // Returns null rather than an empty list.
        return null;
    }
    public override void SetSaveState(List<float> saveData)
    {
    }

    void onEventMainMenuEnter()
    {
        // csMainGame resets its stored pages on the main menu too, so the next Init reads page 0.
        m_iCurrentPage = 0;
    }

    public override void SetLocale(string strLocale)
    {
    }
    private void DisableAllPages()
    {
        foreach(cDiaryEntry e in goPages)
        {
            e.go.SetActive(false);
        }
    }
    private void DisplayCurrentPage()
    {
        print("csDiary::DisplayCurrentPage goPages[" + m_iCurrentPage + "].bSeen = " + goPages[m_iCurrentPage].bSeen + ", goPages.Length = " + goPages.Length);
        // With three pages on page 2, Prev shows and Next hides; on an unseen page 0, both stay
        // hidden.
        goPrev.SetActive(m_iCurrentPage > 0 );
        goNext.SetActive(goPages[m_iCurrentPage].bSeen && m_iCurrentPage < goPages.Length-1);
        goPages[m_iCurrentPage].go.SetActive(true);
    }
    public override void OnClose(bool bSolved)
    {
        mainGame.ShowPuzzle(false, null, bSolved);
    }

    public void onBtnPrev()
    {        
        // The page is decremented and then clamped, so pressing Prev on page 0 stays on 0 but
        // still redisplays the page and notifies mainGame.
        m_iCurrentPage--;

        DisableAllPages();

        if (m_iCurrentPage < 0 )
        {
            m_iCurrentPage = 0;
        }

        DisplayCurrentPage();

        mainGame.notifyDiaryPage(m_iCurrentPage);
    }
    public void onBtnNext()
    {
        m_iCurrentPage++;

        DisableAllPages();

        // This clamp keeps the index at the last page if Next is triggered there.
        if (m_iCurrentPage >= goPages.Length)
        {
            m_iCurrentPage = goPages.Length-1;
        }

        DisplayCurrentPage();

        mainGame.notifyDiaryPage(m_iCurrentPage);
    }

    public void OnDiaryClick()
    {
        // DisplayCurrentPage is not called here, so Next stays hidden until the page is shown
        // again.
        goPages[m_iCurrentPage].bSeen = true;
        print("csDiary::OnDiaryClick goPages[" + m_iCurrentPage + "].strStepName = " + goPages[m_iCurrentPage].strStepName);

        if (!string.IsNullOrEmpty(goPages[m_iCurrentPage].strStepName))
        {
            mainGame.OnDirectStepLoad(goPages[m_iCurrentPage].strStepName);
            // This call closes the diary with a non-null second argument, unlike OnClose, which
            // passes null.
            mainGame.ShowPuzzle(false,"some value", false);
        }
    }


    /// <summary>
    /// Serializable, so the entries can be edited in the Unity inspector.
    /// </summary>
    [System.Serializable]
    public class cDiaryEntry
    {
        public GameObject go;
        public string strStepName;
        public bool bSeen;

    }
}
