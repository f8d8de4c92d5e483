/*
 * Drives a computer archer as a timed state machine: Update advances stateTime and ProcessStates
 * moves between searching, drawing the bow, waiting for the arrow and commenting on the result,
 * while OnArrowEvent feeds the outcome of its own arrows back in. It also tracks the player's
 * latest arrow. If the player kills a target this archer had already injured, it curses, scorns,
 * and then favours the player's targets until it kills one. Awake finds the sound sources,
 * InitializeLevel loads per-level clips, and StartStage reads difficulty values, which stay zero
 * until then. Pause events switch the component off.
 */
using UnityEngine;
using System ;
using System.Collections.Generic ;
using System.Collections ;

public class ComputerArcher : Archer
{
	// -------------------------------- types

	enum State
	{
		SEARCHING ,				// not shooting at all
		DRAWING_BOW ,			// is about to shoot
		COMMENTING_OWN_SHOT ,	// witnesses outcome of own shot
		WAITING_FOR_ARROW_TO_HIT , // is watching arrow fly
		SCORNING_PLAYER ,		// witnesses that player shot down our target
	}

	/// <summary>
	/// Outcome of the latest own shot: Shoot resets it to NONE, the arrow handlers set it, and
	/// ChangeToState and CommentOwnShotWithVoice pick the face and the voice from it.
	/// </summary>
	enum Result
	{
		NONE ,
		MISSED ,
		INJURED ,
		PLAYER_STOLE_KILL ,
		HIT ,
	}


	// -------------------------------- methods

	public ComputerArcher () : base ()
	{
	}

	/// <summary>
	/// Copied from LevelsManager in InitializeLevel.
	/// </summary>
	public LevelsManager.Level opponentEnum
	{
		get ; private set ;
	}

	/// <summary>
	/// Initialize sets this true, and Shoot then passes the arrow's current position and rotation
	/// to ArrowControls.Shoot; otherwise only the speed is passed.
	/// </summary>
	public bool useArrowCamera
	{
		get;set;
	}


	override protected void Awake ()
	{
		// Assigned before base.Awake runs, so the base method can already read the non-player
		// value.
		isPlayer = false ;
		base.Awake () ;

		arrowPrefab = Resources.Load ( "OpponentArrow" ) as GameObject ;
		useSmokeTrail = true ;

		// Each named child must exist, since Transform.Find returns null for a missing one and the
		// chained GetComponent call then throws.
		Transform rootTransform = MiscUtilities.FindInChildren ( gameObject , "CharacterSounds" ) . transform ;
		winSound = rootTransform . Find ( "Win" ) . GetComponent<SoundSource> () ;
		loseSound = rootTransform . Find ( "Lose" ) . GetComponent<SoundSource> () ;
		missSound = rootTransform . Find ( "Miss" ) . GetComponent<SoundSource> () ;
		killSound = rootTransform . Find ( "Kill" ) . GetComponent<SoundSource> () ;
		curseSound = rootTransform . Find ( "Curse" ) . GetComponent<SoundSource> () ;
		retaliateSound = rootTransform . Find ( "Retaliate" ) . GetComponent<SoundSource> () ;
		hitSound = rootTransform . Find ( "Hit" ) . GetComponent<SoundSource> () ;

		rootTransform = MiscUtilities.FindInChildren ( gameObject , "BowSounds" ) . transform ;
		drawSound = rootTransform . Find ( "DrawSound" ) . GetComponent<SoundSource> () ;
		releaseSound = rootTransform . Find ( "ReleaseSound" ) . GetComponent<SoundSource> () ;
	}


