/*
 * Handles drops for several items at once, using parallel arrays: arrStrItemLocks[i] unlocks
 * arrGoLockedItems[i]. Unlocked state lives in csMainGame world presence and is reapplied on
 * Start, on enable, on main-menu entry and on load. When goNewParentForAllChildren is set, a drop
 * moves all children of the unlocked object under that parent. The children's original parents are
 * recorded in mapArrOriginalParents. If the object later becomes inactive, those recorded children
 * are moved back. arrGoLockedItems needs at least as many entries as arrStrItemLocks.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

public class csDragEnableMulti : MonoBehaviour, IDropHandler
{
    public csMainGame csMainGame;
    public csInventory csInventory;
    /// <summary>
    /// Item names matched by string equality against the dragged item.
    /// </summary>
    public string[] arrStrItemLocks;
    public GameObject[] arrGoLockedItems;

    public bool bRemoveFromInvenotryOnUse = true;

    public GameObject goNewParentForAllChildren;
    /// <summary>
    /// Keyed by item name, this holds each moved child with the parent it came from;
    /// CheckedLockedItems uses it to restore them.
    /// </summary>
    public Dictionary<string, List<(Transform child, Transform originalParent)>> mapArrOriginalParents = new Dictionary<string, List<(Transform child, Transform originalParent)>>();

    void Start()
    {
        csMainGame.eventMainMenuEnter.AddListener(onEventMainMenuEnter);
        csMainGame.eventLoad.AddListener(onEventMainMenuEnter);
        CheckedLockedItems();
    }

    void OnEnable()
    {
        CheckedLockedItems();
    }

    void onEventMainMenuEnter()
    {
        CheckedLockedItems();
    }

    private void CheckedLockedItems()
    {
        for (int i = 0; i < arrStrItemLocks.Length; ++i)
        {
            arrGoLockedItems[i].SetActive(csMainGame.GetHasWorldPresence(arrStrItemLocks[i]));

            // Children are moved back only for objects that are now inactive, meaning their item
            // has no world presence.
            if(!arrGoLockedItems[i].activeSelf)
            {
                if(goNewParentForAllChildren && mapArrOriginalParents.ContainsKey(arrStrItemLocks[i]))
                {
                    foreach((Transform child, Transform originalParent) in mapArrOriginalParents[arrStrItemLocks[i]])
                    {
                        child.SetParent(originalParent);
                    }
                }
            }
        }
    }

    public void OnDrop(PointerEventData eventData)
    {
        string strDraggingItem = csInventory.GetDraggingItem();
        print("csDragEnableMulti::OnDrop strDraggingItem = " + strDraggingItem + ", arrStrItemLocks = " + arrStrItemLocks);

        for (int i = 0; i < arrStrItemLocks.Length; ++i)
        {
            if (arrStrItemLocks[i] == strDraggingItem)
            {
                arrGoLockedItems[i].SetActive(true);

                if(!mapArrOriginalParents.ContainsKey(strDraggingItem))
                {
                    mapArrOriginalParents.Add(strDraggingItem, new List<(Transform child, Transform originalParent)>());
                }
                List<(Transform child, Transform originalParent)> list = mapArrOriginalParents[strDraggingItem];

                if (goNewParentForAllChildren)
                {
                    // The loop always takes child 0 because SetParent removes it from this
                    // transform and lowers childCount. Taking child 2 of 3, for example, would
                    // skip children.
                    while (arrGoLockedItems[i].transform.childCount > 0)
                    {
                        list.Add((arrGoLockedItems[i].transform.GetChild(0), arrGoLockedItems[i].transform));
                        arrGoLockedItems[i].transform.GetChild(0).transform.SetParent(goNewParentForAllChildren.transform);
                    }
                }

                csMainGame.AddWorldPresence(strDraggingItem, true);

                if(bRemoveFromInvenotryOnUse)
                {
                    csInventory.OnDeleteItem(strDraggingItem, true);
                }

                // Only the first matching index is handled for a drop.
                break;
            }
        }
        csInventory.OnEndDrag(eventData);
    }
}
