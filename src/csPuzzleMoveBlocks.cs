/*
 * A sliding block puzzle whose answer spaces are laid out three per row. Clicking a piece next to
 * the single empty space moves it there. After every click, the puzzle counts as solved when each
 * space's expected piece lies on it. Each answer entry records which piece currently occupies it.
 * Piece positions are saved scaled to a 1920 by 1200 reference screen and restored on the first
 * Init, while entering the main menu or loading puts the pieces back where they started.
 */
using System.Collections.Generic;
using UnityEngine;

public class csPuzzleMoveBlocks : csPuzzleBase {
    public csMainGame mainGame;

    /// <summary>
    /// goSpace is the slot and goAnswer the piece that must end on it, with null meaning it is not
    /// checked. goCurrent is the piece there now, null when empty.
    /// </summary>
    [System.Serializable]
    public class cPuzzleAnswers
    {
        public GameObject goSpace;
        public GameObject goAnswer;
        [HideInInspector]
        public GameObject goCurrent;
    }

    [Space(20)]
    public GameObject[] arrPieces = new GameObject[0];

    /// <summary>
    /// Anchored positions from the first Init, used to restore the starting layout.
    /// </summary>
    private List<Vector3> arrPieceLocations = new List<Vector3>();

    [Space(20)]
    public cPuzzleAnswers[] arrAnswers = new cPuzzleAnswers[0];

    public string strNextGameStep;
    public string strWrongAnswerMessage;

    [Space(20)]
    public List<string> arrHints;

    private bool m_bInited;


    private List<float> m_arrSaveData;

    public override bool GetHasHints()
    {
        return ((arrHints != null) && (arrHints.Count > 0));
    }

    public override List<string> GetHints()
    {
        return arrHints;
    }