	/// <summary>
	/// A target is shootable only if three checks pass: a raycast reaches it first, the game
	/// manager accepts the horizontal angle between the player archer position's forward and the
	/// direction to the target, and a trajectory at releaseSpeed exists.
	/// </summary>
	private bool CanShootAt ( ArrowTarget target )
	{
		// check the direct line of fire
		if ( ! IsClearFirePathTo ( target ) )
			return false ;

		// check whether we would need to turn to hit the target
		float horizontalAngle
			= Vector3 . Angle
			(
				MiscUtilities . GetHorizontalComponent ( Singletons . gameManager . playerArcherPosition . transform . forward ) ,
				MiscUtilities . GetHorizontalComponent ( target . transform . position - transform . position )
			) ;

		if ( ! Singletons . gameManager . IsValidHorizAngle ( horizontalAngle ) )
			return false ;

		// check whether the trajectory can reach the target
		Vector3 trajectoryDirection = target . ComputeShootDirection ( GetOwnReleasePosition () , releaseSpeed ) ;
		// A zero vector from ComputeShootDirection is taken to mean that no trajectory reaches the
		// target.
		if ( Vector3 . zero == trajectoryDirection )
			return false ;

		return true ;
	}

	/// <summary>
	/// Restarts stateTime and sets how long the state may last. The default lifetime of 0 lets the
	/// timed checks in ProcessStates fire on the next frame.
	/// </summary>
	private void ChangeToState ( State newState , float stateLifetime = 0 )
	{
		state = newState ;
		stateTime = 0 ;
		this . stateLifetime = stateLifetime ;

		switch ( state )
		{
		case State . SEARCHING :
			IngameMenu.instance.opponentWidget.Show
				( isSearchingLeft ?
					OpponentWidget.FaceExpression.SEARCHING_LEFT :
					OpponentWidget.FaceExpression.SEARCHING_RIGHT
				) ;
				break ;
		case State . DRAWING_BOW :
			IngameMenu.instance.opponentWidget.Show ( OpponentWidget.FaceExpression . DRAWING_BOW ) ;
			break ;
		case State . SCORNING_PLAYER :
			IngameMenu.instance.opponentWidget.Show ( OpponentWidget.FaceExpression . ANGRY_1 ) ;
			break ;
		case State . COMMENTING_OWN_SHOT :
			// With ownResult NONE and no stolen kill, the face is left unchanged.
			if ( opponentStoleKillDuringLastState )
				IngameMenu.instance.opponentWidget.Show ( OpponentWidget.FaceExpression . GLOAT ) ;
			else if ( ownResult == Result . MISSED )
				IngameMenu.instance.opponentWidget.Show ( OpponentWidget.FaceExpression . OWN_MISS1 ) ;
			else if ( ownResult == Result . HIT || ownResult == Result . INJURED )
				IngameMenu.instance.opponentWidget.Show ( OpponentWidget.FaceExpression . OWN_HIT_EASY ) ;
			break ;
		}

		// Both steal flags live only until the next transition, so handlers must act on them
		// before calling this. The COMMENTING_OWN_SHOT case above reads
		// opponentStoleKillDuringLastState before it is cleared here.
		playerStoleKillDuringLastState = false ;
		opponentStoleKillDuringLastState = false ;
	}


	/// <summary>
	/// Picks a target by priority: the player's target when retaliating, else a random ordinary
	/// target, else the player's target, else a special animal, else null. isShootable is true
	/// exactly when the result is non-null. Example: with two ordinary targets and a shootable
	/// player target but no retaliation, one of the two ordinary targets is picked at random.
	/// </summary>
	private ArrowTarget ChooseTarget ( out bool isShootable )
	{
		Vector3 releasePos = GetOwnReleasePosition () ;
		HashSet < ArrowTarget > allTargets = Singletons . gameManager . GetTargets () ;
		if ( null == allTargets )
		{
			isShootable = false ;
			return null ;
		}

		// The list is a reused field, so the previous call's entries must be dropped first.
		shootableTargets . Clear () ;
		bool canShootAtPlayer = false ;

		// Only the last special animal met in the loop is kept.
		ArrowTarget shootableSpecialAnimal = null ;

		foreach ( ArrowTarget target in allTargets )
		{
			AnimalFlipBoardTarget animalFlipBoard = target as AnimalFlipBoardTarget ;

			if ( target . IsReady () && IsClearFirePathTo ( target ) && target . IsTargetForScoring () )
			{
				// The squared distance is stored on every ready, visible scoring target, even one
				// that CanShootAt then rejects.
				float distance = ( releasePos - target . GetTargetPoint () ) . sqrMagnitude ;
				target . distance = distance ;

				if ( CanShootAt ( target ) )
				{
					if ( target == playerTarget ) // found the player's target
						canShootAtPlayer = true ;
					else if ( null != animalFlipBoard && animalFlipBoard . IsSpecialAnimal )
						shootableSpecialAnimal = target ;
					else
						shootableTargets . Add ( target ) ;
				}
			}
		}

		if ( canShootAtPlayer && wantsToRetaliate )
		{
			isShootable = true ;
			return playerTarget ;
		}

		if ( 0 == shootableTargets . Count )
		{
			if ( canShootAtPlayer )
			{
				isShootable = true ;
				return playerTarget ;
			}
			if ( shootableSpecialAnimal )
			{
				isShootable = true ;
				return shootableSpecialAnimal ;
			}
			isShootable = false ;
			return null ;
		}

		isShootable = true ;
		// Range with int arguments excludes the upper bound, so three candidates give index 0, 1
		// or 2.
		return shootableTargets [ UnityEngine . Random . Range ( 0 , shootableTargets . Count ) ] ;
	}


