/*
 * Closes the inventory bar when the pointer leaves this background: each frame it raycasts the
 * mouse position through the EventSystem and, once the pointer has been over this object, calls
 * inventory.OnMouseExitBG when it no longer is.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class csInventoryBGHandler : MonoBehaviour
{
    [SerializeField] public csInventory inventory;
    [SerializeField] public RectTransform imgRectTransform;
    [SerializeField] public Canvas parentCanvas;

    bool bMouseEntered = false;

	// Start is called before the first frame update
	void Start()
    {
        
    }

    /// <summary>
    /// csInventory passes false at drag start, so no leave is reported until the pointer has been
    /// over the object again.
    /// </summary>
    public void SetMouseEnter(bool bEnter)
    {
        bMouseEntered = bEnter;
    }

    // Update is called once per frame
    void Update()
    {
        bool bHit = GetEventSystemRaycastResultsVsThis();
        if (!bMouseEntered && bHit)
        {
            bMouseEntered = true;
        }
        if (!bHit && bMouseEntered)
        {
            inventory.OnMouseExitBG();
            bMouseEntered = false;
        }
    }

    private bool GetEventSystemRaycastResultsVsThis()
    {
        PointerEventData data = new PointerEventData(EventSystem.current);
        data.position = Input.mousePosition;
        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(data, raycastResults);
        for (int i = 0; i < raycastResults.Count; i++)
        {
            // Matches by GameObject name, so any hit object with the same name counts.
            if (raycastResults[i].gameObject.name == base.name)
            {
                return true;
            }
        }
        return false;
    }

}
