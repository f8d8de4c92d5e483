/*
 * Drives one arrow from loading through flight to sticking and cleanup. Init attaches pooled
 * sounds, measures length and leaves the arrow hidden in Loaded state, so it must run before
 * Shoot, which sets the launch velocity, optionally takes a pooled follow camera and switches to
 * Flying. In Flying, each LateUpdate moves the tip and linecasts from the previous tip to the new
 * one. A hit sticks and parents the arrow, then dispatches by collider tag to handlers that play
 * effects and raise OnArrowEvent. In Stuck state, LateUpdate decides when to stop watching or
 * destroy the arrow, and pause events from the game manager freeze it.
 */
using UnityEngine;
using System;

public class ArrowControls : MonoBehaviour
{
    public enum ArrowType
    {
        AllyArrowStandard,
        MultiPlayer1,
        MultiPlayer2,
        MultiPlayer3,
        MultiPlayer4,
        OpponentArrowStandard
    }

    /// <summary>
    /// Carries only an event kind; raised through OnArrowEvent for hits, for flying past range and
    /// for stop watching.
    /// </summary>
    public struct ArrowEvent
    {
        public enum EType
        {
            KilledTarget,
            InjuredTarget,
            HitScenery,
            HitFruitTarget,
            FlewTooFar,
            StopWatching
        }

        EType type;
        public EType Type { get { return type; } set { type = value; } }
        public ArrowEvent( EType _type )
        {
            type = _type;
        }
    }

    public delegate void ArrowEventHandler( ArrowControls sender, ArrowEvent _event);
    /// <summary>
    /// Every raise below is null-checked, so an arrow with no listeners works unchanged.
    /// </summary>
    public event ArrowEventHandler OnArrowEvent;

    /// <summary>
    /// Init sets Loaded, Shoot sets Flying and CheckForHit sets Stuck; LateUpdate only acts in
    /// Stuck and Flying.
    /// </summary>
    public enum EState
    {
        Loaded,
        Stuck,
        Flying
    }

    /// <summary>
    /// Seconds, counted by stateTime from the moment of sticking, that an arrow with no target
    /// stays before LateUpdate destroys it.
    /// </summary>
    const float kArrowTerrainStuckWatchTime = 0.8f;

    public LayerMask layerMask;

    /// <summary>
    /// Static, so all arrows share one inactive copy of each effect; each hit moves and replays the
    /// same object instead of spawning a new one.
    /// </summary>
    static GameObject sWaterSplashPrefab;
    static GameObject sWoodHitPrefab;
    static GameObject sMetalHitPrefab;

    public int score { get; private set; }

    /// <summary>
    /// Distance from the transform (tail) to the tip, summed from the _Top and _Shaft renderer
    /// bounds in Init and rescaled by SetScale.
    /// </summary>
    public float length { get; private set; }
    public float hitSpeed { get; private set; }
    
    bool isHidden;
    Renderer[] renderComponents;

    /// <summary>
    /// Reset by ChangeToState; it is the time t of the closed-form flight path and the stuck watch
    /// timer.
    /// </summary>
    float stateTime;
    /// <summary>
    /// Roll in degrees that SetTransform applies around the arrow's forward axis.
    /// </summary>
    float bowAngle;
    bool useSmokeTrail;

    bool wasCancelPressed;
    bool sentStopWatching;
    bool isPaused;
    /// <summary>
    /// Once any steering key is pressed, Move switches from the closed-form path to frame-by-frame
    /// integration; nothing in Init or Shoot clears it again.
    /// </summary>
    bool isControllingArrowWithKeys;
    
    /// <summary>
    /// Pose of the follow camera, saved in SendStopWatching and OnDestroy so it can be read after
    /// the arrow stops being watched.
    /// </summary>
    public Vector3 lastCameraPosition { get; private set; }
    public Quaternion lastCameraRotation { get; private set; }

    public Archer owner { get; private set; }

    /// <summary>
    /// startVelocity feeds the closed-form path; the horizontal and vertical parts are kept apart
    /// so gravity and steering can change them independently.
    /// </summary>
    Vector3 startVelocity;
    Vector3 horizontalVelocity;
    Vector3 verticalVelocity;