	/// <summary>
	/// Plays one voice line by priority: the retaliation line after stealing the player's kill,
	/// then the miss, injury and kill lines. ownResult NONE plays nothing.
	/// </summary>
	void CommentOwnShotWithVoice ()
	{
		if ( playerStoleKillDuringLastState )
			return ; // don't care about it when a subsequent shot by the player messed up the state

		if ( opponentStoleKillDuringLastState )
			retaliateSound . Play () ;
		else if ( ownResult == Result . MISSED )
			missSound . Play () ;
		else if ( ownResult == Result . INJURED )
			hitSound . Play () ;
		else if ( ownResult == Result . HIT )
			killSound . Play () ;
	}

	public void Deactivate ()
	{
		// Returns early when already inactive, so a repeated call neither unsubscribes nor resets
		// twice.
		if (!gameObject.activeInHierarchy)
			return ;

		if (null != shotArrowControls)
			shotArrowControls.OnArrowEvent -= OnArrowEvent ;
		UnloadArrow () ;
		gameObject.SetActive ( false ) ;

		if ( null != arrowTarget )
			arrowTarget.OnTargetEvent -= OnTargetEvent ;
		arrowTarget = null ;

		// Left in SEARCHING, so the state machine starts again from target selection.
		ChangeToState ( State . SEARCHING ) ;
	}

	void DebugDrawLines ()
	{
		if ( ! Application.isEditor )
			return ;

		if ( null != arrowTarget )
			Debug.DrawLine ( GetOwnReleasePosition() , arrowTarget . GetTargetPoint () ) ;
	}

	/// <summary>
	/// A single origin, 1.2 units above the archer, shared by the raycasts, trajectory solving and
	/// arrow placement.
	/// </summary>
	private Vector3 GetOwnReleasePosition ()
	{
		return transform . position + Vector3 . up * 1.2f ;
	}


	override protected void Initialize ()
	{
		base.Initialize () ;

		// Pausing disables this component, which stops Update and freezes stateTime.
		Singletons . gameManager . OnPaused += OnPaused ;
		Singletons . gameManager . OnUnpaused += OnUnpaused ;

		useArrowCamera = true ;

		stateTime = 0 ;
	}

	/// <summary>
	/// Needs Awake to have found the sound sources first, because SetClips writes into them.
	/// </summary>
	public void InitializeLevel ()
	{
		opponentEnum = LevelsManager.instance.level ;
		IngameMenu.instance.opponentWidget.SetOpponent ( LevelsManager.instance.level ) ;

		ResetStage () ;

		SetClips ( winSound , "Win" ) ;
		SetClips ( loseSound , "Loss" ) ;
		SetClips ( hitSound , "Hit1" , "Hit2" ) ;
		SetClips ( missSound , "Miss1" , "Miss2" , "Miss3" ) ;
		SetClips ( killSound , "Kill" ) ;
		SetClips ( curseSound , "Curse" ) ;
		SetClips ( retaliateSound , "Retaliate" ) ;
	}


