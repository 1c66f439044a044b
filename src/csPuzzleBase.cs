/*
 * Base puzzle with default no-op hooks. Closing asks the scene's main game object to hide the
 * puzzle, and OnSolved throws unless a subclass overrides it.
 */
using System.Collections.Generic;
using UnityEngine;

public class csPuzzleBase : MonoBehaviour
{

    public virtual void Init()
    {

    }

    public virtual void SetLocale(string strLocale)
    {

    }

    public virtual void OnClose()
    {
        OnClose(false);
    }

    public virtual List<float> GetSaveState()
    {
        return null;
    }

    public virtual void SetSaveState(List<float> saveData)
    {
        
    }

    public virtual void OnClose(bool bSolved)
    {
        // The main game is looked up by type at call time, since the base class holds no reference
        // to it.
        FindObjectOfType<csMainGame>().ShowPuzzle(false, null, bSolved);
    }

    public virtual void OnSolved(bool bSkipped = false)
    {
        throw new System.Exception("csPuzzleBase::OnSolved not implemented!");
    }

    public virtual bool GetHasHints()
    {
        return false;
    }

    public virtual List<string> GetHints()
    {
        return null;
    }


}
