/*
 * Runs a visual novel with puzzles: a stack of GameState entries tracks loading, boot flow, the
 * main menu, gameplay and submenus, and PushGameState changes that stack and hands the panel to
 * show to FadeAndQueue. A transition first fades in goBlocker, then SwapAndFadeIn tears down the
 * last step's visuals, swaps panels and builds the current step and its substep (line). FadeEnd
 * fades the blocker out and FadeEndEnd may reopen a diary. While the blocker is active,
 * PushGameState drops requests and Update ignores most input, so a fade has to finish before the
 * next transition. Save and load move the current step, its substep, the inventory, puzzle states,
 * diary pages and world presence markers between the game and csSaveData.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.Events;
using System;

/// <summary>
/// Uses m_gameStepCur as the one pointer to the running step; the step objects come from m_csDB and
/// keep their own iCurSubstep, so several methods reset it to 0 when a step is left.
/// </summary>
public class csMainGame : MonoBehaviour
{
	public string strBuildVersion = "";
	public string strSaveVersion = "";

	/// <summary>
	/// One inspector entry per puzzle. ShowPuzzle finds it by strName, each isDiary entry gets a
	/// slot in m_arrDiaryPages, and save data keeps puzzle states in the order of m_arrPuzzles.
	/// </summary>
	[Serializable]
	public class PuzzleInfo
	{
		public string 			strName;
		public GameObject 		go;
		public bool 			isDiary;
		/// <summary>
		/// ShowPuzzle uses this value as the active state of m_goSkipPuzzles when the puzzle opens.
		/// </summary>
		public bool				bShowSkipAfterTime = false;
	}

	[Space(20)]
	public AspectRatioController AspectController;
	public csDB 				m_csDB;
	public csConfigMenu			m_csConfigMenu;

	[Space(20)]
	public float 				m_fEndCreditsWait = 3;

	[Space(20)]
	public GameObject 			goFrame;
	public GameObject 			goBlocker;
	public GameObject 			goVideoOverlay;
	public GameObject 			goChoiceDialog;
	public GameObject 			goYesNoDialog;
	public GameObject 			goPictureDialog;

	// All Menus: main menu, submenus, HUD
	public GameObject 			goAllMenus;
	public GameObject 			goAllHud;

	// All main world
	public GameObject 			goAllWorld;
	public GameObject 			goWorldShaker;
	public GameObject 			goAllWorldBG;

	// main menu
	[Space(20)]
	public GameObject 			goFirstDialog;
	public GameObject 			goMainMenu;	

	// submenus
	public GameObject 			goLoad;
	public GameObject 			goConfig;
	public GameObject 			goExtra;
	public csExtraMenu			m_csExtra;
	public GameObject 			goLog;
	public csLog				m_csLog;
	public csAudioPlayer		m_csAudioPlayerSFX;
	public csAudioPlayer		m_csAudioPlayerMusic;

	// DIALOG 
	[Space(20)]
	public GameObject 			goBottomDialog;
	public csDialogBottom		m_csBottomDialog;


	[Space(20)]
	public GameObject 			m_goPauseMenu;
	public GameObject 			m_goPauseMenuItems;

	[UnityEngine.Space(20)]
	public GameObject 			m_goPuzzles;
	public GameObject 			m_goSkipPuzzles;
	public GameObject 			m_goPuzzleHintButton;
	public GameObject 			m_goPuzzleHintContainer;
	public PuzzleInfo[] 		m_arrPuzzles;

	[Space(20)]
	public csInventory			m_csInventory;
	public GameObject 			goInventory;
	public GameObject 			goHUDBlurContainer;


	// HUD LEFT TOP
	// char
	[Space(20)]
	public GameObject 			goMainCharBG1Container;

	// dialog pops in the middle
	[Space(20)]
	public GameObject 			goMainCharBG1;
	public Image 				imMainCharBG1;

	public GameObject 			goMainCharBG2Container;
	public GameObject 			goMainCharBG2;
	public Image 				imMainCharBG2;

	public GameObject 			goMainCharBG3Container;
	public GameObject 			goMainCharBG3;
	public Image 				imMainCharBG3;

	// foreground char
	[Space(20)]
	public GameObject 			goMainCharFG;
	public Image 				imMainCharFG;

	// static bg
	[Space(20)]
	public GameObject 			goMainStaticBG;
	public Image 				imMainStaticBG;
	
	
	// FOREGROUND CHAR TALKING
	[Space(20)]
	public GameObject 			goMainCharacterTalk;
	public Image 				imMainCharacterTalk;
	public Button 				btnCharTalk;
	public csCharTalk			m_csCharTalk;

	/// <summary>
	/// Null means no game is running: GetSaveAvailable, OnMenuExit and the screenshot in
	/// OnMenuSaveLoad test for this.
	/// </summary>
	private csDB.cGameStep 		m_gameStepCur = null;
	/// <summary>
	/// The step whose visuals were last built; SwapAndFadeIn tears this one down, because by then
	/// m_gameStepCur may already point at the step being entered.
	/// </summary>
	private csDB.cGameStep		m_gameStepLastSetup = null;
	/// <summary>
	/// Panel currently shown; FadeAndQueue treats null as a first show and swaps with almost no
	/// delay.
	/// </summary>
	private GameObject 			m_goCurrentPanel = null;	
	/// <summary>
	/// Panel chosen by FadeAndQueue and taken over by SwapAndFadeIn once the blocker has faded in.
	/// </summary>
	private GameObject 			m_goPendingPanel = null;	
	/// <summary>
	/// Blocks the pattern puzzle achievement in ShowPuzzle; it is saved, loaded and cleared on the
	/// main menu.
	/// </summary>
	private bool 				m_bHasSkippedPuzzle = false;
	/// <summary>
	/// Keeps a line's inventory add and delete to one run: cleared when a new line or step is
	/// reached, set by FillInSubstep and after a load, so showing the same line again does not
	/// repeat them.
	/// </summary>
	private bool 				m_bSubstepItemsDone = false;


	/// <summary>
	/// Blocker fade durations in seconds; the SKIP value takes precedence over both others while
	/// skip mode is on.
	/// </summary>
	public static float BLACK_FG_FADE_SLOW_IN = .5f;
	public static float BLACK_FG_FADE_SLOW_OUT = .5f;
	public static float BLACK_FG_FADE_FAST_IN = .28f;
	public static float BLACK_FG_FADE_FAST_OUT = .28f;
	public static float BLACK_FG_FADE_SKIP = .05f;

	/// <summary>
	/// All four are zero, so a call that passes one of them, or the -1 default that maps to the
	/// DEFAULT pair, sets the object at once.
	/// </summary>
	public static float PANEL_FADE_TO_BLACK = 0f;
	public static float PANEL_FADE_FROM_BLACK = 0f;
	public static float PANEL_FADE_DEFAULT_IN = .0f;
	public static float PANEL_FADE_DEFAULT_OUT = .0f;

	public static float FADE_PUZZLE_IN_OUT = .5f;

	/// <summary>
	/// Size of the save thumbnail in pixels; the RGB24 texture holds 244 × 135 × 3 = 98820 bytes in
	/// arrImg.
	/// </summary>
	public static int SAVELOAD_WIDTH  = 244;
	public static int SAVELOAD_HEIGHT = 135;

	[HideInInspector] 
	public UnityEvent 			eventMainMenuEnter = new UnityEvent();
	[HideInInspector] 
	public UnityEvent 			eventMenusEnter = new UnityEvent();
	[HideInInspector] 
	public UnityEvent			eventMenusExit = new UnityEvent();
	[HideInInspector] 
	public UnityEvent 			eventLocSet = new UnityEvent();
	[HideInInspector] 
	public UnityEvent 			eventLoad = new UnityEvent();

	/// <summary>
	/// Reused across screenshots; TakeScreenshot_co destroys the old textures before making new
	/// ones.
	/// </summary>
	Texture2D texFullScreen;
	Rect rectFullScreen;
	Texture2D texSmall;
	Rect rectSmall;

	public Sprite				spScreenshot;

	List<GameObject>			m_arrAllMenus = new List<GameObject>();

	/// <summary>
	/// Set by OnMenuSaveLoad so the one goLoad panel can tell whether it is loading or saving.
	/// </summary>
	private bool 				m_bSaveLoad_isLoad = true;

	/// <summary>
	/// Pivot passed to Sprite.Create, putting the thumbnail sprite's origin at its bottom left
	/// corner.
	/// </summary>
	private Vector2 			v2ZeroZero = new Vector2(0,0);

	// timersss
	Dictionary<GameObject, IEnumerator> 	m_mapGOFades = new Dictionary<GameObject, IEnumerator>();

	// worldpresence markers
	private List<string> 		m_arrStrWorldPresence = new List<string>();

	// gameflow state
	const string GAME_STATE_NONE 				= "GAME_STATE_NONE";
	/// <summary>
	/// PushGameState reads m_strCurrGameState as the state being left and stores the new one only
	/// at its end.
	/// </summary>
	const string GAME_STATE_LOADING 			= "GAME_STATE_LOADING";
	const string GAME_STATE_BOOTFLOW 			= "GAME_STATE_BOOTFLOW";
	const string GAME_STATE_MAIN_MENU 			= "GAME_STATE_MAIN_MENU";
	const string GAME_STATE_GAMEPLAY_RUNNING 	= "GAME_STATE_GAMEPLAY_RUNNING";
	const string GAME_STATE_SUB_MENUS 			= "GAME_STATE_SUB_MENUS";	
	string 		m_strCurrGameState = GAME_STATE_NONE;


	/// <summary>
	/// Taken from goVideoOverlay in Start; used in SetupGameStepVisuals and FillInSubstep.
	/// </summary>
	private csVideoOverlay 		m_csVideoOverlay;
	private csPuzzleBase 		m_puzzleCurrent;
	/// <summary>
	/// iStep of the step on which a diary puzzle was opened, or -1; FadeEndEnd reopens the diary
	/// while the current step still has this iStep.
	/// </summary>
	private int 				m_iDiaryEntryStep = -1;
	/// <summary>
	/// Name of the open diary puzzle; notifyDiaryPage and getDiaryPage pick the page slot from it.
	/// </summary>
	private string 				m_strPuzzleDiary = "";
	/// <summary>
	/// Objects turned on for a static background; CleanStaticBGObjects turns them off again before
	/// the next setup.
	/// </summary>
	private List<GameObject> 	m_arrStaticBGObjectsToClean = new List<GameObject>();
	/// <summary>
	/// Holds one page number per diary puzzle plus one extra slot, which is used when
	/// m_strPuzzleDiary matches no puzzle.
	/// </summary>
	private List<int> 			m_arrDiaryPages;

	// main game flow
	Stack<GameState> 			m_arrGameStates = new Stack<GameState>();

	/// <summary>
	/// Frames left before PositionSprites runs; onEventResolutionChange sets 2, so it runs on the
	/// second Update after the change.
	/// </summary>
	private int 				m_iPendingPositionSprites = 0;

	public csPuzzleBase GetCurrentPuzzle()
	{
		return m_puzzleCurrent;
	}

	/// <summary>
	/// The order matters: config and DB are initialised before HideAllBackgrounds reads
	/// m_csDB.arrMainWorldBGs, and BOOTFLOW is pushed last, after goBlocker is off, since
	/// PushGameState drops requests while the blocker is active.
	/// </summary>
	void Start()
	{
		print("csMainGame::Start START");

		PushGameState(GAME_STATE_LOADING);
		

		goFrame.SetActive(true);
		goBlocker.SetActive(false);

		// Init runs before the BOOTFLOW push, which reads GetSeenFirstDialog.
		m_csConfigMenu.Init();
		m_csDB.Init();

		HideAllBackgrounds();

		// The overlay object stays active so its csVideoOverlay can be fetched here and used
		// later.
		goVideoOverlay.SetActive(true);
		m_csVideoOverlay = goVideoOverlay.GetComponent<csVideoOverlay>();		


		SetActiveAndFade(false, goMainCharacterTalk, null, 0);

		// The world, HUD and menus start in a known state, each set at once with time 0.
		SetActiveAndFade(true, goAllWorld, null, 0);
		goWorldShaker.SetActive(true);
		SetActiveAndFade(true, goAllWorldBG, null, 0);

		SetActiveAndFade(false, goAllHud, null, 0);		
		SetActiveAndFade(false, goInventory, null, 0);
		SetActiveAndFade(false, m_goPauseMenu, null, 0);
		SetActiveAndFade(false, m_goPauseMenuItems, null, 0);
		SetActiveAndFade(false, m_goPuzzles, null, 0);
		SetActiveAndFade(false, goHUDBlurContainer, null, 0);

		SetActiveAndFade(false, goYesNoDialog, null, 0);		
		SetActiveAndFade(false, goPictureDialog, null, 0);

		SetActiveAndFade(false, m_goPuzzleHintButton, null, 0);
		SetActiveAndFade(false, m_goPuzzleHintContainer, null, 0);
		

		goChoiceDialog.SetActive(false);

		m_csCharTalk.Init();

		m_csBottomDialog.ShowDialog(false, "");
		

		// @HACK - store all the menu game objects in a TYPED array
		m_arrAllMenus.Add(goFirstDialog);
		m_arrAllMenus.Add(goMainMenu);
		m_arrAllMenus.Add(goLoad);
		m_arrAllMenus.Add(goConfig);
		m_arrAllMenus.Add(goExtra);
		m_arrAllMenus.Add(goLog);

		foreach(GameObject goMenu in m_arrAllMenus)
		{
			// dont do this with null TEST-ONLY
			if (goMenu != null)
			{
				SetActiveAndFade(false, goMenu, null, 0);
			}
		}

		// The container stays visible while every menu inside it is hidden; FadeAndQueue later
		// shows the one that is needed.
		SetActiveAndFade(true, goAllMenus, null, 0);




		// BG CHAR
		goMainCharBG1Container.SetActive(true);

		goMainCharBG2Container.SetActive(true);

		goMainCharBG3Container.SetActive(true);

		// FG STATIC
		SetActiveAndFade(false, goMainCharBG1, null, 0);
		SetActiveAndFade(false, goMainCharBG2, null, 0);
		SetActiveAndFade(false, goMainCharBG3, null, 0);
		SetActiveAndFade(false, goMainCharFG, null, 0);
		SetActiveAndFade(false, goMainCharacterTalk, null, 0);
		



		// set up diary pages

		InitDiaryPages();
		


		PushGameState(GAME_STATE_BOOTFLOW);

		// event call backs
		csResolutionTracker.eventResolutionChange.AddListener(onEventResolutionChange);

	}

	/// <summary>
	/// Makes the list one longer than the number of diaries: with puzzles [A diary, B, C diary] it
	/// becomes [0, 0, 0], slots 0 and 1 for A and C and slot 2 for lookups that match no name.
	/// </summary>
	private void InitDiaryPages()
	{
		m_arrDiaryPages = new List<int>();
		m_arrDiaryPages.Add(0);

		foreach (PuzzleInfo pInfo in m_arrPuzzles)
		{
			if (pInfo.isDiary)
			{
				m_arrDiaryPages.Add(0);
			}
		}
	}

	// submenus
	
	private void HideAllBackgrounds()
	{
		// Hides each non-null world background at once, skipping the fade so no half-faded
		// background stays on screen.
		print("csMainGame::HideAllBackgrounds");
		for (int i = 0; i < m_csDB.arrMainWorldBGs.Length; i++)
		{
			if(m_csDB.arrMainWorldBGs[i] != null)
			{
				SetActiveAndFade(false, m_csDB.arrMainWorldBGs[i], null, 0);
			}
		}
	}


	private void CheckAllHiddenBackgroundsHidden()
	{
		// Called from FadeEnd before the blocker fades out; any background whose CanvasGroup alpha
		// is 0 but which is still active gets disabled, so only the backgrounds actually shown
		// stay active.
		print("csMainGame::CheckAllHiddenBackgroundsHidden");
		for (int i = 0; i < m_csDB.arrMainWorldBGs.Length; i++)
		{
			GameObject go = m_csDB.arrMainWorldBGs[i];
			if(go != null)
			{
				CanvasGroup cg = go.GetComponent<CanvasGroup>();
				if (cg && cg.alpha == 0 && go.activeSelf)
				{
					print("csMainGame::CheckAllHiddenBackgroundsHidden ***WARNING*** found alpha 0 active! Disabling go = " + go.name);
					go.SetActive(false);
				}
			}
		}
	}

	private void onEventResolutionChange()
	{
		// Waits two frames rather than moving sprites now, so Screen size and layout have settled.
		m_iPendingPositionSprites = 2;			
	}

	/// <summary>
	/// Builds a snapshot of the running game; called while in a menu, it keeps the step name and
	/// substep index rather than the step object, so SetLoadedData can fetch the step again by
	/// name.
	/// </summary>
	public csSaveData GetSaveData()
	{
		csSaveData retVal = new csSaveData();
		print("csMainGame::GetSaveData m_gameStepCur.strName = " + (m_gameStepCur == null ? "null" : m_gameStepCur.strName));

		// Stored as a display string in the current culture's format.
		retVal.strDate = DateTime.Now.ToString();

		if (m_gameStepCur != null)
		{
			retVal.strCurGameStep = m_gameStepCur.strName;
			retVal.iCurSubstep = m_gameStepCur.iCurSubstep;
		}
		
		retVal.arrItemNames = m_csInventory.GetSaveData();
		// Raw bytes of the last thumbnail made by TakeScreenshot_co; OnMenuSaveLoad makes a new
		// one only while a step is running.
		retVal.arrImg = texSmall.GetRawTextureData();
		retVal.iMusicIDX = m_csAudioPlayerMusic.GetCurrentMusicIDX();
		retVal.arrStrWorldPresence = m_arrStrWorldPresence.ToArray();

		retVal.bHasSkippedPuzzle = m_bHasSkippedPuzzle;

		// dialog messages
		retVal.listObserver = m_csDB.GetListObserver().ToArray();

		retVal.arrDiaryPages = m_arrDiaryPages.ToArray();

		// Kept parallel to m_arrPuzzles by index; a puzzle with no state saves null at its slot.
		retVal.arrPuzzleSaves = new float[m_arrPuzzles.Count()][];
		for (int i = 0; i < m_arrPuzzles.Count(); i++)
		{
			List<float> arrState = m_arrPuzzles[i].go.GetComponent<csPuzzleBase>().GetSaveState();
			retVal.arrPuzzleSaves[i] = (arrState == null ? null : arrState.ToArray());
		}

		
		return retVal;
	}

	/// <summary>
	/// Puts a csSaveData back into the live game, then pushes gameplay with no pending step, so the
	/// menu exit branch of PushGameState enters the loaded step at its loaded substep.
	/// </summary>
	public void SetLoadedData(csSaveData newSave)
	{
		
		// The step being left is a shared DB object; clearing its substep keeps it from starting
		// mid-step the next time it is reached.
		if (m_gameStepCur != null)
		{
			// iiterative!!!
			m_gameStepCur.iCurSubstep = 0;
		}

		print("csMainGame::SetLoadedData newSave.strCurGameStep = " + newSave.strCurGameStep + ", m_gameStepCur.strCurGameStep = " + (m_gameStepCur == null ? "null" : m_gameStepCur.strName));

		//set up bg and state
		ShowPuzzle(false);
		m_csCharTalk.OnClickStopEverthing();
		m_csInventory.SetLoadData(newSave.arrItemNames);
		m_csLog.Init();

		HideAllBackgrounds();

		// Fetches the saved step by name and only then sets its saved substep, so the index lands
		// on the object that will be played.
		m_gameStepCur = m_csDB.getGameStep(newSave.strCurGameStep);
		m_gameStepCur.iCurSubstep = newSave.iCurSubstep;

		// worldpresence markers
		if (newSave.arrStrWorldPresence != null)
		{
			m_arrStrWorldPresence = new List<string>(newSave.arrStrWorldPresence);
		}
		else
		{
			m_arrStrWorldPresence = new List<string>();
		}

		// dialogs
		if (newSave.listObserver != null)
		{
			m_csDB.SetListObserver(new List<string>(newSave.listObserver));
		}
		else
		{
			m_csDB.SetListObserver(new List<string>());
		}

		// diary
		if (newSave.arrDiaryPages != null)
		{
			m_arrDiaryPages = new List<int>(newSave.arrDiaryPages);
		}
		else
		{
			// dfefault
			m_arrDiaryPages = null;
			InitDiaryPages();
		}



		// audio
		if (newSave.iMusicIDX > 0)
		{
			m_csAudioPlayerMusic.PlayMusicIDX(true, newSave.iMusicIDX);
		}
		else
		{
			m_csAudioPlayerMusic.PlayMusicIDX(false, -1);
		}

		
		// puzzles
		for (int i = 0; i < m_arrPuzzles.Count(); i++)
		{
			// A puzzle with no saved slot (null array, shorter array or null entry) is reset with
			// null state.
			if (newSave.arrPuzzleSaves == null || newSave.arrPuzzleSaves.Count() <= i ||  newSave.arrPuzzleSaves[i] == null)
			{
				m_arrPuzzles[i].go.GetComponent<csPuzzleBase>().SetSaveState(null);
			}
			else
			{
				m_arrPuzzles[i].go.GetComponent<csPuzzleBase>().SetSaveState(new List<float>(newSave.arrPuzzleSaves[i]));
			}
		}


		// inform everyone that we are loaded
		eventLoad.Invoke();
		

		m_bHasSkippedPuzzle = newSave.bHasSkippedPuzzle;		
		// the saved inventory already holds the loaded line's item changes
		m_bSubstepItemsDone = true;
		// Comes from the load submenu, so the state left is SUB_MENUS and the stack is cleared and
		// rebuilt for gameplay.
		PushGameState(GAME_STATE_GAMEPLAY_RUNNING);





	}

	/// <summary>
	/// Finds the slot by counting the diary puzzles listed before the open one: with [DiaryA diary,
	/// Lock, DiaryB diary] and DiaryB open, the count is 1 and the page goes to m_arrDiaryPages[1].
	/// </summary>
	public void notifyDiaryPage(int iCurrentPage)
	{
		// diary page
		int iCurrentDiary = 0;
		foreach (PuzzleInfo pInfo in m_arrPuzzles)
		{
			if (pInfo.strName == m_strPuzzleDiary)
			{
				break;
			}
			
			if (pInfo.isDiary)
			{
				iCurrentDiary++;
			}
		}

		m_arrDiaryPages[iCurrentDiary] = iCurrentPage;
		print("csMainGame::notifyDiaryPage m_arrDiaryPages[" + iCurrentDiary + "] = " + string.Join(", ", m_arrDiaryPages));
	}

	/// <summary>
	/// Uses the same counting as notifyDiaryPage, so both address the same slot for the open diary.
	/// </summary>
	public int getDiaryPage()
	{
		int iCurrentDiary = 0;
		foreach (PuzzleInfo pInfo in m_arrPuzzles)
		{
			if (pInfo.strName == m_strPuzzleDiary)
			{
				break;
			}
			
			if (pInfo.isDiary)
			{
				iCurrentDiary++;
			}
		}

		print("csMainGame::getDiaryPage m_arrDiaryPages[" + iCurrentDiary + "] = " + string.Join(", ", m_arrDiaryPages));
		return m_arrDiaryPages[iCurrentDiary];
	}


	public bool GetSaveAvailable()
	{
		return m_gameStepCur != null;
	}

	public bool GetSaveLoadIsLoad()
	{
		return m_bSaveLoad_isLoad;
	}
	
	public Sprite GetScreenshot()
	{
		return spScreenshot;
	}

	private void TakeScreenshot()
	{
		// Runs as a coroutine because the frame can only be read after it is rendered.
		StartCoroutine(TakeScreenshot_co());
	}

	IEnumerator TakeScreenshot_co()
	{
		// Waits until rendering is done so ReadPixels reads the finished frame.
		yield return new WaitForEndOfFrame();

		// Old textures are destroyed before new ones are made, so repeated save or load visits do
		// not pile up textures.
		Destroy(texFullScreen);
		texFullScreen = new UnityEngine.Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false );
		rectFullScreen = new Rect( 0, 0, Screen.width, Screen.height );

		Destroy(texSmall);
		texSmall = new UnityEngine.Texture2D(SAVELOAD_WIDTH, SAVELOAD_HEIGHT, TextureFormat.RGB24, false );
		rectSmall = new Rect( 0, 0, SAVELOAD_WIDTH, SAVELOAD_HEIGHT );


		// Copies the whole screen into texFullScreen at full resolution before shrinking it.
		texFullScreen.ReadPixels( rectFullScreen, 0, 0,false);
		texFullScreen.Apply();

		
		Color[] colors = texSmall.GetPixels(0);

		float fPercentX = 1f / SAVELOAD_WIDTH;
		float fPercentY = 1f / SAVELOAD_HEIGHT;
		// Shrinks by bilinear sampling: pixel i sits at column i % 244 and row floor(i / 244),
		// sampled at (column / 244, row / 135); for i = 500 that is column 12, row 2, UV (0.049,
		// 0.015).
		for (int i = 0; i < colors.Length; i++)
		{
			colors[i] = texFullScreen.GetPixelBilinear(fPercentX * (i % SAVELOAD_WIDTH), fPercentY * Mathf.Floor(i/SAVELOAD_WIDTH));
		}		
		texSmall.SetPixels(colors, 0);
		texSmall.Apply();
	

		// The previous sprite is replaced with one built on the new small texture at one pixel per
		// unit.
		Destroy(spScreenshot);
		spScreenshot = Sprite.Create(texSmall, rectSmall, v2ZeroZero, 1 );
	}



	public void SetHasSkippedPuzzle()
	{
		m_bHasSkippedPuzzle = true;
	}

	/// <summary>
	/// The argument is not read; the stored flag is always true, and the BOOTFLOW push then takes
	/// the seen path to the main menu.
	/// </summary>
	public void SetSeenFirstDialog(bool bSeen)
	{
		goFirstDialog.SetActive(false);
		m_csConfigMenu.SetSeenFirstDialog(true);

		// go to next state
		PushGameState(GAME_STATE_BOOTFLOW);		
	}


	/// <summary>
	/// Central state change. Requests made while goBlocker is active are dropped, the state left is
	/// read from the stack top, and each target either resets the stack (LOADING, BOOTFLOW,
	/// MAIN_MENU, gameplay from a menu) or adds to it (SUB_MENUS), then queues a panel through
	/// FadeAndQueue.
	/// </summary>
	private void PushGameState(string strNewGameState, csDB.cGameStep gameStepPending = null, GameObject goPendingPanel = null)
	{
		print("csMainGame::SetGameState iNewGameState = " + strNewGameState + ", gameStepPending.name = " + (gameStepPending == null ? "null" : gameStepPending.strName) + ", goBlocker.activeSelf = " + goBlocker.activeSelf + ", m_arrGameStates.count = " + m_arrGameStates.Count);

		GameState[] arrStates = m_arrGameStates.ToArray();
		for (int i = 0; i < arrStates.Count(); i++)
		{
			print(" ... arrStates[" + i + "] = " + arrStates[i].strGameState + ", " + arrStates[i].goCurrentPanel);
		}

		// The blocker is active during every fade, so this also drops nested transitions asked for
		// mid-fade.
		if (goBlocker.activeSelf)
		{
			print("csMainGame::SetGameState IGNORING iNewGameState = " + strNewGameState);
			return;
		}

		// restblirsh last used state
		if(m_arrGameStates.Count > 0)
		{
			// After PopGameState empties the stack this is skipped and the value stored by the
			// last call is used.
			m_strCurrGameState = m_arrGameStates.Peek().strGameState;
		}

		

		// State Transitions based on desired new transition and history 
		switch (strNewGameState)
		{
			case GAME_STATE_LOADING:
			{
				m_arrGameStates.Clear();
				m_arrGameStates.Push(new GameState(GAME_STATE_LOADING, null));
				break;
			}			
			// When the first dialog was seen, the nested MAIN_MENU call ends with the stack as
			// [MAIN_MENU]; the outer call's last line then stores BOOTFLOW, which the next call
			// replaces from the stack top and Update treats like MAIN_MENU.
			case GAME_STATE_BOOTFLOW:
			{
				if (m_csConfigMenu.GetSeenFirstDialog())
				{
					m_arrGameStates.Clear();
					m_arrGameStates.Push(new GameState(GAME_STATE_BOOTFLOW, null));	
					PushGameState(GAME_STATE_MAIN_MENU);	//for some reason, this is the path taken when coming from New Game after quitting to the main menu										
				}
				else
				{

					m_arrGameStates.Clear();
					m_arrGameStates.Push(new GameState(GAME_STATE_BOOTFLOW, goFirstDialog));

					FadeAndQueue(goFirstDialog);
				}
				
				break;
			}
			// Resets all per-game progress (inventory, world presence, diary pages, skipped flag,
			// puzzle states, log) so a new game starts clean.
			case GAME_STATE_MAIN_MENU:
			{
				// Starts the menu track before the panel swap so it is heard during the fade.
				m_csAudioPlayerMusic.PlayMusicIDX(true, m_csAudioPlayerMusic.IDX_MENU_MUSIC);

				m_arrGameStates.Clear();
				m_arrGameStates.Push(new GameState(GAME_STATE_MAIN_MENU, goMainMenu));
								
				HideAllBackgrounds();
				// Clearing the step makes GetSaveAvailable false and makes OnMenuExit offer
				// quitting instead of returning to the main menu; the step left starts at its
				// first line when it is played again.
				if (m_gameStepCur != null)
				{
					// Puts the step object back at its first line before the pointer to it is
					// dropped.
					m_gameStepCur.iCurSubstep = 0;
				}
				m_gameStepCur = null;

				m_csInventory.OnClear();
				m_arrStrWorldPresence = new List<string>();
				InitDiaryPages();
				m_bHasSkippedPuzzle = false;
				foreach (PuzzleInfo pInfo in m_arrPuzzles)
				{
					pInfo.go.GetComponent<csPuzzleBase>().SetSaveState(null);
				}

				m_csLog.Init();

				eventMainMenuEnter.Invoke();

				FadeAndQueue(goMainMenu);
				
				break;	
			}
			
			// The action depends on the state left: gameplay to gameplay moves to the next step
			// and keeps the stack, while arriving from a menu rebuilds the stack and the HUD.
			case GAME_STATE_GAMEPLAY_RUNNING:
			{
				switch (m_strCurrGameState)
				{
					
					case GAME_STATE_GAMEPLAY_RUNNING:
					{
						// done reding and going next step

						if (m_gameStepCur.strNextStep == "MainMenu")
						{
							// A next step named "MainMenu" is a marker for the end of the story
							// and goes to the main menu instead of a DB step.
							PushGameState(GAME_STATE_MAIN_MENU);
							return;

						}

						// Marks the step being left as visited, before a pending step replaces
						// m_gameStepCur; leaving step "A" for "B" records "A". The check avoids
						// adding a name twice.
						if (m_gameStepCur != null && !GetHasWorldPresence(m_gameStepCur.strName))
						{
							AddWorldPresence(m_gameStepCur.strName, true);
						}

						// pending store
						if (gameStepPending != null)
						{
							// The pending step becomes current before the checks below, which
							// therefore look at the step being reached.
							m_gameStepCur = gameStepPending;
							m_bSubstepItemsDone = false;
						}

						// Runs only for non-world steps (iBG below the delimiter) and when
						// NotifySeenStepName returns true.
						if (m_gameStepCur != null && m_gameStepCur.iBG < csDB.WORLD_DELIMITER && m_csConfigMenu.NotifySeenStepName(m_gameStepCur.strName))
						{
							// new step, clear easy mode
							print("csMainGame::SetGameState reached NEW step ... stopping skip");							
							m_csCharTalk.SetSkipToEnabled(false);
						}

						// WorldStep override - clear easy skip mode if reached our first world step
						if (m_csCharTalk.GetSkipToEnabled() && m_gameStepCur.iBG > csDB.WORLD_DELIMITER && !IsVideoOnStep())
						{
							// A video step keeps skip running, so a skipped video does not stop
							// skip mode.
							print("csMainGame::SetGameState reached WORLD step ... stopping skip");							
							m_csCharTalk.SetSkipToEnabled(false);							
						}
							
						
						// steam story progress
						if (m_gameStepCur.strSteam != null)
						{
							// Steps can carry an achievement name that is set as the story goes
							// on.
							print("csMainGame::SetGameState setting Achievemnt strSteam = " + m_gameStepCur.strSteam);
							SetSteamAchievement(m_gameStepCur.strSteam);
						}

						// The stack top stays GAMEPLAY with goAllWorld; the swap hides and shows
						// the same panel, and SwapAndFadeIn builds the new step in between.
						FadeAndQueue(goAllWorld);
						break;
					}							
					case GAME_STATE_NONE:
					case GAME_STATE_MAIN_MENU:
					case GAME_STATE_SUB_MENUS:
					{
						// exitting main menu or submenus - load the new step on the worldview etc

						eventMenusExit.Invoke();
					
						// A null pending step, as when returning from a submenu, keeps the current
						// step and its substep, and leaves m_bSubstepItemsDone set so line items
						// are not applied a second time.
						if (gameStepPending != null)
						{
							m_gameStepCur = gameStepPending;
							m_bSubstepItemsDone = false;
						}

						m_arrGameStates.Clear();
						m_arrGameStates.Push(new GameState(GAME_STATE_GAMEPLAY_RUNNING, goAllWorld));

						// setup to view the Gameplay HUD etc
						EnterGameAtCurrentStep();

						// Runs at once for the current line; FillInSubstep positions the sprites
						// again when the line is shown.
						PositionSprites();


						break;
					}
					default:
					{
						print("csMainGame::SetGameState *ERROR* unsupported strCurGameState = " + m_strCurrGameState + ", strNewGameState = " + strNewGameState);
						break;
					}								

				}
				break;
			}

			case GAME_STATE_SUB_MENUS:
			{
				
				// Fires even when the state left has no matching case below.
				eventMenusEnter.Invoke();

				switch (m_strCurrGameState)
				{
					case GAME_STATE_MAIN_MENU:
					case GAME_STATE_SUB_MENUS:
					case GAME_STATE_GAMEPLAY_RUNNING:
					{											
					
						// Added on top of the stack so PopGameState can return to the entry below
						// along with its panel.
						m_arrGameStates.Push(new GameState(GAME_STATE_SUB_MENUS, goPendingPanel));

						FadeAndQueue(goPendingPanel);
						break;
					}
					default:
					{
						print("csMainGame::SetGameState *ERROR* unsupported strCurGameState = " + m_strCurrGameState + ", strNewGameState = " + strNewGameState);
						break;						
					}
				}		
				break;
			}
			
			default:
			{
				print("csMainGame::SetGameState *ERROR* unsupported strNewGameState = " + strNewGameState + ", strCurGameState = " + m_strCurrGameState);
				break;
			}
		}
								
		// Clears UI selection so a button on the old panel is not left selected.
		EventSystem.current.SetSelectedGameObject(null);

		// remmember where we were
		m_strCurrGameState = strNewGameState;
	}

	public bool IsVideoOnStep()
	{
		// Video steps are found by background index in the DB's list.
		return m_csDB.arrVideoStepIndexes.Contains(m_gameStepCur.iBG);
	}

	/// <summary>
	/// Hides the inventory and pause menu, which FadeEnd shows again on open world steps; the
	/// step's own music is set later in SetupGameStepVisuals.
	/// </summary>
	private void EnterGameAtCurrentStep()
	{		
		m_csAudioPlayerMusic.PlayMusicIDX(false, m_csAudioPlayerMusic.IDX_MENU_MUSIC);

		SetActiveAndFade(false, goInventory, null, 0);		
		SetActiveAndFade(false, m_goPauseMenu, null, 0);
		
		
		SetActiveAndFade(true, goAllHud, null, 0);		
		
			
		FadeAndQueue(goAllWorld);
	

	}


	// submenus - selected object for hover
	private void PopGameState(bool bPopAllSubMenus)
	{
		// Pops the top entry, and with bPopAllSubMenus all submenu entries under it too, then
		// pushes the entry found again with its panel. From [GAMEPLAY, SUB_MENUS(log)] the stack
		// becomes empty and gameplay resumes at the current line through the menu exit branch.
		print("csMainGame::PopGameState m_arrGameStates.Count = " + m_arrGameStates.Count + ", bPopAllSubMenus = " + bPopAllSubMenus);

		GameState[] arrStates = m_arrGameStates.ToArray();
		for (int i = 0; i < arrStates.Count(); i++)
		{
			print(" ... arrStates[" + i + "] = " + arrStates[i].strGameState + ", " + arrStates[i].goCurrentPanel);
		}

		GameState gs = m_arrGameStates.Pop();		
		print("csMainGame::PopGameState POPPED gs.strGameState = " + gs.strGameState);

		// hold off
		while (gs != null && gs.strGameState == GAME_STATE_SUB_MENUS && bPopAllSubMenus)
		{
			// Each pass drops another submenu so Back skips nested submenus in one step.
			gs = m_arrGameStates.Pop();			
		}

		if (gs == null)
		{
			print("csMainGame::PopGameState *ERROR* ran off the end of states while looking through menus");
			return;
		}


		// Reuses the panel saved in the entry so the screen returns to what it showed.
		PushGameState(gs.strGameState,  null,  gs.goCurrentPanel);		
	}


	public void Update()
	{

		// try to relocate the sprites once things have had time to update
		// ... dont do on update, since we might be fading and have other gameobjects lined up to swap in at the same time
		if (m_iPendingPositionSprites > 0)
		{
			// Counts down once per frame; the call happens when the count reaches 0.
			m_iPendingPositionSprites--;			
			if (m_iPendingPositionSprites < 1)
			{
				PositionSprites();
			}
		}
		

		// waiting for text anim ...
		if (goBlocker.activeSelf == true && m_csCharTalk.GetAutoPlayEnabled() == false && m_csCharTalk.GetSkipToEnabled() == false)
		{
			// Input is ignored while a fade runs, except in auto play or skip, where a key press
			// must still be able to stop the mode.
			return;
		}

		// Checks in order of priority: yes/no dialog, picture dialog, choice dialog, bottom
		// dialog, then the current state. Each dialog that is open returns, so lower levels never
		// see the key.
		if (Input.anyKeyDown)
		{
			MenuBase mb;

			// up most important is the Yes No dialog - if up, it needs the input, but eventually needs to return input to the primary screen
			if (goYesNoDialog.activeSelf == true)
			{
				// Space or Enter confirms, Escape backs out, left and right move between the
				// buttons.
				mb = goYesNoDialog.GetComponent<MenuBase>();

				if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
				{
					mb.HandleAdvanceAction();
					return;
				}
				if (Input.GetKeyDown(KeyCode.Escape))
				{								
					mb.HandleBackAction();
					return;
				}
				if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
				{								
					mb.HandleInputNav();
					return;					
				}			
				
				return;
			}
			
			// imagee dialog ... close
			if (goPictureDialog.activeSelf == true)
			{
				if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
				{								
					goPictureDialog.GetComponent<csPictureDialog>().OnBtn_Close();
				}					
				return;
			}

			// dialogs stop everything
			if (goChoiceDialog.activeSelf == true)
			{				
				return;
			}
			
			// dialog stops all input??
			if (m_csBottomDialog.goDialog.activeSelf == true)
			{
				if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape))
				{													
					m_csBottomDialog.OnClick();
				}
				return;
			}
			
			// mainmenu or submenus or world
			switch (m_strCurrGameState)
			{

				// Keys go to the MenuBase on the panel of the stack top; panels without one ignore
				// the keys.
				case GAME_STATE_MAIN_MENU:
				case GAME_STATE_BOOTFLOW:
				case GAME_STATE_SUB_MENUS:
				{
					mb = m_arrGameStates.Peek().goCurrentPanel.GetComponent<MenuBase>();
					
					if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
					{												
						if (mb != null)
						{						
							mb.HandleAdvanceAction();
						}					
						return;
					}
					if (Input.GetKeyDown(KeyCode.Escape))
					{															
						if (mb != null)
						{						
							mb.HandleBackAction();
						}						
						return;
					}
					if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.LeftArrow))
					{								
						if (mb != null)
						{						
							mb.HandleInputNav();
						}						
						return;				
					}		
					break;
				}
				case GAME_STATE_GAMEPLAY_RUNNING:
				{
					// Any listed key or mouse button ends auto play and skip; the code goes on, so
					// the same Space or Enter also advances the text below.
					if (m_csCharTalk.GetAutoPlayEnabled() || m_csCharTalk.GetSkipToEnabled())
					{
						// @HACK ! key or mouse events cancels the auto next mode - but ignores first time thru
						if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2))
						{						
							print("csMainMenu::Update DETECTED STOP SetAutoPlayEnabled/SetSkipToEnabled, active now = " + goMainCharacterTalk.activeSelf + ", " + m_csCharTalk.GetAutoPlayEnabled() + ", " + m_csCharTalk.GetSkipToEnabled());
							m_csCharTalk.SetAutoPlayEnabled(false);
							m_csCharTalk.SetSkipToEnabled(false);
						}
					}
					
					// not much to for hovering char
					if (goMainCharacterTalk.activeSelf == true)
					{								
						// Only acts while the talk box is shown: Enter advances, Escape opens
						// config and Tab opens the log.
						if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
						{								
							m_csCharTalk.OnFGCharTextClick();
							return;
						}
						if (Input.GetKeyDown(KeyCode.Escape))
						{								
							OnHUDConfig();
							return;
						}
						if (Input.GetKeyDown(KeyCode.Tab))
						{											
							OnHUDLog();
							return;
						}
					}
						
					break;
				}
			}
		}
		
	}

	/// <summary>
	/// Starts a transition: fades the blocker in, remembers goNext and schedules SwapAndFadeIn for
	/// when the blocker covers the screen.
	/// </summary>
	private void FadeAndQueue(GameObject goNext = null)
	{
		print("csMainMenu::FadeAndQueue goNext = " + goNext + ", m_gameStepCur = " +  (m_gameStepCur == null ? "null" : m_gameStepCur.strName) +  ", m_goCurrentPanel = " + m_goCurrentPanel);
		
		// 0.28 s normally, 0.5 s when the step uses the static background, 0.05 s in skip mode.
		float fAlphaFadeDuration = BLACK_FG_FADE_FAST_IN;
		if (m_gameStepCur != null && m_gameStepCur.goBG == goMainStaticBG)
		{
			fAlphaFadeDuration = BLACK_FG_FADE_SLOW_IN;
		}

		if (m_csCharTalk.GetSkipToEnabled())
		{
			fAlphaFadeDuration = BLACK_FG_FADE_SKIP;
		}

		// Activating the blocker also turns on the gate that PushGameState and Update check.
		SetActiveAndFade(true, goBlocker, null, fAlphaFadeDuration);
		
		
		// if doing this on the first switch, we are switching from nothing, so skip
		// ... fuuugly gross fadeout and in needs to happen ontop of the going to the current black
		m_goPendingPanel = goNext;
		
		print("csMainMenu::FadeAndQueue about to call SwapAndFadeIn fTime = " + fAlphaFadeDuration);
		// Called by method name, so renaming SwapAndFadeIn breaks this. With no current panel the
		// swap happens after 0.01 s; otherwise after the fade plus 0.01 s, e.g. 0.51 s on a static
		// background step.
		Invoke("SwapAndFadeIn", (m_goCurrentPanel == null ? 0 : fAlphaFadeDuration) + .01f);


	}

	/// <summary>
	/// Runs under a full blocker, so changing visuals here cannot be seen: old step torn down,
	/// panels swapped, new step built, then FadeEnd fades the blocker out.
	/// </summary>
	public void SwapAndFadeIn()
	{		
		// Tears down the last step set up rather than m_gameStepCur, which may already be the step
		// being entered.
		SetupGameStepVisuals(false, m_gameStepLastSetup);

		
		SetActiveAndFade(false, m_goCurrentPanel, null, -1f);
		
		m_goCurrentPanel = m_goPendingPanel;
		m_goPendingPanel = null;

		print("csMainMenu::SwapAndFadeIn m_goCurrentPanel = " + m_goCurrentPanel + ", m_gameStepCur = " + (m_gameStepCur == null ? "null" : m_gameStepCur.strName));


		if (m_goCurrentPanel != null)
		{
			SetActiveAndFade(true, m_goCurrentPanel, null, -1f);			
		}
		
		
		// Step visuals are built only when the stack top is gameplay, so menus show only their
		// panels.
		if (m_arrGameStates.Count > 0 && m_arrGameStates.Peek().strGameState == GAME_STATE_GAMEPLAY_RUNNING)
		{			
			SetupGameStepVisuals(true, m_gameStepCur);
		}

		// FadeEnd is called by name after a short delay once the swap is done.
		Invoke("FadeEnd", .01f);

				
	}

	/// <summary>
	/// With bSetup true, builds the background, audio, video, unlocks, choice and first line of a
	/// step and schedules auto continue; with false, cancels that step's pending timers and hides
	/// all its visuals at once.
	/// </summary>
	private void SetupGameStepVisuals(bool bSetup, csDB.cGameStep curGameStep)
	{
		if (curGameStep == null)
		{
			return;
		}

		if (bSetup)
		{					
			// Turns off objects from the last static background before new ones are added.
			CleanStaticBGObjects();
			
			// Remembered so the next SwapAndFadeIn tears down this step even after m_gameStepCur
			// changes.
			m_gameStepLastSetup = curGameStep;
			print("csMainMenu::SetupGameStepVisuals trying to show BG = " + curGameStep.goBG + ", curGameStep.spBG = " + (curGameStep.bgInfo == null ? "n/a" : curGameStep.bgInfo.spBG.ToString()));
			SetActiveAndFade(true, curGameStep.goBG, null, PANEL_FADE_FROM_BLACK);
			
			// bgs
			if (curGameStep.bgInfo != null && curGameStep.bgInfo.spBG != null)
			{
				// Objects turned on here are recorded so CleanStaticBGObjects can turn them off
				// again.
				imMainStaticBG.sprite = curGameStep.bgInfo.spBG;
				
				foreach (GameObject go in curGameStep.bgInfo.arrGameObjectsToActivate)
				{
					go.SetActive(true);							
					
					m_arrStaticBGObjectsToClean.Add(go);
				}
			}
			
			print("csMainGame::SetupGameStepVisuals m_gameStepCur.iMusicIDX = " + m_gameStepCur.iMusicIDX + ", name = " + m_gameStepCur.strName);
			// Music and video index: above 0 starts it, below 0 stops it, 0 keeps what is playing.
			// Callers pass m_gameStepCur, so the step fields read here match curGameStep.
			if (m_gameStepCur.iMusicIDX > 0)
			{
				m_csAudioPlayerMusic.PlayMusicIDX(true, m_gameStepCur.iMusicIDX);
			}
			else if (m_gameStepCur.iMusicIDX < 0)
			{
				m_csAudioPlayerMusic.PlayMusicIDX(false, -1);			
			}


			// play scene-level sfx
			if (m_gameStepCur.strSfxSoundName != null)
			{
				m_csAudioPlayerSFX.PlaySoundByName(m_gameStepCur.strSfxSoundName);
			}
			

			if(m_gameStepCur.iVideoOverlayIDx > 0)
			{
				m_csVideoOverlay.PlayVideo(true, m_gameStepCur.iVideoOverlayIDx);

			}
			else if(m_gameStepCur.iVideoOverlayIDx < 0)
			{
				m_csVideoOverlay.PlayVideo(false, 0);				
			}
					

			if(m_gameStepCur.iGalleryIdx > -1)
			{				
				// Config is saved only when SetGalleryIdxAvailable returns true, and the same
				// holds for endings below.
				if (m_csExtra.SetGalleryIdxAvailable(m_gameStepCur.iGalleryIdx))
				{					
					// save this so we know we have it when we close the game without saving
					m_csConfigMenu.SaveChanges();
				}
			}
			

			if (m_gameStepCur.iEndingIdx > -1)
			{				
				if (m_csExtra.SetEndingIdxAvailable(m_gameStepCur.iEndingIdx))
				{					
					// save this so we know we have it when we close the game without saving
					m_csConfigMenu.SaveChanges();
				}
			}
			
			// dioalog ..			
			if (m_gameStepCur.strChoice != null)
			{
				// OnShowChoiceDialog also resets the step's substep and ends auto play and skip.
				OnShowChoiceDialog(m_gameStepCur.strChoice);
			}
			
			
			// substeps			
			if (m_gameStepCur.arrSubSteps.Count > 0)
			{
				// Shows the line at the saved index, which is above 0 after a load, a language
				// change or a return from a menu.
				csDB.cGameSubStep gameSubStep = m_gameStepCur.arrSubSteps[m_gameStepCur.iCurSubstep];
				
				// quick FG remove before new character comes in?
				if(gameSubStep.iDelay == 0 || m_csCharTalk.GetSkipToEnabled())
				{
					// Skip mode ignores the line delay so lines follow at once.
					FillInSubstep();
				}
				else
				{					
					SetActiveAndFade(false, goMainCharFG, null, PANEL_FADE_FROM_BLACK);
					SetActiveAndFade(false, goMainCharacterTalk, null, PANEL_FADE_FROM_BLACK);
					btnCharTalk.enabled = false;
					
					// iDelay is in seconds; the character and talk box are hidden until
					// FillInSubstep runs.
					Invoke("FillInSubstep", 	gameSubStep.iDelay);
				}
			}
			else
			{
				// if no subs, everything is off
				SetActiveAndFade(false, goMainCharBG1, null, PANEL_FADE_TO_BLACK);
				// A step with no lines shows no characters or text box, only its background.
				SetActiveAndFade(false, goMainCharBG2, null, PANEL_FADE_TO_BLACK);
				SetActiveAndFade(false, goMainCharBG3, null, PANEL_FADE_TO_BLACK);
				SetActiveAndFade(false, goMainCharFG, null, PANEL_FADE_TO_BLACK);
				
				m_csCharTalk.StartTextAnim("", "", false);
				
				SetActiveAndFade(false, goMainCharacterTalk, null, PANEL_FADE_TO_BLACK);
				btnCharTalk.enabled = false;
			}
			
			// if no delay, continue to next step
			if (curGameStep.fAutoContinueTime > .01f)
			{
				// Auto continue waits fAutoContinueTime seconds, or 0.1 s in skip mode; values up
				// to 0.01 mean no auto continue.
				print("csMainMenu::SetupGameStepVisuals AUTOCOTINUE in " + curGameStep.fAutoContinueTime + ", skipToEnabled = " + m_csCharTalk.GetSkipToEnabled());
				if (m_csCharTalk.GetSkipToEnabled())
				{
					Invoke("OnLoadNextStep",  .1f);
				}
				else
				{
					Invoke("OnLoadNextStep",  curGameStep.fAutoContinueTime);					
				}
			}
		}
		else
		{
			// Cancels every pending OnLoadNextStep and FillInSubstep call, so the timers of a step
			// being left cannot fire on the next one.
			CancelInvoke("OnLoadNextStep");
			CancelInvoke("FillInSubstep");
			CleanStaticBGObjects();

			SetActiveAndFade(false, goMainCharBG1, null, PANEL_FADE_TO_BLACK);
			SetActiveAndFade(false, goMainCharBG2, null, PANEL_FADE_TO_BLACK);
			SetActiveAndFade(false, goMainCharBG3, null, PANEL_FADE_TO_BLACK);
			SetActiveAndFade(false, goMainCharFG, null, PANEL_FADE_TO_BLACK);
			SetActiveAndFade(false, curGameStep.goBG, null, PANEL_FADE_TO_BLACK);
			
			m_csCharTalk.StartTextAnim("", "", false);
			SetActiveAndFade(false, goMainCharacterTalk, null, PANEL_FADE_TO_BLACK);
			btnCharTalk.enabled = false;
		}


	}

	private void CleanStaticBGObjects()
	{
		// Empties the list from the front, turning each object off.
		while (m_arrStaticBGObjectsToClean.Count > 0)
		{
			GameObject go = m_arrStaticBGObjectsToClean[0];
			m_arrStaticBGObjectsToClean.RemoveAt(0);

			go.SetActive(false);					
		}

	}

	/// <summary>
	/// Shows the current line: places the sprites, shows the characters the line uses, applies its
	/// inventory changes once, starts text or a choice, then plays shake, sound, music and video.
	/// </summary>
	private void FillInSubstep()
	{
		csDB.cGameSubStep gameSubStep = m_gameStepCur.arrSubSteps[m_gameStepCur.iCurSubstep];
			
		// Sets sprites and positions before the characters become visible so they do not appear at
		// old positions.
		PositionSprites();

		// @MIXED - dont use textures in this game
		SetActiveAndFade(gameSubStep.iCharBG1 > 0, goMainCharBG1, null, gameSubStep.spCharBG1 == null ? 0 : -1);

		imMainCharFG.sprite = gameSubStep.spCharFG;

		SetActiveAndFade(gameSubStep.iCharBG2 > 0, goMainCharBG2, null, gameSubStep.spCharBG2 == null ? 0 : -1);
		
		SetActiveAndFade(gameSubStep.iCharBG3 > 0, goMainCharBG3, null, gameSubStep.spCharBG3 == null ? 0 : -1);
		
		SetActiveAndFade(gameSubStep.iCharFG > 0, goMainCharFG, null, gameSubStep.spCharFG == null ? 0 : -1);
		
		print("csMainMenu::SwapAndFadeIn m_gameStepCur.iCurSubstep = " + m_gameStepCur.iCurSubstep + ", gameSubStep.strText = " + gameSubStep.strText);
		SetActiveAndFade(true, goMainCharacterTalk, null, BLACK_FG_FADE_FAST_IN);

		// add, once when the line is reached: showing it again (a menu, a load, a language) does not
		if (!m_bSubstepItemsDone && !string.IsNullOrEmpty(gameSubStep.strItemAdd))
		{
			// Adds the named item when the line is reached for the first time.
			m_csInventory.OnCollectItem(gameSubStep.strItemAdd);
		}

		// delete
		if (!m_bSubstepItemsDone && !string.IsNullOrEmpty(gameSubStep.strItemDelete))
		{

			// Deletes a comma separated list; "key, map" removes "key" and "map" after trimming.
			string[] arrItems = gameSubStep.strItemDelete.Split(',');
			foreach (string itemName in arrItems)
			{
				print("csMainMenu::SwapAndFadeIn deletting item = " + itemName);
				m_csInventory.OnDeleteItem(itemName.Trim(), true);
			}
		}
		// Set after both checks so returning to this line later does not repeat the changes.
		m_bSubstepItemsDone = true;


		if (!string.IsNullOrEmpty(gameSubStep.strChoice))
		{
			print("csMainMenu::SwapAndFadeIn gameSubStep.strChoice = [" + gameSubStep.strChoice + "], strText = [" + gameSubStep.strText + "]");

			// A line with a choice shows the choice instead of text, and auto play and skip are
			// stopped so the player picks.
			OnShowChoiceDialog(gameSubStep.strChoice);

			m_csCharTalk.SetAutoPlayEnabled(false);
			m_csCharTalk.SetSkipToEnabled(false);
		}
		else
		{
			m_csCharTalk.StartTextAnim(gameSubStep.strCharName, gameSubStep.strText, gameSubStep.bUseBigText);				
			btnCharTalk.enabled = true;
		}


		// sfx

		if (gameSubStep.fShake > .01f && m_csCharTalk.GetSkipToEnabled() == false)
		{
			// Skip mode leaves out the shake.
			goWorldShaker.GetComponent<csShake>().Shake(gameSubStep.fShake);
		}

		if (gameSubStep.strSfxSoundName != null)
		{
			m_csAudioPlayerSFX.PlaySoundByName(gameSubStep.strSfxSoundName);
		}


		if (gameSubStep.iMusicIDX > 0)
		{
			m_csAudioPlayerMusic.PlayMusicIDX(true, gameSubStep.iMusicIDX);
		}
		else if (gameSubStep.iMusicIDX < 0)
		{
			m_csAudioPlayerMusic.PlayMusicIDX(false, -1);			
		}
		

		// video
		if (gameSubStep.iVideoOverlayIDx > 0)
		{
			// In skip mode the video is not played and OnSkipVideo moves to the next step.
			if (m_csCharTalk.GetSkipToEnabled())
			{
				Invoke("OnSkipVideo", .01f);
			}
			else
			{
				m_csVideoOverlay.PlayVideo(true, gameSubStep.iVideoOverlayIDx);
			}
		}			
		else if(gameSubStep.iVideoOverlayIDx < 0)
		{
			m_csVideoOverlay.PlayVideo(false, 0);				
		}


	}

	private void PositionSprites()
	{
		// Returns without moving anything on world steps, for no step and for steps with no lines.
		print("csMainGame::PositionSprites m_gameStepCur.iBG = " + (m_gameStepCur == null ? "null" : m_gameStepCur.iBG.ToString()) +  ", screen w/h = " + Screen.width + ", " + Screen.height);
		
		// no characters overlaying for HUD/world, nor on a step without substeps
		if (m_gameStepCur == null || m_gameStepCur.iBG > csDB.WORLD_DELIMITER || m_gameStepCur.arrSubSteps.Count == 0)
		{
			return;
		}

		csDB.cGameSubStep gameSubStep = m_gameStepCur.arrSubSteps[m_gameStepCur.iCurSubstep];

		// Offsets are given for a 1920 × 1200 screen. At 1280 × 800 with iXOffset1 = 300 and
		// iYOffset1 = -60, both factors are 0.667 and the position becomes (640 + 200, 400 − 40) =
		// (840, 360).
		float factorW = Screen.width / 1920f;
		float factorH = Screen.height /1200f;

		imMainCharBG1.sprite = gameSubStep.spCharBG1;
		goMainCharBG1Container.transform.localScale = new Vector3(gameSubStep.fCharScale1, gameSubStep.fCharScale1, gameSubStep.fCharScale1);
		// Only x and y are replaced; z stays as it was.
		Vector3 v3Temp = goMainCharBG1Container.transform.position;
		v3Temp.x = Screen.width/2 + gameSubStep.iXOffset1 * factorW;
		v3Temp.y = Screen.height/2 + gameSubStep.iYOffset1 * factorH;
		goMainCharBG1Container.transform.position = v3Temp;

		imMainCharBG2.sprite = gameSubStep.spCharBG2;
		goMainCharBG2Container.transform.localScale = new Vector3(gameSubStep.fCharScale2, gameSubStep.fCharScale2, gameSubStep.fCharScale2);
		v3Temp = goMainCharBG2Container.transform.position;
		v3Temp.x = Screen.width/2 + gameSubStep.iXOffset2 * factorW;
		v3Temp.y = Screen.height/2 + gameSubStep.iYOffset2 * factorH;
		goMainCharBG2Container.transform.position = v3Temp;

		imMainCharBG3.sprite = gameSubStep.spCharBG3;
		goMainCharBG3Container.transform.localScale = new Vector3(gameSubStep.fCharScale3, gameSubStep.fCharScale3, gameSubStep.fCharScale3);
		v3Temp = goMainCharBG3Container.transform.position;
		v3Temp.x = Screen.width/2 + gameSubStep.iXOffset3 * factorW;
		v3Temp.y = Screen.height/2 + gameSubStep.iYOffset3 * factorH;
		goMainCharBG3Container.transform.position = v3Temp;

	
	}


	public void FadeEnd()
	{
		// The pause menu and inventory show only on world steps with no next step and no auto
		// continue; otherwise both are hidden.
		print("csMainMenu::FadeEnd");

		// show dialog if there are no steps for the current step
		if (m_gameStepCur != null && m_gameStepCur.iBG > csDB.WORLD_DELIMITER && m_gameStepCur.strNextStep == null && m_gameStepCur.fAutoContinueTime <= 0)
		{
			// pause menu also has load/save etc
			SetActiveAndFade(true, m_goPauseMenu);
			SetActiveAndFade(true, goInventory);
		}
		else
		{
			SetActiveAndFade(false, m_goPauseMenu);
			SetActiveAndFade(false, goInventory);
		}
		
		// Uses the same choice of duration as FadeAndQueue, with the OUT values.
		float fAlphaFadeDuration = BLACK_FG_FADE_FAST_OUT;
		if (m_gameStepCur != null && m_gameStepCur.goBG == goMainStaticBG)
		{
			fAlphaFadeDuration = BLACK_FG_FADE_SLOW_OUT;
		}

		if (m_csCharTalk.GetSkipToEnabled())
		{
			fAlphaFadeDuration = BLACK_FG_FADE_SKIP;
		}

		CheckAllHiddenBackgroundsHidden();

		print("csMainMenu::FadeEnd fTime = " + fAlphaFadeDuration);
		// The blocker stays active until this fade ends, so transitions stay blocked until
		// FadeEndEnd.
		SetActiveAndFade(false, goBlocker, "FadeEndEnd", fAlphaFadeDuration);
		
		
	}

	public void FadeEndEnd()
	{
		// Reopens the diary after any transition that stays on the step where it was opened, such
		// as coming back from a submenu.
		print("csMainGame::FadeEndEnd auto showing Dairy on step " + m_iDiaryEntryStep + ", diary name = " + m_strPuzzleDiary + ", m_gameStepCur.iStep = " + (m_gameStepCur == null ? "null" : "" + m_gameStepCur.iStep));
		// skip reloist and auto conitnue
		if (m_gameStepCur != null && m_iDiaryEntryStep == m_gameStepCur.iStep)
		{
			ShowPuzzle(true, m_strPuzzleDiary);
		}
		
	}


	// MENU/UI

	public void OnMenuNewGame()
	{
		// Enters gameplay from the main menu at the DB's first step as the pending step.
		PushGameState(GAME_STATE_GAMEPLAY_RUNNING, m_csDB.getGameStep(csDB.strFirstStepName));		
		

	}



	public void OnMenuSaveLoad(bool bIsLoad)
	{			
		print("csMainGame::OnMenuSaveLoad = " + bIsLoad + ", m_gameStepCur null = " + (m_gameStepCur == null));

		// A thumbnail is made only while a step runs; it is ready at the end of this frame, after
		// the panel push below.
		if(m_gameStepCur == null)
		{
			print("csMainGame::TakeScreenshot nothing ...");
		}
		else
		{
			print("csMainGame::TakeScreenshot screenshot ...");
			TakeScreenshot();
		}



		m_bSaveLoad_isLoad = bIsLoad;
		
		PushGameState(GAME_STATE_SUB_MENUS, null,  goLoad);							
	}

	public void OnMenuConfig()
	{
		PushGameState(GAME_STATE_SUB_MENUS, null, goConfig);
	}


	public void OnMenuExtra()
	{
		PushGameState(GAME_STATE_SUB_MENUS, null, goExtra);
	}

	public void OnMenuExit()
	{
		// Picks the dialog from whether a game is running: from the main menu Yes quits the
		// application, in game Yes goes to the main menu.
		GameState gst = m_arrGameStates.Peek();
		
		print("csMainGame::OnMenuExit steps null = " + (m_gameStepCur == null));
		
		if (m_gameStepCur == null)
		{
			goYesNoDialog.GetComponent<csYesNoDialog>().SetShowDialog(true, "ExitGameConfirm", OnBtnYesNo_Quit_Accept, OnBtnYesNo_Cancel);			
							
		}
		else
		{
			goYesNoDialog.GetComponent<csYesNoDialog>().SetShowDialog(true, "GotoMainMenuConfirm", OnBtnYesNo_MainMenu_Accept, OnBtnYesNo_Cancel);			
							
		}
		
	}

	/// <summary>
	/// Yes/no callbacks return int to fit the dialog's callback type; the value is always 0.
	/// </summary>
	public int OnBtnYesNo_Cancel()
	{
		return 0;
	}

	public int OnBtnYesNo_Quit_Accept()
	{		
		Application.Quit();
		return 0;
	}

	public int OnBtnYesNo_MainMenu_Accept()
	{
		PushGameState(GAME_STATE_MAIN_MENU);
		return 0;
	}

	public void OnShowPictureDialog(bool bShow, int idx)
	{
		goPictureDialog.GetComponent<csPictureDialog>().Show(bShow, idx);

	}


	public void OnGoBack()
	{		
		// Back always drops all stacked submenus at once.
		PopGameState(true);
		
	}


	public void OnFGCharTextNext()
	{			
		// Clicks during a fade are ignored so a line cannot advance while the screen changes.
		if (goBlocker.activeSelf == true)
		{
			return;
		}	
		
		// next substep in a series, or go to next step
		m_gameStepCur.iCurSubstep++;		
		m_bSubstepItemsDone = false;
		if (m_gameStepCur.iCurSubstep < m_gameStepCur.arrSubSteps.Count)
		{									
			SetupGameStepVisuals(true, m_gameStepCur);
		}
		else
		{						
			m_gameStepCur.iCurSubstep = 0;
			PushGameState(GAME_STATE_GAMEPLAY_RUNNING, m_csDB.getGameStep(m_gameStepCur.strNextStep));
			
		}
	}

	// called by fade end continue timing
	public void OnLoadNextStep()
	{		
		// Called by name from the auto continue timer set in SetupGameStepVisuals.
		PushGameState(GAME_STATE_GAMEPLAY_RUNNING, m_csDB.getGameStep(m_gameStepCur.strNextStep));
	}

	public void OnSkipVideo()
	{
		// the step is left at its video line: the next visit starts at its first line
		m_gameStepCur.iCurSubstep = 0;
		PushGameState(GAME_STATE_GAMEPLAY_RUNNING, m_csDB.getGameStep(m_gameStepCur.strNextStep));		
	}


	
	/// <summary>
	/// Each HUD action stops the text animation before opening its menu.
	/// </summary>
	public void OnHUDConfig()
	{
		m_csCharTalk.OnClickStopEverthing();
		OnMenuConfig();
	}	
	public void OnHUDLoad()
	{
		m_csCharTalk.OnClickStopEverthing();
		OnMenuSaveLoad(true);
	}
	public void OnHUDSave()
	{
		m_csCharTalk.OnClickStopEverthing();
		OnMenuSaveLoad(false);
	}

	public void OnHUDSkip()
	{		
		// Clears UI selection so the HUD button does not stay selected after the click.
		EventSystem.current.SetSelectedGameObject(null);
		m_csCharTalk.ToggleSkipToEnabled();
	}
	public void OnHUDAutoplay()
	{		
		EventSystem.current.SetSelectedGameObject(null);
		m_csCharTalk.ToggleAutoPlayEnabled();
	}
	
	public void OnHUDLog()
	{
		PushGameState(GAME_STATE_SUB_MENUS, null, goLog);
	}

	public void OnHUDToggleMenu()
	{
		// Shows or hides the pause items at once, depending on their current state.
		SetActiveAndFade(!m_goPauseMenuItems.activeSelf, m_goPauseMenuItems);
	}

	public void OnDirectStepLoad(string strStep)
	{				
		// Jumps to a step by name with the same transition as a normal step change.
		PushGameState(GAME_STATE_GAMEPLAY_RUNNING, m_csDB.getGameStep(strStep));		
		
		
	}

	public void ShowDialogBottom(string strDialogText)
	{
		m_csBottomDialog.ShowDialog(true, strDialogText);
	}

	public void ShowDialogBottomForItem(string strItemName)
	{
		// Shows nothing when the inventory has no item of that name.
		csInventory.InventoryItem invItem = m_csInventory.GetAnyItem(strItemName);
		if(invItem != null)
		{							
			m_csBottomDialog.ShowDialog(true, invItem.strDescription);
		}
	}


	/// <summary>
	/// Fades only when fFadeTime &gt; 0 and the object has a CanvasGroup; otherwise active state
	/// and alpha are set at once. The default -1 maps to the PANEL_FADE_DEFAULT values, which are
	/// 0, so default calls are instant. strDone is a method name on this component and is still
	/// invoked when go is null, so a callback chain keeps going.
	/// </summary>
	public void SetActiveAndFade(bool bActive, GameObject go, string strDone = null, float fFadeTime = -1f, GameObject goTester = null)
	{
		// goTester only turns on logging for one chosen object; with the default null it logs only
		// calls with a null go.
		if(go == goTester)
		{
			print("csMainGame::SetActiveAndFade bActive = " + bActive + ", go = " + go + ", fFadeTime =" + fFadeTime);
		}

		if (go == null)
		{
			if (strDone != null)
			{								
				// The callback still runs so a chain keeps going when the object is null.
				Invoke(strDone, .01f);
			}
			return;
		}

		// value -1 is the default - use the default time unless fade is set zero - which means do it now
		if (fFadeTime < 0)
		{
			fFadeTime = (bActive ? PANEL_FADE_DEFAULT_IN : PANEL_FADE_DEFAULT_OUT);	
		}

		CanvasGroup cg = go.GetComponent<CanvasGroup>();
		if(go == goTester)
		{
			print("csMainGame::SetActiveAndFade bActive = " + bActive + ", isActive = " + go.activeSelf + ", fFadeTime = " + fFadeTime);
		}

		// A fade already running on the object is stopped and the object is set to the target at
		// once; the new coroutine then finds alpha already at its end and ends at once, calling
		// strDone.
		if (fFadeTime > 0 && cg != null)
		{
			if (m_mapGOFades.ContainsKey(go))
			{
				if(go == goTester)
				{
					print("csMainGame::SetActiveAndFade FYI NUKING a thing go = " + go);
				}

				// stop the coroutine
				StopCoroutine(m_mapGOFades[go]);
				m_mapGOFades.Remove(go);
				SetActiveAndFade(bActive, go, null, 0);
			}
			
			m_mapGOFades[go] = SetActiveAndFadeCo(bActive, go, cg, strDone, fFadeTime, goTester);

			StartCoroutine(m_mapGOFades[go]);
		}
		else
		{
			// Alpha is set as well as active state, so a later fade starts from a known value.
			go.SetActive(bActive);
			if (cg)
			{
				cg.alpha = (bActive ? 1f : 0f);
			}
		}
	}
		
	/// <summary>
	/// Only started by SetActiveAndFade, which checks that the CanvasGroup exists and the time is
	/// above 0; the exception covers direct calls that break this.
	/// </summary>
	public IEnumerator SetActiveAndFadeCo(bool bActive, GameObject go, CanvasGroup cg, string strDone = null, float fFadeTime = -1f, GameObject goTester = null)
	{									
		if (cg != null && fFadeTime > 0)		
		{						
			
			if(go == goTester)
			{
				print("csMainGame::SetActiveAndFadeCo bActive = " + bActive + ", fFadeTime = " + fFadeTime + ", cg.alpha = " + cg.alpha);
			}
			
			if(bActive)
			{
				go.SetActive(true);
			
				while (cg.alpha < 1f)
				{			
					// Adds deltaTime / fFadeTime per frame from the current alpha: a 0.28 s fade
					// at 60 fps adds about 0.06 per frame, about 17 frames from 0.
					cg.alpha = cg.alpha + (Time.deltaTime / fFadeTime);
					if(go == goTester)
					{
						print("csMainGame::SetActiveAndFadeCo FADE IN cg.alpha = " + cg.alpha + " , " + Time.deltaTime + " , " + fFadeTime);
					}

					yield return null;
				}				
			}
			else
			{
				float fStartAlpha = cg.alpha;

				while (cg.alpha > 0f)
				{										
					// Removes the starting alpha's share per frame, so the fade out takes
					// fFadeTime whatever alpha it starts from: from 0.6 over 0.5 s it drops about
					// 0.02 per frame at 60 fps.
					cg.alpha = cg.alpha - (fStartAlpha * Time.deltaTime / fFadeTime);
					
					if(go == goTester)
					{						
						print("csMainGame::SetActiveAndFadeCo FADE OUT cg.alpha = " + cg.alpha + " , " + Time.deltaTime + " , " + fFadeTime);
					}

					yield return null;
				}
				
				// Alpha is set exactly to 0, since the last step can go below it, before the
				// object is disabled.
				cg.alpha = 0;				
				go.SetActive(false);				
			}
			
			// chagne again . ..				
			if (go == goTester)
			{
				print("csMainGame::SetActiveAndFadeCo FADE DONE go = " + go);
			}
			// remove from doing
			m_mapGOFades.Remove(go);
			
			if (strDone != null)
			{				
				Invoke(strDone, .01f);
			}			
		}	
		else
		{
			throw new Exception("csMainGame::SetActiveAndFadeCo cg NULL or fFadeTime == 0");
		}
	}
	
	
	// ======================== UTILITY
	
	public string getLoc(string strKey)
	{
		// Looks up localized text for a key in the DB.
		return m_csDB.getLoc(strKey);
	}


	// ============== puzzles

	public void ShowPuzzle(bool bShow, string strPuzzle = null, bool bSolved = false)
	{
		// Showing needs a name: all puzzles are hidden at once, the blur and puzzle root fade in
		// over 0.5 s, and the named one is set up and shown. Any other call hides the puzzle layer
		// and may award the achievement.
		if (bShow && strPuzzle != null)
		{
			// deactivate already active puzzle object
			for (int i = 0; i < m_arrPuzzles.Length; i++)
			{
				if (m_arrPuzzles[i].go != null)
				{
					SetActiveAndFade(false, m_arrPuzzles[i].go, null, 0);	
				}
			}

			SetActiveAndFade(true, goHUDBlurContainer, null, FADE_PUZZLE_IN_OUT);
			SetActiveAndFade(true, m_goPuzzles, null, FADE_PUZZLE_IN_OUT);
			
			bool bFound = false;
			PuzzleInfo pInfo = null;
			for (int i = 0; i < m_arrPuzzles.Length; i++)
			{
				pInfo = m_arrPuzzles[i];				
				if (pInfo.go != null && pInfo.strName == strPuzzle)
				{									
					m_puzzleCurrent = pInfo.go.GetComponent<csPuzzleBase>();

					// notify currently
					if (pInfo.isDiary)
					{
						// Remembers which diary is open and on which step, for page slots and for
						// FadeEndEnd.
						m_strPuzzleDiary = strPuzzle;
						m_iDiaryEntryStep = m_gameStepCur.iStep;
						print("csMainGame::ShowPuzzle showing Dairy on step " + m_iDiaryEntryStep + ", name = " + m_gameStepCur.strName + ", strPuzzle = " + strPuzzle);
					}

					// Init runs before the puzzle object is shown.
					m_puzzleCurrent.Init();
					SetActiveAndFade(true, pInfo.go, null, 0);										
					bFound = true;
					break;				
				}				
			}

			//skip begins off
			print("csMainGame::ShowPuzzle true puzzleInfo.bShowSkipAfterTime = " + pInfo.bShowSkipAfterTime + ", puzzleInfo.strName = " + pInfo.strName);
			m_goSkipPuzzles.SetActive(pInfo.bShowSkipAfterTime);				

			
			if (bFound == false)
			{
				// A name that matches no puzzle throws instead of showing an empty puzzle layer.
				throw new Exception("csMainGame::ShowPuzzle unknown puzzle name = " + strPuzzle);
			}

			print("csMainGame::ShowPuzzle true m_puzzleCurrent.GetHasHints() = " + m_puzzleCurrent.GetHasHints());
			// The hint button appears only for puzzles that report hints.
			if (m_puzzleCurrent && m_puzzleCurrent.GetHasHints())
			{
				SetActiveAndFade(true, m_goPuzzleHintButton, null, BLACK_FG_FADE_FAST_IN);
			}
		}
		else
		{
			SetActiveAndFade(false, goHUDBlurContainer, null, FADE_PUZZLE_IN_OUT);
			SetActiveAndFade(false, m_goPuzzles, null, FADE_PUZZLE_IN_OUT);
			SetActiveAndFade(false, m_goPuzzleHintContainer, null, BLACK_FG_FADE_FAST_OUT);
			SetActiveAndFade(false, m_goPuzzleHintButton, null, BLACK_FG_FADE_FAST_OUT);

			m_goSkipPuzzles.SetActive(false);

			print("csMainGame::ShowPuzzle false, bSolved = " + bSolved + ", m_puzzleCurrent.name = " + (m_puzzleCurrent	? m_puzzleCurrent.name : "null" ));
			
			// Only a solved pattern buttons puzzle sets the achievement, and only when no puzzle
			// was skipped in this game.
			if (bSolved == true && m_puzzleCurrent.name == "Puzzle_PatternButtons" && !m_bHasSkippedPuzzle)
			{
				SetSteamAchievement("Puzzle Master");
			}

			m_puzzleCurrent = null;

			// hide diary
			if (m_iDiaryEntryStep > 0 && strPuzzle == null)
			{	
				m_strPuzzleDiary = "";
				m_iDiaryEntryStep = -1;
				print("csMainGame::ShowPuzzle hiding Dairy on step " + m_iDiaryEntryStep);
			}
		}
	}
	
	public void SetSpeedText(float fSpeedText)
	{
		m_csCharTalk.SetSpeedText(fSpeedText);
	}
	public void SetSpeedAuto(float fSpeedAuto)
	{
		m_csCharTalk.SetSpeedAuto(fSpeedAuto);
	}

	/// <summary>
	/// Applies a new language to the DB, puzzles, current step, localized components and fonts,
	/// then tells the inventory and eventLocSet listeners.
	/// </summary>
	public void SetLocale(string strLocale)
	{
		print("csMainGame::SetLocale " + strLocale);
		// update the DB lookups
		m_csDB.SetLocale(strLocale);
		
		// close the puzzle if open
		ShowPuzzle(false);
		foreach (PuzzleInfo pInfo in m_arrPuzzles)
		{
			pInfo.go.GetComponent<csPuzzleBase>().SetLocale(strLocale);
		}
		
		// reload the game step for updated text
		if (m_gameStepCur != null)
		{
			// The step is fetched again so its text comes from the new locale, at the same line.
			// The copy left behind starts at its first line next time.
			int iCurSubstep = m_gameStepCur.iCurSubstep;
			// Keeps the current line index, puts the old step object back to 0 and gives the index
			// to the step fetched in the new language.
			m_gameStepCur.iCurSubstep = 0;
			m_gameStepCur = m_csDB.getGameStep(m_gameStepCur.strName);
			m_gameStepCur.iCurSubstep = iCurSubstep;
		}


		// @HACK - locale switch stuff is spread across the world, loop all the switchers under the main containers
		// and for the language button
		List<csLocaleSwitcher> arrLocaleSwitchers = new List<csLocaleSwitcher>();
		// The true argument also finds components on inactive objects, so hidden menus change
		// language as well.
		arrLocaleSwitchers.AddRange(goAllMenus.GetComponentsInChildren<csLocaleSwitcher>(true));
		arrLocaleSwitchers.AddRange(goAllHud.GetComponentsInChildren<csLocaleSwitcher>(true));
		arrLocaleSwitchers.AddRange(goAllWorld.GetComponentsInChildren<csLocaleSwitcher>(true));
		arrLocaleSwitchers.AddRange(goYesNoDialog.GetComponentsInChildren<csLocaleSwitcher>(true));
		print("csMainGame::SetLocale arrLocaleSwitchers.Count = " + arrLocaleSwitchers.Count);
		for (int i = 0; i < arrLocaleSwitchers.Count; i++)
		{						
			arrLocaleSwitchers[i].SetLocaleForSwitcher(strLocale);
		}
		
		// fonts
		List<TextMeshProUGUI> arrTextMProSwitchers = new List<TextMeshProUGUI>();
		arrTextMProSwitchers.AddRange(goAllMenus.GetComponentsInChildren<TextMeshProUGUI>(true));
		arrTextMProSwitchers.AddRange(goAllHud.GetComponentsInChildren<TextMeshProUGUI>(true));
		arrTextMProSwitchers.AddRange(goAllWorld.GetComponentsInChildren<TextMeshProUGUI>(true));
		arrTextMProSwitchers.AddRange(goBottomDialog.GetComponentsInChildren<TextMeshProUGUI>(true));
		arrTextMProSwitchers.AddRange(goYesNoDialog.GetComponentsInChildren<TextMeshProUGUI>(true));
		
		arrTextMProSwitchers.AddRange(goChoiceDialog.GetComponentsInChildren<TextMeshProUGUI>(true));
		arrTextMProSwitchers.AddRange(goInventory.GetComponentsInChildren<TextMeshProUGUI>(true));
		print("csMainGame::SetLocale arrTextMProSwitchers.Count = " + arrTextMProSwitchers.Count);
		for (int i = 0; i < arrTextMProSwitchers.Count; i++)
		{									
			// Every text under these containers gets the font the DB holds for the locale.
			arrTextMProSwitchers[i].font = csDB.font;
		}


		// inv
		m_csInventory.NotifyLocUpdate();

		eventLocSet.Invoke();
	}

	public string GetLocale()
	{
		return m_csDB.GetLocale();
	}

	public void OnShowChoiceDialog(string strChoice)
	{
		print("csMainGame::OnShowChoiceDialog strChoices = " + strChoice);

		goChoiceDialog.GetComponent<csChoiceDialog>().SetShowDialog(true, strChoice);
		// Resets the step's line index so the step starts from its first line the next time it is
		// reached.
		m_gameStepCur.iCurSubstep = 0;	
		// A step's choice ends autoplay and skip too, so the player must pick.
		m_csCharTalk.SetAutoPlayEnabled(false);
		m_csCharTalk.SetSkipToEnabled(false);
	}

	// world presence markers
	public bool GetHasWorldPresence(string str)
	{
		// Markers are plain step names or names given to AddWorldPresence.
		return m_arrStrWorldPresence.Contains(str);
	}

	// clear or set a marker
	public void AddWorldPresence(string str, bool bAdd = true)
	{
		// Add does not check for duplicates; Remove removes one occurrence.
		if(bAdd)
		{
			m_arrStrWorldPresence.Add(str);
		}
		else	
		{
			m_arrStrWorldPresence.Remove(str);
		}
		
	}

	public void SetSteamAchievement(string strAchievement)
	{
		// Without an initialized Steam manager the achievement is only logged.
		if (!SteamManager.Initialized)
		{
			print("csMainGame::SetSteamAchievement steam not Initialized! IGNORING .. " + strAchievement);
			return;
		}

		bool bAchieved = false;
		// Sets and stores only achievements not yet earned, so stats are not stored again for ones
		// already held.
		Steamworks.SteamUserStats.GetAchievement(strAchievement, out bAchieved);

		if (!bAchieved)
		{
			Steamworks.SteamUserStats.SetAchievement(strAchievement);
			Steamworks.SteamUserStats.StoreStats();
		}
	}

	public void RESETSteamAchievements()
	{
		print("csMainGame::RESETSteamAchievements()");
		// The true argument resets achievements along with stats.
		Steamworks.SteamUserStats.ResetAllStats(true);
	}

	public void OnShowPuzzleHintContainer(bool bShow)
	{
		// The hint button is switched the other way at once, so only one of button and hints is
		// shown.
		SetActiveAndFade(bShow, m_goPuzzleHintContainer, null, BLACK_FG_FADE_FAST_IN);

		if (bShow)
		{
			m_goPuzzleHintContainer.GetComponent<csPuzzleHintContainer>().Init();
		}
		m_goPuzzleHintButton.SetActive(!bShow);
	}

	/// <summary>
	/// One stack entry: the state's name and the panel shown for it, which PopGameState passes back
	/// to PushGameState on return.
	/// </summary>
	class GameState
	{
		public string strGameState;
		public GameObject goCurrentPanel;				

		public GameState(string _strGameState, GameObject _goCurrentPanel)
		{
			strGameState = _strGameState;
			goCurrentPanel = _goCurrentPanel;
		}
	}	
}