	/// <summary>
	/// Casts an unlimited ray from the release point toward the target point. The path counts as
	/// clear only if the first collider hit belongs to that same target; hitting nothing also
	/// returns false.
	/// </summary>
	bool IsClearFirePathTo ( ArrowTarget arrowTarget )
	{
		RaycastHit hit ;
		Vector3 fireDirection = ( arrowTarget . GetTargetPoint () - GetOwnReleasePosition () ) . normalized ;
		if ( Physics . Raycast ( GetOwnReleasePosition () , fireDirection , out hit ) )
		{
			ArrowTarget firstHitTarget = ArrowTarget . GetTargetOfCollider ( hit . collider ) ;
			if ( arrowTarget == firstHitTarget )
				return true ;
		}

		return false ;
	}


	override public void LoadArrow ()
	{
		// An arrow that is already loaded is kept instead of loading a second one.
		if ( null != loadedArrowControls )
			return ;

		// call base class method
		base.LoadArrow () ;

		// Stops listening to the arrow in flight, so its late events no longer drive the states
		// once a new arrow is drawn.
		if ( shotArrowControls )
		{
			shotArrowControls . OnArrowEvent -= OnArrowEvent ;
			shotArrowControls = null ;
		}
	}


	/// <summary>
	/// Each result handler moves to COMMENTING_OWN_SHOT. StopWatching therefore acts only if the
	/// player stole the kill, or if no result arrived while waiting.
	/// </summary>
	override protected void OnArrowEvent ( ArrowControls sender , ArrowControls.ArrowEvent _event )
	{
		base . OnArrowEvent ( sender , _event ) ;
		ArrowTarget target = sender . GetTarget () ;

		switch ( _event . Type )
		{
		case ArrowControls . ArrowEvent . EType . KilledTarget :
			OnTargetKilled ( target ) ;
			break ;
		case ArrowControls . ArrowEvent . EType . InjuredTarget :
			OnTargetInjured ( target ) ;
			break ;
		case ArrowControls . ArrowEvent . EType . HitScenery :
		case ArrowControls . ArrowEvent . EType . FlewTooFar :
			OnTargetMissed () ;
			break ;
		case ArrowControls . ArrowEvent . EType . StopWatching :
			if ( playerStoleKillDuringLastState )
			{
				// After the 1.3 s scorn, SEARCHING gets this 0.8 s lifetime instead of
				// choosingDuration.
				interruptedStateRestLifetime = 0.8f ;
				ChangeToState ( State . SCORNING_PLAYER , 1.3f ) ;
			}
			else if ( state == State . WAITING_FOR_ARROW_TO_HIT )
			{
				if ( null != arrowTarget )
				{
					StartDrawingArrow () ;
				}
				else
					ChangeToState ( State . SEARCHING , choosingDuration ) ;
			}
			break ;
		}
	}

	void OnPaused ()
	{
		enabled = false ;
	}

	void OnPlayerArrowEvent ( ArrowControls sender , ArrowControls.ArrowEvent _event )
	{
		// Only the most recent player arrow is tracked; events from any other sender are logged
		// and ignored.
		if ( sender != playerArrow )
		{
			Debug.LogError ( name + " got PlayerArrowEvent from unkown sender: " + sender + " was expecting " + playerArrow . name ) ;
			return ;
		}

		ArrowTarget target = sender . GetTarget () ;

		switch ( _event . Type )
		{
		case ArrowControls . ArrowEvent . EType . KilledTarget :
			// A steal counts only when the player kills the target this archer is aiming at and
			// has already injured. It counts once, until retaliation ends.
			if ( target == arrowTarget && target == lastHitTarget && ! wantsToRetaliate )
			{
				wantsToRetaliate = true ;
				playerStoleKillDuringLastState = true ;
				curseSound . Play () ;
			}
			break ;
		case ArrowControls . ArrowEvent . EType . InjuredTarget :

			// Remembers what the player last wounded, for ChooseTarget and for the retaliation
			// check in OnTargetKilled.
			playerTarget = target ;

			Animal animal = playerTarget as Animal ;
			// Switches target at once only when retaliating, the animal's hit points are at most
			// releaseSpeed, and it can be shot. For example, with releaseSpeed 30 an animal at 25
			// qualifies and one at 40 does not.
			if ( null != animal && wantsToRetaliate && animal . currentHitPoints <= releaseSpeed && CanShootAt ( playerTarget ) )
			{
				SetTarget ( playerTarget ) ;
			}
			break ;
		case ArrowControls . ArrowEvent . EType . StopWatching :
			// Clearing playerArrow keeps OnPlayerShoot from unsubscribing the finished arrow a
			// second time.
			playerArrow . OnArrowEvent -= OnPlayerArrowEvent ;
			playerArrow = null ;
			break ;
		}
	}

