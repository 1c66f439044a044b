/*
 * Fires a static event each time the size of this UI element's rect changes, so listeners can
 * react to resolution changes without holding a reference to a tracker.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class csResolutionTracker : UIBehaviour
{
    /// <summary>
    /// The event is static, so every tracker fires the same listeners.
    /// </summary>
    [HideInInspector]
    public static UnityEvent eventResolutionChange = new UnityEvent();

    //--------------------------------------------------------
    protected override void OnRectTransformDimensionsChange()
    {
        print("csResolutionTracker::OnRectTransformDimensionsChange Screen = " + Screen.width + " x " + Screen.height);
        base.OnRectTransformDimensionsChange();
        eventResolutionChange.Invoke();
    }
}
