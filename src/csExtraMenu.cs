/*
 * Runs the extras screen, which has a gallery tab and an endings tab, each spread over two pages.
 * Two lists of unlocked display indices drive it. SetGalleryIdxAvailable and SetEndingIdxAvailable
 * add to them during play, and the Get/SetSaveData pairs carry them through save and load. SetMode
 * rebuilds every visible element from the current mode, page and lists, so each tab or page button
 * sets m_iPage first and then calls it. A gallery entry opens an overlay that steps through its
 * sprites, while an ending entry hands its step name to mainGame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class csExtraMenu : MenuBase
{
    /// <summary>
    /// Only used to work out how many background slots to show on the second page; see the end of
    /// SetMode.
    /// </summary>
    [SerializeField] public int iDisplayPerPage = 6;
    [Space(20)][SerializeField] public cGalleryDisplay[] arrGalleryDisplay = new cGalleryDisplay[] {};
    [Space(20)][SerializeField] public cEndingDisplay[] arrEndingsDisplay = new cEndingDisplay[] {};
    [SerializeField] public GameObject[] arrBGs = new GameObject[]{};

    [SerializeField] public csMainGame mainGame;
    [SerializeField] public GameObject goBack;
    [SerializeField] public GameObject goGalleryHL;
    [SerializeField] public GameObject goEndingsHL;
    [SerializeField] public GameObject goPageHL1;
    [SerializeField] public GameObject goPageHL2;
    [SerializeField] public GameObject goGalleryOverlay;
    [SerializeField] public UnityEngine.UI.Image imGalleryOverlay;

    [Space(20)][SerializeField] public GameObject goGalleryPage0;
    [SerializeField] public GameObject goGalleryPage1;

    [Space(20)][SerializeField] public GameObject goEndingsPage0;
    [SerializeField] public GameObject goEndingsPage1;

    [System.Serializable]
	public class cGalleryDisplay
	{
        [SerializeField] public GameObject go;
        [SerializeField] public Image im;
        [SerializeField] public Sprite[] arr_sprites;
        /// <summary>
        /// Sprite the overlay shows for this entry. It moves forward while the overlay is open and
        /// returns to 0 once the last sprite is passed, so the next opening starts at the first.
        /// </summary>
        [SerializeField][HideInInspector] public int iStartIdx;
    }

    [System.Serializable]
	public class cEndingDisplay
	{
        [SerializeField] public GameObject go;
        [SerializeField] public string strStepName;
    }

    private const int MODE_GALLERY = 0;
    private const int MODE_ENDINGS = 1;

    /// <summary>
    /// MODE_GALLERY or MODE_ENDINGS; m_iPage is 0 or 1 and picks which of each tab's two page
    /// objects is shown.
    /// </summary>
    private int m_iMode;
    private int m_iPage;

    /// <summary>
    /// Indices into arrGalleryDisplay and arrEndingsDisplay that have been unlocked; SetMode shows
    /// display i only if i is in the matching list.
    /// </summary>
    private List<int> m_arrAvailableGallery = new List<int>();
    private List<int> m_arrAvailableEndings = new List<int>();

    private cGalleryDisplay m_activeGalleryOverlay;

    public int[] GetSaveDataGallery()
    {
        return m_arrAvailableGallery.ToArray();
    }

    public int[] GetSaveDataEndings()
    {
        return m_arrAvailableEndings.ToArray();
    }

    public void SetSaveDataGallery(int[] arr)
    {
        // A null array yields an empty list rather than null, which keeps the Contains calls in
        // SetMode working.
        m_arrAvailableGallery = (arr == null) ? new List<int>() : arr.ToList();
    }

    public void SetSaveDataEndings(int[] arr)
    {
        m_arrAvailableEndings = (arr == null) ? new List<int>() : arr.ToList();
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    private void OnEnable()
    {
        // The screen always opens on the gallery tab, on whichever page m_iPage last held.
        SetMode(MODE_GALLERY);
    }

    public override void HandleAdvanceAction()
    {
        // With the overlay open, advancing steps to its next sprite; the 0 passed is ignored in
        // that case.
        if (goGalleryOverlay.activeSelf)
        {
            OnBtnDisplayClick(0);
        }
    }
    public override void HandleBackAction()
    {
        if (goGalleryOverlay.activeSelf)
        {
            OnBtnDisplayClick(0);
        }
        else
        {
            OnBtnBack();
        }
    }

    public override void HandleInputNav()
    {
        print("csExtraMenu::HandleInputNav cur = " + EventSystem.current.currentSelectedGameObject);
        // Gives controller navigation a starting point by selecting the back button when nothing
        // is selected.
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(goBack);
        }
    }

    private void SetMode(int iMode)
    {
        goGalleryOverlay.SetActive(false);

        m_iMode = iMode;

        goGalleryPage0.SetActive(m_iMode == MODE_GALLERY && m_iPage == 0);
        goGalleryPage1.SetActive(m_iMode == MODE_GALLERY && m_iPage == 1);

        goEndingsPage0.SetActive(m_iMode == MODE_ENDINGS && m_iPage == 0);
        goEndingsPage1.SetActive(m_iMode == MODE_ENDINGS && m_iPage == 1);

        goPageHL1.SetActive(m_iPage == 0);
        goPageHL2.SetActive(m_iPage == 1);

        goGalleryHL.SetActive(m_iMode == MODE_GALLERY);
        goEndingsHL.SetActive(m_iMode == MODE_ENDINGS);

        print("csExtraMenu::SetMode iMode = " + iMode
                + ", m_arrAvailableGallery = " + string.Join(",", m_arrAvailableGallery)
                + ", m_arrAvailableEndings = " + string.Join(",", m_arrAvailableEndings));

        int i = 0;
        if (m_iMode == MODE_GALLERY)
        {
            for (i = 0; i < arrGalleryDisplay.Length; i++)
            {
                // A display shows only once its index is unlocked, and its button responds only if
                // it has at least one sprite.
                arrGalleryDisplay[i].go.SetActive(m_arrAvailableGallery.Contains(i));
                if (arrGalleryDisplay[i].go.activeSelf == true)
                {
                    arrGalleryDisplay[i].go.GetComponent<Button>().interactable = (arrGalleryDisplay[i].arr_sprites.Length > 0) ? true : false;
                }
            }
        }
        else if (m_iMode == MODE_ENDINGS)
        {
            for (i = 0; i < arrEndingsDisplay.Length; i++)
            {
                arrEndingsDisplay[i].go.SetActive(m_arrAvailableEndings.Contains(i));
                if (arrEndingsDisplay[i].go.activeSelf == true)
                {
                    // An ending is clickable only with a non-empty step name to load.
                    arrEndingsDisplay[i].go.GetComponent<Button>().interactable = (arrEndingsDisplay[i].strStepName != null && arrEndingsDisplay[i].strStepName?.Equals("") == false);
                }
            }
        }

        // After the loops, i equals the length of the array just walked, and that many backgrounds
        // are shown, less one page on page 1. With 10 gallery displays and iDisplayPerPage 6, page
        // 0 shows up to arrBGs[9] and page 1 shows arrBGs[0..3].
        if (m_iPage == 1)
        {
            i -= iDisplayPerPage;
        }
        for (int j = 0; j < arrBGs.Length; j++)
        {
            arrBGs[j].SetActive((j < i));
        }



    }

    public bool SetGalleryIdxAvailable(int idx)
    {
        // Adds only a non-negative index not yet present and returns true just when the list
        // changed. The screen isn't redrawn here; the change shows on the next SetMode.
        if (idx > -1 && m_arrAvailableGallery.Contains(idx) == false)
        {
            m_arrAvailableGallery.Add(idx);
            return true;
        }
        return false;
    }

    public bool SetEndingIdxAvailable(int idx)
    {
        print("csExtraMenu::SetEndingIdxAvailable idx  = " + idx
                + ", m_arrAvailableEndings = " + string.Join(",", m_arrAvailableEndings));
        if (idx > -1 && m_arrAvailableEndings.Contains(idx) == false)
        {
            m_arrAvailableEndings.Add(idx);
            return true;
        }
        return false;
    }

    public void OnBtnPage0()
    {
        m_iPage = 0;
        SetMode(m_iMode);
    }

    public void OnBtnPage1()
    {
        m_iPage = 1;
        SetMode(m_iMode);
    }

    public void OnBtnDisplayClick(int Idx)
    {
        if (goGalleryOverlay.activeSelf == true)
        {
            // Each click moves one sprite on. For three sprites starting at 0: opening shows 0,
            // clicks show 1 and 2, and the next click resets to 0 and closes the overlay.
            m_activeGalleryOverlay.iStartIdx++;
            if (m_activeGalleryOverlay.iStartIdx < m_activeGalleryOverlay.arr_sprites.Length)
            {
                imGalleryOverlay.sprite = m_activeGalleryOverlay.arr_sprites[m_activeGalleryOverlay.iStartIdx];
            }
            else
            {
                m_activeGalleryOverlay.iStartIdx = 0;
                goGalleryOverlay.SetActive(false);
            }
            return;
        }


        if (m_iMode == MODE_GALLERY)
        {
            cGalleryDisplay GD = arrGalleryDisplay[Idx];
            // Entries without sprites do nothing; the overlay keeps GD so later clicks step
            // through its sprites.
            if (GD.arr_sprites.Length > 0)
            {
                goGalleryOverlay.SetActive(true);
                imGalleryOverlay.sprite = GD.arr_sprites[GD.iStartIdx];
                m_activeGalleryOverlay = GD;
            }
        }
        else if (m_iMode == MODE_ENDINGS)
        {
            cEndingDisplay ED = arrEndingsDisplay[Idx];
            if (ED.strStepName != null && ED.strStepName?.Equals("") == false)
            {
                mainGame.OnDirectStepLoad(ED.strStepName);
            }
        }
    }

    public void OnBtnGallery()
    {
        // Changing tabs always returns to the first page.
        m_iPage = 0;
        SetMode(MODE_GALLERY);
    }

    public void OnBtnEndings()
    {
        m_iPage = 0;
        SetMode(MODE_ENDINGS);
    }

    public void OnBtnBack()
    {
        mainGame.OnGoBack();
    }
    public void OnBtnExit()
    {
        mainGame.OnMenuExit();
    }

}
