/*
 * Runs a timed catapult that cocks its arm, loads a duck projectile, flings it and waits for the
 * duck to be destroyed or escape, repeating until its ducks run out. Update advances only the
 * timed Idle and Loading states, while GoKit tweens drive cocking (arm rotation) and firing (the
 * catapultAngle property). The catapultAngle setter spots the arm's first rebound and releases the
 * duck there. The game manager's pause events pause and resume both tweens, and the catapult stays
 * registered as a target spawner that reports more targets until it reaches Finished.
 */
using UnityEngine;

public class Catapult : MonoBehaviour, ITargetSpawner
{
	public GameObject projectilePrefab;

	[Range(1, 3)]
	public int catapultNumber;

	private const float kCockingDuration = 5.0f;
	private const float kFireDuration = 1.5f;

	private const float kCockingAngle = 65.0f;

	private const float kLoadingTime = 1.0f;

	/// <summary>
	/// Decremented on each Load; once it reaches zero and the current duck ends, the catapult stops
	/// for good.
	/// </summary>
	private int duckAmmo = 5;

	private bool hasReleasedDuck = false;
	/// <summary>
	/// Lowest angle reached during the current fire, reset to infinity in Fire so the first tween
	/// value always becomes the minimum.
	/// </summary>
	private float minAngle;

	private	float _catapultAngle;
	public float catapultAngle
	{
		get
		{
			return _catapultAngle;
		}
		// The BounceOut tween drives this from kCockingAngle down to 0; while the angle keeps
		// falling minAngle follows it, and the first rise above the lowest value (the first
		// bounce, e.g. 65 down to 0 then up to 3) releases the duck once per fire.
		set
		{
			_catapultAngle = value;

			armTransform.localRotation = Quaternion.Euler(0.0f, _catapultAngle, 0.0f) * startLocalRotation;

			if (_catapultAngle > minAngle && !hasReleasedDuck)
			{
				Release();
				hasReleasedDuck = true;
			}
			else
			{
				minAngle = Mathf.Min(minAngle, _catapultAngle);
			}
		}
	}

	private enum State
	{
		Idle,
		Cocking,
		Loading,
		Firing,
		WaitingForDuckToFinish,
		Finished
	}

	private State state;
	private float stateTime;

	private float targetStateTime;

	private SoundSource cockingSound;
	private SoundSource fireSound;
	private SoundSource releaseSound;

	private Transform armTransform;
	private GameObject projectileGO;
	private Transform projectilePositionTransform;

	private Quaternion startLocalRotation;

	private CatapultDuck catapultDuck;

	private GoTween armTween;
	private GoTween angleTween;

	void Awake()
	{
		cockingSound = transform.Find("CockingSound").GetComponent<SoundSource>();
		fireSound = transform.Find("FireSound").GetComponent<SoundSource>();
		releaseSound = transform.Find("ReleaseSound").GetComponent<SoundSource>();
		armTransform = transform.Find("Catapult_Arm");
		projectilePositionTransform = armTransform.Find("ProjectilePosition");

		startLocalRotation = armTransform.localRotation;

		// Staggers the first launch by catapult number: catapult 1 waits 5 seconds, 2 waits 8 and
		// 3 waits 11; later waits use a fixed 7.
		targetStateTime = 2 + catapultNumber * 3;
	}

	void OnDestroy()
	{
		if (projectileGO != null)
		{
			Destroy(projectileGO);
		}

		if (Singletons.gameManager != null)
		{
			Singletons.gameManager.DeregisterTargetSpawner(this);
			Singletons.gameManager.OnPaused -= OnPaused;
			Singletons.gameManager.OnUnpaused -= OnUnpaused;
		}
	}

	void Start()
	{
		Singletons.gameManager.OnPaused += OnPaused;
		Singletons.gameManager.OnUnpaused += OnUnpaused;

		Singletons.gameManager.RegisterTargetSpawner(this);
	}
		
	void Update()
	{
		// Skipping the time step while paused freezes the state timers, in step with the tweens
		// paused in OnPaused.
		if (Singletons.gameManager.isPaused)
		{
			return;
		}

		stateTime += Time.deltaTime;

		// Cocking and Firing end through tween callbacks and WaitingForDuckToFinish through
		// OnTargetEvent, so only these two states are timed here.
		switch (state)
		{
			case State.Idle:
			{
				if (stateTime >= targetStateTime)
				{
					StartCocking();
				}
				break;
			}
			case State.Loading:
			{
				if (stateTime >= kLoadingTime)
				{
					Fire();
				}
				break;
			}
		}

	}