	void OnPlayerShoot ( ArrowControls shotPlayerArrowControls )
	{
		// Drops the previously tracked arrow, so only one player arrow is listened to at a time.
		if ( playerArrow )
			playerArrow . OnArrowEvent -= OnPlayerArrowEvent ;

		shotPlayerArrowControls . OnArrowEvent += OnPlayerArrowEvent ;
		playerArrow = shotPlayerArrowControls ;
	}

	void OnUnpaused ()
	{
		enabled = true ;
	}

	void OnTargetEvent ( ArrowTarget arrowTarget , ArrowTarget.TargetEvent _event )
	{
		switch ( _event . Type )
		{
		case ArrowTarget . TargetEvent . EType . Destroyed :
		case ArrowTarget . TargetEvent . EType . Escaped :
			// Losing the own target unloads the arrow and returns to SEARCHING through SetTarget.
			// Events from other targets are only logged.
			if ( arrowTarget == this . arrowTarget )
			{
				SetTarget ( null ) ;
			}
			else
			{
				Animal animal = arrowTarget as Animal ;
				if ( null != animal )
					Debug.LogError ( "Got a target event " + _event . Type + " from unknown target " + animal . GetMobName () + " my target: " + ( null == this . arrowTarget ? "null" : this . arrowTarget . name ) ) ;
				else
					Debug.LogError ( "Got a target event " + _event . Type + " from unknown target " + arrowTarget . name + " my target: " + ( null == this . arrowTarget ? "null" : this . arrowTarget . name ) ) ;
			}
			break ;
		}
	}

	void OnTargetInjured ( ArrowTarget eventTarget )
	{
		Animal animal = eventTarget as Animal ;
		// An animal still alive counts as injured: misses reset, lastHitTarget is recorded for the
		// steal check, and INJURED never overwrites HIT. Anything else, including an animal left
		// at 0 hit points, counts as a miss, but only if no result is recorded yet.
		if ( null != animal  && animal . currentHitPoints > 0 )
		{
			missedAttemptsAtThisTarget = 0 ;
			lastHitTarget = eventTarget ;
			if ( ownResult == Result.NONE || ownResult == Result.MISSED )
				ownResult = Result.INJURED ;

			// The state is tested before the ChangeToState below, so the voice plays only for an
			// arrow that resolved while this archer was waiting for it.
			if ( UnityEngine.Random . value < 0.33f && state == State.WAITING_FOR_ARROW_TO_HIT )
				CommentOwnShotWithVoice () ;
		}
		else if ( ownResult == Result . NONE )
			ownResult = Result . MISSED ;

		ChangeToState ( State . COMMENTING_OWN_SHOT , 2 ) ;
	}

	void OnTargetKilled ( ArrowTarget eventTarget )
	{
		ownResult = Result . HIT ;

		// Killing the player's target ends retaliation and clears playerTarget. The flag selects
		// the retaliate voice and the gloat face.
		if ( eventTarget == playerTarget )
		{
			opponentStoleKillDuringLastState = true ;

			wantsToRetaliate = false ;
			playerTarget = null ;
		}

		// Must run before the ChangeToState below, which clears opponentStoleKillDuringLastState.
		if ( state == State . WAITING_FOR_ARROW_TO_HIT )
			CommentOwnShotWithVoice () ;

		ChangeToState ( State . COMMENTING_OWN_SHOT , 2 ) ;
	}

