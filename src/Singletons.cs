/*
 * A static cache of lazily found scene objects. Each property searches the scene on first access,
 * or whenever its cached value compares equal to null, and stores the result in a static field.
 * Most properties pass a GameObject name to MiscUtilities.GetComponentSafely. The menu properties
 * look up the active "ManagerObjects/Menus" object and then use transform.Find, which also reaches
 * inactive child menus. gameManager searches by type and mobsTransform by name. All members are
 * static, so no instance is needed.
 */
using UnityEngine;

public class Singletons
{
	// Found in scene

	private static ScoreTextManager sScoreTextManager = null;
	/// <summary>
	/// Static fields outlive their scene, but Unity's overloaded == reports a destroyed object as
	/// null, so a getter whose object was destroyed searches the scene again.
	/// </summary>
	private static ObjectPool sApplePool = null;
	private static ObjectPool sArrowSoundsPool = null;
	private static ObjectPool sArrowFollowCameraPool = null;
	private static ObjectPool sOpponentScoreTextPool = null;
	private static ObjectPool sPlayerScoreTextPool = null;
	private static TimeManager sTimeManager = null;
	private static ArrowManager sArrowManager = null;
	private static Camera sScoreTextCamera = null;
	private static AdsManager sAdsManager = null;
	private static GUIManager sGUIManager = null;
	private static ScoreMenu sEndResultMenu = null;
	private static LastOpponentBeatenMenu sLastOpponentBeatenMenu = null;
	private static TotalGameScoreMenu sTotalGameScoreMenu = null;
	private static NextTurnMenu sNextTurnMenu = null;
	private static StageLostMenu sStageLostMenu = null;
	private static PauseMenu sPauseMenu = null;
	private static MainMenu sMainMenu = null;
	private static QuitYesNoMenu sQuitYesNoMenu = null;
	private static LevelsManager sLevelsManager = null;
	private static GameManager sGameManager = null;
	private static Transform sMobsTransform = null;
	
	public static ScoreTextManager scoreTextManager
	{
		get
		{
			if (sScoreTextManager == null)
			{
				// The lookup is by GameObject name, here "ScoreTextManager", plus the wanted
				// component type.
				sScoreTextManager = MiscUtilities.GetComponentSafely<ScoreTextManager>("ScoreTextManager");
			}
			
			return sScoreTextManager;
		}
	}

	public static ObjectPool applePool
	{
		get
		{
			if (sApplePool == null)
			{
				sApplePool = MiscUtilities.GetComponentSafely<ObjectPool>("ApplePool");
			}
			
			return sApplePool;
		}
	}

	public static ObjectPool arrowSoundsPool
	{
		get
		{
			if (sArrowSoundsPool == null)
			{
				sArrowSoundsPool = MiscUtilities.GetComponentSafely<ObjectPool>("ArrowSoundsPool");
			}
			
			return sArrowSoundsPool;
		}
	}

	public static ObjectPool arrowFollowCameraPool
	{
		get
		{
			if (sArrowFollowCameraPool == null)
			{
				sArrowFollowCameraPool = MiscUtilities.GetComponentSafely<ObjectPool>("ArrowFollowCameraPool");
			}
			
			return sArrowFollowCameraPool;
		}
	}

	public static ObjectPool opponentScoreTextPool
	{
		get
		{
			if (sOpponentScoreTextPool == null)
			{
				sOpponentScoreTextPool = MiscUtilities.GetComponentSafely<ObjectPool>("OpponentScoreTextPool");
			}
			
			return sOpponentScoreTextPool;
		}
	}

	public static ObjectPool playerScoreTextPool
	{
		get
		{
			if (sPlayerScoreTextPool == null)
			{
				sPlayerScoreTextPool = MiscUtilities.GetComponentSafely<ObjectPool>("PlayerScoreTextPool");
			}
			
			return sPlayerScoreTextPool;
		}
	}

	public static TimeManager timeManager
	{
		get
		{
			if (sTimeManager == null)
			{
				sTimeManager = MiscUtilities.GetComponentSafely<TimeManager>("TimeManager");
			}
			
			return sTimeManager;
		}
	}

	public static ArrowManager arrowManager
	{
		get
		{
			if (sArrowManager == null)
			{
				sArrowManager = MiscUtilities.GetComponentSafely<ArrowManager>("ArrowManager");
			}
			
			return sArrowManager;
		}
	}
	
