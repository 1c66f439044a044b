/*
 * Runs a UI puzzle of pieces that are solved when each sits near its answer object, within a
 * position margin on both axes and a rotation margin. A puzzle can start locked until a named
 * inventory item is dropped on it. Init records each piece's first position and turn once, applies
 * any save data handed in earlier by SetSaveState, and shows or hides the pieces. Ending a drag, a
 * swap click or an up/down click moves a piece and then calls checkSolution, which calls OnSolved
 * on success. Main-menu-enter and load events put pieces back at their first positions and clear
 * m_bInited, so the next Init takes the first-time path again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;


public class csPuzzlePieces : csPuzzleBase, IEndDragHandler, IDropHandler
{
    public csMainGame mainGame;
    /// <summary>
    /// When true, every Init after the first moves pieces back to their first positions; their
    /// turns are left as they are.
    /// </summary>
    public bool bResetOnEnter;

    [Space(20, order = 1)]
    public bool bSnapToAnswer = true;
    [Space(20)]
    public string strItemActivateLock;
    /// <summary>
    /// When true, the lock item is deleted from the inventory once it opens the puzzle.
    /// </summary>
    public bool bUseLockItemWhenOpen;
    /// <summary>
    /// Localization key shown in tfInfo while the puzzle is still locked; strPostActivateLock is
    /// shown once it is open.
    /// </summary>
    public string strPreActivateLock;
    public string strPostActivateLock;
    /// <summary>
    /// When true, a piece that lands on an answer sends any other piece near that spot back through
    /// its drag handler's ResetPosition.
    /// </summary>
    public bool bResetItemOnReplace;

    [Space(20, order = 1)]
    public string strNextGameStep;		// Specify optional STEP to load instead of worldpresence/substep activation
    public GameObject goActivateOnComplete;		// if we should activate something upon completeion
    public string strWrongAnswerMessage;

    [Space(20, order = 1)]
    public TextMeshProUGUI tfInfo;

    [Space(20, order = 1)]
    public List<string> arrHints;

    [Space(20, order = 1)]
    public bool bUseSecondAnswer;
    [System.Serializable]
    public class cPuzzlePiece
    {
        public GameObject goPiece;
        public GameObject goAnswer;
        public GameObject goAnswer2;
        /// <summary>
        /// Also accepts a piece turned 180 degrees from its answer.
        /// </summary>
        public bool bAllowRotationFlip;

        /// <summary>
        /// Largest distance allowed on each axis, compared with a strict less-than; checkSolution
        /// scales it by this object's lossyScale.y, while the snap in OnEndDrag uses it unscaled.
        /// </summary>
        public int iXYMargin = 50;
        /// <summary>
        /// Largest turn difference in degrees; the normal and ±360 tests include the limit, but the
        /// 180 flip test does not.
        /// </summary>
        public int iRotationMargin = 15;
    }
    public cPuzzlePiece[] arrPieces = new cPuzzlePiece[0];


    [Space(20, order = 1)]
    public GameObject m_goPosTop0;
    public GameObject m_goPosTop1;
    public GameObject m_goPosTop2;
    /// <summary>
    /// These three y stops form the cycle that OnClickDowns steps pieces through.
    /// </summary>
    public GameObject m_goBottomTop0;
    public GameObject m_goBottomTop1;
    public GameObject m_goBottomTop2;

    //=================================================================
    private bool m_bInited;
    /// <summary>
    /// True while the pieces are shown; OnDrop ignores dropped items once this is set.
    /// </summary>
    private bool m_bActivated;
    /// <summary>
    /// Each piece's anchoredPosition at the first Init, with the same index as arrPieces; it is
    /// filled only once and is never cleared.
    /// </summary>
    List<Vector3> arrPieceLocations = new List<Vector3>();
    /// <summary>
    /// Each piece's z turn at the first Init, with the same index as arrPieces.
    /// </summary>
    List<float> arrPieceTurns = new List<float>();

    // swap two puzzle pieces with mouse clicks
    private GameObject m_goSwapping;

	// When a puzzle is loaded from JSON during re-load, we need to
	// store its save data somewhere until after Start() is complete.
	private List<float> m_arrSaveData;
    //=================================================================


    public override bool GetHasHints()
    {
        return (arrHints != null && arrHints.Count > 0);
    }


    //-----------------------------------------------------------------
    public override List<string> GetHints()
    {
        return arrHints;
    }


    //-----------------------------------------------------------------
    void Start()
    {
        // A new game and a load both lead to the same reset of pieces to their first state.
        mainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);
        mainGame.eventLoad.AddListener(onEventMainMenuEnter);

    }

    //-----------------------------------------------------------------
    void onEventMainMenuEnter()
    {
        // Pieces return to the positions and turns recorded at first Init, so a new game or a load
        // starts from the first state.
        if (m_bInited)
        {
            // This reads the recorded lists, which exist only once Init has run, so it is guarded
            // by m_bInited.
            for (int i = 0; i < arrPieces.Length; i++)
            {
                arrPieces[i].goPiece.GetComponent<RectTransform>().anchoredPosition = arrPieceLocations[i];
                arrPieces[i].goPiece.transform.rotation = Quaternion.Euler(0, 0, arrPieceTurns[i]);
            }
        }
        // Clearing the flag makes the next Init redo activation, save data and lock text; the
        // first positions are not recorded again because the lists are already full.
        m_bInited = false;
        Activate(false);
    }


    //-----------------------------------------------------------------
    public override void SetLocale(string strLocale)
    {
        print("csPuzzlePieces::SetLocale " + strLocale);
        // Only locked puzzles show lock text; the key is chosen by whether the lock has been
        // opened.
        if (m_bInited && strItemActivateLock != null && strItemActivateLock != "" && tfInfo != null)
        {
            tfInfo.text = mainGame.getLoc(m_bActivated ? strPostActivateLock : strPreActivateLock);
        }
    }



    //-----------------------------------------------------------------
    // NOTE: because we use save data in here, we CANNOT use:
    //      StopCoroutine()
    //      StartCoroutine()
    //  unless you modify the save data system, since we set out-of-band 
    //  data in-between Init() and Start()
    public override void Init()
    {
        print("csPuzzlePieces::Init m_bInited = " + m_bInited + ", this.name = " + name + ", m_arrSaveData.Count = " + (m_arrSaveData == null ? "null" : "" + m_arrSaveData.Count));

		// The first time
        if (!m_bInited)
        {
            // A puzzle with no lock item opens at once.
            m_bInited = true;
            if (strItemActivateLock == null || strItemActivateLock == "")
            {
                if (tfInfo != null)
                    tfInfo.text = "";
                Activate(true);
            }
            else
            {
                // Activate writes the post-lock text, so the pre-lock text has to be set after it.
                Activate(false);
                if (tfInfo != null)
                    tfInfo.text = mainGame.getLoc(strPreActivateLock);
            }

            // The completion object stays hidden until OnSolved turns it on.
            if (goActivateOnComplete != null)
                goActivateOnComplete.SetActive(false);

            for (int i = 0; i < arrPieces.Length; i++)
            {
                GameObject goI = arrPieces[i].goPiece;
                // the first state, taken once, before any saved positions
                if (arrPieceLocations.Count < arrPieces.Length)
                {
                    // Position and turn are recorded before save data moves the piece.
                    arrPieceLocations.Add(goI.GetComponent<RectTransform>().anchoredPosition);
                    arrPieceTurns.Add(goI.transform.rotation.eulerAngles.z);
                }
                // Save data is three floats per piece: x, y and z turn; for example, piece 2 reads
                // indices 6, 7 and 8.
                if (m_arrSaveData != null)
                {
                    Vector3 vI = new Vector3(m_arrSaveData[i * 3], m_arrSaveData[i * 3 + 1], 0.0f);

                    // SAVE POSITION IN CASE WE FIND OUT WE NEED TO CLAMP
                    Vector3 vRestore = goI.transform.position;

                    goI.GetComponent<RectTransform>().anchoredPosition = vI;

                    csDragHandler scriptDragI = goI.GetComponent<csDragHandler>();
                    // If the drag handler reports that the loaded spot needs clamping, the world
                    // position from before the load is put back.
                    if (scriptDragI && scriptDragI.CheckNeedClamp())
                    {
                        print("csPuzzlePieces::Init ***WARNING*** detected offscreen position .. not doing it");
                        goI.transform.position = vRestore;
                    }
                    // The saved turn is applied even when the saved position was rejected.
                    Vector3 vR = goI.transform.rotation.eulerAngles;
                    vR.z = m_arrSaveData[i * 3 + 2];
                    goI.transform.rotation = Quaternion.Euler(vR.x, vR.y, vR.z);
                }

                // Pieces are shown only if the puzzle is open.
                goI.SetActive(m_bActivated);
            }

            // OnDrop sets this flag, so a puzzle that was unlocked earlier opens again after a
            // reload; this runs after the loop, so Activate shows the pieces again.
            if (mainGame.GetHasWorldPresence("puzzle_oppened_" + name))
            {
                Activate(true);
            }
        }
        else if (bResetOnEnter)
        {
            // Only positions are reset here; turns stay as they were.
            for (int i = 0; i < arrPieces.Length; i++)
                arrPieces[i].goPiece.GetComponent<RectTransform>().anchoredPosition = arrPieceLocations[i];
        }

        // Every Init, first or not, clamps each piece that has a drag handler.
        for (int i = 0; i < arrPieces.Length; i++)
        {
            csDragHandler scriptDrag = arrPieces[i].goPiece.GetComponent<csDragHandler>();
            if( scriptDrag )
            {
                scriptDrag.Clamp();
            }
        }
    }

 

    //-----------------------------------------------------------------
    public override List<float> GetSaveState()
    {
        // The list matches the layout Init reads, three floats per piece, so two pieces give six
        // floats.
        List<float> arr = new List<float>();
        foreach (cPuzzlePiece oPiece in arrPieces)
        {
            Vector3 v = oPiece.goPiece.GetComponent<RectTransform>().anchoredPosition;
            arr.Add(v.x);
            arr.Add(v.y);
            arr.Add(oPiece.goPiece.transform.rotation.eulerAngles.z);
        }
            
        return arr;
    }

    //-----------------------------------------------------------------
    public override void SetSaveState(List<float> saveData)
    {
        // The data is only stored here; it is applied on the next first-time Init.
        m_arrSaveData = saveData;
        print("csPuzzlePieces::SetSaveState m_bInited = " + m_bInited + ", this.name = " + name + ", m_arrSaveData.Count = " + (m_arrSaveData == null ? "null" : "" + m_arrSaveData.Count));
    }


    //-----------------------------------------------------------------
    // this should happen when a puzzle piece is released over this puzzle box
    public void OnDrop(PointerEventData eventData)
    {
        print("csPuzzlePieces::OnDrop m_bActivated = " + m_bActivated);
        if (m_bActivated)
            return;                 // puzzle already open?

        csInventory csI = csInventory.GetInstance();
        string strDraggingItem = csI.GetDraggingItem();
        print("csPuzzlePieces::OnDrop strDraggingItem = " + strDraggingItem + ", strItemActivateLock = " + strItemActivateLock);
        // The comparison is an exact string match against the name of the inventory item being
        // dragged.
        if (strItemActivateLock == strDraggingItem)
        {
            // This flag is what lets Init reopen the puzzle after a load.
            mainGame.AddWorldPresence("puzzle_oppened_" + name, true);
            Activate(true);
            if (bUseLockItemWhenOpen)
                csI.OnDeleteItem(strItemActivateLock, true);
        }
    }
    //-----------------------------------------------------------------
    void Activate(bool bActivate)
    {
        // This sets the flag, shows the post-lock text and shows or hides every piece together.
        m_bActivated = bActivate;

        if (tfInfo != null)
            tfInfo.text = mainGame.getLoc(strPostActivateLock);

        foreach (cPuzzlePiece oPiece in arrPieces)
        {
            oPiece.goPiece.SetActive(bActivate);
        }
    }


    //-----------------------------------------------------------------
    public void OnEndDrag(PointerEventData eventData)
    {
        if (eventData!= null)
        {
            // The object in pointerDrag is taken to be the piece that was moved.
            GameObject goP = eventData.pointerDrag;

            Vector3 vP = goP.transform.position;

			// For each puzzle piece...
            for (int iAnswer = 0; iAnswer < 2; iAnswer++)
            {
                for (int i = 0; i < arrPieces.Length; i++)
                {
                    GameObject goAnswer = iAnswer == 0 ? arrPieces[i].goAnswer : arrPieces[i].goAnswer2;

                    // This compares world positions with the margin unscaled.
                    if (goAnswer != null && SameishXY(vP, goAnswer.transform.position, arrPieces[i].iXYMargin))
                    {
                        if (bSnapToAnswer)
                            goP.transform.position = goAnswer.transform.position;

						// Callers request resetting OTHER puzzle pieces' POSITIONS if they
						// overlap this final drag position.  
                        if (!bResetItemOnReplace)
                            break;

						// For EVERY OTHER puzzle piece...
                        for (int j = 0; j < arrPieces.Length; j++)
						{
							// If the drag position is within the other puzzle piece position
							// (and we haven't looped back to the dragged piece), then tell that
							// piece to go back to its saved position.
                            if (SameishXY(goP.transform.position, arrPieces[j].goPiece.transform.position, arrPieces[i].iXYMargin) && (goP != arrPieces[j].goPiece))
                                arrPieces[j].goPiece.GetComponent<csDragHandler>().ResetPosition();
                        }
                        // Only the first matching answer in each pass is used.
                        break;
                    }
                }
            }
        }
        // The solution is checked even when eventData is null.
        checkSolution();
    }


    //-----------------------------------------------------------------
    private bool SameishXY(Vector3 left, Vector3 right, int iMargin)
    {
        // The test is a square box, not a circle; with a margin of 50, dx 49 and dy 10 pass, but
        // dx 50 fails.
        if (Mathf.Abs(left.x - right.x) < iMargin && Mathf.Abs(left.y - right.y) < iMargin)
            return true;

        return false;
    }

    //-----------------------------------------------------------------
    
    // side-swapper puzzle
    public void OnSwapClick(GameObject goTarget)
    {
        // The first click remembers a piece and selects it; the second click swaps turn and
        // position between the two pieces.
        if (m_goSwapping == null)
        {
            m_goSwapping = goTarget;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(goTarget);
        }
        else
        {
            Quaternion q = m_goSwapping.transform.rotation;
            Vector3 v = m_goSwapping.transform.position;

            m_goSwapping.transform.rotation = goTarget.transform.rotation;
            m_goSwapping.transform.position = goTarget.transform.position;

            goTarget.transform.rotation = q;
            goTarget.transform.position = v;

            // Clicking the same object twice swaps it with itself, so nothing changes, and the
            // pending selection is cleared.
            m_goSwapping = null;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            checkSolution();
        }
    }


    //-----------------------------------------------------------------
    public void checkSolution()
    {
        // The puzzle is solved if every piece passes against any one answer set.
        bool bSolved = true;
        Vector3 vAnswerR;
        for (int iAnswer = 0; iAnswer < (bUseSecondAnswer ? 2 : 1); iAnswer++)
        {
			bSolved = true;
			for (int i = 0; i < arrPieces.Length; i++)
			{
				GameObject goAnswer = iAnswer == 0 ? arrPieces[i].goAnswer : arrPieces[i].goAnswer2;
				GameObject goI = arrPieces[i].goPiece;
				Vector3 vIR = goI.transform.rotation.eulerAngles;
				// Pieces with a null answer are not checked, so a set with no answers at all
				// passes.
				if (goAnswer != null)
				{
					vAnswerR = goAnswer.transform.rotation.eulerAngles;
					// The answer's turn is truncated to a whole number; eulerAngles.z lies in 0 to
					// 360.
					int iIR = (int)vAnswerR.z;

					bool bRotation = Mathf.Abs(vIR.z - iIR) <= arrPieces[i].iRotationMargin;
					// Also tests the piece angle minus and plus 360, so with a margin of 15, 355
					// matches an answer of -5 and 2 an answer of 355.
					bRotation = bRotation || (Mathf.Abs((vIR.z - 360.0f) - iIR) <= arrPieces[i].iRotationMargin) ||
						(Mathf.Abs((vIR.z + 360.0f) - iIR) <= arrPieces[i].iRotationMargin);

					// With a margin of 15, a piece at 185 matches an answer of 0, since 185 - 180
					// = 5 < 15.
					if (arrPieces[i].bAllowRotationFlip)
					{
						bRotation = bRotation ||
							(Mathf.Abs((vIR.z - 180.0f) - iIR) < arrPieces[i].iRotationMargin) ||
							(Mathf.Abs((vIR.z + 180.0f) - iIR) < arrPieces[i].iRotationMargin);
					}

					// With a margin of 50 and a lossyScale.y of 0.5, a piece must be within 25
					// world units on each axis.
					bool bXY = SameishXY(goI.transform.position, goAnswer.transform.position, (int)(arrPieces[i].iXYMargin * transform.lossyScale.y));
					if( !bRotation || !bXY )
					{
						print("csPuzzlePieces::checkSolution iA = " + iAnswer + 
							", FAIL margins = " + arrPieces[i].iXYMargin + ", " + arrPieces[i].iRotationMargin + 
							", on iG = " + i + ", position = " + goI.transform.position.x + ", " + goI.transform.position.y + ", r = " + (int)vIR.z + 
							", wanted xy = " + goAnswer.transform.position.x + ", " + goAnswer.transform.position.y + ", r = " + iIR);
					}

					bSolved = bSolved && bRotation && bXY;
				}
			}
			// Checking stops at the first set that passes.
			if (bSolved)
				break;
		}

        if (bSolved)
        {
            print("csPuzzlePieces::OnEndDrag SUCCESS strNextGameStep = " + strNextGameStep);
            OnSolved();
        }
        else if (!string.IsNullOrEmpty(strWrongAnswerMessage))
            mainGame.ShowDialogBottom(strWrongAnswerMessage);
    }


    //-----------------------------------------------------------------
    public override void OnSolved(bool bSkipped = false)
    {
        // Loading a step comes first: the puzzle is closed before the step loads, and the
        // completion object is not used.
        if (strNextGameStep != null && strNextGameStep != "")
        {
            OnClose();
            mainGame.OnDirectStepLoad(strNextGameStep);
        }
        else if (goActivateOnComplete != null)
        {
            goActivateOnComplete.SetActive(true);
        }
    }


    //------------------------------------------------------
    // OnClose is called by a "close puzzle" button
    public override void OnClose(bool bSolved)
    {
        // This hides the puzzle view and passes on whether it was solved.
        mainGame.ShowPuzzle(false, null, bSolved);
    }


    //-----------------------------------------------------------------
    // on finite color rotation answer puzzles
    public void OnClickUps(GameObject goPiece)
    {
        Vector3 v = goPiece.transform.position;
        // The piece steps Top2 → Top1 → Top0 → Top2, matching a stop within 10 units; a piece at
        // no stop goes to Top2. Only y changes.
        if (Mathf.Abs(v.y - m_goPosTop2.transform.position.y) < 10)
        {
            v.y = m_goPosTop1.transform.position.y;
        }
        else if (Mathf.Abs(v.y - m_goPosTop1.transform.position.y) < 10)
        {
            v.y = m_goPosTop0.transform.position.y;
        }
        else if (Mathf.Abs(v.y - m_goPosTop0.transform.position.y) < 10)
        {
            v.y = m_goPosTop2.transform.position.y;

        }
        else
        {
            v.y = m_goPosTop2.transform.position.y;

        }
        goPiece.transform.position = v;

        checkSolution();

    }

    //-----------------------------------------------------------------
    public void OnClickDowns(GameObject goPiece)
    {
        Vector3 v = goPiece.transform.position;
        // The piece steps BottomTop2 → BottomTop1 → BottomTop0 → BottomTop2, matching a stop
        // within 10 units; a piece at no stop goes to BottomTop2.
        if (Mathf.Abs(v.y - m_goBottomTop2.transform.position.y) < 10)
        {
            v.y = m_goBottomTop1.transform.position.y;
        }
        else if (Mathf.Abs(v.y - m_goBottomTop1.transform.position.y) < 10)
        {
            v.y = m_goBottomTop0.transform.position.y;
        }
        else if (Mathf.Abs(v.y - m_goBottomTop0.transform.position.y) < 10)
        {
            v.y = m_goBottomTop2.transform.position.y;

        }
        else
        {
            v.y = m_goBottomTop2.transform.position.y;

        }
        goPiece.transform.position = v;

        checkSolution();
    }

}