	void OnTargetMissed ()
	{
		ownResult = Result . MISSED ;

		if ( UnityEngine . Random . value <= 0.5f && state == State . WAITING_FOR_ARROW_TO_HIT )
			CommentOwnShotWithVoice () ;

		++ missedAttemptsAtThisTarget ;
		// Misses 1 to 3 keep the target; from the fourth miss in a row, each miss drops it with
		// probability 0.5. The SEARCHING state set by SetTarget(null) is overridden by the next
		// line. After the 2 s comment, ProcessStates finds no target and searches.
		if ( missedAttemptsAtThisTarget > 3 && UnityEngine . Random . value <= 0.5f )
		{
			SetTarget ( null ) ;
		}

		ChangeToState ( State . COMMENTING_OWN_SHOT , 2 ) ;
	}

	/// <summary>
	/// A coroutine that does nothing unless run with StartCoroutine; it then plays the lose voice
	/// after a 0.5 s wait.
	/// </summary>
	public IEnumerator PlayLoseSound ( )
	{
		yield return new WaitForSeconds ( 0.5f ) ;
		loseSound . Play () ;
	}

	/// <summary>
	/// Same delayed pattern for the win voice.
	/// </summary>
	public IEnumerator PlayWinSound ( )
	{
		yield return new WaitForSeconds ( 0.5f ) ;
		winSound . Play () ;
	}

	/// <summary>
	/// WAITING_FOR_ARROW_TO_HIT has no case here, so it ends only through arrow events.
	/// </summary>
	void ProcessStates ()
	{
		switch ( state )
		{
		case State . SCORNING_PLAYER :
			if ( stateTime >= stateLifetime )
				ChangeToState ( State . SEARCHING , interruptedStateRestLifetime ) ;
			break ;
		case State . COMMENTING_OWN_SHOT :
			// A stolen kill cuts the comment short, whatever time is left.
			if ( playerStoleKillDuringLastState )
			{
				interruptedStateRestLifetime = 0.8f ;
				ChangeToState ( State . SCORNING_PLAYER , 1.3f ) ;
			}
			else if ( stateTime >= stateLifetime )
			{
				if ( null != arrowTarget )
				{
					StartDrawingArrow () ;
				}
				else
					ChangeToState ( State . SEARCHING , choosingDuration ) ;
			}
			break ;
		case State . DRAWING_BOW :
			if ( null == arrowTarget )
				ChangeToState ( State . SEARCHING , choosingDuration ) ;
			else if ( stateTime >= stateLifetime )
			{
				// Re-checked at release because the target may have moved or become blocked while
				// the bow was drawn; if the check fails, the target is dropped.
				if ( CanShootAt ( arrowTarget ) )
				{
					Shoot () ;
				}
				else
					SetTarget ( null ) ;
			}
			break ;
		case State . SEARCHING :
			if ( playerStoleKillDuringLastState )
			{
				interruptedStateRestLifetime = 0.8f ;
				ChangeToState ( State . SCORNING_PLAYER , 1.3f ) ;
			}
			else if ( null != arrowTarget )
			{
				StartDrawingArrow () ;
			}
			else if ( (int) ( stateTime / 2 ) % 2 == 0 != isSearchingLeft ) // switch search direction every 2 secs
			{
				// ToggleSearchDirection
				isSearchingLeft = ( int ) ( stateTime / 2 ) % 2 == 0 ;
				// isSearchingLeft is true for stateTime in [0,2), [4,6) and so on. For example, at
				// 2.5 s the cast of 1.25 gives 1, which is odd, so the face looks right. Because
				// this branch precedes the lifetime check, a frame that flips direction skips
				// target choice.
				IngameMenu.instance.opponentWidget.Show ( isSearchingLeft ?
					OpponentWidget.FaceExpression.SEARCHING_LEFT :
					OpponentWidget.FaceExpression.SEARCHING_RIGHT
				) ;
			}
			else if ( stateTime >= stateLifetime )
			{
				// isShootable is not needed, since a null target already means nothing is
				// shootable.
				bool isShootable ;
				ArrowTarget target = ChooseTarget ( out isShootable ) ;
				// Without a target, the lifetime is pushed choosingDuration past now instead of
				// restarting stateTime, which keeps the two-second look cycle in step.
				if ( null != target )
				{
					SetTarget ( target ) ;
				}
				else
					stateLifetime = stateTime + choosingDuration ;
			}
			break ;
		}
	}