	private void OnPaused()
	{
		if (angleTween != null)
		{
			angleTween.pause();
		}

		if (armTween != null)
		{
			armTween.pause();
		}
	}

	private void OnUnpaused()
	{
		if (angleTween != null)
		{
			angleTween.play();
		}

		if (armTween != null)
		{
			armTween.play();
		}
	}

	private void ChangeToState(State newState)
	{
		stateTime = 0.0f;
		state = newState;
	}

	private void StartCocking()
	{
		ChangeToState(State.Cocking);

		cockingSound.Play();

		if (armTween != null)
		{
			armTween.destroy();
		}

		// After kCockingDuration the arm reaches the cocked angle and the completion callback
		// moves on to Load.
		armTween = Go.to(armTransform, kCockingDuration, new GoTweenConfig()
			.localRotation(Quaternion.Euler(0.0f, kCockingAngle, 0.0f) * startLocalRotation, false)
			.onComplete(t =>
			{
				armTween = null;

				Load();
			})
			.setEaseType(GoEaseType.SineInOut));
	}

	private void Load()
	{
		ChangeToState(State.Loading);
		
		cockingSound.Stop();

		projectileGO = Instantiate(projectilePrefab) as GameObject;
		projectileGO.transform.position = projectilePositionTransform.position;
		projectileGO.transform.rotation = projectilePositionTransform.rotation;

		// Parenting keeps the duck on the swinging arm throughout Firing until Release detaches
		// it.
		projectileGO.transform.parent = armTransform;

		IFlyingTarget flyingTarget = projectileGO.GetComponent(typeof(IFlyingTarget)) as IFlyingTarget;
		flyingTarget.OnLoaded();
		catapultDuck = flyingTarget as CatapultDuck;
		// Unsubscribed again in OnTargetEvent once this duck is destroyed or escapes.
		catapultDuck.OnTargetEvent += OnTargetEvent;

		duckAmmo--;
	}

	private void Fire()
	{
		ChangeToState(State.Firing);

		fireSound.Play();

		hasReleasedDuck = false;
		minAngle = Mathf.Infinity;

		// Setting the backing field starts the angle at the cocked pose without running the
		// setter's release check.
		_catapultAngle = kCockingAngle;

		if (angleTween != null)
		{
			angleTween.destroy();
		}

		// The property is named as a string, so renaming catapultAngle would stop the arm from
		// moving and the duck from being released.
		angleTween = Go.to(this, kFireDuration, new GoTweenConfig()
			.floatProp("catapultAngle", 0.0f, false)
			.setEaseType(GoEaseType.BounceOut)
			.onComplete(t =>
			{
				angleTween = null;
			}));
	}

	private void Release()
	{
		ChangeToState(State.WaitingForDuckToFinish);

		fireSound.Stop();
		releaseSound.Play();

		// Detaching from the arm lets the duck fly independently of the catapult.
		projectileGO.transform.parent = null;

		IFlyingTarget flyingTarget = projectileGO.GetComponent(typeof(IFlyingTarget)) as IFlyingTarget;
		flyingTarget.Release();
	}

	private void OnTargetEvent(ArrowTarget sender, ArrowTarget.TargetEvent _event)
	{
		if (sender != catapultDuck)
		{
			Debug.LogWarning("Catapult got invalid target event");
			return;
		}


		if (_event.Type == ArrowTarget.TargetEvent.EType.Destroyed ||
			_event.Type == ArrowTarget.TargetEvent.EType.Escaped)
		{
			sender.OnTargetEvent -= OnTargetEvent;

			projectileGO = null;
			catapultDuck = null;

			// Ammo was already counted down at Load, so this is true right after the fifth duck
			// ends.
			if (duckAmmo <= 0)
			{
				ChangeToState(State.Finished);
			}
			else
			{
				ChangeToState(State.Idle);
				targetStateTime = 7.0f;
			}
		}
	}

	#region ITargetSpawner implementation

	/// <summary>
	/// Stays true until the last duck has ended, including during the idle waits between launches.
	/// </summary>
	public bool HasMoreTargetsToSpawn()
	{
		return state != State.Finished;
	}

	#endregion
}