	public static Camera scoreTextCamera
	{
		get
		{
			if (sScoreTextCamera == null)
			{
				sScoreTextCamera = MiscUtilities.GetComponentSafely<Camera>("ScoreTextCamera");
			}
			
			return sScoreTextCamera;
		}
	}
	
	public static AdsManager adsManager
	{
		get
		{
			if (sAdsManager == null)
			{
				sAdsManager = MiscUtilities.GetComponentSafely<AdsManager>("AdsManager");
			}
			
			return sAdsManager;
		}
	}

	public static GUIManager guiManager
	{
		get
		{
			if (sGUIManager == null)
			{
				sGUIManager = MiscUtilities.GetComponentSafely<GUIManager>("GUIManager");
			}
			
			return sGUIManager;
		}
	}
	
	public static ScoreMenu endResultMenu
	{
		get
		{
			if (sEndResultMenu == null)
			{
				// GameObject.Find returns only active objects, and a missing Menus object or child
				// makes this chain throw NullReferenceException; if GetComponent finds nothing,
				// the field stays null and the next access searches again.
				sEndResultMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("ScoreMenu").GetComponent<ScoreMenu>();
			}
			
			return sEndResultMenu;
		}
	}
	
	public static LastOpponentBeatenMenu lastOpponentBeatenMenu
	{
		get
		{
			if (sLastOpponentBeatenMenu == null)
			{
				sLastOpponentBeatenMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("LastOpponentBeatenMenu").GetComponent<LastOpponentBeatenMenu>();
			}
			
			return sLastOpponentBeatenMenu;
		}
	}

	public static TotalGameScoreMenu totalGameScoreMenu
	{
		get
		{
			if (sTotalGameScoreMenu == null)
			{
				sTotalGameScoreMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("TotalGameScoreMenu").GetComponent<TotalGameScoreMenu>();
			}
			
			return sTotalGameScoreMenu;
		}
	}
	
	public static NextTurnMenu nextTurnMenu
	{
		get
		{
			if (sNextTurnMenu == null)
			{
				sNextTurnMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("NextTurnMenu").GetComponent<NextTurnMenu>();
			}
			
			return sNextTurnMenu;
		}
	}
		
	public static StageLostMenu stageLostMenu
	{
		get
		{
			if (sStageLostMenu == null)
			{
				sStageLostMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("StageLostMenu").GetComponent<StageLostMenu>();
			}
			
			return sStageLostMenu;
		}
	}
	
	public static PauseMenu pauseMenu
	{
		get
		{
			if (sPauseMenu == null)
			{
				sPauseMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("PauseMenu").GetComponent<PauseMenu>();
			}
			
			return sPauseMenu;
		}
	}
	
	public static MainMenu mainMenu
	{
		get
		{
			if (sMainMenu == null)
			{
				sMainMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("MainMenu").GetComponent<MainMenu>();
			}
			
			return sMainMenu;
		}
	}
	
	public static QuitYesNoMenu quitYesNoMenu
	{
		get
		{
			if (sQuitYesNoMenu == null)
			{
				sQuitYesNoMenu = GameObject.Find("ManagerObjects/Menus").transform.Find("QuitYesNoMenu").GetComponent<QuitYesNoMenu>();
			}
			
			return sQuitYesNoMenu;
		}
	}
	
	public static LevelsManager levelsManager
	{
		get
		{
			if (sLevelsManager == null)
			{
				sLevelsManager = MiscUtilities.GetComponentSafely<LevelsManager>("LevelsManager");
			}
			
			return sLevelsManager;
		}
	}
	
	public static GameManager gameManager
	{
		get
		{
			if (sGameManager == null)
			{
				// FindObjectOfType searches loaded active objects by type instead of by name, so
				// the GameManager may sit on any GameObject.
				sGameManager = GameObject.FindObjectOfType<GameManager>();
			}
			
			return sGameManager;
		}
	}
	
	public static Transform mobsTransform
	{
		get
		{
			if (sMobsTransform == null)
			{
				// Throws NullReferenceException when no active GameObject named "Mobs" exists;
				// caching the Transform saves a scene-wide search on every later access.
				sMobsTransform = GameObject.Find("Mobs").transform;
			}
			
			return sMobsTransform;
		}
	}
}
