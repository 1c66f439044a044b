using UnityEngine;

/// <summary>
/// Shows goTarget on each enable when the named event's world presence equals
/// bEnableIfTreggeredOnce.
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
        goTarget.SetActive(csMainGame.GetHasWorldPresence(strTriggerOnceName) == bEnableIfTreggeredOnce);
	}
}
