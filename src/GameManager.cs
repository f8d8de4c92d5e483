/*
 * Runs one archery stage: it tracks the targets and target spawners that register with it,
 * switches shooting, pause and GUI state, drives an optional wind, and picks and shows the result
 * menus. A level is prepared by InitializeLevel, which sets playerArcherPosition that the tilt
 * setup and Deactivate rely on. ShowFirstTimeMenusAndStartGame shows at most one tip menu per
 * call, and each finished menu calls back into OnChildMenuFinished, which calls it again until
 * ActivateLevel runs. Each frame, Update ends the stage once no target is left and no spawner has
 * more to spawn. EndStage then waits for the score texts to reach the in-game menu before it
 * chooses a result menu, and the player's choice there leads to loading, buying or credits.
 */
using UnityEngine;
 using System.Collections.Generic;
 
 public class GameManager : MonoBehaviour, IMenuParent {
     /// <summary>
     /// Which menu is open. OnChildMenuFinished reads the value from before it resets to Play and
     /// uses it to decide what comes next.
     /// </summary>
     private enum GameManagerState { Play,
         ShowingLeftRightMenu,
         ShowingHowToShootMenu,
         ShowingKeepTargetUpMenu,
         ShowingFingerControlAlternativeMenu,
         ShowingNextStageMenu,
         ShowingStageLostMenu,
         ShowingEndResultMenu,
         ShowingLastOpponentBeatenMenu,
         ShowingTotalGameScoreMenu
     };
 
     /// <summary>
     /// Seconds that both tweens started in StartNewRandomWind take: the windStrength tween and the
     /// wind zone rotation tween.
     /// </summary>
     private const float kDurationOfWindChange = 5f;
 
     public float arrowRange = 110f;   //max range where an arrow can hit a target
 
     public float kSpeedForBonusMoving = 0.02f;
     public float kSpeedForBonusFast = 1.75f;
     public float kSpeedForBonusVeryFast = 2.5f;
 
     public float selfBowStrength = 60f; // the initial speed with which the arrow gets shot (self-opponent)
    
 	
 	/// <summary>
 	/// Range for the size of a new random wind. For example, with min 2, max 5 and Random.value 0.5
 	/// the size is 2 + 3 * 0.5 = 3.5 before a sign is applied. kMaxWindStrength also scales
 	/// GetRelativeWindStrength and the wind sound volume.
 	/// </summary>
 	public float kMinWindStrength = 2f;
     public float kMaxWindStrength = 5f;
 
     /// <summary>
     /// None silences and zeroes the wind through the windType setter. ChangesWithTime counts
     /// timeTillNextWind down in Update and also updates the sound. ChangesOnDemand only updates
     /// the sound.
     /// </summary>
     private enum WindType { None, ChangesWithTime, ChangesOnDemand };
     private WindType _windType;
     private float targetWindStrength;
     /// <summary>
     /// True while the windStrength tween runs. UpdateWindSound changes the volume only in that
     /// time, and the tween's onComplete callback clears it.
     /// </summary>
     private bool isAnimatingWind;
 
     /// <summary>
     /// Update counts this down only while it is positive; the frame that takes it to zero or below
     /// starts a new random wind.
     /// </summary>
     private float timeTillNextWind; // in seconds
     /// <summary>
     /// Taken from the wind zone's forward axis in InitializeLevel. GetWindVelocity scales it by
     /// the signed windStrength, so a negative strength reverses it.
     /// </summary>
     private Vector3 windDirection;
 
     private Transform windZoneTransform;
     /// <summary>
     /// Rotations the wind zone is tweened to. The negative one is the zone's rotation at OnEnable;
     /// the positive one is that rotation turned 180 degrees about world up.
     /// </summary>
     private Quaternion positiveWindRotation;
     private Quaternion negativeWindRotation;
 
     private SoundSource windSound;
 
     private GameObject weatherVaneGO;
 
     /// <summary>
     /// Live targets of the stage. RegisterTarget adds them, OnTargetEvent removes a target once it
     /// is destroyed or escapes, and Deactivate clears the set. An empty set is one of the
     /// conditions Update needs to end the stage.
     /// </summary>
     private readonly HashSet<ArrowTarget> arrowTargets = new HashSet<ArrowTarget>();
     /// <summary>
     /// Update ends the stage only when none of these spawners reports more targets to spawn.
     /// </summary>
     private readonly HashSet<ITargetSpawner> targetSpawners = new HashSet<ITargetSpawner>();
 
     ///
     /// Menu handling
     ///
     private Menu childMenu;
     /// <summary>
     /// Set by ActivateLevel. Deactivate returns early while it is false, so its teardown runs at
     /// most once per activation.
     /// </summary>
     private bool activated;
     /// <summary>
     /// Set only for the tip menus instantiated from Resources, so OnChildMenuFinished destroys
     /// those but keeps the scene's result menus.
     /// </summary>
     private bool destroyChildMenuOnFinish;
 
     /// 
     /// Shooting stuff
     /// 
     private bool isShootingEnabled;
     /// <summary>
     /// DisableShooting and Deactivate clear this together with isShootingEnabled, so a later
     /// Unpause cannot turn shooting back on.
     /// </summary>
     private bool wasShootingEnabled; //used for storing status while in Pause
 
     /// <summary>
     /// Stored by SetTiltControl. They decide which tip menus and start messages can appear.
     /// </summary>
     private bool isHorizontalTiltingAllowed, isVerticalTiltingAllowed;
     /// <summary>
     /// Degree range that IsValidHorizAngle checks against.
     /// </summary>
     private float minHorizAngle, maxHorizAngle;
 
     private NextTurnMenu nextStageMenu; // the menu that asks after a victory, if the player wants to go on with the next stage
     private StageLostMenu stageLostMenu; // the menu asks after a defeat if you wantto play that stage again
     private ScoreMenu endResultMenu; // the menu prints out the total result
     private LastOpponentBeatenMenu lastOpponentBeatenMenu; // the menu prints out that you beat the last opponent
     private TotalGameScoreMenu totalGameScoreMenu; // the menu prints the score you achieved while playing all levels
 
     private AudioSource audioSource;
 
     private GameManagerState gameManagerState;
 
     public event System.Action OnPaused;       // Must be invoked in Pause()
     public event System.Action OnUnpaused;       // Must be invoked in Unpause()
     public bool isPaused { get; private set; }
     public bool isStageActive { get; private set; }
 
     public ArcherPlayer player { get; private set; }
     public ComputerArcher opponent { get; private set; }
 
     ///
     /// Convenience accesor
     ///
     public ArcherPosition playerArcherPosition { get; private set; }
 
/// <summary>
/// Signed. The sign picks the wind zone rotation and flips with each new random wind.
/// StartNewRandomWind tweens this property by its name string, so renaming it breaks that tween.
/// </summary>
public float windStrength { get; set; }   // unit is Newton
 
     /// <summary>
     /// Setting None also stops the wind sound and zeroes windStrength. Any other value is only
     /// stored.
     /// </summary>
     private WindType windType 
     {
         get { return _windType; }
         set
         {
             _windType = value;
 
             if (_windType == WindType.None)
             {
                 if (windSound != null)
                 {
                     windSound.Stop();
                 }
                 windStrength = 0;
             }
         }
     }
 
     /// <summary>
     /// Activates each registered target, starts the opponent, marks the stage active, shows the
     /// start message and records the activation for Deactivate. In the tutorial level,
     /// TutorialProcess takes over and pause and shooting are left as they are.
     /// </summary>
     public void ActivateLevel()
     {
         foreach( ArrowTarget target in arrowTargets )
         {
             target.Activate();
         }
         
         if( opponent )
         {
             opponent.StartStage();
         }
 
         isStageActive = true;
         ShowStageStartMessage();
 
         activated = true;
 
         if( LevelsManager.instance.level == LevelsManager.Level.Tutorial )
         {
             FindObjectOfType<TutorialProcess>().StartTutorial( Camera.main.transform );
         }
         else
         {
             // Unpause first restores the shooting flag saved by Pause. EnableShooting then
             // returns early if that flag is already true; otherwise it shows the in-game menu and
             // GUI and sets the state to Play.
             Unpause();
             EnableShooting();
         }
     }
 
     public bool CanCancelWatchCamera()
     {
         return false;
     }
 
     /// <summary>
     /// Score texts appear only while the game is not paused and no tip or result menu is open.
     /// </summary>
     public bool CanShowScoreTexts()
     {
         return !isPaused && gameManagerState == GameManagerState.Play;
     }
 
     /// <summary>
     /// Teardown: it unloads the opponent's arrow, leaves the player perspective and clears both
     /// shooting flags so a later Unpause keeps shooting off. It then removes score texts and
     /// arrows and forgets every target.
     /// </summary>
     public void Deactivate()
     {
         if( !activated )
         {
             return;
         }
         
         isStageActive = false;
 
         if( opponent )
         {
             opponent.UnloadArrow();
         }
 
         playerArcherPosition.ExitPlayerPerspective();
         
         isShootingEnabled = wasShootingEnabled = false;
 
         Singletons.scoreTextManager.ClearAllScoreTextsImmediately();
         Singletons.arrowManager.ClearAllArrows();
 
         arrowTargets.Clear();
 
         activated = false;
     }
 
     public void DeregisterTarget(ArrowTarget arrowTarget)
     {
         // Removing a target that was never registered, or is already removed, does nothing.
         if( !arrowTargets.Contains(arrowTarget) )
         {
             return;
         }
 
         arrowTargets.Remove(arrowTarget);
     }
 
     public void DeregisterTargetSpawner(ITargetSpawner targetSpawner)
     {
         if( !targetSpawners.Contains(targetSpawner) )
         {
             return;
         }
 
         targetSpawners.Remove(targetSpawner);
     }
 
     /// <summary>
     /// Acts only while shooting is on. It hides the in-game menu at once, hides the GUI and
     /// freezes controls, and it clears wasShootingEnabled too so Unpause keeps shooting off.
     /// </summary>
     public void DisableShooting()
     {
         if( !isShootingEnabled )
         {
             return;
         }
 
         IngameMenu.instance.Hide(immediately: true);
         Singletons.guiManager.HideGUI();
         Singletons.guiManager.FreezeControls();
 
         isShootingEnabled = wasShootingEnabled = false;
     }
 
     public void EnableIngameMenu()
     {
         IngameMenu.instance.Enable();
     }
 
     /// <summary>
     /// Does nothing if shooting is already on, so in that case the state is not reset to Play
     /// here.
     /// </summary>
     public void EnableShooting()
     {
         if( isShootingEnabled )
         {
             return;
         }
 
         IngameMenu.instance.Show();
         Singletons.guiManager.ShowGUI();
 
         isShootingEnabled = true;
         gameManagerState = GameManagerState.Play;
     }
 
     /// <summary>
     /// Called from Update once the stage has no targets left. Clearing isStageActive first keeps
     /// Update from calling this again on later frames. DisableShooting runs before Pause, so Pause
     /// saves a false shooting flag. The stages-played counter raised here gates later start
     /// messages.
     /// </summary>
     private void EndStage()
     {
         isStageActive = false;
 
         DisableShooting();
         Pause();
 
         if( opponent )
         {
             opponent.UnloadArrow();
         }
         Singletons.arrowManager.ClearAllArrows();
 
         ++ConfigurationManager.Instance.askForReview_stagesPlayed;
 
         // Runs after the score texts have moved to the in-game menu. Winning needs a strictly
         // higher score. For example, 30 to 30 goes to LoseStage. With 31 to 30 on stage Two,
         // Leonard as opponent leads to WinTotalGame, any other opponent to WinLastStage, and an
         // earlier stage to WinNonLastStage.
         Singletons.scoreTextManager.SendAllScoreTextsToIngameMenu(() => 
             {
                 int scorePlayer = ArcherPlayer.instance.stageScore;
                 int scoreOpponent = opponent.stageScore;
                 bool hasWon = scorePlayer > scoreOpponent;
                 bool stageFinished = LevelsManager.instance.stage == LevelsManager.Stage.Two;
                 bool leonardoIsOpponent = LevelsManager.instance.level == LevelsManager.Level.Leonard;
 
                 if( hasWon )
                 {
                     // Reported before the Win* methods run, while stage and level still hold the
                     // values of the stage just played.
                     LevelsManager.instance.OnStageWon( LevelsManager.instance.stage);
 
                     if( stageFinished)
                     {
                         if( leonardoIsOpponent )
                         {
                            WinTotalGame();
                         }
                         else
                         {
                             WinLastStage();
                         }
                     }
                     else
                     {
                         WinNonLastStage();
                     }
                 }
                 else 
                 {
                     LoseStage();
                 }
         });
     }
 
     /// <summary>
     /// Signed ratio to the maximum wind. For example, -3.5 with a maximum of 5 gives -0.7.
     /// </summary>
     public float GetRelativeWindStrength()
     {
         return windStrength / kMaxWindStrength;
     }
 
     /// <summary>
     /// Returns the live set itself, so a caller that changes it changes what Update checks to end
     /// the stage.
     /// </summary>
     public HashSet<ArrowTarget> GetTargets()
     {
         return arrowTargets;
     }
 
	    /// <summary>
	    /// Zero while windType is None, because its setter zeroes windStrength.
	    /// </summary>
	    public Vector3 GetWindVelocity()
     {
         return windStrength * windDirection;
     }
	  
	    public bool HasLighting()
	    {
		return false;
	    }
 
     /// <summary>
     /// Must run before ActivateLevel, SetTiltControl and Deactivate, because it sets
     /// playerArcherPosition. It turns the wind off, resets player and opponent, resets the in-game
     /// score display, applies the tilt limits, turns on the player controls, resets the targets
     /// registered so far and fades the music to this level.
     /// </summary>
     public void InitializeLevel(ComputerArcher opponent, 
         bool isHorizontalTiltingAllowed, bool isVerticalTiltingAllowed,
         float minHorizAngle, float maxHorizAngle,
         float minVertAngle, float maxVertAngle)
     {
         this.opponent = opponent;
 	    // The wind direction is read only when a weather vane was found in OnEnable.
 	    if( weatherVaneGO )
         {
             windDirection = windZoneTransform.forward;
         }
		 
         windType = WindType.None;
 
         ArcherPlayer.instance.ResetStage();
         if( opponent != null )
         {
             opponent.InitializeLevel();
         }
         ArcherPlayer.instance.ResetStageScore();
 
         // With no opponent, the in-game menu gets a null name.
         IngameMenu.instance.ResetScores( opponent != null ? opponent.opponentEnum.ToString() : null );
 
         // Must be assigned before SetTiltControl, which calls viewControls on this position.
         playerArcherPosition = ArcherPlayer.instance.archerPosition;
 
         SetTiltControl( isHorizontalTiltingAllowed, isVerticalTiltingAllowed, 
             minHorizAngle, maxHorizAngle, minVertAngle, maxVertAngle );
 
         playerArcherPosition.ActivatePlayerControls();
 
         foreach (ArrowTarget target in arrowTargets)
         {
             target.Reset();
         }
 
         MusicManager.instance.FadeTo( LevelsManager.instance.level, 2 );
     }
 
     private bool IsHorizontalTiltingAllowed()
     {
         return isHorizontalTiltingAllowed;
     }
 
     /// <summary>
     /// The angle is normalized by MiscUtilities.NormalizeDegAngle before the inclusive check
     /// against the range stored by SetTiltControl.
     /// </summary>
     public bool IsValidHorizAngle(float angle)
     {
         angle = MiscUtilities.NormalizeDegAngle(angle);
         return angle >= minHorizAngle && angle <= maxHorizAngle;
     }
 
     private bool IsVerticalTiltingAllowed()
     {
         return isVerticalTiltingAllowed;
     }
 
     /// <summary>
     /// Reached for draws and for losses; both show the stage-lost menu.
     /// </summary>
     private void LoseStage()
     {
         int scorePlayer = ArcherPlayer.instance.stageScore;
         int scoreOpponent = opponent.stageScore;
         bool hasDraw = scorePlayer == scoreOpponent;
 
         if( hasDraw )
         {
             ShowStageLostMenu();
         }
         else
         {
             ShowStageLostMenu();
         }
     }
 
     /// <summary>
     /// The old state is kept before the reset to Play because the switch acts on the menu that
     /// just closed. An instantiated tip menu is destroyed before ShowFirstTimeMenusAndStartGame
     /// may put the next one into childMenu.
     /// </summary>
     public void OnChildMenuFinished(Menu.Command chosenCommand)
     {
         GameManagerState oldGamemanagerState = gameManagerState;
         gameManagerState = GameManagerState.Play;
 
         if( destroyChildMenuOnFinish )
         {
             Destroy( childMenu.gameObject );
             childMenu = null;
             destroyChildMenuOnFinish = false;
         }
 
         switch( oldGamemanagerState )
         {
             case GameManagerState.ShowingLeftRightMenu:
             case GameManagerState.ShowingHowToShootMenu:
             case GameManagerState.ShowingKeepTargetUpMenu:            
             case GameManagerState.ShowingFingerControlAlternativeMenu:
             {
                 // Each pass shows at most one tip menu; ActivateLevel runs once none of the tip
                 // conditions holds.
                 ShowFirstTimeMenusAndStartGame();
                 break;
             }
             case GameManagerState.ShowingNextStageMenu:
             case GameManagerState.ShowingStageLostMenu:
             case GameManagerState.ShowingEndResultMenu:
             {
                 // Only Ok leads anywhere; with any other command nothing more happens here.
                 if( chosenCommand == Menu.Command.Ok )
                 {
                     // Compares by the Level enum's order: from Fitzroy on, without the purchase,
                     // it fades to the buy screen instead of showing an interstitial ad and
                     // loading the level.
                     if( LevelsManager.instance.level >= LevelsManager.Level.Fitzroy && !StoreManager.Instance.HasPurchasedFinalThree() )
                     {
                         LevelsManager.instance.FadeToBuyFinalThree();
                     }
                     else
                     {
                         AdsManager.Instance.ShowInterstitial();
                         LevelsManager.instance.FadeToLoadLevel();
                     }
                 }
                 break;
             }
             // The last-opponent menu leads on to the total score menu, and that one to the
             // credits.
             case GameManagerState.ShowingLastOpponentBeatenMenu:
             {
                 ShowTotalGameResultMenu();
                 break;
             }
             case GameManagerState.ShowingTotalGameScoreMenu:
             {
                 LevelsManager.instance.FadeToCredits();
                 break;
             }
         }
     }
 
     public void OnChildMenuQuit()
     {
     }
 
     /// <summary>
     /// Looks up scene objects by name each time this is enabled. Without a WindZone, the wind
     /// rotations keep their defaults. Each result menu is hidden and given this as parent, so
     /// closing it calls OnChildMenuFinished.
     /// </summary>
     public void OnEnable()
     {
         GameObject windZoneGO = GameObject.Find("WindZone");
         if (windZoneGO)
         {
             windZoneTransform = windZoneGO.transform;
             negativeWindRotation = windZoneTransform.rotation;
             positiveWindRotation = Quaternion.AngleAxis(180 , Vector3.up) * windZoneTransform.rotation;
         }
 
         weatherVaneGO = GameObject.Find("WeatherVane");
 
         // transform.Find searches only this object's children, unlike GameObject.Find above.
         Transform windSoundTrans = transform.Find("WindSound");
         if (windSoundTrans)
         {
             windSound = windSoundTrans.GetComponent<SoundSource>();
         }
        
         endResultMenu = Singletons.endResultMenu;
         endResultMenu.gameObject.SetActive( false );
         endResultMenu.menuParent = this;
 
         lastOpponentBeatenMenu = Singletons.lastOpponentBeatenMenu;
         lastOpponentBeatenMenu.gameObject.SetActive( false );
         lastOpponentBeatenMenu.menuParent = this;
 
         totalGameScoreMenu = Singletons.totalGameScoreMenu;
         totalGameScoreMenu.gameObject.SetActive( false );
         totalGameScoreMenu.menuParent = this;
 
         nextStageMenu = Singletons.nextTurnMenu;
         nextStageMenu.gameObject.SetActive( false );
         nextStageMenu.menuParent = this;
 
         stageLostMenu = Singletons.stageLostMenu;
         stageLostMenu.gameObject.SetActive( false );
         stageLostMenu.menuParent = this;
     }
 
     private void OnTargetEvent( ArrowTarget arrowTarget, ArrowTarget.TargetEvent _event )
     {
         // Only Destroyed and Escaped matter. The handler is removed so later events from that
         // target no longer reach it.
         switch (_event.Type)
         {
             case ArrowTarget.TargetEvent.EType.Destroyed:
             case ArrowTarget.TargetEvent.EType.Escaped:
             {
                 DeregisterTarget( arrowTarget );
                 arrowTarget.OnTargetEvent -= OnTargetEvent;
                 break;
             }
         }
     }
 
     public void OnIngameMenuPaused()
     {
         Pause();
     }
     
     public void OnIngameMenuUnpaused()
     {
         Unpause();
     }
 
     private void OnTouchBegan(int _fingerId, Vector2 position)
     {
     }
 
     private void OnTouchEnded(int _fingerId, Vector2 position, int tapCount)
     {
     }
 
     private void OnWindAnimationFinished()
     {
         isAnimatingWind = false;
     }
 
     /// <summary>
     /// A second call while paused does nothing. The GUI state is stored before hiding so that
     /// Unpause's RestoreState can bring it back, and the shooting flag is saved for Unpause.
     /// </summary>
     public void Pause()
     {
         if( isPaused )
         {
             return;
         }
 
         Singletons.guiManager.StoreState();
         Singletons.guiManager.HideGUI();
         Singletons.guiManager.FreezeControls();
 
         wasShootingEnabled = isShootingEnabled;
         isPaused = true;
 
         if( OnPaused != null )
         {
             OnPaused();
         }
     }
 
     /// <summary>
     /// Replaces the clip on the AudioSource found in Start, so a new call cuts off a sound that is
     /// still playing.
     /// </summary>
     public void Play2DAudio(AudioClip clip)
     {
         audioSource.clip = clip;
         audioSource.Play();
     }
 
     /// <summary>
     /// In editor-control mode the left mouse button acts as finger 0, with a tap count of -1 on
     /// release. Otherwise each touch that began, ended or was canceled is passed on; moved and
     /// stationary touches are ignored.
     /// </summary>
     private void ProcessTouches()
     {
         if (Singletons.guiManager.useEditorControls)
         {
             if( Input.GetMouseButtonDown(0) )
             {
                 OnTouchBegan(0, Input.mousePosition);
             }
             else if( Input.GetMouseButtonUp(0) )
             {
                 OnTouchEnded(0, Input.mousePosition, -1);
             }
         }
         else
         {
             int touchCount = Input.touchCount;
             for( int c = 0; c < touchCount; c++ )
             {
                 Touch touch = Input.GetTouch(c);
                 
                 if( touch.phase == TouchPhase.Began )
                 {
                     OnTouchBegan(touch.fingerId, touch.position);
                 }
                 else if( touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled )
                 {
                     OnTouchEnded( touch.fingerId, touch.position, touch.tapCount );
                 }
             }
         }
     }
 
     /// <summary>
     /// The set keeps one entry per target, but the event handler is added on every call, so
     /// registering the same target twice subscribes it twice.
     /// </summary>
     public void RegisterTarget(ArrowTarget arrowTarget)
     {
         arrowTargets.Add( arrowTarget );
         arrowTarget.OnTargetEvent += OnTargetEvent;
     }
 
     public void RegisterTargetSpawner(ITargetSpawner targetSpawner)
     {
         targetSpawners.Add(targetSpawner);
     }
 
     private void SetNewHighscore( LevelsManager.Stage _stage, int score )
     {
         // High scores are stored per opponent.
         ConfigurationManager.Instance.SetHighScore( opponent.opponentEnum, score );
     }
     
     ///
     /// tilt control is managed here, setting the rotating directions for the x,y-axis and setting the sensivity
     ///
     /// <param name="allowHorizontalTilting">If set to <c>true</c> allow horizontal tilting.</param>
     /// <param name="allowVerticalTilting">If set to <c>true</c> allow vertical tilting.</param>
     public void SetTiltControl(bool allowHorizontalTilting,
         bool allowVerticalTilting, 
         float minHorizAngle = -360, float maxHorizAngle = +360 /* in degree */,
         float minVertAngle = -90, float maxVertAngle = +90 /* in degree */ )
     {
         isHorizontalTiltingAllowed = allowHorizontalTilting;
         isVerticalTiltingAllowed = allowVerticalTilting;
 
         this.minHorizAngle = minHorizAngle;
         this.maxHorizAngle = maxHorizAngle;
 
         // The vertical range is only passed on to the view controls. The horizontal range is also
         // kept here for IsValidHorizAngle; its default of -360 to 360 lets any normalized angle
         // pass.
         playerArcherPosition.viewControls.SetTiltControl( 
             IsHorizontalTiltingAllowed(), IsVerticalTiltingAllowed(),
             minHorizAngle, maxHorizAngle,
             minVertAngle, maxVertAngle );
     }
 
     public bool ShouldPlayerScoreTextsAutoMoveToIngameMenu()
     {
         return false;
     }
 
     /// <summary>
     /// Size is uniform between the min and max, then a random sign is applied. The sign is finally
     /// forced opposite to the current wind, so each change reverses the wind; Mathf.Sign counts
     /// zero as positive. For example, current +4 with min 2, max 5 and Random.value 0.4 gives 3.2;
     /// if the result is +3.2, it becomes -3.2.
     /// </summary>
     private void StartNewRandomWind()
     {
         targetWindStrength = kMinWindStrength + (kMaxWindStrength - kMinWindStrength) * Random.value;
         // Random.Range with ints excludes the upper bound, so this is a coin flip between 0 and
         // 1.
         if( Random.Range(0, 2) % 2 == 0 )
         {
             targetWindStrength = -targetWindStrength;
         }
 
         if( Mathf.Sign(targetWindStrength) == Mathf.Sign(windStrength) )
         {
             targetWindStrength = -targetWindStrength;
         }
 
         isAnimatingWind = true;
         // Running tweens on this object are killed first so the new target value does not compete
         // with an older tween; the completion callback clears isAnimatingWind.
         Go.killAllTweensWithTarget(this);
         GoTweenConfig windStrengthConfig = new GoTweenConfig()
             .floatProp("windStrength", targetWindStrength)
             .onComplete( t => OnWindAnimationFinished() );
         Go.to( this, kDurationOfWindChange, windStrengthConfig );
 
         Go.killAllTweensWithTarget(windZoneTransform);
         // The wind zone turns to the positive or negative rotation to match the new sign.
         Go.to( windZoneTransform, kDurationOfWindChange, new GoTweenConfig().rotation(targetWindStrength > 0 ? positiveWindRotation : negativeWindRotation) );
     }
 
     /// <summary>
     /// Checks in order: handedness, then the keep-target-up tip if vertical tilt is allowed, then
     /// the finger-control tip if horizontal tilt is allowed, all skipped when kSkipTutorials is
     /// set. The first unmet one pauses the game, puts the menu prefab at the main camera's pose,
     /// marks it for destruction and sets the state that sends OnChildMenuFinished back here.
     /// </summary>
     public void ShowFirstTimeMenusAndStartGame()
     {
         if( !Singletons.levelsManager.kSkipTutorials && !ConfigurationManager.Instance.askedHandedness )
         {
             Pause();
             GameObject leftRightMenu = Resources.Load("Menus/LeftRightMenu") as GameObject;
             Transform cameraTransform = Camera.main.transform;
             childMenu = (Instantiate( leftRightMenu, cameraTransform.position, cameraTransform.rotation ) as GameObject).GetComponent<Menu>();
             childMenu.Show(0.1f);
             childMenu.menuParent = this;
             destroyChildMenuOnFinish = true;
 
             gameManagerState = GameManagerState.ShowingLeftRightMenu;
         }
         else if (!Singletons.levelsManager.kSkipTutorials && !ConfigurationManager.Instance.hasShownKeepTargetUpTip && IsVerticalTiltingAllowed() )
         {
             Pause();
             GameObject showKeepTargetUpMenu = Resources.Load("Menus/ShowKeepTargetUpMenu") as GameObject;
             Transform cameraTransform = Camera.main.transform;
             childMenu = (Instantiate( showKeepTargetUpMenu, cameraTransform.position, cameraTransform.rotation ) as GameObject).GetComponent<Menu>();
             childMenu.Show(0.1f);
             childMenu.menuParent = this;
             destroyChildMenuOnFinish = true;
 
             gameManagerState = GameManagerState.ShowingKeepTargetUpMenu;
         }
         else if (!Singletons.levelsManager.kSkipTutorials && !ConfigurationManager.Instance.hasShownFingerControlTip && IsHorizontalTiltingAllowed() )
         {
             Pause();
             GameObject showFingerControlAlternativeMenu = Resources.Load("Menus/ShowFingerControlAlternativeMenu") as GameObject;
             Transform cameraTransform = Camera.main.transform;
             childMenu = (Instantiate( showFingerControlAlternativeMenu, cameraTransform.position, cameraTransform.rotation ) as GameObject).GetComponent<Menu>();
             childMenu.Show(0.1f);
             childMenu.menuParent = this;
             destroyChildMenuOnFinish = true;
 
             gameManagerState = GameManagerState.ShowingFingerControlAlternativeMenu;
         }
         else
         {
             ActivateLevel();
         }
     }
 
     /// <summary>
     /// The four stage result menus share one pattern: shooting off, an opponent sound, then the
     /// player's stage score against the stored high score for this opponent, where only a strictly
     /// higher score counts as new. For example, 42 against 40 stores 42 and adds the
     /// new-high-score line; 40 against 40 shows the high score line with 40.
     /// </summary>
     private void ShowEndLevelMenu()
     {
         DisableShooting();
 
         StartCoroutine(opponent.PlayLoseSound());
 
         int scorePlayer = ArcherPlayer.instance.stageScore;
         int scoreOpponent = opponent.stageScore;
 
         int highScore = ConfigurationManager.Instance.GetHighScore( opponent.opponentEnum );
         bool isNewHighscore = scorePlayer > highScore;
         if( isNewHighscore )
         {
             SetNewHighscore(LevelsManager.instance.stage, scorePlayer);
         }
 
         endResultMenu.gameObject.SetActive(true);
         // The texture path is built from the Level enum's name. If nothing loads there, the as
         // cast yields null for the picture.
         string resourcePath = "Opponents/" + LevelsManager.instance.level + "/Lose_Parchment";
         Texture2D opponentTexture = Resources.Load(resourcePath) as Texture2D;
         endResultMenu.SetOpponentPicture( opponentTexture );
         string resultText = string.Format( TranslationManager.Instance.GetText("YourAreVictorious"), scorePlayer, scoreOpponent );
         if( isNewHighscore )
         {
             resultText += "\n\n" + TranslationManager.Instance.GetText("NewHighScore");
         }
         else
         {
             resultText += "\n\n" + string.Format( TranslationManager.Instance.GetText("HighScore"), highScore);
         }
         endResultMenu.SetTexts(resultText);
         endResultMenu.Show();
 
         // With this state set, an Ok in this menu leads on to the next level or to the buy
         // screen.
         gameManagerState = GameManagerState.ShowingEndResultMenu;
     }
 
     /// <summary>
     /// Same pattern as ShowEndLevelMenu with another text, and the state it sets leads to the
     /// total score menu.
     /// </summary>
     private void ShowLastOpponentBeatenMenu()
     {
         DisableShooting();
 
         StartCoroutine(opponent.PlayLoseSound());
 
         int scorePlayer = ArcherPlayer.instance.stageScore;
         int scoreOpponent = opponent.stageScore;
 
         int highScore = ConfigurationManager.Instance.GetHighScore( opponent.opponentEnum );
         bool isNewHighscore = scorePlayer > highScore;
         if( isNewHighscore )
         {
             SetNewHighscore(LevelsManager.instance.stage, scorePlayer);
         }
 
         lastOpponentBeatenMenu.gameObject.SetActive(true);
         string resourcePath = "Opponents/" + LevelsManager.instance.level + "/Lose_Parchment";
         Texture2D opponentTexture = Resources.Load(resourcePath) as Texture2D;
         lastOpponentBeatenMenu.SetOpponentPicture( opponentTexture );
         string resultText = string.Format( TranslationManager.Instance.GetText("YouHaveBeatenTheLastOpponent"), scorePlayer, scoreOpponent );
         if( isNewHighscore )
         {
             resultText += "\n\n" + TranslationManager.Instance.GetText("NewHighScore");
         }
         else
         {
             resultText += "\n\n" + string.Format( TranslationManager.Instance.GetText("HighScore"), highScore);
         }
         lastOpponentBeatenMenu.SetTexts(resultText);
         lastOpponentBeatenMenu.Show();
 
         gameManagerState = GameManagerState.ShowingLastOpponentBeatenMenu;
     }
 
     /// <summary>
     /// WinNonLastStage raises the stage only after this returns, so the texts and picture here use
     /// the stage just won.
     /// </summary>
     private void ShowNextStageMenu()
     {
         DisableShooting();
 
         StartCoroutine(opponent.PlayLoseSound());
 
         int scorePlayer = ArcherPlayer.instance.stageScore;
         int scoreOpponent = opponent.stageScore;
 
         int highScore = ConfigurationManager.Instance.GetHighScore( opponent.opponentEnum );
         bool isNewHighscore = scorePlayer > highScore;
         if( isNewHighscore )
         {
             SetNewHighscore(LevelsManager.instance.stage - 1, scorePlayer);
         }
 
         nextStageMenu.gameObject.SetActive(true);
         string resourcePath = "Opponents/" + LevelsManager.instance.level + "/Lose_Parchment";
         Texture2D opponentTexture = Resources.Load(resourcePath) as Texture2D;
         nextStageMenu.SetOpponentPicture( opponentTexture );
         string resultText = string.Format( TranslationManager.Instance.GetText("YouWonThisRound"), scorePlayer, scoreOpponent );
         if( isNewHighscore )
         {
             resultText += "\n\n" + TranslationManager.Instance.GetText("NewHighScore");
         }
         else
         {
             resultText += "\n\n" + string.Format( TranslationManager.Instance.GetText("HighScore"), highScore);
         }
         nextStageMenu.SetTexts(resultText);
         nextStageMenu.Show();
 
         gameManagerState = GameManagerState.ShowingNextStageMenu;
     }
 
     /// <summary>
     /// For a lost stage, the opponent plays its win sound and the Win_Parchment picture is used,
     /// but a higher stage score still updates the high score.
     /// </summary>
     private void ShowStageLostMenu()
     {
         DisableShooting();
 
         StartCoroutine(opponent.PlayWinSound());
 
         int scorePlayer = ArcherPlayer.instance.stageScore;
         int scoreOpponent = opponent.stageScore;
 
         int highScore = ConfigurationManager.Instance.GetHighScore( opponent.opponentEnum );
         bool isNewHighscore = scorePlayer > highScore;
         if( isNewHighscore )
         {
             SetNewHighscore(LevelsManager.instance.stage, scorePlayer);
         }
 
         stageLostMenu.gameObject.SetActive(true);
         string resourcePath = "Opponents/" + LevelsManager.instance.level + "/Win_Parchment";
         Texture2D opponentTexture = Resources.Load(resourcePath) as Texture2D;
         stageLostMenu.SetOpponentPicture( opponentTexture );
         string resultText = string.Format( TranslationManager.Instance.GetText("YourOpponentBeatYou"), scorePlayer, scoreOpponent );
         if( isNewHighscore )
         {
             resultText += "\n\n" + TranslationManager.Instance.GetText("NewHighScore");
         }
         else
         {
             resultText += "\n\n" + string.Format( TranslationManager.Instance.GetText("HighScore"), highScore);
         }
         stageLostMenu.SetTexts(resultText);
         stageLostMenu.Show();
 
         gameManagerState = GameManagerState.ShowingStageLostMenu;
     }
 
     private void ShowAdditionalStageStartMessage()
     {
     }
 
     /// <summary>
     /// Shows at most one one-time hint per stage start, the first whose conditions hold, and sets
     /// its flag at once so it does not show again. Later hints need more finished stages, counted
     /// by EndStage: for example, ViewControls needs more than 2 and CancelShot more than 4.
     /// ShowAdditionalStageStartMessage runs after the hint, or at once when there is none.
     /// </summary>
     private void ShowStageStartMessage()
     {
         GUIManager guiManager = Singletons.guiManager;
         TranslationManager tm = TranslationManager.Instance;
         ConfigurationManager cm = ConfigurationManager.Instance;
 
         if( !cm.hasShownMessage_YourChallengeBegins )
         {
             guiManager.ShowMessage( tm.GetText("Message_YourChallengeBegins"), 3, 0, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, 
                 delegate()
             {
                 ShowAdditionalStageStartMessage();
             });
 
             cm.hasShownMessage_YourChallengeBegins = true;
         }
         else if( !cm.hasShownMessage_VerticalTilt && IsVerticalTiltingAllowed() && ConfigurationManager.Instance.isTiltControl )
         {
             guiManager.ShowMessage( tm.GetText("Message_VerticalTilt"), 3, 0, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, 
                 delegate()
             {
                 ShowAdditionalStageStartMessage();
             });
 
             cm.hasShownMessage_VerticalTilt = true;
         }
         else if( !cm.hasShownMessage_HorizontalTilt && IsHorizontalTiltingAllowed() && ConfigurationManager.Instance.isTiltControl)
         {
             guiManager.ShowMessage( tm.GetText("Message_HorizontalTilt"), 3, 0, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, 
                 delegate()
             {
                 ShowAdditionalStageStartMessage();
             });
 
             cm.hasShownMessage_HorizontalTilt = true;
         }
         else if( !cm.hasShownMessage_ViewControls && IsHorizontalTiltingAllowed() && IsVerticalTiltingAllowed() && cm.askForReview_stagesPlayed > 2 && ConfigurationManager.Instance.isTiltControl)
         {
             guiManager.ShowMessage( tm.GetText("Message_ViewControls"), 3, 0, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, 
                 delegate()
             {
                 ShowAdditionalStageStartMessage();
             });
 
             cm.hasShownMessage_ViewControls = true;
         }
         else if( !cm.hasShownMessage_DrawBowSlowDown && IsHorizontalTiltingAllowed() && IsVerticalTiltingAllowed() && cm.askForReview_stagesPlayed > 3 && ConfigurationManager.Instance.isTiltControl )
         {
             guiManager.ShowMessage( tm.GetText("Message_DrawBowSlowDown"), 3, 0, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, 
                 delegate()
             {
                 ShowAdditionalStageStartMessage();
             });
 
             cm.hasShownMessage_DrawBowSlowDown = true;
         }
         else if( !cm.hasShownMessage_CancelShot && cm.askForReview_stagesPlayed > 4 )
         {
             guiManager.ShowMessage( tm.GetText("Message_CancelShot"), 3, 0, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, 
                 delegate()
             {
                 ShowAdditionalStageStartMessage();
             });
 
             cm.hasShownMessage_CancelShot = true;
         }
 		else if( !cm.hasShownMessage_Fox && Singletons.levelsManager.HasFox() && cm.askForReview_stagesPlayed > 4 )
         {
             guiManager.ShowMessage( tm.GetText("Message_Fox"), 3, 0, GUIManager.NotificationMode.FadeInOut, Layers.Layer.Default, 
                 delegate()
             {
                 ShowAdditionalStageStartMessage();
             });
 
             cm.hasShownMessage_Fox = true;
         }
         else
         {
             ShowAdditionalStageStartMessage();
         }
     }
 
     /// <summary>
     /// Uses the totals kept by ConfigurationManager; only a strictly higher total is saved. The
     /// result lines here use a single newline, the stage menus a double one.
     /// </summary>
     private void ShowTotalGameResultMenu()
     {
         DisableShooting();
 
         int scoreTotal = ConfigurationManager.Instance.GetTotalScore();
         int highScoreTotal = ConfigurationManager.Instance.GetTotalHighscore();
         bool isNewHighscore = scoreTotal > highScoreTotal;
         if( isNewHighscore )
         {
             ConfigurationManager.Instance.SetTotalScore();
         }
 
         totalGameScoreMenu.gameObject.SetActive(true);
 
         string resultText = string.Format( TranslationManager.Instance.GetText("YouBeatTheMerryFive"), scoreTotal);
         if( isNewHighscore )
         {
             resultText += "\n" + TranslationManager.Instance.GetText("NewHighScore");
         }
         else
         {
             resultText += "\n" + string.Format( TranslationManager.Instance.GetText("HighScore"), highScoreTotal);
         }
         totalGameScoreMenu.SetTexts(resultText);
         totalGameScoreMenu.Show();
 
         // With this state set, closing the menu leads to the credits.
         gameManagerState = GameManagerState.ShowingTotalGameScoreMenu;
     }
 
     /// <summary>
     /// Takes a ComputerArcher under OpponentPosition if that object exists; InitializeLevel later
     /// replaces it with its own argument. Logs an error when no ArcherPlayer is found under
     /// PlayerPosition.
     /// </summary>
     private void Start()
     {
         audioSource = GetComponent<AudioSource>();
 
         GameObject opponentPositionGO = GameObject.Find("OpponentPosition");
 
         if( opponentPositionGO )
         {
             opponent = opponentPositionGO.GetComponentInChildren<ComputerArcher>();
         }
 
         player = GameObject.Find("PlayerPosition").GetComponentInChildren<ArcherPlayer>();
         if( player == null )
         {
             Debug.LogError( "Player not found!" );
         }
     }
 
     /// <summary>
     /// A second call while not paused does nothing. It restores the GUI stored by Pause and the
     /// shooting flag saved there.
     /// </summary>
     public void Unpause()
     {
         if( !isPaused )
         {
             return;
         }
 
         Singletons.guiManager.RestoreState();
 
         isShootingEnabled = wasShootingEnabled;
 
         isPaused = false;
         if( OnUnpaused != null )
         {
             OnUnpaused();
         }
     }
 
     /// <summary>
     /// Per frame, in order: touches, wind, fog, then the check whether the stage has ended.
     /// </summary>
     public void Update()
     {
         ProcessTouches();
 
         if (windType == WindType.ChangesWithTime)
         {
             UpdateWindSound();
 
             if (timeTillNextWind > 0)
             {
                 // Each frame counts for at most 0.02 seconds, so a 0.1 second frame moves the
                 // countdown only 0.02 seconds.
                 float deltaTime = Mathf.Min(0.02f, Time.deltaTime);
                 timeTillNextWind -= deltaTime;
 
                 if (timeTillNextWind <= 0)
                 {
                     StartNewRandomWind();
                 }
             }
         }
         else if (windType == WindType.ChangesOnDemand)
         {
             UpdateWindSound();
         }
 
         UpdateFog();
 
         // The stage ends only while it is active and not paused, the player is at the starting
         // position, the level is not the tutorial and no target is alive; even then, a spawner
         // with targets left keeps it going.
         if( isStageActive &&
             !isPaused &&
             ArcherPlayer.instance.IsStartingPosition() &&
             LevelsManager.instance.level != LevelsManager.Level.Tutorial &&
             arrowTargets.Count == 0 )
         {
             bool hasAnyTargetsLeftToSpawn = false;
             foreach( ITargetSpawner targetSpawner in targetSpawners )
             {
                 if( targetSpawner.HasMoreTargetsToSpawn() )
                 {
                     hasAnyTargetsLeftToSpawn = true;
                     break;
                 }
             }
 
             if( !hasAnyTargetsLeftToSpawn )
             {
                 EndStage();
             }
         }
     }
 
     private void UpdateFog()
     {
     }
 
     /// <summary>
     /// Volume follows the wind only while it is being tweened: 0.7 * |strength| / max, so -3.5
     /// with a max of 5 gives 0.49. The sound starts only when strength is positive and it is not
     /// already playing; it is not stopped here.
     /// </summary>
     private void UpdateWindSound()
     {
         if (windSound == null)
         {
             return;
         }
 
         if (isAnimatingWind)
         {
             windSound.volume = 0.7f * Mathf.Abs(windStrength) / kMaxWindStrength;
         }
 
         if (windStrength > 0 && !windSound.isPlaying)
         {
             windSound.Play();
         }
     }
 
     /// <summary>
     /// The menu is built before AdvanceLevel, so its picture path uses the level just beaten.
     /// </summary>
     private void WinLastStage()
     {
         ShowEndLevelMenu();
 
         LevelsManager.instance.AdvanceLevel();
     }
 
     /// <summary>
     /// The next-stage menu reads the current stage before it is raised here.
     /// </summary>
     private void WinNonLastStage()
     {
         ShowNextStageMenu();
 
         LevelsManager.instance.stage++;
     }
 
     /// <summary>
     /// Neither the level nor the stage is advanced here.
     /// </summary>
     private void WinTotalGame()
     {
         ShowLastOpponentBeatenMenu();
     }
 }