    /// <summary>
    /// Tip positions at the previous and current frame; CheckForHit linecasts between them.
    /// </summary>
    Vector3 oldArrowTop;
    Vector3 arrowTop;
    public Vector3 ArrowTop { get { return arrowTop; } }
    Vector3 arrowDirection;
    /// <summary>
    /// Tip position at launch, the origin of the closed-form path and of the range check.
    /// </summary>
    Vector3 startingLocation;

    public ArrowFollowCamera arrowFollowCamera { get; private set; }
    
    SoundSource hitWoodSound;
    SoundSource hitWaterSound;
    SoundSource hitGrassSound;
    SoundSource hitRockSound;
    SoundSource hitMetalSound;
    SoundSource hitDefaultSound;
    SoundSource hitVibrateSound;
    SoundSource hitFoliageSound;
    SoundSource flySound;

    ArrowTarget arrowTarget;

    /// <summary>
    /// While true, a stuck arrow neither sends StopWatching nor destroys itself.
    /// </summary>
    public bool keepWatching { get; set; }

    /// <summary>
    /// Length at scale one, kept so SetScale can recompute length from it.
    /// </summary>
    float unscaledLength;

    GameObject _camera;
    public GameObject ArrowCamera { get { return _camera; } }

    Transform _transform;
    EState state;
    public EState State { get { return state; } }
    
