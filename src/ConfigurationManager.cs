/*
 * Holds player settings, tutorial and message flags, review-prompt counters, purchase flags and
 * per-level scores, unlocks and beaten stages in one lazily created singleton, and persists them
 * with ES2 to encrypted files under Application.persistentDataPath. The private constructor sets
 * defaults, seeds an entry for every Level and Stage pair, then calls Load, which overwrites them
 * with whatever was saved. Every setter stores its value and calls Save at once, so the state on
 * disk follows each change. Listeners subscribe to OnConfigurationChanged, which fires only when
 * SendOnConfigurationChangedEvent is called.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// This class is a singleton that keeps track of the user configuration that's accessible from the GUI and may want save/load.
/// </summary>
public class ConfigurationManager
{
	#region Events

	/// <summary>
	/// Setters do not raise this event; a caller must invoke SendOnConfigurationChangedEvent after
	/// changing values for subscribers such as LookFromAcceleratorControl to re-read them.
	/// </summary>
	public event OnConfigurationChangedCallback OnConfigurationChanged;
	public delegate void OnConfigurationChangedCallback();

	#endregion

	#region Accessors

	/// <summary>
	/// Each property follows the same pattern: the setter writes the backing field and calls Save,
	/// which rewrites every tag and all three dictionary files, so setting five values in a row
	/// does five full saves.
	/// </summary>
	public bool areFinalThreePurchased
	{
		get { return _areFinalThreePurchased; }
		set { _areFinalThreePurchased = value; Save(); }
	}
	public bool isThornTreePurchased
	{
		get { return _isThornTreePurchased; }
		set { _isThornTreePurchased = value; Save(); }
	}
	public bool hasStartedToPlayWilbur
	{
		get { return _hasStartedToPlayWilbur; }
		set { _hasStartedToPlayWilbur = value; Save(); }
	}
	public bool hasShownFingerControlTip
	{
		get { return _hasShownFingerControlTip; }
		set { _hasShownFingerControlTip = value; Save(); }
	}
	
	public bool hasShownMessage_Fox
	{
		get { return _hasShownMessage_Fox; }
		set { _hasShownMessage_Fox = value; Save(); }
	}
	public bool hasShownMessage_YourChallengeBegins
	{
		get { return _hasShownMessage_YourChallengeBegins; }
		set { _hasShownMessage_YourChallengeBegins = value; Save(); }
	}
	public bool hasShownMessage_DrawBowSlowDown
	{
		get { return _hasShownMessage_DrawBowSlowDown; }
		set { _hasShownMessage_DrawBowSlowDown = value; Save(); }
	}
	public bool hasShownMessage_VerticalTilt
	{
		get { return _hasShownMessage_VerticalTilt; }
		set { _hasShownMessage_VerticalTilt = value; Save(); }
	}
	public bool hasShownMessage_HorizontalTilt
	{
		get { return _hasShownMessage_HorizontalTilt; }
		set { _hasShownMessage_HorizontalTilt = value; Save(); }
	}
	public bool hasShownMessage_ViewControls
	{
		get { return _hasShownMessage_ViewControls; }
		set { _hasShownMessage_ViewControls = value; Save(); }
	}
	public bool hasShownMessage_CancelShot
	{
		get { return _hasShownMessage_CancelShot; }
		set { _hasShownMessage_CancelShot = value; Save(); }
	}
	public bool askForReview_hasUserDeclinedToRate
	{
		get { return _askForReview_hasUserDeclinedToRate; }
		set { _askForReview_hasUserDeclinedToRate = value; Save(); }
	}
	public bool askForReview_hasUserRatedCurrentVersion
	{
		get { return _askForReview_hasUserRatedCurrentVersion; }
		set { _askForReview_hasUserRatedCurrentVersion = value; Save(); }
	}
	/// <summary>
	/// Held as a DateTime but written to disk as a long via ToBinary and read back with FromBinary;
	/// the default is DateTime.MinValue until a value is set or loaded.
	/// </summary>
	public DateTime askForReview_dateOfLastRequest
	{
		get { return _askForReview_dateOfLastRequest; }
		set { _askForReview_dateOfLastRequest = value; Save(); }
	}
	public int askForReview_stagesPlayed
	{
		get { return _askForReview_stagesPlayed; }
		set { _askForReview_stagesPlayed = value; Save(); }
	}
	public bool hasShownFingerControlTutorial
	{
		get { return _hasShownFingerControlTutorial; }
		set { _hasShownFingerControlTutorial = value; Save(); }
	}
	public bool hasShownKeepTargetUpTip
	{
		get { return _hasShownKeepTargetUpTip; }
		set { _hasShownKeepTargetUpTip = value; Save(); }
	}

	public bool isLowSensitivity
	{
		get { return _isLowSensitivity; }
		set { _isLowSensitivity = value; Save(); }
	}

	public bool isTiltControl
	{
		get { return _isTiltControl; }
		set { _isTiltControl = value; Save(); }
	}

	public bool isHorizTiltReversed
	{
		get { return _isHorizTiltReversed; }
		set { _isHorizTiltReversed = value; Save(); }
	}

	public bool isVertTiltReversed
	{
		get { return _isVertTiltReversed; }
		set { _isVertTiltReversed = value; Save(); }
	}

	public bool isRightHanded
	{
		get { return _isRightHanded; }
		set { _isRightHanded = value; Save(); }
	}

	public bool hasShownTutorial
	{
		get { return _hasShownTutorial; }
		set { _hasShownTutorial = value; Save(); }
	}

	public bool askedHandedness
	{
		get { return _askedHandedness; }
		set { _askedHandedness = value; Save(); }
	}

	public bool vibrate
	{
		get { return _vibrate; }
		set { _vibrate = value; Save(); }
	}

	public bool sound
	{
		get { return _sound; }
		set { _sound = value; Save(); }
	}

	public bool music
	{
		get { return _music; }
		set { _music = value; Save(); }
	}

	public int newsIndex
	{
		get { return _newsIndex; }
		set { _newsIndex = value; Save(); }
	}

	/// <summary>
	/// LookFromAcceleratorControl reads zeroAngleY and zeroAngleZ as the resting acceleration its
	/// tilt input is measured from; the constructor defaults hold until a saved value is loaded or
	/// a setter stores a new one.
	/// </summary>
	public float zeroAngleX
	{
		get { return _zeroAngleX; }
		set { _zeroAngleX = value; Save(); }
	}

	public float zeroAngleY
	{
		get { return _zeroAngleY; }
		set { _zeroAngleY = value; Save(); }
	}

	public float zeroAngleZ
	{
		get { return _zeroAngleZ; }
		set { _zeroAngleZ = value; Save(); }
	}

	#endregion

	#region Save Game Persistent Values

	// increment this whenever makking a change here and add a check in the load method
	private const int kVersion = 9;

	/// <summary>
	/// Backing fields for the properties above; the constructor gives each a default and Load
	/// replaces them from configuration.dat when that file exists.
	/// </summary>
	private bool _areFinalThreePurchased;
	private bool _isThornTreePurchased;
	private bool _hasStartedToPlayWilbur;
	
	private bool _hasShownFingerControlTip;


	private bool _hasShownMessage_Fox;
	private bool _hasShownMessage_YourChallengeBegins;
	private bool _hasShownMessage_DrawBowSlowDown;
	private bool _hasShownMessage_VerticalTilt;
	private bool _hasShownMessage_HorizontalTilt;
	private bool _hasShownMessage_ViewControls;
	private bool _hasShownMessage_CancelShot;

	private bool _askForReview_hasUserDeclinedToRate;
	private bool _askForReview_hasUserRatedCurrentVersion;
	private DateTime _askForReview_dateOfLastRequest;
	private int _askForReview_stagesPlayed;

	private bool _hasShownFingerControlTutorial;
	private bool _hasShownKeepTargetUpTip;

	private bool _isLowSensitivity;
	private bool _isTiltControl;
	private bool _isHorizTiltReversed;
	private bool _isVertTiltReversed;
	private bool _isRightHanded;

	private bool _hasShownTutorial;
	private bool _askedHandedness;
	
	private bool _vibrate;
	private bool _sound;
	private bool _music;
	private int _newsIndex;
	
	private float _zeroAngleX;
	private float _zeroAngleY;
	private float _zeroAngleZ;

	// dependencies on other classes that might change
	private string CreateKey(LevelsManager.Level level)
	{
		// The per-level key is the enum name, so Level.Wilbur gives "Wilbur"; highscores, unlocked
		// and beaten all depend on these strings matching what was saved.
		return level.ToString();
	}
	private string CreateKey(LevelsManager.Level level, LevelsManager.Stage stage)
	{
		// Enum values concatenate by name, so Level.Wilbur with Stage.One gives "Wilbur_One";
		// renaming an enum member changes the key, and saved entries under the old name would no
		// longer be looked up.
		return level + "_" + stage;
	}

	/// <summary>
	/// Returns Two only when stage One is beaten and stage Two is not; in every other case,
	/// including both beaten or neither, it returns One. For example, One beaten and Two unbeaten
	/// gives Two, while both beaten gives One.
	/// </summary>
	public LevelsManager.Stage GetFirstNonBeatenStage(LevelsManager.Level level)
	{
		if(Instance.GetIsBeaten(level, LevelsManager.Stage.One) && ! Instance.GetIsBeaten(level, LevelsManager.Stage.Two))
		{
			return LevelsManager.Stage.Two;
		}
		else
		{
			return LevelsManager.Stage.One;
		}
	}

	// highscores
	public int GetHighScore(LevelsManager.Level level)
	{
		// The indexer throws KeyNotFoundException for a key that was never seeded or loaded; the
		// constructor seeds every Level value, so only a key outside the enum would fail.
		return highscores[CreateKey(level)];
	}
	public void SetHighScore(LevelsManager.Level level, int score)
	{
		highscores[CreateKey(level)] = score;
		Save();
	}

	// beaten
	public bool GetIsBeaten(LevelsManager.Level level, LevelsManager.Stage stage)
	{
		// Reads the flag seeded as false for every Level and Stage pair, unless a saved beaten.dat
		// entry overrode it.
		return beaten[CreateKey(level, stage)];
	}
	public void SetIsBeaten(LevelsManager.Level level, LevelsManager.Stage stage, bool isBeaten)
	{
		beaten[CreateKey(level, stage)] = isBeaten;
		Save();
	}

	// unlocked
	public bool GetIsUnlocked(LevelsManager.Level level, LevelsManager.Stage stage)
	{
		return unlocked[CreateKey(level, stage)];
	}

	// calculated
	public int GetTotalScore()
	{
		// Sums the five levels' current high scores on each call, so it always reflects the latest
		// SetHighScore; with 100, 200, 0, 0 and 50 it returns 350.
		int a = GetHighScore (LevelsManager.Level.Wilbur);
		int b = GetHighScore (LevelsManager.Level.Bjorn);
		int c = GetHighScore (LevelsManager.Level.Fitzroy);
		int d = GetHighScore (LevelsManager.Level.Albert);
		int e = GetHighScore (LevelsManager.Level.Leonard);
		return a + b + c + d + e;
	}

	/// <summary>
	/// Returns the stored "Total" entry, which changes only when SetTotalScore runs, so after a
	/// SetHighScore it can be below GetTotalScore until SetTotalScore is called.
	/// </summary>
	public int GetTotalHighscore(){
		return highscores ["Total"];
	}

	public void SetTotalScore()
	{
		int a = GetHighScore (LevelsManager.Level.Wilbur);
		int b = GetHighScore (LevelsManager.Level.Bjorn);
		int c = GetHighScore (LevelsManager.Level.Fitzroy);
		int d = GetHighScore (LevelsManager.Level.Albert);
		int e = GetHighScore (LevelsManager.Level.Leonard);
		int f = a + b + c + d + e;
		// Stores the sum under "Total", a key outside the level keys, and saves it so
		// GetTotalHighscore returns it after a restart.
		highscores ["Total"] = f;
		Save();
	}

	// various
	public void SetIsUnlocked(LevelsManager.Level level, LevelsManager.Stage stage, bool isUnlocked)
	{
		unlocked[CreateKey(level, stage)] = isUnlocked;
		Save();
	}
	
	#endregion

	#region Runtime State
	/// <summary>
	/// Keyed by the strings from CreateKey; highscores has one entry per level plus "Total", while
	/// unlocked and beaten have one per level and stage pair.
	/// </summary>
	private Dictionary<string, int> highscores = new Dictionary<string, int>();
	private Dictionary<string, bool> unlocked = new Dictionary<string, bool>();
	private Dictionary<string, bool> beaten = new Dictionary<string, bool>();

	private Dictionary<string, int> lastPlayedStageOnThisLevel = new Dictionary<string, int>();
	#endregion

	#region Singleton
	/// <summary>
	/// Simple values and the version share configuration.dat, each under its own tag, while each
	/// dictionary is written as a whole to its own file.
	/// </summary>
	private readonly string kSaveGameFilename = UnityEngine.Application.persistentDataPath + "/configuration.dat";
	private readonly string kHighscoreFilename = UnityEngine.Application.persistentDataPath + "/highscores.dat";
	private readonly string kUnlockedFilename = UnityEngine.Application.persistentDataPath + "/unlocked.dat";
	private readonly string kBeatenFilename = UnityEngine.Application.persistentDataPath + "/beaten.dat";

	/// <summary>
	/// Order matters: defaults first, then the ES2 settings Load needs, then seeding every key, and
	/// Load last so saved values replace the defaults instead of being replaced by them.
	/// </summary>
	private ConfigurationManager()
	{

		// initialize stuff
		_areFinalThreePurchased = false;
		_isThornTreePurchased = false;

		_hasShownKeepTargetUpTip = false;
		_hasShownFingerControlTutorial = false;
		_askedHandedness = false;
		_isRightHanded = true;
		_hasShownTutorial = false;
		// Vibration defaults to on only where the device reports vibration support.
		_vibrate = UnityEngine.SystemInfo.supportsVibration;
		_sound = true;
		_music = true;
		_newsIndex = 0;
		_isLowSensitivity = true;
		_isTiltControl = true;
		_isHorizTiltReversed = false;
		_isVertTiltReversed = false;

		_zeroAngleX = -0.724487f;
		_zeroAngleY = -0.724487f;
		_zeroAngleZ = -0.706375f;

		_askForReview_hasUserDeclinedToRate = false;
		_askForReview_hasUserRatedCurrentVersion = false;
		_askForReview_dateOfLastRequest = DateTime.MinValue;
		_askForReview_stagesPlayed = 0;
		_hasShownMessage_Fox = false;
		_hasShownFingerControlTip = false;
		_hasStartedToPlayWilbur = false;
		_hasShownMessage_YourChallengeBegins = false;
		_hasShownMessage_DrawBowSlowDown = false;
		_hasShownMessage_VerticalTilt = false;
		_hasShownMessage_HorizontalTilt = false;
		_hasShownMessage_ViewControls = false;
		_hasShownMessage_CancelShot = false;


		// encryption, just for a bit of hidden satisfaction
		settings = new ES2Settings();
		// Every Load and Save call passes this same settings object, so files are read and written
		// with the same location, encryption flag and password.
		settings.saveLocation = ES2Settings.SaveLocation.File;
		settings.encrypt = true;
		string p = "ENCRYPTION";
		p += "_PASSWORD";
		p += "_PLACEHOLDER";
		settings.encryptionPassword = p;

		// set up all levels and stages in case the number of elements has increased
		foreach (LevelsManager.Level level in Enum.GetValues(typeof(LevelsManager.Level)))
		{
			foreach (LevelsManager.Stage stage in Enum.GetValues(typeof(LevelsManager.Stage)))
			{
				highscores[CreateKey(level)] = 0;
				string key = CreateKey(level, stage);
				beaten[key] = false;
				unlocked[key] = false;
			}
		}
		// Seeded so GetTotalHighscore returns 0 before any SetTotalScore or load.
		highscores ["Total"] = 0;

		Load();
	}

	private static readonly object _lock = new object(); // because uniy
	private static ConfigurationManager instance;

	public static ConfigurationManager Instance
	{
		get
		{
			// Double-checked locking: this outer test skips the lock once the instance exists; the
			// inner test stops a second thread that waited on the lock from building another
			// instance.
			if (instance == null)
			{
				lock (_lock)
				{
					if (instance == null)
						instance = new ConfigurationManager();
				}
			}

			return instance;
		}
	}

	private readonly ES2Settings settings;

	public void Load()
	{
		// With no configuration file the defaults stay and no version update runs; this is the
		// path whenever nothing has been saved yet.
		if(! ES2.Exists(kSaveGameFilename, settings))
		{
			return; // nothing to load - go with what we have
		}

		// Read first so the version check at the end can compare it with kVersion after all other
		// values have been loaded.
		int version = ES2.Load<int>(kSaveGameFilename + "?tag=version", settings);

		// load simple stuff
		_hasShownKeepTargetUpTip = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownKeepTargetUpTip", settings);
		_isRightHanded = ES2.Load<bool>(kSaveGameFilename + "?tag=isRightHanded", settings);
		_askedHandedness = ES2.Load<bool>(kSaveGameFilename + "?tag=askedHandedness", settings);
		_hasShownTutorial = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownTutorial", settings);
		_vibrate = ES2.Load<bool>(kSaveGameFilename + "?tag=vibrate", settings);
		_sound = ES2.Load<bool>(kSaveGameFilename + "?tag=sound", settings);
		_isLowSensitivity = ES2.Load<bool>(kSaveGameFilename + "?tag=isLowSensitivity", settings);
		_isHorizTiltReversed = ES2.Load<bool>(kSaveGameFilename + "?tag=isHorizTiltReversed", settings);
		_isVertTiltReversed = ES2.Load<bool>(kSaveGameFilename + "?tag=isVertTiltReversed", settings);
		_music = ES2.Load<bool>(kSaveGameFilename + "?tag=music", settings);
		_newsIndex = ES2.Load<int>(kSaveGameFilename + "?tag=newsIndex", settings);
		_zeroAngleX = ES2.Load<float>(kSaveGameFilename + "?tag=zeroAngleX", settings);
		_zeroAngleY = ES2.Load<float>(kSaveGameFilename + "?tag=zeroAngleY", settings);
		_zeroAngleZ = ES2.Load<float>(kSaveGameFilename + "?tag=zeroAngleZ", settings);

		_askForReview_hasUserDeclinedToRate = ES2.Load<bool>(kSaveGameFilename + "?tag=askForReview_hasUserDeclinedToRate", settings);
		_askForReview_hasUserRatedCurrentVersion = ES2.Load<bool>(kSaveGameFilename + "?tag=askForReview_hasUserRatedCurrentVersion", settings);
		// Reverses the ToBinary that Save applies, restoring the DateTime from the stored long.
		_askForReview_dateOfLastRequest = DateTime.FromBinary(ES2.Load<long>(kSaveGameFilename + "?tag=askForReview_dateOfLastRequest", settings));
		_askForReview_stagesPlayed = ES2.Load<int>(kSaveGameFilename + "?tag=askForReview_stagesPlayed", settings);
		_hasShownMessage_Fox = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownMessage_Fox", settings);
		_hasShownMessage_YourChallengeBegins = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownMessage_YourChallengeBegins", settings);
		_hasShownMessage_DrawBowSlowDown = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownMessage_DrawBowSlowDown", settings);
		_hasShownMessage_VerticalTilt = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownMessage_VerticalTilt", settings);
		_hasShownMessage_HorizontalTilt = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownMessage_HorizontalTilt", settings);
		_hasShownMessage_ViewControls = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownMessage_ViewControls", settings);
		_hasShownMessage_CancelShot = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownMessage_CancelShot", settings);
		_isTiltControl = ES2.Load<bool>(kSaveGameFilename + "?tag=isTiltControl", settings);
		_hasShownFingerControlTutorial = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownFingerControlTutorial", settings);
		_hasShownFingerControlTip = ES2.Load<bool>(kSaveGameFilename + "?tag=hasShownFingerControlTip", settings);
		_hasStartedToPlayWilbur = ES2.Load<bool>(kSaveGameFilename + "?tag=hasStartedToPlayWilbur", settings);
		_areFinalThreePurchased = ES2.Load<bool>(kSaveGameFilename + "?tag=areFinalThreePurchased", settings);
		_isThornTreePurchased = ES2.Load<bool>(kSaveGameFilename + "?tag=isThornTreePurchased", settings);

		// load complex stuff
		foreach (KeyValuePair<string, int> entry in ES2.LoadDictionary<string, int>(kHighscoreFilename, settings)) highscores[entry.Key] = entry.Value;
		foreach (KeyValuePair<string, bool> entry in ES2.LoadDictionary<string, bool>(kUnlockedFilename, settings)) unlocked[entry.Key] = entry.Value;
		foreach (KeyValuePair<string, bool> entry in ES2.LoadDictionary<string, bool>(kBeatenFilename, settings)) beaten[entry.Key] = entry.Value;

		// A file saved under an older kVersion triggers the update once: a stored version of 8
		// with kVersion 9 calls UpdateVersionFrom(8), whose setters save version 9 so the next
		// Load skips it; an equal version does nothing.
		if(kVersion > version)
		{
			UpdateVersionFrom(version);
		}
	}

	/// <summary>
	/// Writes every simple value under its tag and each dictionary to its file on each call,
	/// including kVersion, so the file records the layout it was written with.
	/// </summary>
	private void Save()
	{
		// save simple stuff
		ES2.Save(kVersion, kSaveGameFilename + "?tag=version", settings);
		ES2.Save(_hasShownKeepTargetUpTip, kSaveGameFilename + "?tag=hasShownKeepTargetUpTip", settings);
		ES2.Save(_hasShownFingerControlTutorial, kSaveGameFilename + "?tag=hasShownFingerControlTutorial", settings);
		ES2.Save(_isRightHanded, kSaveGameFilename + "?tag=isRightHanded", settings);
		ES2.Save(_askedHandedness, kSaveGameFilename + "?tag=askedHandedness", settings);
		ES2.Save(_hasShownTutorial, kSaveGameFilename + "?tag=hasShownTutorial", settings);
		ES2.Save(_vibrate, kSaveGameFilename + "?tag=vibrate", settings);
		ES2.Save(_sound, kSaveGameFilename + "?tag=sound", settings);
		ES2.Save(_isTiltControl, kSaveGameFilename + "?tag=isTiltControl", settings);
		ES2.Save(_isLowSensitivity, kSaveGameFilename + "?tag=isLowSensitivity", settings);
		ES2.Save(_isHorizTiltReversed, kSaveGameFilename + "?tag=isHorizTiltReversed", settings);
		ES2.Save(_isVertTiltReversed, kSaveGameFilename + "?tag=isVertTiltReversed", settings);
		ES2.Save(_sound, kSaveGameFilename + "?tag=sound", settings);
		ES2.Save(_music, kSaveGameFilename + "?tag=music", settings);
		ES2.Save(_newsIndex, kSaveGameFilename + "?tag=newsIndex", settings);

		ES2.Save(_zeroAngleX, kSaveGameFilename + "?tag=zeroAngleX", settings);
		ES2.Save(_zeroAngleY, kSaveGameFilename + "?tag=zeroAngleY", settings);
		ES2.Save(_zeroAngleZ, kSaveGameFilename + "?tag=zeroAngleZ", settings);

		ES2.Save(_askForReview_hasUserDeclinedToRate, kSaveGameFilename + "?tag=askForReview_hasUserDeclinedToRate", settings);
		ES2.Save(_askForReview_hasUserRatedCurrentVersion, kSaveGameFilename + "?tag=askForReview_hasUserRatedCurrentVersion", settings);
		ES2.Save(_askForReview_dateOfLastRequest.ToBinary(), kSaveGameFilename + "?tag=askForReview_dateOfLastRequest", settings);
		ES2.Save(_askForReview_stagesPlayed, kSaveGameFilename + "?tag=askForReview_stagesPlayed", settings);
		ES2.Save(_hasShownMessage_Fox, kSaveGameFilename + "?tag=hasShownMessage_Fox", settings);
		ES2.Save(_hasShownFingerControlTip, kSaveGameFilename + "?tag=hasShownFingerControlTip", settings);
		ES2.Save(_hasStartedToPlayWilbur, kSaveGameFilename + "?tag=hasStartedToPlayWilbur", settings);
		ES2.Save(_areFinalThreePurchased, kSaveGameFilename + "?tag=areFinalThreePurchased", settings);
		ES2.Save(_isThornTreePurchased, kSaveGameFilename + "?tag=isThornTreePurchased", settings);
		ES2.Save(_hasShownMessage_YourChallengeBegins, kSaveGameFilename + "?tag=hasShownMessage_YourChallengeBegins", settings);
		ES2.Save(_hasShownMessage_DrawBowSlowDown, kSaveGameFilename + "?tag=hasShownMessage_DrawBowSlowDown", settings);
		ES2.Save(_hasShownMessage_VerticalTilt, kSaveGameFilename + "?tag=hasShownMessage_VerticalTilt", settings);
		ES2.Save(_hasShownMessage_HorizontalTilt, kSaveGameFilename + "?tag=hasShownMessage_HorizontalTilt", settings);
		ES2.Save(_hasShownMessage_ViewControls, kSaveGameFilename + "?tag=hasShownMessage_ViewControls", settings);
		ES2.Save(_hasShownMessage_CancelShot, kSaveGameFilename + "?tag=hasShownMessage_CancelShot", settings);

		// save complex stuff
		ES2.Save(highscores, kHighscoreFilename, settings);
		ES2.Save(unlocked, kUnlockedFilename, settings);
		ES2.Save(beaten, kBeatenFilename, settings);
	}
	#endregion

	/// <summary>
	/// The result depends on the keep-target-up tip flag alone.
	/// </summary>
	public bool HaveAllTutorialsBeenShown()
	{
		return hasShownKeepTargetUpTip;
	}

	#region Sending

	/// <summary>
	/// Call after a batch of changes; subscribers such as LookFromAcceleratorControl re-read
	/// settings here, for example copying isTiltControl.
	/// </summary>
	public void SendOnConfigurationChangedEvent()
	{
		// Without subscribers the event is null, and invoking it would throw a
		// NullReferenceException.
		if(this.OnConfigurationChanged != null)
		{
			OnConfigurationChanged();
		}
	}

	#endregion

	#region Versions

	/// <summary>
	/// Runs from Load when the saved version is older; it resets the review-prompt state and news
	/// index, and because each property setter calls Save, kVersion is written back before it
	/// returns.
	/// </summary>
	private void UpdateVersionFrom(int oldVersion)
	{
		// Calls the plugin's review reset before the local review flags are cleared below.
		Prime31.EtceteraAndroid.resetAskForReview();
		askForReview_hasUserRatedCurrentVersion = false;
		askForReview_stagesPlayed = 0;
		newsIndex = 0;
	}

	#endregion
}
