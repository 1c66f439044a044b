/*
 * Keeps the player's options and progress in one JSON file under Application.persistentDataPath,
 * and drives the config menu's sliders, window-mode buttons and language buttons. Init loads the
 * file or falls back to defaults. It then pushes every value out to the audio players, mainGame
 * and extraMenu, and replays the saved window mode and locale through the button handlers. Control
 * callbacks change m_optionsSaveData in memory; SaveChanges writes it back when the menu is
 * disabled, when a new step is seen and when the first-dialog flag is set. Init has to run first,
 * since most methods read m_optionsSaveData, which only Init creates.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class csConfigMenu : MenuBase
{
    public csMainGame mainGame;
    public csExtraMenu extraMenu;
    public csAudioPlayer AudioPlayerSFX, AudioPlayerMusic;

    public Slider sliderSFX, sliderMusic, sliderText, sliderAuto;
    public Button btnWindow, btnFullscreen;
    public GameObject goWindowHL;
    public Button btnEnglish, btnCN_S, btnCN_T;
    public GameObject goLocHL;

    public GameObject goSave;

    private const string STR_FILENAME = "/options.wsSave";
    private string m_strSavePath;

    [System.Serializable]
    public class csOptionsSaveData
    {
        public float fSliderSFX;
        public float fSliderMusic;
        public float fSliderText;
        public float fSliderAuto;
        public bool bFullScreen;
	    public string strLocale;
        public bool bSeenFirstDialog;
        public int[] arrGallery;
        public int[] arrEndings;
        public string[] arrSeenSteps;
    }

    /// <summary>
    /// Step names the player has already seen; kept as a list at runtime and copied into
    /// arrSeenSteps only when saving.
    /// </summary>
    private List < string > m_arrSeenSteps = new List< string >();
    private csOptionsSaveData m_optionsSaveData;
    
    public void Init()
    {
        m_strSavePath = Application.persistentDataPath + STR_FILENAME;
        
        // Subscribed before the saved window mode is applied, so the replay below also runs
        // onEventResolutionChange.
        csResolutionTracker.eventResolutionChange.AddListener(onEventResolutionChange);

        print("csConfigMenu::Init SEARCHING strSavePath = " + m_strSavePath);

        if(File.Exists(m_strSavePath))
        {
            print("csConfigMenu::Init FOUND strSavePath = " + m_strSavePath);

            // A file that JsonUtility cannot parse throws ArgumentException and is treated like a
            // missing file, so defaults are used.
            try
            {
                m_optionsSaveData = JsonUtility.FromJson<csOptionsSaveData>(File.ReadAllText(m_strSavePath));
            }
            catch (System.ArgumentException)
            {
                m_optionsSaveData = null;
            }
        }

        // Defaults are every slider at .5, windowed, the English key and the first dialog not yet
        // seen; gallery, endings and seen steps stay null.
        if (m_optionsSaveData == null)
        {
            print("csConfigMenu::Init DEFAULTING ...");

            m_optionsSaveData = new csOptionsSaveData();
            m_optionsSaveData.fSliderSFX = .5f;
            m_optionsSaveData.fSliderMusic = .5f;
            m_optionsSaveData.fSliderText = .5f;
            m_optionsSaveData.fSliderAuto = .5f;
            m_optionsSaveData.bFullScreen = false;

            m_optionsSaveData.strLocale = "EN = ";
            m_optionsSaveData.bSeenFirstDialog = false;
        }

        sliderSFX.value = m_optionsSaveData.fSliderSFX;
        AudioPlayerSFX.SetVolume(sliderSFX.value);

        sliderMusic.value = m_optionsSaveData.fSliderMusic;
        AudioPlayerMusic.SetVolume(sliderMusic.value);

        sliderText.value = m_optionsSaveData.fSliderText;
        mainGame.SetSpeedText(sliderText.value);

        sliderAuto.value = m_optionsSaveData.fSliderAuto;
        mainGame.SetSpeedAuto(sliderAuto.value);

        extraMenu.SetSaveDataGallery(m_optionsSaveData.arrGallery);
        extraMenu.SetSaveDataEndings(m_optionsSaveData.arrEndings);

        // A file saved without seen steps leaves the array null, which becomes an empty list.
        m_arrSeenSteps = m_optionsSaveData.arrSeenSteps == null ? new List<string>() : m_optionsSaveData.arrSeenSteps.ToList();

        print("csConfigMenu::Init data = " + m_optionsSaveData.fSliderSFX + ", " + m_optionsSaveData.fSliderMusic + ", " + m_optionsSaveData.fSliderText + ", " + m_optionsSaveData.fSliderAuto + ", " + m_optionsSaveData.bFullScreen + ", " + m_optionsSaveData.strLocale + ", " + (m_optionsSaveData.arrGallery == null ? "null" : "" + m_optionsSaveData.arrGallery.Length) + ", "  + (m_optionsSaveData.arrEndings == null ? "null" : "" + m_optionsSaveData.arrEndings.Length) + ", " + "" + m_arrSeenSteps.Count());

        // The saved window mode is applied through the button handlers, which also set the
        // highlight and the flag.
        if (m_optionsSaveData.bFullScreen)
        {
            OnBtnFullscreen();
        }
        else
        {
            OnBtnWindow();
        }

	    // A locale string matching none of the three keys calls no locale setter and leaves the
	    // highlight where it is.
	    switch(m_optionsSaveData.strLocale)
	    {
		    case "EN = ":
			    OnBtnEnglish();
		    break;

		    case "CN = ":
			    OnBtnCN_S();
		    break;

		    case "CNT = ":
			    OnBtnCN_T();
		    break;
	    }
    }

    /// <summary>
    /// Mirrors Screen.fullScreen into the saved flag and moves the window-mode highlight onto the
    /// matching button.
    /// </summary>
    public void onEventResolutionChange()
    {
        m_optionsSaveData.bFullScreen = Screen.fullScreen;
        
        if(m_optionsSaveData.bFullScreen)
        {
            goWindowHL.transform.position = btnFullscreen.transform.position;
        }
        else
        {
            goWindowHL.transform.position = btnWindow.transform.position;
        }
    }

    public bool GetSeenFirstDialog()
    {
        return m_optionsSaveData.bSeenFirstDialog;
    }

    public void SetSeenFirstDialog(bool bSeen)
    {
        m_optionsSaveData.bSeenFirstDialog = bSeen;

        SaveChanges();
    }

    /// <summary>
    /// Shows the save button only when mainGame reports a save is possible, then puts both
    /// highlights back on the buttons for the stored window mode and locale.
    /// </summary>
    private void OnEnable()
    {        
        goSave.SetActive(mainGame.GetSaveAvailable());

        // keep light in place
        if (m_optionsSaveData.bFullScreen)
        {
            goWindowHL.transform.position = btnFullscreen.transform.position;
        }
        else
        {
            goWindowHL.transform.position = btnWindow.transform.position;
        }

	    switch(m_optionsSaveData.strLocale)
	    {
		    case "EN = ":
			goLocHL.transform.position = btnEnglish.transform.position;
		    break;

		    case "CN = ":
			goLocHL.transform.position = btnCN_S.transform.position;
		    break;

		    case "CNT = ":
			goLocHL.transform.position = btnCN_T.transform.position;
		    break;
	    }
    }

    /// <summary>
    /// Closing the menu always writes the file, so slider, window and language changes are saved
    /// together here.
    /// </summary>
    private void OnDisable()
    {
        SaveChanges();
    }

    public override void HandleBackAction()
    {
        OnBtnBack();
    }

    /// <summary>
    /// Gives the window button focus when nothing is selected, so navigation input has a starting
    /// point.
    /// </summary>
    public override void HandleInputNav()
    {
        if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == null)
        {
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(btnWindow.gameObject);
        }
    }

    /// <summary>
    /// Returns true and saves at once only the first time a step name is reported; repeats return
    /// false without writing.
    /// </summary>
    public bool NotifySeenStepName (string strStepName)
    {
        if (m_arrSeenSteps.Contains(strStepName))
        {
            return false;
        }

        m_arrSeenSteps.Add(strStepName);

        SaveChanges();

        return true;
    }

    public bool GetHasSeenStepName(string strStepName)
    {
        return m_arrSeenSteps.Contains(strStepName);
    }

    /// <summary>
    /// Gallery, endings and seen steps are collected at save time, so the file holds their current
    /// state. The whole file is rewritten on each call.
    /// </summary>
    public void SaveChanges()
    {
        print("csConfigMenu::SaveChanges strSavePath = " + m_strSavePath);
        print("csConfigMenu::SaveChanges data = " + m_optionsSaveData.fSliderSFX + ", " + m_optionsSaveData.fSliderMusic + ", " + m_optionsSaveData.fSliderText + ", " + m_optionsSaveData.fSliderAuto + ", " + m_optionsSaveData.bFullScreen + ", " + m_optionsSaveData.bSeenFirstDialog + ", " + m_optionsSaveData.strLocale);

        m_optionsSaveData.arrGallery = extraMenu.GetSaveDataGallery();
        m_optionsSaveData.arrEndings = extraMenu.GetSaveDataEndings();
        m_optionsSaveData.arrSeenSteps = m_arrSeenSteps.ToArray();

        File.WriteAllText(m_strSavePath, JsonUtility.ToJson(m_optionsSaveData));
    }

    public void OnBtnSave()
    {
        mainGame.OnMenuSaveLoad(false);
    }

    public void OnBtnLoad()
    {
        mainGame.OnMenuSaveLoad(true);
    }

    public void OnBtnBack()
    {
        mainGame.OnGoBack();
    }

    public void OnBtnExit()
    {
        mainGame.OnMenuExit();
    }

    /// <summary>
    /// Window and fullscreen both request 1920 by 1080; only the fullscreen flag differs.
    /// </summary>
    public void OnBtnWindow()
    {
        Screen.SetResolution(1920, 1080, false);
        // The mode changes only at the end of the frame, so the listeners, which read the old
        // Screen.fullScreen, go first, and the mode chosen is set after them.
        csResolutionTracker.eventResolutionChange.Invoke();
        goWindowHL.transform.position = btnWindow.transform.position;
        m_optionsSaveData.bFullScreen = false;
    }

    public void OnBtnFullscreen()
    {
        Screen.SetResolution(1920, 1080, true);
        csResolutionTracker.eventResolutionChange.Invoke();
        goWindowHL.transform.position = btnFullscreen.transform.position;
        m_optionsSaveData.bFullScreen = true;
    }

    /// <summary>
    /// Each language button moves the highlight, passes its key to mainGame.SetLocale and stores
    /// the same key, which Init and OnEnable match on.
    /// </summary>
    public void OnBtnEnglish()
    {
	    goLocHL.transform.position = btnEnglish.transform.position;
	    mainGame.SetLocale("EN = ");
	    m_optionsSaveData.strLocale = "EN = ";
    }

    public void OnBtnCN_S()
    {
	    goLocHL.transform.position = btnCN_S.transform.position;
	    mainGame.SetLocale("CN = ");
	    m_optionsSaveData.strLocale = "CN = ";
    }

    public void OnBtnCN_T()
    {
	    goLocHL.transform.position = btnCN_T.transform.position;
	    mainGame.SetLocale("CNT = ");
	    m_optionsSaveData.strLocale = "CNT = ";
    }

    /// <summary>
    /// The argument is not used; the slider's own value is applied and stored, and it reaches the
    /// file on the next SaveChanges.
    /// </summary>
    public void SetVolumeSFX(float fVolume)
    {
        AudioPlayerSFX.SetVolume(sliderSFX.value);
        m_optionsSaveData.fSliderSFX = sliderSFX.value;
    }

    public void SetVolumeMusic(float fVolume)
    {
        AudioPlayerMusic.SetVolume(sliderMusic.value);
        m_optionsSaveData.fSliderMusic = sliderMusic.value;
    }

    /// <summary>
    /// As in SetVolumeSFX, the slider value is used in place of the argument.
    /// </summary>
    public void SetSpeedText(float fSpeedText)
    {
        mainGame.SetSpeedText(sliderText.value);
        m_optionsSaveData.fSliderText = sliderText.value;
    }

    public void SetSpeedAuto(float fSpeedAuto)
    {
        mainGame.SetSpeedAuto(sliderAuto.value);
        m_optionsSaveData.fSliderAuto = sliderAuto.value;
    }
}
