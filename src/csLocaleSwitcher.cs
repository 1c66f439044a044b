/*
 * Sets imTarget's sprite to one of three locale images chosen by a locale string. A missing target
 * or any string other than the three exact cases leaves the sprite unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

public class csLocaleSwitcher : MonoBehaviour {
    public Image imTarget;
    public Sprite spEnglish;
    public Sprite spCN_S;
    public Sprite spCN_T;

    void Start () {
    }//Start

    public void SetLocaleForSwitcher(string strLocale) { 
        if (imTarget != null) { 
            // Each match must be exact, including the " = " suffix.
            switch (strLocale) { 
                case "EN = ": { if (imTarget) imTarget.sprite = spEnglish; break;  }
                case "CN = ": { if (imTarget) imTarget.sprite = spCN_S; break;  }
                case "CNT = ": { if (imTarget) imTarget.sprite = spCN_T; break;  }
            }// switch
        }// if imTarget
    }// SetLocaleForSwitcher()
}//csLocaleSwitcher
