/*
 * Shows the save/load screen, which works in load or save mode as mainGame reports each time the
 * menu is enabled. On enable it sets the titles and buttons for that mode, reads every page/slot
 * save file from the persistent data path into a cache grid, and a moment later draws page 0. Page
 * buttons redraw six slot displays from that cache, rebuilding each thumbnail sprite from raw
 * image bytes. Clicking a slot either hands the cached data to mainGame or writes the current game
 * data to disk. Writing over an occupied slot first asks through a yes/no dialog, whose accept
 * callback calls OnSave(true).
 */
using System;
using UnityEngine;
using TMPro;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class csLoadMenu : MenuBase
{
    // 	VARS -----------------
    public csMainGame mainGame;
    public GameObject   goTitleSave;
    public GameObject   goTitleLoad;
    public GameObject   goBtnSave;
    public GameObject   goBtnLoad;
    public GameObject   goPageHL;
    public GameObject   goYesNo;
    public GameObject[] arrPages = new GameObject[0];
    public cSlotDisplay[] arrSlotDisplays = new cSlotDisplay[0];

    private bool        bIsLoad = true;
    private int         iPageIdx;
    private int         iSaveSlotIdx;
    /// <summary>
    /// Cache of save data indexed [page, slot], where null means the slot is empty or its file
    /// could not be read. OnEnable fills it and OnSave updates it, while OnBtnPage and OnLoad read
    /// only from it and never touch the disk.
    /// </summary>
    private csSaveData[,] mapSaves = new csSaveData[10, 6];

    /// <summary>
    /// Paths are built as persistentDataPath + "/save_" + page + "-" + slot + ".wsSave", so page 1
    /// slot 3 becomes ".../save_1-3.wsSave".
    /// </summary>
    private const string STR_FILENAME   = "/save_";
    private Rect rectSmall;
    private Vector2 v2ZeroZero = new Vector2(0, 0);

    [Serializable]
    public class cSlotDisplay
    {
        public GameObject go;
        public TextMeshProUGUI tfDescription;
        public Image im;
    }

    // 	SLOTS ----------------
    private void Start() { 
        print("csLoadMenu::Start");
        rectSmall = new Rect(0, 0, csMainGame.SAVELOAD_WIDTH, csMainGame.SAVELOAD_HEIGHT);
    }
    //---------
    private void OnEnable() { 
        // The mode is read again on every enable, so the same object serves as both the load
        // screen and the save screen.
        bIsLoad = mainGame.GetSaveLoadIsLoad();
        print("csLoadMenu::OnEnable bIsLoad = " + bIsLoad + ", Application.persistentDataPath  = " + Application.persistentDataPath);
        SetupScreenView();
        BinaryFormatter bf = new BinaryFormatter();
        for (int iP = 0; iP < arrPages.Length; iP++)
        {
            for (int iS = 0; iS < arrSlotDisplays.Length; iS++)
            {
                string strSavePath = Application.persistentDataPath + STR_FILENAME + iP + "-" + iS + ".wsSave";
                if (File.Exists(strSavePath))
                {
                    print("csLoadMenu::OnEnable FOUND strSavePath = " + strSavePath);
                    FileStream fs = new FileStream(strSavePath, FileMode.Open);
                    // An unreadable save shows as an empty slot; the file is closed either way.
                    try { mapSaves[iP, iS] = bf.Deserialize(fs) as csSaveData; }
                    catch (System.Runtime.Serialization.SerializationException) { mapSaves[iP, iS] = null; }
                    finally { fs.Close(); }
                }
                else { mapSaves[iP, iS] = null; }
            }//iS
        }//iP
        // Page 0 is drawn by OnEnableContinue, which runs 0.01 s later rather than directly here.
        Invoke("OnEnableContinue", 0.01f);
    }//OnEnable
    public void OnEnableContinue(){
        print("csLoadMenu::OnEnableContinue bIsLoad = " + bIsLoad);
        OnBtnPage(0);
    }
    //---------
    private void OnDisable() { 
    }
    //---------
    // override
    public override void HandleInputNav() { 
        print("csLoadMenu::HandleInputNav cur = " + EventSystem.current.currentSelectedGameObject);
        // Only when nothing is selected does navigation fall back to the first slot, so keyboard
        // or controller input always has a target.
        if (EventSystem.current.currentSelectedGameObject == null)
            EventSystem.current.SetSelectedGameObject(arrSlotDisplays[0].go);
    }//HandleInputNav
    //---------
    public override void HandleBackAction() { 
        OnBtnBack();
    }    // HandleBackAction    
    // 	SLOTS ---------------- BUTTON
    public void OnBtnBack(){ 
        mainGame.OnGoBack();
    }
    public void OnBtnExit() { 
        mainGame.OnMenuExit();
    }
    // swap between load and save
    public void OnBtnSwapStates() { 
        // Switching from load to save needs mainGame to allow saving, while switching from save
        // back to load is always allowed.
        if (bIsLoad && mainGame.GetSaveAvailable())
            mainGame.OnMenuSaveLoad(false);
        else if (!bIsLoad)
            mainGame.OnMenuSaveLoad(true);
    }
    private void SetupScreenView() { 
        // setup
        if (bIsLoad){ 
            goTitleSave.SetActive(false);
            goBtnSave.SetActive(mainGame.GetSaveAvailable());
            goTitleLoad.SetActive(true);
            goBtnLoad.SetActive(false);
        }
        else { 
            goTitleSave.SetActive(true);
            goBtnSave.SetActive(false);
            goTitleLoad.SetActive(false);
            goBtnLoad.SetActive(true);
        }
    }    // SetupScreenView()
    public void OnBtnPage(int iPage = 0) { 
        print("csLoadMenu::OnBtnPage iPage = " + iPageIdx);
        iPageIdx = iPage;
        // Moves the highlight onto the chosen page's button.
        goPageHL.transform.position = arrPages[iPageIdx].transform.position;
        // update all showing slot data
        for (int iS = 0; iS < 6; iS++)
        {
            if (mapSaves[iPageIdx, iS] == null) { 
                arrSlotDisplays[iS].tfDescription.text = "";
                arrSlotDisplays[iS].im.enabled = false;
            }
            else { 
                arrSlotDisplays[iS].im.enabled = true;
                Texture2D tex = new Texture2D(csMainGame.SAVELOAD_WIDTH, csMainGame.SAVELOAD_HEIGHT, TextureFormat.RGB24, false);
                // arrImg is expected to hold raw RGB24 bytes, 3 per pixel for SAVELOAD_WIDTH ×
                // SAVELOAD_HEIGHT pixels.
                tex.LoadRawTextureData(mapSaves[iPageIdx, iS].arrImg);
                tex.Apply();
                Sprite sprite = Sprite.Create(tex, rectSmall, v2ZeroZero, 1);                

                // Destroying the old sprite and its texture before replacing them keeps repeated
                // page redraws from piling up textures in memory.
                if (arrSlotDisplays[iS].im.sprite) { 
                    Destroy(arrSlotDisplays[iS].im.sprite.texture);
                    Destroy(arrSlotDisplays[iS].im.sprite);
                }
                arrSlotDisplays[iS].im.sprite = sprite;
                arrSlotDisplays[iS].tfDescription.text = mapSaves[iPageIdx, iS].strDate;
            }
        }//iS

        EventSystem.current.SetSelectedGameObject(arrSlotDisplays[0].go);
    }// OnBtnPage()
    // switch between load and save behavior
    public void OnBtnSlot(int iSlot) { 
        print("csLoadMenu::OnBtnSlot iSlot = " + iSlot);
        // The slot index is stored so that OnSave, OnLoad and the later dialog callback all act on
        // the same page and slot.
        iSaveSlotIdx = iSlot;
        if (bIsLoad)
            OnLoad();
        else OnSave();
    }// OnBtnSlot()
    public void OnSave(bool bAcceptedAlready = false) {
        // have nothing there
        if (mapSaves[iPageIdx, iSaveSlotIdx] == null | bAcceptedAlready)
        {
            string strSavePath = Application.persistentDataPath + STR_FILENAME + iPageIdx + "-" + iSaveSlotIdx + ".wsSave";
            print("csLoadMenu::OnSave page/slot = " + iPageIdx +"/"+iSaveSlotIdx + ", strSavePath = " + strSavePath);
            csSaveData newSaveData = mainGame.GetSaveData(); 
            // FileMode.Create replaces any existing file for this slot.
            FileStream fs = new FileStream(strSavePath, FileMode.Create);
            BinaryFormatter bf = new BinaryFormatter();
            bf.Serialize(fs, newSaveData);
            fs.Close();
            // Updating the cache with the saved object lets the refresh show the new thumbnail and
            // date without reading the file again.
            mapSaves[iPageIdx, iSaveSlotIdx] = newSaveData;
            OnBtnPage(iPageIdx); // refresh
        }//mapSaves[iPageIdx, iSaveSlotIdx] == null)
        else
        {// ask to overwrite
            print("csLoadMenu::OnSave Asking ... ");
            // Accepting calls OnSave(true) for the same page and slot, while cancelling leaves the
            // slot untouched.
            goYesNo.GetComponent<csYesNoDialog>().SetShowDialog(true,
                                                   "SaveOverrideConfirm",
                                                   OnBtnYesNo_Accept,
                                                   OnBtnYesNo_Cancel);
        }
    }// OnSave()
    public void OnLoad() {
        print("csLoadMenu::OnLoad page/slot = " + iPageIdx + "/" + iSaveSlotIdx);
        // An empty slot only logs a warning, and nothing is loaded.
        if (mapSaves[iPageIdx, iSaveSlotIdx] == null)
            print("csLoadMenu::OnLoad **warning** file does not exist! iPageIdx/iSaveSlotIdx = " + iPageIdx + "/" + iSaveSlotIdx);
        else
        { 
            mainGame.SetLoadedData(mapSaves[iPageIdx, iSaveSlotIdx]);
        }
    }// OnLoad()
    public int OnBtnYesNo_Cancel(){
        return 0;
    }
    public int OnBtnYesNo_Accept(){
        OnSave(true);
        return 0;
    }
}//csLoadMenu
