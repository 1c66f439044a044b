using UnityEngine;

/// <summary>
/// Shows goTarget on each enable when the named event is recorded as a world presence.
/// </summary>
public class csEnableIfTriggerOnce : MonoBehaviour
{
    public csMainGame csMainGame;
    public string strTriggerOnceName;
    public bool bEnableIfTreggeredOnce;

    public GameObject goTarget;

	private void OnEnable()
	{
        if (csMainGame == null)
        {
            csMainGame = FindObjectOfType<csMainGame>();
        }
        // bEnableIfTreggeredOnce is not read, so the target is always shown when the event is
        // present.
        goTarget.SetActive(csMainGame.GetHasWorldPresence(strTriggerOnceName));
	}
}