	public void ResetStage ()
	{
		ResetStageScore () ;
	}

	void SetClips ( SoundSource soundSource , string clipName1 , string clipName2 = null , string clipName3 = null )
	{
		// Builds paths as Opponents/<level>/<name>. For example, SetClips(missSound, Miss1, Miss2,
		// Miss3) gives a three-clip array. A name with no matching resource leaves a null entry,
		// because Resources.Load returns null.
		string basePath = "Opponents/" + LevelsManager.instance.level . ToString () + "/" ;
		int clipCount = 1 ;
		if ( ! String . IsNullOrEmpty ( clipName2 ) )
			++ clipCount ;
		if ( ! String . IsNullOrEmpty ( clipName3 ) )
			++ clipCount ;

		soundSource . clips = new AudioClip [ clipCount ] ;
		soundSource . clips [ 0 ] = Resources . Load ( basePath + clipName1 ) as AudioClip ;

		if ( ! String . IsNullOrEmpty ( clipName2 ) )
			soundSource . clips [ 1 ] = Resources . Load ( basePath + clipName2 ) as AudioClip ;

		if ( ! String . IsNullOrEmpty ( clipName3 ) )
			soundSource . clips [ 2 ] = Resources . Load ( basePath + clipName3 ) as AudioClip ;
	}

	public void SetTarget ( ArrowTarget arrowTarget )
	{
		// Every target change forgets the miss count and the last injured target.
		missedAttemptsAtThisTarget = 0 ;
		lastHitTarget = null ;

		if ( null != this . arrowTarget )
			this . arrowTarget . OnTargetEvent -= OnTargetEvent ;

		this . arrowTarget = arrowTarget ;

		if ( null != arrowTarget )
		{
			arrowTarget . OnTargetEvent -= OnTargetEvent ;
			arrowTarget . OnTargetEvent += OnTargetEvent ;
		}
		else
		{
			// With no target, the arrow is unloaded and SEARCHING starts with lifetime 0, so a new
			// choice can be made on the next frame.
			UnloadArrow () ;
			ChangeToState ( State.SEARCHING ) ;
		}
	}

	private void Shoot ()
	{
		Vector3 releasePosition = GetOwnReleasePosition () ;
		// Arrow placement uses the exact solved direction; only the flight direction is distorted.
		Vector3 releaseDirection = arrowTarget . ComputeShootDirection ( releasePosition , releaseSpeed ) ;

		// place arrow before our eyes
		loadedArrowTransform . position = releasePosition - releaseDirection . normalized * loadedArrowControls . length ;

		releaseSound . Play () ;
		// Cleared before release so the handlers start from a fresh result. The distortion below
		// scales with 1 - accuracy: accuracy 1 adds none, and accuracy 0.5 gives 0.0285.
		ownResult = Result . NONE ;

		// affect direction with random inaccuracy
		releaseDirection = MiscUtilities . Distort ( releaseDirection , 0.057f * (1-accuracy) ) ;

		loadedArrowControls . Show () ;
		loadedArrowTransform . LookAt ( loadedArrowTransform . position + releaseDirection , Vector3.up ) ;

		if ( useArrowCamera )
			loadedArrowControls . Shoot ( releaseSpeed , loadedArrowTransform.position , loadedArrowTransform.rotation ) ;
		else
			loadedArrowControls . Shoot ( releaseSpeed ) ;

		ChangeToState ( State . WAITING_FOR_ARROW_TO_HIT ) ;

		OnShoot () ;
	}

	public void StartStage ()
	{
		// Difficulty values come from the current level and must be set before any draw time or
		// shot is computed.
		choosingDuration = Singletons.levelsManager.OpponentChoosingDuration () ;
		accuracy = Singletons.levelsManager.OpponentAccuracy () ;
		releaseSpeed = Singletons.levelsManager.OpponentReleaseSpeed () ;

		UseAndLoadStandardArrowType () ;

		SetTarget ( null ) ;
		// Overrides the lifetime of 0 that SetTarget(null) gave SEARCHING, so the first choice
		// waits two choosing durations, for example 3 s for a choosingDuration of 1.5.
		stateLifetime = 2 * choosingDuration ;
	}

