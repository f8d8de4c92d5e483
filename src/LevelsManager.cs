/*
 * Drives level loading and the screen transitions between levels, the main menu, a purchase prompt
 * and the credits, as a single instance reached through the static instance field. LoadLevel
 * records the level and stage and shows a loading menu, whose show callback starts LoadLevelAsync.
 * That coroutine additively loads the scene named after the level, picks the in-game menu and
 * opponent, slides the loading menu out and hands per-level settings to the game manager. Each
 * FadeTo method fades out, deactivates the game, shows the background plane and unloads the loaded
 * scene before fading in to its destination. The switch methods supply per-level tuning values,
 * and OnStageWon records progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Prime31;

public class LevelsManager : MonoBehaviour, IMenuParent
{
	/// <summary>
	/// Order matters: AdvanceLevel and OnStageWon step to the next level by adding 1, so Wilbur
	/// through Leonard must stay contiguous and in play order, and Tutorial sits after Leonard.
	/// ToString of a value is also the scene name loaded in LoadLevelAsync.
	/// </summary>
	public enum Level
	{
		Wilbur,
		Bjorn,
		Fitzroy,
		Albert,
		Leonard,
		Tutorial,
	}
	
	/// <summary>
	/// One is 1, so GetStageAsNumber yields 1 or 2, and OnStageWon's wonStage + 1 turns One into
	/// Two.
	/// </summary>
	public enum Stage
	{
		One = 1,
		Two,
	}
	
	public bool kSkipTutorials = false;
	
	public Level level = Level.Wilbur;
	public Stage stage = Stage.One;
	
	/// <summary>
	/// Holds the additively loaded scene name, or null when none is loaded; each FadeTo method
	/// unloads it and clears it, so a scene is unloaded at most once.
	/// </summary>
	private string    loadedSceneName;
	
	private BackgroundPlane backgroundPlane;
	private GameObject      ingameMenuFullGO;
	private GameObject      ingameMenuMiniGO;
	private ComputerArcher  opponent;
	
	private LoadingMenuNoPortrait loadingMenuNoPortrait;
	private LoadingMenuPortrait   loadingMenuPortrait;
	private FullScreenText        fullscreenText;

//---------------------------------INTERFACES-----------------------------

	public
	void OnChildMenuFinished(Menu.Command chosenCommand)
	{
		
	}
	
	public
	void OnChildMenuQuit()
	{
	}

//----------------------------HELPER FUNCTIONS-----------------------------

	private
	void ActivateLevel()
	{
		Singletons.gameManager.ShowFirstTimeMenusAndStartGame();
	}

	/// <summary>
	/// Moves to stage One of the next level. Leonard and Tutorial are not below Leonard, so they
	/// stay unchanged; Fitzroy becomes Albert.
	/// </summary>
	public
	void AdvanceLevel()
	{
		stage = Stage.One;
		
		if (level < Level.Leonard)
			level = level + 1;
	}

	/// <summary>
	/// The first instance claims the static field; any later one destroys its own game object. Each
	/// Find path must exist, or the chained member access throws.
	/// </summary>
	void Awake()
	{
		if (instance == null)
		{
			instance               = this;
			backgroundPlane        = GetComponentInChildren<BackgroundPlane>();
			opponent               = (ComputerArcher)FindObjectOfType(typeof(ComputerArcher));
			
			ingameMenuFullGO       = GameObject.Find("ManagerObjects/Menus").transform.Find("Ingame Full Menu").gameObject;
			ingameMenuMiniGO       = GameObject.Find("ManagerObjects/Menus").transform.Find("Ingame Mini Menu").gameObject;
			
			loadingMenuNoPortrait  = GameObject.Find("ManagerObjects/Menus").transform.Find("LoadingMenuNoPortrait" ).GetComponent<LoadingMenuNoPortrait>();
			loadingMenuPortrait    = GameObject.Find("ManagerObjects/Menus").transform.Find("LoadingMenuPortrait"  ).GetComponent<LoadingMenuPortrait>();
			
			fullscreenText         = transform.Find("FullScreen Text").GetComponent<FullScreenText>();
		}
		else
		{
			Destroy(gameObject);
		}
	}
	
	public
	float BowStrength()
	{
		// Tutorial shares Wilbur's value; a level with no case returns 0.
		switch(level)
		{
			case Level.Tutorial: return 49000.0f;
			case Level.Wilbur:   return 49000.0f;
			case Level.Bjorn:    return 63000.0f;
			case Level.Fitzroy:  return 62000.0f;
			case Level.Albert:   return 67000.0f;
			case Level.Leonard:  return 77600.0f;
		}
		
		return 0;
	}
	
	/// <summary>
	/// Only works when run through StartCoroutine: the single yield null delays the action by one
	/// frame.
	/// </summary>
	public
	IEnumerator CallNextFrame(System.Action action)
	{
		yield return null;
		
		action();
	}
	
	public
	void FadeToCredits()
	{
		// Music fades out over 3 seconds while the screen takes 5 seconds to go dark, so the
		// teardown in the callback runs after the music has gone silent.
		MusicManager.instance.FadeTo(MusicManager.Song.None, 3f);
		
		ScreenFader.instance.FadeOut(5f, () =>
		{	
			Singletons.gameManager.Deactivate();
		
			backgroundPlane.gameObject.SetActive(true);
			backgroundPlane.ShowBackgroundCredits();
		
			if (!string.IsNullOrEmpty(loadedSceneName))
			{
				SceneManager.UnloadScene(loadedSceneName);
				loadedSceneName = null;
			}


			MusicManager.instance.FadeTo(MusicManager.Song.Credits, 3f);
				
			ScreenFader.instance.FadeIn(5f, () =>
			{
				// The portrait sequence starts only once the screen is fully faded in.
				StartCoroutine(ShowBravatroTrio());
			});
			

		});
		
	}
	
	public
	void FadeToBuyFinalThree()
	{
		ScreenFader.instance.FadeOut(0.3f, () => 
		{				
			Singletons.gameManager.Deactivate();
		
			backgroundPlane.gameObject.SetActive(true);
			backgroundPlane.ShowBackgroundDefault();
		
			if (!string.IsNullOrEmpty(loadedSceneName))
			{
				SceneManager.UnloadScene(loadedSceneName);
				loadedSceneName = null;
			}
				
			// ShowBuyFinalThree runs only after the 1-second fade-in completes.
			ScreenFader.instance.FadeIn(1f, ShowBuyFinalThree);
		});
	}
	
	public
	void FadeToLoadLevel()
	{
		ScreenFader.instance.FadeOut(0.3f, () => 
		{				
			Singletons.gameManager.Deactivate();
		
			backgroundPlane.gameObject.SetActive(true);
			backgroundPlane.ShowBackgroundDefault();
		
			if (!string.IsNullOrEmpty(loadedSceneName))
			{
				SceneManager.UnloadScene(loadedSceneName);
				loadedSceneName = null;
			}
				
			// Reads the level and stage fields when the fade-in finishes, so changes made during
			// the fade (for example by AdvanceLevel) take effect.
			ScreenFader.instance.FadeIn(1f, () => LoadLevel(level, stage));
		});
	}
	
	public
	void FadeToMainMenu()
	{
		ScreenFader.instance.FadeOut(0.3f, () => 
		{	
			Singletons.gameManager.Deactivate();
		
			backgroundPlane.gameObject.SetActive(true);
			backgroundPlane.ShowBackgroundDefault();
		
			if (!string.IsNullOrEmpty(loadedSceneName))
			{
				SceneManager.UnloadScene(loadedSceneName);
				loadedSceneName = null;
			}
				
			ScreenFader.instance.FadeIn(1f, ShowMainMenu);
		});
	}

	public
	float GetShootTolerance()
	{
		return 20f;
	}

	public
	int GetStageAsNumber(Stage stage)
	{
		return (int)stage;
	}
	
	public
	string GetStageAsString(Stage stage)
	{
		// stage.ToString() gives "One" or "Two", which is used as the translation key.
		return TranslationManager.Instance.GetText(stage.ToString());
	}
	
	public
	float Gravity()
	{
		// 1.25 × 9.81 = 12.2625.
		return 1.25f * 9.81f;
	}

	public 
	bool HasFox()
	{
		return level == Level.Wilbur || level == Level.Bjorn || level == Level.Fitzroy || level == Level.Albert || level == Level.Leonard;
	}

	public
	bool HasOpponent()
	{
		return level != Level.Tutorial;
	}

	IEnumerator LoadLevelAsync()
	{
		// The scene name equals the enum name, so Level.Bjorn loads the scene "Bjorn"; storing it
		// lets the FadeTo methods unload it later.
		loadedSceneName = level.ToString();
		
		AsyncOperation async = SceneManager.LoadSceneAsync(loadedSceneName, LoadSceneMode.Additive);
		// Yielding the AsyncOperation suspends the coroutine until the scene has finished loading.
		yield return async;
		
		bool levelHasOpponent = HasOpponent();
		
		ingameMenuFullGO.SetActive(levelHasOpponent);
		ingameMenuMiniGO.SetActive(!levelHasOpponent);
		// Repoints the shared IngameMenu.instance at whichever menu was just activated: the full
		// menu for opponent levels, the mini menu for Tutorial.
		IngameMenu.instance = (levelHasOpponent ? ingameMenuFullGO : ingameMenuMiniGO).GetComponentInChildren<IngameMenu>();
		
		opponent.gameObject.SetActive(levelHasOpponent);
		LoadingMenu loadingMenu = levelHasOpponent ? (LoadingMenu)loadingMenuPortrait : (LoadingMenu)loadingMenuNoPortrait;
		
		// Waits out whatever is left of 3 seconds after subtracting the loading menu's showTime;
		// with showTime 1.2 it waits 1.8 seconds, and with 3 or more it waits not at all.
		float restShowTime = 3 - loadingMenu.showTime;
		if (restShowTime > 0)
			yield return new WaitForSeconds(restShowTime);
		
		loadingMenu.StartCoroutine(loadingMenu.SlideOut(0f, () =>
		{				
			ScreenFader.instance.FadeOut(0.3f, () =>
			{
				backgroundPlane.gameObject.SetActive(false);
				
				bool chooseShoot = level != Level.Tutorial;
				// Wind is hidden for Tutorial and Wilbur. The angle range is symmetric: −50 to 50,
				// or −30 to 30 for Albert.
				bool showWind    = level != Level.Tutorial && level != Level.Wilbur;
				float windAngleMin  = -50f;
				if (level == Level.Albert)
					windAngleMin = -30f;
				float windAngleMax  =  -windAngleMin;
				Singletons.gameManager.InitializeLevel(levelHasOpponent ? opponent : null, chooseShoot, showWind, windAngleMin, windAngleMax, -20f, 15f);
				
				ScreenFader.instance.FadeIn(1f, () =>
				{
					Singletons.gameManager.ShowFirstTimeMenusAndStartGame();
				});
			});
		}));
	}

	/// <summary>
	/// The fields are set before HasOpponent is called because it reads this.level, which decides
	/// whether the portrait or the no-portrait loading menu is used.
	/// </summary>
	public
	void LoadLevel(Level level, Stage stage)
	{
		this.level = level;
		this.stage = stage;
		
		LoadingMenu loadingMenu = HasOpponent() ? (LoadingMenu)loadingMenuPortrait : (LoadingMenu)loadingMenuNoPortrait;
		loadingMenu.gameObject.SetActive(true);
		loadingMenu.Show(0f, () => StartCoroutine(LoadLevelAsync()));
	}

	void OnLevelLoaded()
	{
		Destroy(GameObject.Find("NonPersistentObjects"));
	}

	/// <summary>
	/// Returns early if the stage was already beaten, so unlocks happen only on the first win.
	/// Winning stage One unlocks stage Two of the same level. Winning stage Two unlocks stage One
	/// of the next level for Wilbur through Albert; for example, Bjorn Two unlocks Fitzroy One.
	/// Leonard's stage Two unlocks nothing.
	/// </summary>
	public
	void OnStageWon(Stage wonStage)
	{
		if (ConfigurationManager.Instance.GetIsBeaten(level, wonStage))
			return;
			
		ConfigurationManager.Instance.SetIsBeaten(level, wonStage, true);
		
		bool wonStageWasSecond = wonStage == Stage.Two;
		
		if (!wonStageWasSecond)
			ConfigurationManager.Instance.SetIsUnlocked(level, wonStage + 1, true);
		else
			if (level == Level.Wilbur || level == Level.Bjorn || level == Level.Fitzroy || level == Level.Albert)
				ConfigurationManager.Instance.SetIsUnlocked(level + 1, Stage.One, true);
	}
	
	public
	float OpponentAccuracy()
	{
		// Tutorial has no case here or in the next two methods, so it gets 0, matching HasOpponent
		// being false for it.
		switch(level)
		{
			case Level.Wilbur:   return 0.35f;
			case Level.Bjorn:    return 0.65f;
			case Level.Fitzroy:  return 0.65f;
			case Level.Albert:   return 0.97f;
			case Level.Leonard:  return 0.75f;
		}
		
		return 0;
	}
	
	public
	float OpponentChoosingDuration()
	{
		switch(level)
		{
			case Level.Wilbur:   return 2.5f;
			case Level.Bjorn:    return 2.0f;
			case Level.Fitzroy:  return 0.9f;
			case Level.Albert:   return 4.1f;
			case Level.Leonard:  return 1.0f;
		}
		
		return 0;
	}
	
	public
	float OpponentReleaseSpeed()
	{
		switch(level)
		{
			case Level.Wilbur:   return  30f;
			case Level.Bjorn:    return  80f;
			case Level.Fitzroy:  return  50f;
			case Level.Albert:   return  60f;
			case Level.Leonard:  return  70f;
		}
		
		return 0;
	}
	
	IEnumerator ScrollCredits()
	{
		// Runs after the last portrait has slid out. When the scroll finishes, FadeToMainMenu
		// tears down the credits background and brings back the main menu.
		yield return new WaitForSeconds(2.75f);
		
		
			string creditText = TranslationManager.Instance.GetText("Credits");
			fullscreenText.SetText(creditText);

			StartCoroutine(fullscreenText.ScrollUp(() => 
			{
				// Credits are over, so fade back to main menu				
				FadeToMainMenu();
			}));
	}

	/// <summary>
	/// Starts the purchase coroutine on the IAPProcess found in the scene. One callback loads
	/// Fitzroy stage One and the other shows the main menu.
	/// </summary>
	void ShowBuyFinalThree()
	{
		IAPProcess iap = FindObjectOfType<IAPProcess>();
		iap.StartCoroutine(iap.StartIAP(StoreManager.BMProduct.FinalThree, 
                                        () =>
		{
			LoadLevel(LevelsManager.Level.Fitzroy, LevelsManager.Stage.One);
		},
        ShowMainMenu)); 
	}

	/// <summary>
	/// Shows three portrait cards one after another. Each SlideOut callback shows the next card,
	/// and the last one starts ScrollCredits, so the steps cannot overlap.
	/// </summary>
	IEnumerator ShowBravatroTrio()
	{
		yield return new WaitForSeconds(2f);
		
		loadingMenuPortrait.gameObject.SetActive(true);
		
		string name = "Menus/Textures/Sam_credits";
		Texture2D portrait = Resources.Load(name) as Texture2D;
		string text = TranslationManager.Instance.GetText("SamTheModeller");
		loadingMenuPortrait.Show(portrait, text, 0f, () =>
		{
			StartCoroutine(loadingMenuPortrait.SlideOut(3f, () =>
			{
					loadingMenuPortrait.gameObject.SetActive(true);
			
					string name2 = "Menus/Textures/Kim_credits";
					Texture2D portrait2 = Resources.Load(name2) as Texture2D;
					string text2 = TranslationManager.Instance.GetText("KimTheAllrounder");
					loadingMenuPortrait.Show(portrait2, text2, 0.9f, () =>
					{
						StartCoroutine(loadingMenuPortrait.SlideOut(3f, () =>
						{
								loadingMenuPortrait.gameObject.SetActive(true);
								
								string name3 = "Menus/Textures/Rob_credits";
								Texture2D portrait3 = Resources.Load(name3) as Texture2D;
								string text3 = TranslationManager.Instance.GetText("RobTheCoder");
								loadingMenuPortrait.Show(portrait3, text3, 0.9f, () =>
								{
									StartCoroutine(loadingMenuPortrait.SlideOut(3f, () =>
									{
										StartCoroutine(ScrollCredits());
									}));
								});
						}));
					});
			}));
		});
	}
	
	void ShowMainMenu()
	{
		Singletons.mainMenu.gameObject.SetActive(true);
		Singletons.mainMenu.Show(0f, null);
	}
	
	/// <summary>
	/// Registers as the main menu's parent and starts from a dark screen. If the tutorial has been
	/// shown, it fades into the main menu; otherwise it loads the tutorial at once while fading in.
	/// </summary>
	void Start()
	{
		Singletons.mainMenu.menuParent = this;
		Singletons.mainMenu.gameObject.SetActive(true);
		ScreenFader.instance.SetToDark();
		
		if (ConfigurationManager.Instance.hasShownTutorial)
			ScreenFader.instance.FadeIn(1f, () =>
			{
				Singletons.mainMenu.Show(0f, null);
			});
		else
		{
			LoadLevel(LevelsManager.Level.Tutorial, LevelsManager.Stage.One);
			ScreenFader.instance.FadeIn(1f, null);
		}
	}
	
	public
	void StartNewGame()
	{
		LoadLevel(Level.Wilbur, Stage.One);
	}
	
	/// <summary>
	/// Assigned by the first Awake; other classes reach the manager through it.
	/// </summary>
	public static LevelsManager instance;
}
