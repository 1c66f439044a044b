/*
 * Sets goTarget active on each enable when the inventory reports strInventoryItem as collected,
 * passing bAndCheckDeleted to that check.
 */
using UnityEngine;

public class csEnableIfInventory : MonoBehaviour
{
    public csInventory csInventory;
    public string strInventoryItem;
    public bool bAndCheckDeleted;

    public GameObject goTarget;

	private void OnEnable()
	{
        if (csInventory == null)
        {
            csInventory = FindObjectOfType<csInventory>();
        }
        goTarget.SetActive(csInventory.CheckCollectedItem(strInventoryItem, bAndCheckDeleted));
	}
}
