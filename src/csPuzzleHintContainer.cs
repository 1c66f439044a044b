/*
 * Hint panel for the current puzzle. It pages through the puzzle's hint keys and shows each one
 * localized. It remembers the last page per puzzle name, so reopening resumes there.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class csPuzzleHintContainer : MonoBehaviour 
{
    public csMainGame mainGame;

    public TextMeshProUGUI tmpText;

    public GameObject goBtnLeft;
    public GameObject goBtnRight;

    private List<string> arrHints;

    private int iCurrentHint;

    private string mPuzzleName;

    /// <summary>
    /// Keyed by puzzle object name, so two puzzles with the same name share one page.
    /// </summary>
    private Dictionary<string, int> mMapPuzzleToPage = new Dictionary<string, int>();

    public void Init()
    {
        csPuzzleBase pb = mainGame.GetCurrentPuzzle();
        if (!pb)
        {
            print("csPuzzleHintContainer::Init puzzleBase NULL stopping .. ");
            return;
        }

        mPuzzleName = pb.name;
        arrHints = pb.GetHints();
        iCurrentHint = 0;
        if (mMapPuzzleToPage.ContainsKey(mPuzzleName))
        {
            iCurrentHint = mMapPuzzleToPage[mPuzzleName];
        }

        print("csPuzzleHintContainer::Init mPuzzleName = " + mPuzzleName +
            ", ContainsKey = " + (mMapPuzzleToPage.ContainsKey(pb.name)) +
            ", iCurrentHint = " + iCurrentHint + 
            ", arrHints = " + ((arrHints != null) ? arrHints.Count.ToString() : "null"));
        // Scrolling by zero just draws the remembered page and sets the arrow buttons.
        OnScroll(0);

    }

    public void OnScroll(int iScroll)
    {
        iCurrentHint += iScroll;
        mMapPuzzleToPage[mPuzzleName] = iCurrentHint;
        tmpText.text = mainGame.getLoc(arrHints[iCurrentHint]);

        // The left arrow shows only past the first hint and the right arrow only before the last;
        // e.g. with 3 hints, page 1 shows both.
        goBtnLeft.SetActive(iCurrentHint > 0);
        goBtnRight.SetActive(iCurrentHint < arrHints.Count - 1);
    }

    public void OnCloseBtn()
    {
        mainGame.OnShowPuzzleHintContainer(false);
    }


}
