/*
 * Keeps the player's item inventory and drives its HUD: a bar of item slots, an info panel with
 * icon and text, and dragging an item out of the bar. Items are shared definitions from
 * arrItemDefs. Collecting adds a definition to arrCollectedItems, deleting moves it to
 * arrDeletedItems, and saves hold only the names, which SetLoadData looks up again. Each change
 * calls UpdateDisplay, which copies the window of collected items starting at m_iDataOffset into
 * the fixed slots. ShowDisplay and ShowInfo open and close the bar and panel together, passing
 * flags so they don't call each other back.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

public class csInventory : MonoBehaviour, IEndDragHandler, IBeginDragHandler
{
    public float FADE_TIME_S = 0.3f;

	[System.Serializable]
	public class InventoryItem
	{
		public string strName;
		public string strDescription;
        public string strCollectMsg;
        /// <summary>
        /// -1 means no picture dialog; any other value shows the picture button and is passed to
        /// mainGame.OnShowPictureDialog.
        /// </summary>
        public int iPictureDialogLink = -1;
        public Sprite imIcon;
        public Sprite imIconCN;
        public Sprite imIconCNT;
	}

    [SerializeField] public csMainGame mainGame;
    [SerializeField] public GameObject goInventoryDisplayContainer;
    [SerializeField] public GameObject goInventoryInfoContainer;
    [SerializeField] public Image imInventoryInfo;
    [SerializeField] public TextMeshProUGUI tfInfo;
    [SerializeField] public GameObject goHUDBlurContainer;
    [Space(20)][SerializeField] public GameObject goMouseExitHandler;
    [Space(20)][SerializeField] public GameObject goButtonUp;
    [SerializeField] public GameObject goButtonDown;
    [SerializeField] public GameObject goButtonPictureDialog;
    /// <summary>
    /// Index of the collected item shown in slot 0. Scrolling moves it, and UpdateDisplay resets it
    /// to 0 when all items fit.
    /// </summary>
    private int m_iDataOffset = 0;
    /// <summary>
    /// Counts down once per OnGUI call to space out wheel scrolling.
    /// </summary>
    private int m_iScrollCooldown = 0;
    /// <summary>
    /// Item index of the last opened info panel, used to redraw it on a locale change and by
    /// ToggleInfo and ShowPicture.
    /// </summary>
    private int m_iLastShownInfoIdx = 0;
    [Space(20)][SerializeField] public List<InventoryItem> arrCollectedItems = new List<InventoryItem>();
    [SerializeField] public List<InventoryItem> arrDeletedItems =  new List<InventoryItem>();
    [Space(20)][SerializeField] public InventoryItem[] arrItemDefs;

    [Space(20)][SerializeField] public GameObject [] arrGOInventoryDisplay;
    [SerializeField] public GameObject[] arrGOInventoryPositions;
    private bool bDisplayVisible = false;
    private bool bInfoVisible = false;
    /// <summary>
    /// Set only while a slot is dragged; it blocks slot clicks and is read through GetDraggingItem.
    /// </summary>
    private InventoryItem iiDragging = null;
    /// <summary>
    /// Set in the constructor, so GetInstance returns the last csInventory created.
    /// </summary>
    private static csInventory m_self;
    /// <summary>
    /// Item whose panel a slot click opened, or -1; OnShowItem uses it to spot a second click on
    /// the same item.
    /// </summary>
    private int iLastInfoIdx = -1;
    

    public static csInventory GetInstance()
    {
        return m_self;
    }
    public csInventory()
    {
        m_self = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Starts with bar and panel hidden and the slots filled from the lists as set in the
        // inspector.
        ShowDisplay(false, true);
        ShowInfo(false);
        UpdateDisplay();

    }
    public string[][] GetSaveData()
    {
        // Stores names only; SetLoadData turns them back into definitions through GetAnyItem.
        string[] arrStrItems = new string[arrCollectedItems.Count];
        for (int i = 0; i < arrCollectedItems.Count; i++)
        {
            arrStrItems[i] = arrCollectedItems[i].strName;
        }

        string[] arrStrDeleted = new string[arrDeletedItems.Count];
        for (int i = 0; i < arrDeletedItems.Count; i++)
        {
            arrStrDeleted[i] = arrDeletedItems[i].strName;
        }

        // Index 0 holds collected names and index 1 deleted names, the shape SetLoadData expects.
        return new string[][] { arrStrItems, arrStrDeleted };
    }

    public void SetLoadData(string[][] arrData)
    {
        // Both lists are cleared first, so data that is null or not two arrays long leaves the
        // inventory empty.
        arrCollectedItems.Clear();
        arrDeletedItems.Clear();

        print("csInventory::SetLoadData arrData = " + arrData);
        if (arrData != null && arrData.Length == 2)
        {
            if (arrData[0].GetType() == typeof(string))
            {
                print("... try adding SINGLE arrData[0] = " + arrData[0]);
                arrCollectedItems.Add(GetAnyItem(arrData[0].ToString()));
            }
            else
            {
                string[] arrStrItems = arrData[0];
                for (int i = 0; i < arrStrItems.Length; i++)
                { 
                    InventoryItem item = GetAnyItem(arrStrItems[i]);
                    if (item != null)
                    {
                        print("... try adding arrStrItems[" + i + "] = " + arrStrItems[i]);
                        // A name with no definition (or none) is left out, so the lists hold no
                        // null entries.
                        arrCollectedItems.Add(item);
                    }
                }
            }

            if (arrData[1].GetType() == typeof(string))
            {
                print("... try adding SINGLE arrData[1] = " + arrData[1]);
                arrDeletedItems.Add(GetAnyItem(arrData[1].ToString()));
            }
            else
            {
                string[] arrStrDeleted = arrData[1];
                for (int i = 0; i < arrStrDeleted.Length; i++)
                {
                    print("... try adding arrStrDeleted[" + i + "] = " + arrStrDeleted[i]);
                    InventoryItem item = GetAnyItem(arrStrDeleted[i]);
                    if (item != null)
                        arrDeletedItems.Add(item);
                }
            }
        }

        // Redraws the slots for the loaded lists; the offset goes back to 0 there if they no
        // longer need scrolling.
        UpdateDisplay();
    }

	public void ShowDisplay( bool bShow, bool bHideInfo = true)
	{
        bDisplayVisible = bShow;

        // The exit handler runs only while the bar is open, so leaving the background can close
        // it.
        goMouseExitHandler.SetActive(bShow);

        mainGame.SetActiveAndFade(bShow, goInventoryDisplayContainer, null, FADE_TIME_S);
        if (bDisplayVisible) { UpdateDisplay(); }

        // Hiding the bar also hides the info panel. ShowInfo is told not to hide the bar again,
        // which would repeat this call.
        if (!bShow & bHideInfo && bInfoVisible) { ShowInfo(false, -1, true); }
    }

    public void ToggleDisply()
    {
        ShowDisplay(!bDisplayVisible);
    }

    public void OnMouseExitBG()
    {
        // Leaving the bar's background closes it unless the info panel is open.
        if (!bInfoVisible) { ShowDisplay(false); }
    }
    public void NotifyLocUpdate()
    {
        // Re-running ShowInfo on the same item swaps icon and description for the new locale.
        if (bInfoVisible)
        {
            ShowInfo(true, m_iLastShownInfoIdx);
        }
    }

    public void ShowInfo(bool bShow, int idx = -1, bool bDisplayHideAsWell = true)
    {
        print("csInventory::ShowInfo bShow/idx = " + bShow + ", " + idx);

        // Shows only for an index inside arrCollectedItems; any other call, even bShow true with
        // -1 or an out-of-range index, takes the hide branch.
        if (bShow && idx > -1 && idx < arrCollectedItems.Count)
        {
            m_iLastShownInfoIdx = idx;

            bInfoVisible = true;
            mainGame.SetActiveAndFade(true, goHUDBlurContainer, null, csMainGame.BLACK_FG_FADE_FAST_IN);
            mainGame.SetActiveAndFade(true, goInventoryInfoContainer);

            string strLocale = mainGame.GetLocale();
            // Picks the locale's icon, falling back to imIcon when that sprite is null;
            // UpdateDisplay makes the same choice for the slots.
            if (strLocale == "CN = " && arrCollectedItems[idx].imIconCN != null)
            {
                imInventoryInfo.sprite = arrCollectedItems[idx].imIconCN;
            }
            else if (strLocale == "CNT = " && arrCollectedItems[idx].imIconCNT != null)
            {
                imInventoryInfo.sprite = arrCollectedItems[idx].imIconCNT;
            }
            else
            {
                imInventoryInfo.sprite = arrCollectedItems[idx].imIcon;
            }
            goButtonPictureDialog.SetActive(arrCollectedItems[idx].iPictureDialogLink > -1);
            // strDescription is a key that mainGame.getLoc turns into the shown text.
            tfInfo.text = mainGame.getLoc(arrCollectedItems[idx].strDescription);
        }
        else
        {
            bInfoVisible = false;
            goButtonPictureDialog.SetActive(false);
            mainGame.SetActiveAndFade(false, goInventoryInfoContainer);
            mainGame.SetActiveAndFade(false, goHUDBlurContainer, null, csMainGame.BLACK_FG_FADE_FAST_OUT);

            // Passes false so the nested ShowDisplay does not call ShowInfo again.
            if (bDisplayHideAsWell) { ShowDisplay(false, false); } // explicit false displayHideAsWell, because don't want to trigger re-triggering of showinfo since info is already hidden before we get here
        }
    }
    public void ToggleInfo()
    {
        // If the last index is out of range after removals, this hides the panel instead of
        // showing it.
        ShowInfo(!bInfoVisible, m_iLastShownInfoIdx);
    }

    public void ShowPicture()
    {
        // Relies on m_iLastShownInfoIdx, the item of the open panel, whose picture button is only
        // visible when that item has a link.
        mainGame.OnShowPictureDialog(true, arrCollectedItems[m_iLastShownInfoIdx].iPictureDialogLink);
    }

    public void OnCollectItem(string strName)
    {
        // Do a DEF search
        for (int i = 0; i < arrItemDefs.Length; i++)
        {
            // Compares the trimmed name with each definition and adds the first match; collecting
            // the same name twice adds it twice.
            if (arrItemDefs[i].strName == strName.Trim())
            {
                print("csInventory::OnCollectItem strName = " + strName);
                arrCollectedItems.Add(arrItemDefs[i]);

                UpdateDisplay();
                return;
            }
        }
        print("csInventory::OnCollectItem ***WARNING*** item not found, strName = " + strName);
    }

    public void OnDeleteItem(string strName, bool bUpdateDisplay = true)
    {
        // Moves the first held item with this name into arrDeletedItems, so CheckCollectedItem
        // still reports it by default; a name not held changes nothing.
        for (int i=0; i<arrCollectedItems.Count; i++)
        {
            if (arrCollectedItems[i].strName == strName)
            {
                arrDeletedItems.Add(arrCollectedItems[i]);
                arrCollectedItems.RemoveAt(i);
                break;
            }
        }

        // Callers removing several items can pass false and redraw once at the end.
        if (bUpdateDisplay)
        {
            UpdateDisplay();
        }
    }
    public void OnClear()
    {
        arrCollectedItems.Clear();
        arrDeletedItems.Clear();
        UpdateDisplay();
    }
    public InventoryItem GetAnyItem(string strName)
    {
        // Searches definitions, not held items, so any known item is found; an unknown name or a
        // null array gives null.
        if (arrItemDefs == null) { return null;  }

        for (int i = 0; i < arrItemDefs.Length; i++)
        {
            if (arrItemDefs[i] != null && arrItemDefs[i].strName == strName)
            {
                return arrItemDefs[i];
            }
        }
        return null;
    }

    public bool CheckCollectedItem(string strName, bool bCheckDeleted = true)
    {
        // By default an item counts if it is held now or was held and later deleted.
        if (bCheckDeleted)
        {
            return GetCollectedItem(strName) != null ||  GetDeletedItem(strName) != null;
        }
        else
        {
            return GetCollectedItem(strName) != null;
        }
    }   
    
    public InventoryItem GetCollectedItem(string strName)
    {
        for (int i=0; i<arrCollectedItems.Count; i++)
        {
            if (arrCollectedItems[i].strName == strName)
            {
                return arrCollectedItems[i];
            }
        }
        return null;
    }
    public InventoryItem GetDeletedItem(string strName)
    {
        for (int i = 0; i < arrDeletedItems.Count; i++)
        {
            if (arrDeletedItems[i].strName == strName)
            {
                return arrDeletedItems[i];
            }
        }
        return null;
    }

    private void UpdateDisplay()
    {
        int iV = 0;
        int iD = m_iDataOffset;
        print("csInventory::UpdateDisplay iV/iD = " + iV + ", " + iD + ", m_iDataOffset = " + m_iDataOffset);
        // Scroll buttons work only when items outnumber slots; otherwise the offset returns to 0
        // so every item shows from slot 0.
        if (arrCollectedItems.Count > arrGOInventoryDisplay.Length)
        {
            goButtonUp.GetComponent<Button>().interactable = true;
            goButtonDown.GetComponent<Button>().interactable = true;

        }
        else
        {
            iD = m_iDataOffset = 0;
            goButtonUp.GetComponent<Button>().interactable = false;
            goButtonDown.GetComponent<Button>().interactable = false;
        }

        // Fills slots from iD on. With 5 slots, 7 items and offset 2, slots 0 to 4 show items 2 to
        // 6; with 3 items, slots 0 to 2 show items 0 to 2 and the loop below hides slots 3 and 4.
        while (iV < arrGOInventoryDisplay.Length && iD < arrCollectedItems.Count)
        {

            // Changing to using CN, CNT, etc Image as own display sprite, and not concerning with mobot CN/CNT etc in/out
            string strLocale = mainGame.GetLocale();
            if (strLocale == "CN = " && arrCollectedItems[iD].imIconCN != null)
            {
                arrGOInventoryDisplay[iV].GetComponent<Image>().sprite = arrCollectedItems[iD].imIconCN;
            }
            else if (strLocale == "CNT = " && arrCollectedItems[iD].imIconCNT != null)
            {
                arrGOInventoryDisplay[iV].GetComponent<Image>().sprite = arrCollectedItems[iD].imIconCNT;
            }
            else
            {
                arrGOInventoryDisplay[iV].GetComponent<Image>().sprite = arrCollectedItems[iD].imIcon;
            }

            // A slot still moved or disabled from a drag is put back on its anchor from
            // arrGOInventoryPositions and made clickable again.
            if (arrGOInventoryDisplay[iV].transform.position != arrGOInventoryPositions[iV].transform.position
                || !arrGOInventoryDisplay[iV].GetComponent<Image>().raycastTarget || !arrGOInventoryDisplay[iV].GetComponent<Button>().enabled)
            {
                print("csInventory::UpdateDisplay ***WARNING*** fixing invenotry item not enabled! also out of position, possibly drag ended poorly. iV/iD = " + iV + ", " + iD);
                print(" ... curent: " + arrGOInventoryDisplay[iV].transform.position + ", expected " + arrGOInventoryPositions[iV].transform.position + ", raycast/Enabled = " + arrGOInventoryDisplay[iV].GetComponent<Image>().raycastTarget + ", " + arrGOInventoryDisplay[iV].GetComponent<Button>().enabled);

                arrGOInventoryDisplay[iV].GetComponent<Button>().enabled = true;
                arrGOInventoryDisplay[iV].GetComponent<Image>().raycastTarget = true;
                arrGOInventoryDisplay[iV].transform.position = arrGOInventoryPositions[iV].transform.position;
            }
            arrGOInventoryDisplay[iV].SetActive(true);

            iV++;
            iD++;
        }

        while (iV < arrGOInventoryDisplay.Length)
        {
            arrGOInventoryDisplay[iV].SetActive(false);
            iV++;
        }
    }
    public void OnScrollUp()
    {
        m_iDataOffset--;
        if (m_iDataOffset < 0) { m_iDataOffset = 0; }
        UpdateDisplay();
    }

    public void OnScrollDown()
    {
        m_iDataOffset++;
        // Keeps the last slot on the last item: 7 items and 5 slots allow an offset of at most 2.
        // If the items fit, this bound is negative, but UpdateDisplay then resets the offset to 0.
        if (m_iDataOffset > arrCollectedItems.Count - arrGOInventoryDisplay.Length)
        {
            m_iDataOffset = arrCollectedItems.Count - arrGOInventoryDisplay.Length;
        }
        UpdateDisplay();
    }

    void OnGUI()
    {
        // OnGUI can run several times a frame, so the cooldown counts calls, not frames; three
        // calls pass between wheel steps.
        if (m_iScrollCooldown > 0)
        {
            m_iScrollCooldown--;
        }
        // The up button stands for whether the list can scroll, as UpdateDisplay sets both buttons
        // together.
        if (goButtonUp.GetComponent<Button>().interactable && m_iScrollCooldown == 0)
        {
            if (Input.mouseScrollDelta.y > 0)
            {
                m_iScrollCooldown = 3;
                OnScrollUp();
            }
            else if (Input.mouseScrollDelta.y < 0)
            {
                m_iScrollCooldown = 3;
                OnScrollDown();
            }
        }
    }

    public void OnShowItem(int iVisualIdx)
    {
        // Slot numbers start at the top of the visible window, so the offset turns a slot into an
        // item: offset 2 and slot 1 give item 3.
        int iRealIdx = iVisualIdx + m_iDataOffset;
        print("csInventory::OnShowItem idx/iVisualIdx/iLastInfoIdx = " +iRealIdx +", "+ iVisualIdx +", "+ iLastInfoIdx + ", bInfoVisible = " + bInfoVisible+ ", iiDragging null = " + (iiDragging==null));

        // Clicks arriving during a drag are ignored.
        if (iiDragging != null) { return; }

        // A second click on the item whose panel is open closes the panel but, through the false
        // flag, leaves the bar open.
        if (iLastInfoIdx == iRealIdx && bInfoVisible)
        {
            iLastInfoIdx = -1;
            ShowInfo(false, iLastInfoIdx, false);
        }
        else
        {
            iLastInfoIdx = iRealIdx;
            ShowInfo(true, iLastInfoIdx);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // The exit check is off while dragging, so carrying an item out of the bar doesn't close
        // it mid-drag.
        goMouseExitHandler.GetComponent<csInventoryBGHandler>().SetMouseEnter(false);
        goMouseExitHandler.SetActive(false);

        GameObject dragObj = eventData.pointerDrag;
        for (int i = 0; i < arrGOInventoryDisplay.Length; i++)
        {
            if (dragObj == arrGOInventoryDisplay[i])
            {
                // The dragged slot stops acting as a button and stops catching raycasts, so what
                // lies under the pointer can be hit while it moves.
                arrGOInventoryDisplay[i].GetComponent<Button>().enabled = false;
                arrGOInventoryDisplay[i].GetComponent<Image>().raycastTarget = false;
                // Maps the slot to its item through the current offset, as OnShowItem does.
                iiDragging = arrCollectedItems[i + m_iDataOffset];
                break;
            }
        }
        print("csInventory::OnDragBegin iiDragging.strName " + (iiDragging == null ? "null" : iiDragging.strName));
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        print("csInventory::OnEndDrag");

        // The exit check comes back and runs once now, so after any drop the bar closes unless the
        // info panel is open.
        goMouseExitHandler.SetActive(true);
        OnMouseExitBG();

        iiDragging = null;
        bool bFound = false;

        GameObject dragObj = eventData.pointerDrag;
        for (int i = 0; i < arrGOInventoryDisplay.Length; i++)
        {
            if (dragObj == arrGOInventoryDisplay[i])
            {
                bFound = true;
                print("csInventory::OnEndDrag enabling arrGOInventoryDisplay[" + i + "]");
                arrGOInventoryDisplay[i].GetComponent<Button>().enabled = true;
                arrGOInventoryDisplay[i].GetComponent<Image>().raycastTarget = true;

                if (arrGOInventoryDisplay[i].transform.position != arrGOInventoryPositions[i].transform.position)
                {
                    arrGOInventoryDisplay[i].transform.position = arrGOInventoryPositions[i].transform.position;
                    print("csInventory::OnEndDrag ***WARNING*** fixing inventory item out of position, drag ended badly?");
                }
                break;
            }
        }
        // Also restores any slot the loop above did not match.
        UpdateDisplay();

        if (!bFound) { print("csInventory::OnEndDrag ***WARNING*** drag did not complete correctly"); }
    }

    public string GetDraggingItem()
    {
        return (iiDragging==null)? null: iiDragging.strName;
    }
}
