/*
 * Acts as a UI drop target that unlocks goLockedItem when the inventory item named
 * strItemActivateLock is dropped on it. The unlock is stored as csMainGame world presence keyed by
 * that item name. CheckedLockedItem reapplies that state on Start, on every enable, on main-menu
 * entry and on load. Items listed in arrItemStepLoads trigger a direct step load instead of the
 * wrong-item message. Every drop ends the inventory drag.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class csDragEnable : MonoBehaviour, IDropHandler
{
    public csMainGame csMainGame;
    public csInventory csInventory;

    public bool bRemoveFromInvenotryOnUse = true;

    [Space(20)]
    public string strItemActivateLock;
    public bool bDisableEnablederOnDrop;
    public GameObject goLockedItem;

    [Space(20)]
    public string strWrongItemMessage = "Drag_Wrong_Item";

    [Space(20)]
    public List<string> arrItemStepLoads;
    public string strStepLoad;




    void Start()
    {
        if (csMainGame == null)
        {
            csMainGame = FindObjectOfType<csMainGame>();
        }
        csMainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);
        csMainGame.eventLoad.AddListener(onEventMainMenuEnter);
        CheckedLockedItem();
    }

    void OnEnable()
    {
        CheckedLockedItem();        
    }

    void onEventMainMenuEnter()
    {
        CheckedLockedItem();
    }

    /// <summary>
    /// Does nothing without goLockedItem. Once unlocked, the target hides itself only if
    /// bDisableEnablederOnDrop is set. While still locked, it re-activates itself.
    /// </summary>
    private void CheckedLockedItem()
    {
        if (goLockedItem != null)
        {
            if (csMainGame.GetHasWorldPresence(strItemActivateLock))
            {
                goLockedItem.SetActive(true);
                if (bDisableEnablederOnDrop)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                goLockedItem.SetActive(false);
                gameObject.SetActive(true);
            }
        }
    }

	public void OnDrop(PointerEventData eventData)
	{
        if (csInventory == null)
        {
            csInventory = FindObjectOfType<csInventory>();
        }
        // This is the name of the item currently being dragged from the inventory.
        string strDraggingItem = csInventory.GetDraggingItem();
        print("csDragEnable::OnDrop strDraggingItem = " + strDraggingItem + ", strItemActivateLock = " + strItemActivateLock);

        if (strItemActivateLock == strDraggingItem)
        {
            if (bRemoveFromInvenotryOnUse)
            {
                csInventory.OnDeleteItem(strItemActivateLock, false);
            }
            if (goLockedItem!= null)
            {
                goLockedItem.SetActive(true);
            }

            csMainGame.AddWorldPresence(strItemActivateLock, true);
        }
        else if (!string.IsNullOrEmpty(strWrongItemMessage) && !arrItemStepLoads.Contains(strDraggingItem))
        {
            // The message shows only for an item that neither unlocks this target nor is listed in
            // arrItemStepLoads.
            csMainGame.ShowDialogBottom(strWrongItemMessage);
        }

        // The drag is ended whether or not the item matched.
        csInventory.OnEndDrag(eventData);

        // This check is independent of the unlock, so an item that both matches and is listed both
        // unlocks and loads strStepLoad.
        if (arrItemStepLoads.Contains(strDraggingItem))
        {
            csMainGame.OnDirectStepLoad(strStepLoad);
        }


        // Hidden once used, as by CheckedLockedItem; a wrong item leaves it in place.
        if (bDisableEnablederOnDrop && strItemActivateLock == strDraggingItem)
        {
            gameObject.SetActive(false);
        }

    }

}