	void Start ()
	{
		// Lets OnPlayerShoot attach to every new player arrow.
		ArcherPlayer.instance . OnArcherShoot += OnPlayerShoot ;
	}

	void StartDrawingArrow ()
	{
		LoadArrow () ;
		drawSound . Play () ;
		loadedArrowControls.OnEquip () ;

		// With lighting on, poor visibility lengthens the draw: visibility 1 keeps the time and 0
		// triples it. For example, choosingDuration 2 and visibility 0.5 give 4, and the state
		// lasts half of that, 2 s. Every caller checks arrowTarget for null first, because it is
		// dereferenced here.
		float drawTime = choosingDuration ;
		if ( Singletons . gameManager . HasLighting () )
			drawTime *= 1 + 2 * ( 1 - arrowTarget . GetVisibility () ) ; // adjust speed by visibility
		ChangeToState ( State . DRAWING_BOW , 0.5f * drawTime ) ;
	}

	void UnequipBow ()
	{
		UnloadArrow () ;
	}

	/// <summary>
	/// Hides rather than overrides the base method, so a call through an Archer reference runs the
	/// base version. This one destroys an arrow only when one is loaded.
	/// </summary>
	public new void UnloadArrow ()
	{
		if ( null == loadedArrowControls )
			return ;

		DestroyArrow () ;
	}


	void Update ()
	{
		// Outside an active stage, stateTime does not advance, so timed states hold.
		if ( ! Singletons . gameManager . isStageActive )
			return ;

		stateTime += Time . deltaTime ;

		ProcessStates () ;

		DebugDrawLines () ;
	}


	// -------------------------------- member fields

	float accuracy;							// is just adjusted at StartStage now
	float choosingDuration ;				// is just adjusted at StartStage now
	float releaseSpeed;						// is just adjusted at StartStage now

	/// <summary>
	/// Scratch list for ChooseTarget that never holds the player's target or special animals.
	/// </summary>
	readonly List<ArrowTarget> shootableTargets = new List<ArrowTarget> () ;

	/// <summary>
	/// Current aim; SetTarget keeps this archer subscribed to its target events.
	/// </summary>
	ArrowTarget	arrowTarget ;
	/// <summary>
	/// Last target the player's arrow injured; cleared when this archer kills it.
	/// </summary>
	ArrowTarget	playerTarget ;
	/// <summary>
	/// Set when an own arrow injures a living animal and cleared by SetTarget. A player's kill
	/// counts as a steal only when it matches this.
	/// </summary>
	ArrowTarget	lastHitTarget ;


	
	/// <summary>
	/// The player arrow currently listened to, or null after its StopWatching event.
	/// </summary>
	ArrowControls playerArrow ;



	bool		isSearchingLeft ;
	/// <summary>
	/// Set by arrow events and cleared by every ChangeToState.
	/// </summary>
	bool		playerStoleKillDuringLastState ;
	bool		opponentStoleKillDuringLastState ;
	/// <summary>
	/// Set by a stolen kill and cleared when this archer kills the player's target.
	/// </summary>
	bool		wantsToRetaliate ;
	/// <summary>
	/// Consecutive misses on the current target, reset by an injury or a target change.
	/// </summary>
	int			missedAttemptsAtThisTarget ;



	State		state ;
	Result		ownResult ;
	float		stateTime ;						// time in current state
	float		stateLifetime ;					// max time allowed to stay in the state for normal reason
	float		interruptedStateRestLifetime ;	// the duration of a state (otherwise overwritten by clean termination), that has been interrupted by an abnormal event

	SoundSource	winSound ;
	SoundSource	loseSound ;
	SoundSource missSound ;
	SoundSource	killSound ;
	SoundSource	curseSound ;
	SoundSource	retaliateSound ;
	SoundSource	hitSound ;
	SoundSource	drawSound ;
	SoundSource	releaseSound ;
}