    /// <summary>
    /// Only the first arrow to wake finds the statics null and instantiates the inactive effect
    /// copies; later arrows reuse them.
    /// </summary>
    void Awake()
    {
		if (sWaterSplashPrefab == null)
		{
            sWaterSplashPrefab = Instantiate(Resources.Load("Prefabs/WaterSplashSmall")) as GameObject;
            sWaterSplashPrefab.gameObject.SetActive(false);
        }
		if (sWoodHitPrefab == null)
        {
            sWoodHitPrefab = Instantiate(Resources.Load("Prefabs/WoodHit")) as GameObject;
            sWoodHitPrefab.gameObject.SetActive(false);
        }
		if (sMetalHitPrefab == null)
        {
            sMetalHitPrefab = Instantiate(Resources.Load("Prefabs/MetalHitSparks")) as GameObject;
            sMetalHitPrefab.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Every state change restarts stateTime. In the editor, a player arrow leaving Flying resets
    /// timeWarp to 1, undoing the right-mouse slow motion. owner is read here, so Init must have
    /// run.
    /// </summary>
    void ChangeToState( EState _state )
    {
        if (Application.isEditor)
        {
            if (TimeManager.Instance && owner.isPlayer)
            {
                if (_state != EState.Flying)
                {
                    TimeManager.Instance.timeWarp = 1;
                }
            }
        }
        state = _state;
        stateTime = 0;
    }

    /// <summary>
    /// Editor steering for player arrows. Holding the right mouse slows time to 0.1. A and D rotate
    /// horizontal velocity about Y at 100 degrees per second, so holding A for 0.5 s turns it 50
    /// degrees. W and S change vertical velocity by 100 units per second each second.
    /// </summary>
    void CheckEditorFlightControls()
    {
        if (owner != null && !owner.isPlayer)
        {
            return;
        }

        if (Input.GetMouseButtonDown(1))
        {
            TimeManager.Instance.timeWarp = 0.1f;
        }
        else if (Input.GetMouseButtonUp(1))
        {
            TimeManager.Instance.timeWarp = 1;
        }

        float rotateSpeed = 100f;
        float waspeed = 100;
        float wsspeed = 100;
        float dt = Time.deltaTime;
        if (Input.GetKey(KeyCode.A))
        {
            isControllingArrowWithKeys = true;
            horizontalVelocity = Quaternion.Euler(0, -dt * rotateSpeed, 0) * horizontalVelocity;
        }
        if (Input.GetKey(KeyCode.D))
        {
            isControllingArrowWithKeys = true;
            horizontalVelocity = Quaternion.Euler(0, dt * rotateSpeed, 0) * horizontalVelocity;
        }
        if (Input.GetKey(KeyCode.W))
        {
            isControllingArrowWithKeys = true;
            verticalVelocity += dt * waspeed * Vector3.up;
        }
        if (Input.GetKey(KeyCode.S))
        {
            isControllingArrowWithKeys = true;
            verticalVelocity -= dt * wsspeed * Vector3.up;
        }
    }

    void CheckForHit()
    {
        // Range is checked first, on the tip's straight-line distance from launch; past it, HitSky
        // destroys the arrow and no linecast runs.
        float arrowTravel = (arrowTop - startingLocation).magnitude;
        if (arrowTravel > Singletons.gameManager.arrowRange)
        {
            HitSky();
            return;
        }

        RaycastHit rayCastHit;
        // Sweeping the segment from the old to the new tip catches surfaces the tip passed through
        // this frame even at high speed; trigger colliders are ignored.
        bool hasHit =  Physics.Linecast (oldArrowTop, arrowTop, out rayCastHit, layerMask, QueryTriggerInteraction.Ignore);

        if (hasHit)
        {
            flySound.Stop();
            // Switching to Stuck before the handlers run means stateTime counts from the impact.
            ChangeToState(EState.Stuck);
            // With a follow camera the trail is turned off at once; otherwise it keeps going for
            // another 0.5 s through Invoke.
            if (useSmokeTrail)
            {
                if (_camera)
                {
                    TurnOffSmokeTrail();
                }
                else
                {
                    Invoke("TurnOffSmokeTrail", 0.5f);
                }
            }

            // The transform is normally one length behind the tip; placing it only 0.9 length
            // behind buries the tip. For example, with a length of 1, the tail sits 0.9 in front
            // of the surface and the tip 0.1 inside it.
            arrowTop = rayCastHit.point;
            SetTransform(arrowTop - 0.9f * length * arrowDirection);
            // Parenting makes the stuck arrow move with whatever it hit.
            _transform.parent = rayCastHit.collider.gameObject.transform;
            hitSpeed = GetSpeed();

            // The tag picks the handler: animals, fruit targets, then everything else.
            if (rayCastHit.collider.CompareTag("Animal"))
            {
                HitEnemy(rayCastHit, hitSpeed);
            }
            else if (rayCastHit.collider.CompareTag("FruitTarget"))
            {
                HitFruitTarget(rayCastHit, hitSpeed);
            }
            else
            {
                HitOther(rayCastHit, hitSpeed);
            }

            
        }
    }

    public float GetSpeed()
    {
        // Wind is not included. Horizontal (30,0,0) plus vertical (0,-40,0) gives 50.
        return (verticalVelocity + horizontalVelocity).magnitude;
    }

    public ArrowTarget GetTarget()
    {
        return arrowTarget;
    }

    /// <summary>
    /// The isHidden guard makes repeated calls cheap, and the null check covers calls before Init.
    /// </summary>
    void Hide()
    {
        if (!isHidden && renderComponents != null)
        {
            isHidden = true;
            foreach (Renderer r in renderComponents)
            {
                r.enabled = false;
            }
        }
    }

    /// <summary>
    /// Resolves the target from the hit part. With a target, its score is stored and the kill
    /// result picks the event. The arrow also subscribes to the target, so it is destroyed if the
    /// target is destroyed or escapes. Without a target, InjuredTarget is still raised. The wood
    /// sound plays in both cases.
    /// </summary>
    void HitEnemy(RaycastHit rayCastHit, float hitSpeed)
    {
        Transform hitPart = rayCastHit.collider.transform;
        arrowTarget = Animal.GetTargetFromPart(hitPart);

        if (null != arrowTarget)
        {
            int _score;
            bool killedTarget = arrowTarget.OnDirectArrowHit(rayCastHit, hitSpeed, arrowDirection, owner, out _score);
            score = _score;

            if (OnArrowEvent != null)
                OnArrowEvent(this, new ArrowEvent(killedTarget ? ArrowEvent.EType.KilledTarget : ArrowEvent.EType.InjuredTarget));
            // Removed again in OnDestroy.
            arrowTarget.OnTargetEvent += OnTargetEvent;
            PlayWoodEffect(rayCastHit.point, rayCastHit.normal);
        }
        else
        {
            if (OnArrowEvent != null)
                OnArrowEvent(this, new ArrowEvent(ArrowEvent.EType.InjuredTarget));
        }

        hitWoodSound.Play();
    }

    /// <summary>
    /// The collider tag chooses the sound. Leaves and water also hide the arrow. HitScenery is
    /// raised for every tag. arrowTarget is not set here, so LateUpdate's no-target branch governs
    /// the stuck arrow.
    /// </summary>
    void HitOther(RaycastHit rayCastHit, float hitSpeed)
    {
        if (rayCastHit.collider.CompareTag("Terrain"))
        {
            hitGrassSound.Play();
        }
        else if (rayCastHit.collider.CompareTag("Wood"))
        {
            PlayWoodEffect(rayCastHit.point, rayCastHit.normal);
            hitWoodSound.Play();
        }
        else if (rayCastHit.collider.CompareTag("Leaves"))
        {
            Hide();
            hitFoliageSound.Play();
        }
        else if (rayCastHit.collider.CompareTag("Rock"))
        {
            hitRockSound.Play();
        }
        else if (rayCastHit.collider.CompareTag("Water"))
        {
            Hide();
            PlayWaterEffect(rayCastHit.point, rayCastHit.normal);
            hitWaterSound.Play();
        }
        else
        {
            hitDefaultSound.Play();
        }
        if (OnArrowEvent != null)
            OnArrowEvent(this, new ArrowEvent(ArrowEvent.EType.HitScenery));
    }

    /// <summary>
    /// Gets the target from the collider, plays the effect for its material and takes its score.
    /// The arrow is hidden if the target says stuck arrows should not show, and it subscribes to
    /// target events as HitEnemy does.
    /// </summary>
    private void HitFruitTarget(RaycastHit rayCastHit, float hitSpeed)
    {
        arrowTarget = ArrowTarget.GetTargetOfCollider(rayCastHit.collider);
        PlayEffectForTarget(arrowTarget, rayCastHit.point, rayCastHit.normal);

        int _score;
        arrowTarget.OnDirectArrowHit(rayCastHit, (verticalVelocity + horizontalVelocity).magnitude, arrowDirection, owner, out _score);
        score = _score;
        if (!arrowTarget.ShouldShowStuck())
        {
            Hide();
        }
        arrowTarget.OnTargetEvent += OnTargetEvent;
        if (OnArrowEvent != null)
            OnArrowEvent(this, new ArrowEvent(ArrowEvent.EType.HitFruitTarget));
    }

    /// <summary>
    /// FlewTooFar is raised before Destroy. Unity destroys at the end of the frame, so OnDestroy
    /// then raises StopWatching as well.
    /// </summary>
    private void HitSky()
    {
        if (OnArrowEvent != null)
        {
            OnArrowEvent(this, new ArrowControls.ArrowEvent(ArrowControls.ArrowEvent.EType.FlewTooFar));
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// True only on the frame of the press: a left click in the editor, or any touch beginning on a
    /// device.
    /// </summary>
    bool IsCancelPressed()
    {
        if (Application.isEditor)
        {
            return Input.GetMouseButtonDown(0);
        }
        else
        {
            for (int i=0; i<Input.touchCount; ++i)
            {
                if (Input.GetTouch(i).phase == TouchPhase.Began)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Must run before Shoot, SetScale or any hit, because it caches the transform, the sound
    /// sources and the length. The pooled sound object is parented under the arrow, and each child
    /// is found by exact name. Per-shot flags are reset and the smoke trail is turned off.
    /// </summary>
    public void Init(Archer owner, Color color)
    {
        this.owner = owner;

        _transform = transform;

        GameObject soundObj = Singletons.arrowSoundsPool.Get();
        Transform t = soundObj.transform;
        t.position = _transform.position;
        t.rotation = _transform.rotation;
        t.parent = _transform;

        hitWoodSound = (t.Find("HitWoodSound")).GetComponent<SoundSource>();
        hitWaterSound = (t.Find("HitWaterSound")).GetComponent<SoundSource>();
        hitVibrateSound = (t.Find("HitVibrateSound")).GetComponent<SoundSource>();
        hitRockSound = (t.Find("HitRockSound")).GetComponent<SoundSource>();
        hitGrassSound = (t.Find("HitGrassSound")).GetComponent<SoundSource>();
        hitFoliageSound = (t.Find("HitFoliageSound")).GetComponent<SoundSource>();
        hitMetalSound = (t.Find("HitMetalSound")).GetComponent<SoundSource>();
        hitDefaultSound = (t.Find("HitDefaultSound")).GetComponent<SoundSource>();
        flySound = (t.Find("FlySound")).GetComponent<SoundSource>();

        renderComponents = GetComponentsInChildren<Renderer>();

        (_transform.Find("Smoke Trail")).gameObject.SetActive(false);
        useSmokeTrail = owner.useSmokeTrail;


        score = 0;
        isHidden = false;
        keepWatching = false;
        stateTime = 0;
        wasCancelPressed = false;
        sentStopWatching = false;
        isPaused = false;

        // Scale is reset to one before reading world-space bounds, so the measured length is the
        // unscaled value.
        transform.localScale = Vector3.one;

        length = 0;
        // Shaft and feathers are tinted; top and shaft lengths add up. For example, a top of 0.1
        // and a shaft of 0.7 give a length of 0.8.
        foreach (Renderer r in renderComponents)
        {
            Bounds b = r.bounds;
            bool top = r.gameObject.name.EndsWith("_Top");
            bool shaft = r.gameObject.name.EndsWith("_Shaft");
            bool feathers = r.gameObject.name.EndsWith("_Feathers");
			if (shaft||feathers)
			{
                r.material.color = color;
			}

            if (top || shaft)
              length += b.size.z;
        }
        unscaledLength = length;

        // Registered with the arrow manager here and deregistered in OnDestroy.
        ChangeToState(EState.Loaded);
        Singletons.arrowManager.RegisterArrow(this);

        // The arrow starts hidden until Show is called.
        Hide();
    }

    void LateUpdate()
    {
        // Pausing also stops stateTime, so the closed-form flight path freezes in place.
        if (isPaused) return;
        
        stateTime += Time.deltaTime;

        switch (state)
        {
			case EState.Stuck:
            
			    wasCancelPressed = IsCancelPressed();
                
			    // The tip is recomputed from the transform because a parented arrow can move with
			    // its target.
			    arrowTop = _transform.position + arrowDirection * length;
                
			    // Cancel only counts when the game manager allows leaving the watch camera.
			    bool cancel = Singletons.gameManager.CanCancelWatchCamera() && wasCancelPressed;

                if(!keepWatching)
				{
					if (null != arrowTarget)
					{
                        // StopWatching is sent at most once, when the target no longer wants
                        // watching at this stateTime or the player cancels. A targetless arrow
                        // instead destroys itself after 0.8 s or on cancel.
                        if(!sentStopWatching)
						{
                            if (!arrowTarget.KeepWatching(stateTime) || cancel)
                            {
                                SendStopWatching();
                            }
						}
					}
				    else if ( stateTime > kArrowTerrainStuckWatchTime || cancel )
				    {
						Destroy(this.gameObject);
				    }   
				}
			    break;
        
			case EState.Flying:
			    // Steering runs before Move, and Move before CheckForHit, so the linecast covers
			    // this frame's final segment.
			    if (Application.isEditor)
			    {
				    CheckEditorFlightControls();
			    }
			    Move(Time.deltaTime);
			    CheckForHit();
			    break;
		}
    }

    void Move(float deltaTime)
    {
        // handle wind
        float gravity = Singletons.levelsManager.Gravity();
        // Gravity is always integrated into verticalVelocity, even on the closed-form path, so
        // arrowDirection keeps following the curve.
        verticalVelocity += gravity * deltaTime * Vector3.down;

        oldArrowTop = arrowTop;

        if (isControllingArrowWithKeys)
        {
            // Euler step using the current velocity plus wind.
            arrowTop += (verticalVelocity + horizontalVelocity + Singletons.gameManager.GetWindVelocity()) * deltaTime;

        }
        else
        {
            // Closed form: start + v0 t - ½ g t² + wind t. With v0 (0,10,20), g 9.8 and t 1, the
            // tip is at start + (0,5.1,20) + wind.
            Vector3 falling = 0.5f * gravity * stateTime * stateTime * Vector3.down;

            Vector3 windingVelocity = Singletons.gameManager.GetWindVelocity() * stateTime;

            arrowTop = startingLocation + falling + startVelocity * stateTime + windingVelocity;
        }

        // Direction comes from velocity without wind, and the transform goes one length behind the
        // tip along it.
        arrowDirection = (verticalVelocity + horizontalVelocity).normalized;
        SetTransform(arrowTop - length * arrowDirection);
    }

    /// <summary>
    /// Deregisters the arrow, unsubscribes from everything, saves the camera pose and raises
    /// StopWatching. It does not check sentStopWatching, so listeners can receive StopWatching a
    /// second time.
    /// </summary>
    void OnDestroy()
    {
        if (Singletons.arrowManager != null)
            Singletons.arrowManager.DeregisterArrow(this);
        if (Singletons.gameManager != null)
        {
            Singletons.gameManager.OnPaused -= OnPaused;
            Singletons.gameManager.OnUnpaused -= OnUnpaused;
        }
        if (arrowTarget != null)
        {
            arrowTarget.OnTargetEvent -= OnTargetEvent;
        }

        if (arrowFollowCamera)
        {
            lastCameraPosition = arrowFollowCamera.transform.position;
            lastCameraRotation = arrowFollowCamera.transform.rotation;
        }

        if (OnArrowEvent != null)
            OnArrowEvent(this, new ArrowEvent(ArrowEvent.EType.StopWatching));
    }
    /// <summary>
    /// Pause subscriptions start here and are removed in OnDestroy.
    /// </summary>
    private void OnEnable()
    {
        Singletons.gameManager.OnPaused += OnPaused;
        Singletons.gameManager.OnUnpaused += OnUnpaused;
    }
    public void OnEquip()
    {
    }
    void OnPaused()
    {
        isPaused = true;
    }
    void OnUnpaused()
    {
        isPaused = false;
    }
    /// <summary>
    /// Only Destroyed and Escaped matter; the arrow goes away with its target.
    /// </summary>
    void OnTargetEvent(ArrowTarget _target, ArrowTarget.TargetEvent _event)
    {
        switch (_event.Type)
        {
            case ArrowTarget.TargetEvent.EType.Destroyed:
            case ArrowTarget.TargetEvent.EType.Escaped:
                {
                    Destroy(gameObject);
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Maps the target's material to a sound; Wood and Water also trigger the shared particle
    /// effects, and unlisted types stay silent.
    /// </summary>
    void PlayEffectForTarget(ArrowTarget arrowTarget, Vector3 hitPoint, Vector3 hitNormal)
    {
        switch (arrowTarget.GetMaterialType())
        {
            case ArrowTarget.HitSoundType.Wood:
                hitWoodSound.Play();
                PlayWoodEffect(hitPoint, hitNormal);
                break;
            case ArrowTarget.HitSoundType.Vibrate:
                hitVibrateSound.Play();
                break;
            case ArrowTarget.HitSoundType.Water:
                hitWaterSound.Play();
                PlayWaterEffect(hitPoint, hitNormal);
                break;
            case ArrowTarget.HitSoundType.Grass:
                hitGrassSound.Play();
                break;
            default:
                break;
        }
    }

	void PlayWaterEffect(Vector3 position, Vector3 hitNormal)
    {
        // kSplashDelta is negative, so the effect sits 0.02 behind the surface along the normal,
        // rotated so its up axis matches the normal.
        sWaterSplashPrefab.transform.position = position + hitNormal * kSplashDelta;
        sWaterSplashPrefab.transform.rotation = Quaternion.FromToRotation(Vector3.up, hitNormal);
        sWaterSplashPrefab.gameObject.SetActive(true);
        ParticleSystem[] systems = sWaterSplashPrefab.GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem ps in systems)
        {
            ParticleSystem.EmissionModule emitModule = ps.emission;
            emitModule.enabled = true;
            // Simulating zero seconds with restart set resets each system before Play, so a reused
            // splash starts fresh.
            ps.Simulate(0.0f, true, true);
            ps.Play();
        }
    }

    void PlayWoodEffect(Vector3 position, Vector3 hitNormal)
    {
        sWoodHitPrefab.transform.position = position + hitNormal * kSplashDelta;
        sWoodHitPrefab.transform.rotation = Quaternion.FromToRotation(Vector3.up, hitNormal);
        sWoodHitPrefab.gameObject.SetActive(true);
        ParticleEmitter[] emitters = sWoodHitPrefab.GetComponentsInChildren<ParticleEmitter>();
        foreach(ParticleEmitter pe in emitters)
        {
            // Clearing before Emit stops the previous hit's particles from lingering when the
            // shared object is moved.
            pe.ClearParticles();
            pe.Emit();
        }
    }

    void PlayMetalEffect(Vector3 position, Vector3 hitNormal)
    {
        // Same placement and burst as the wood effect, using the metal sparks object.
        sMetalHitPrefab.transform.position = position + hitNormal * kSplashDelta;
        sMetalHitPrefab.transform.rotation = Quaternion.FromToRotation(Vector3.up, hitNormal);
        sMetalHitPrefab.gameObject.SetActive(true);
        ParticleEmitter[] emitters = sMetalHitPrefab.GetComponentsInChildren<ParticleEmitter>();
        foreach (ParticleEmitter pe in emitters)
        {
            pe.ClearParticles();
            pe.Emit();
        }
    }

    public void SendStopWatching()
    {
        // Guarded so listeners get StopWatching from here only once per arrow; a repeat call logs
        // an error and returns.
        if (sentStopWatching)
        {
            Debug.LogError("SendStopWatching called twice");
            return;
        }

        // The camera pose is saved before the event so listeners can read lastCameraPosition and
        // lastCameraRotation.
        if (arrowFollowCamera)
        {
            lastCameraPosition = arrowFollowCamera.transform.position;
            lastCameraRotation = arrowFollowCamera.transform.rotation;
        }

        if (OnArrowEvent != null)
            OnArrowEvent(this, new ArrowEvent(ArrowEvent.EType.StopWatching));

        sentStopWatching = true;
    }

    /// <summary>
    /// Transform scale and tip offset change together. For example, an unscaled length of 0.8 at
    /// scale 1.5 gives 1.2. It needs Init to have cached _transform.
    /// </summary>
    public void SetScale(float scale)
    {
        _transform.localScale = scale * Vector3.one;

        length = unscaledLength * scale;
    }

    /// <summary>
    /// Negative, so effects sit slightly behind the hit surface.
    /// </summary>
    const float kSplashDelta = -0.02f;

    /// <summary>
    /// Places the tail at arrowEnd, faces along arrowDirection, then rolls by bowAngle around
    /// forward.
    /// </summary>
    void SetTransform(Vector3 arrowEnd)
    {
        _transform.position = arrowEnd;
        _transform.LookAt(arrowEnd + arrowDirection);
        _transform.RotateAround(_transform.position, _transform.forward, bowAngle);
    }

    /// <summary>
    /// Launch direction is the current forward. For example, a force of 50 along (0,0.6,0.8) gives
    /// horizontal (0,0,40) and vertical (0,30,0). The tip uses the length from Init. cameraQ must
    /// be given whenever cameraPos is.
    /// </summary>
    public void Shoot(float force, Vector3? cameraPos = null, Quaternion? cameraQ = null, float fov = 60, float bowAngle = 0)
    {
        this.bowAngle = bowAngle;
        arrowDirection = _transform.forward;
        startVelocity = force * arrowDirection;
        horizontalVelocity = new Vector3(startVelocity.x, 0, startVelocity.z);
        verticalVelocity = new Vector3(0, startVelocity.y, 0);
        ChangeToState(EState.Flying);
        arrowTop = _transform.position + arrowDirection * length;
        startingLocation = arrowTop;

        if (useSmokeTrail)
        {
            (_transform.Find("Smoke Trail")).gameObject.SetActive(true);
        }

        if (cameraPos != null)
        {
            _camera = Singletons.arrowFollowCameraPool.Get();
            _camera.transform.position = cameraPos.Value;
            _camera.transform.rotation = cameraQ.Value;
            arrowFollowCamera = _camera.GetComponent<ArrowFollowCamera>();
            // The player's camera becomes the main camera with instant, stiffer follow; other
            // archers' cameras are untagged and smoothed more.
            if (owner.isPlayer)
            {
                CameraManager.Instance.MainCamera = arrowFollowCamera._camera;
                arrowFollowCamera.tag = "MainCamera";
                arrowFollowCamera.positionSaturationDuration = 0;
                arrowFollowCamera.positionSmooth = 150;
            }
            else
            {
                arrowFollowCamera.tag = "Untagged";
                arrowFollowCamera.positionSaturationDuration = 0.1f;
                arrowFollowCamera.positionSmooth = 275;
            }
            arrowFollowCamera.Follow(this, fov, owner.isPlayer);
        }
        else
        {
            _camera = null;
        }

        flySound.Play();
    }

    /// <summary>
    /// Reverses Hide, re-enabling the renderers cached in Init.
    /// </summary>
    public void Show()
    {
        if(isHidden && renderComponents != null)
        {
            isHidden = false;
            foreach (Renderer r in renderComponents)
            {
                r.enabled = true;
            }
        }
    }
    /// <summary>
    /// Also called by name through Invoke, so renaming it would silently break the delayed shutoff.
    /// </summary>
    void TurnOffSmokeTrail()
    {
        (_transform.Find("Smoke Trail")).gameObject.SetActive(false);
    }
}
