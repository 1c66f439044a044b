/*
 * Swaps the cursor for txCursor while the pointer is over this object, and restores the default
 * cursor on exit or when the object is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class csCursorHandler : MonoBehaviour, IPointerExitHandler, IPointerEnterHandler
{
    public Texture2D txCursor;

    public void OnPointerEnter(PointerEventData pointerEventData)
    {
        // The hotspot sits at the texture centre, e.g. (16, 16) for a 32 by 32 texture.
        int ix = txCursor.width / 2;
        int iy = txCursor.height / 2;

        Vector2 hotspot = new Vector2(ix, iy);

        Cursor.SetCursor(txCursor, hotspot, CursorMode.ForceSoftware);
    }

    public void OnPointerExit(PointerEventData pointerEventData)
    {
        Cursor.SetCursor(null, Vector2.zero, CursorMode.ForceSoftware);
    }

    public void OnDisable()
    {
        OnPointerExit(null);
    }
}