    void Start()
    {
        mainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);
        mainGame.eventLoad.AddListener(onEventMainMenuEnter);
    }

    /// <summary>
    /// Positions are restored only if Init has recorded them; every space is then marked empty, and
    /// the next Init rebuilds occupancy.
    /// </summary>
    private void onEventMainMenuEnter()
    {
        if (m_bInited)
        {
            for (int i = 0; i < arrPieces.Length; i++)
            {
                arrPieces[i].GetComponent<RectTransform>().anchoredPosition = arrPieceLocations[i];
            }

            for (int i = 0; i < arrAnswers.Length; i++)
            {
                arrAnswers[i].goCurrent = null;
            }
        }

        m_bInited = false;
    }


    public override void OnClose(bool bSolved)
    {
        mainGame.ShowPuzzle(false, null, bSolved);
    }

    public override void SetLocale(string strLocale)
    {
    }

    public override void Init()
    {
        print("csPuzzleMoveBlocks::Init m_bInited = " + m_bInited + ", this.name = " + this.name + ", m_arrSaveData.Count = " + ((m_arrSaveData == null) ? "null" : m_arrSaveData.Count.ToString()));
        if (!m_bInited)
        {
            m_bInited = true;
            // Saved coordinates are in 1920 by 1200 units; e.g. x 960 on a 1280-wide screen
            // becomes 640.
            float fRatioX = Screen.width / 1920.0f;
            float fRatioY = Screen.height / 1200.0f;

            for (int i = 0; i < arrPieces.Length; i++)
            {
                // the first state, taken once, before any saved positions
                if (arrPieceLocations.Count < arrPieces.Length)
                    arrPieceLocations.Add(arrPieces[i].GetComponent<RectTransform>().anchoredPosition);

                // Each piece reads two floats, x then y, at 2i and 2i+1, matching the order
                // GetSaveState writes.
                if (m_arrSaveData != null)
                {
                    Vector3 vTg = arrPieces[i].transform.position;
                    vTg.x = m_arrSaveData[i * 2 + 0] * fRatioX;
                    vTg.y = m_arrSaveData[i * 2 + 1] * fRatioY;
                    arrPieces[i].transform.position = vTg;
                }

                // mark cur
                for (int j = 0; j < arrAnswers.Length; j++)
                {
                    // A space takes the first piece found within 10 units of it on x and y; a
                    // space already marked keeps its piece.
                    if (arrAnswers[j].goCurrent == null && SameishXY(arrAnswers[j].goSpace.transform.position, arrPieces[i].transform.position, 10))
                    {
                        arrAnswers[j].goCurrent = arrPieces[i];
                    }
                }

            }
        }
 
    }

    public override List<float> GetSaveState()
    {
        List<float> arrData = new List<float>();

        float fRatioX = Screen.width / 1920.0f;
        float fRatioY = Screen.height / 1200.0f;
        for (int i = 0; i < arrPieces.Length; i++)
        {
            // Dividing by the screen ratio keeps saved data independent of resolution; Init
            // multiplies it back.
            arrData.Add(arrPieces[i].transform.position.x / fRatioX);
            arrData.Add(arrPieces[i].transform.position.y / fRatioY);
        }

        return arrData;
    }

    public override void SetSaveState(List<float> saveData)
    {
        m_arrSaveData = saveData;
        print("csPuzzleMoveBlocks::SetSaveState m_bInited = " + m_bInited + ", this.name = " + this.name + ", m_arrSaveData.Count = " + ((m_arrSaveData == null) ? "null" : m_arrSaveData.Count.ToString()));
    }

    private void Update()
    {

    }


    /// <summary>
    /// Finds the space the piece is on and the last empty space, moves the piece when the two are
    /// neighbours, and checks the answer after every click, moved or not.
    /// </summary>
    public void OnPieceClick(int idx)
    {
        // assume what has been clicked on is a piece
        GameObject goTg = arrPieces[idx];

        int iMySpace = -1;
        int iEmptySpace = -1;
        for (int i = 0; i < arrAnswers.Length; i++)
        {
            if (SameishXY(arrAnswers[i].goSpace.transform.position, goTg.transform.position, 10))
            {
                iMySpace = i;
            }

            if (arrAnswers[i].goCurrent == null)
            {
                iEmptySpace = i;
            }

        }

        print("csPuzzleMoveBlocks::OnPieceClick iMySpace = " + iMySpace + ", iEmptySpace = " + iEmptySpace);
        bool bValidYMove = false;
        // An index distance of 3 is the space directly above or below. A distance of 1 counts only
        // inside the same row of three, so 2 and 3 are not neighbours.
        if (Mathf.Abs(iMySpace - iEmptySpace) == 3 )
        {
            bValidYMove = true;
        }
        if (Mathf.Abs(iMySpace - iEmptySpace) == 1)
        {
            // both nums less than 2, both 3-5, greater than 6
            if (iMySpace <= 2 && iEmptySpace <= 2)
            {
                bValidYMove = true;
            }
            if ((iMySpace >= 3 && iEmptySpace >= 3) && (iMySpace <= 5 && iEmptySpace <= 5))
            {
                bValidYMove = true;
            }
            if (iMySpace >= 6 && iEmptySpace >= 6)
            {
                bValidYMove = true;
            }
        }

        if (bValidYMove)
        {
            // Puts the piece exactly on the empty slot's position and moves its occupancy record
            // there.
            goTg.transform.position = arrAnswers[iEmptySpace].goSpace.transform.position;

            // clear out the old answer location
            for (int i = 0; i < arrAnswers.Length; i++)
            {
                if (arrAnswers[i].goCurrent == goTg)
                {
                    arrAnswers[i].goCurrent = null;
                    break;
                }
            }

            arrAnswers[iEmptySpace].goCurrent = goTg;
        }
        
        CheckAnswer();



    }


    /// <summary>
    /// Strictly less than iMargin on both axes; z is ignored.
    /// </summary>
    private bool SameishXY(Vector3 left, Vector3 right, int iMargin = 10)
    {
        return (Mathf.Abs(left.x - right.x) < iMargin && Mathf.Abs(left.y - right.y) < iMargin);
    }

    /// <summary>
    /// Spaces with no goAnswer are skipped; with none set at all, any click solves.
    /// </summary>
    private void CheckAnswer()
    {
        bool bCorrect = true;
        for (int i = 0; i < arrAnswers.Length; i++)
        {
            if (arrAnswers[i].goAnswer != null)
            {
                print("csPuzzleMoveBlocks::CheckAnswer checking [" + i + "] space, answer = " + arrAnswers[i].goSpace.transform.position + ", " + arrAnswers[i].goAnswer.transform.position);
                bCorrect = (bCorrect &&
                    SameishXY(arrAnswers[i].goSpace.transform.position, arrAnswers[i].goAnswer.transform.position, 10));
            }
        }

        if (bCorrect)
        {
            print("csPuzzleMoveBlocks::CheckAnswer SUCCESS strNextStep = " + strNextGameStep);
            OnSolved();
        }
        else
        {
            // Every click that leaves the puzzle unsolved shows the wrong-answer message when one
            // is set, even a move that is not allowed.
            if (!string.IsNullOrEmpty(strWrongAnswerMessage))
            {
                mainGame.ShowDialogBottom(strWrongAnswerMessage);
            }
        }
    }

    public override void OnSolved(bool bSkipped=false)
    {
        // OnClose() goes through the base overload to this class's OnClose(false), so the puzzle
        // is hidden as not solved before the next step loads.
        OnClose();
        mainGame.OnDirectStepLoad(strNextGameStep);
    }



}
