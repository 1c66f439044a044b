/*
 * Shows or hides a popup image picked by index from a list of per-language sprites, with fading
 * done by the main game.
 */
using UnityEngine;
using UnityEngine.UI;

public class csPictureDialog : MonoBehaviour 
{
    [System.Serializable]
    public class cImages {
        public Sprite img_EN;
        public Sprite img_CN;
        public Sprite img_CNT;

    }


    public csMainGame mainGame;

    public GameObject goSelf;

    public Image imMain;

    public cImages[] arrImages;


    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void Show(bool bShow, int idx)
    {
        // An index outside the array hides the dialog, the same as bShow false.
        if (bShow && -1 < idx && idx < arrImages.Length)
        {
            mainGame.SetActiveAndFade(true, goSelf, null);
            string strLoc = mainGame.GetLocale();
            // Each Chinese sprite is used only when it is set; a missing one, or any other locale,
            // falls back to the English sprite.
            if (strLoc == "CN = " && arrImages[idx].img_CN != null)
            {
                imMain.sprite = arrImages[idx].img_CN;
            }
            else if (strLoc == "CNT = " && arrImages[idx].img_CNT != null)
            {
                imMain.sprite = arrImages[idx].img_CNT;
            }
            else
            {
                imMain.sprite = arrImages[idx].img_EN;
            }
        }
        else
        {
            mainGame.SetActiveAndFade(false, goSelf, null);
        }

    }

    public void OnBtn_Close()
    {
        Show(false, 0);
    }


}
