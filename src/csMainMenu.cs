/*
 * Main menu that shows the build and save versions and keeps a button selected for keyboard or pad
 * navigation. Each button press is forwarded to the main game object. The language buttons also
 * forward to the config menu and mark the first dialog as seen.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;

public class csMainMenu : MenuBase
{
    public csMainGame mainGame;

    public GameObject goNew;
    public GameObject goLoad;
    public GameObject goConfig;
    public GameObject goExtra;
    public GameObject goExit;

    public csConfigMenu configMenu;

    public TextMeshProUGUI tfBuild;

    // Start is called before the first frame update
    void Start()
    {
        tfBuild.text = "Build Version " + mainGame.strBuildVersion + "-" + mainGame.strSaveVersion;
    }

    private void OnEnable()
    {
        // Selecting the first button on every enable gives navigation a starting point each time
        // the menu reappears.
        EventSystem.current.SetSelectedGameObject(goNew);
    }

    public override void HandleInputNav()
    {
        print("csMainMenu::HandleInputNav cur = " + EventSystem.current.currentSelectedGameObject);
        // A cleared selection would leave navigation with nothing to move from, so it falls back
        // to the first button.
        if (EventSystem.current.currentSelectedGameObject == null)
        {
            EventSystem.current.SetSelectedGameObject(goNew);
        }
    }

    public override void HandleBackAction()
    {
        mainGame.OnMenuExit();
    }

    public void OnBtn1()
    {
        mainGame.OnMenuNewGame();
    }

    public void OnBtn2()
    {
        mainGame.OnMenuSaveLoad(true);
    }

    public void OnBtn3()
    {
        mainGame.OnMenuConfig();
    }

    public void OnBtn4()
    {
        mainGame.OnMenuExtra();
    }

    public void OnBtn5()
    {
        mainGame.OnMenuExit();
    }

    public void OnBtnEnglish()
    {
        configMenu.OnBtnEnglish();
        mainGame.SetSeenFirstDialog(true);
    }

    public void OnBtnCN_S()
    {
        configMenu.OnBtnCN_S();
        mainGame.SetSeenFirstDialog(true);
    }

    public void OnBtnCN_T()
    {
        configMenu.OnBtnCN_T();
        mainGame.SetSeenFirstDialog(true);
    }

}
