/*
 * Empty virtual handlers for advance, back and navigation input, overridden per menu.
 */
using UnityEngine;

public class MenuBase : MonoBehaviour
{


    public virtual void HandleAdvanceAction()
    {
    }

    public virtual void HandleBackAction()
    {
    }

    public virtual void HandleInputNav()
    {
    }
}
