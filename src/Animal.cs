/*
 * Acts as an arrow target whose health, score multiplier and view distance are chosen in Awake
 * from its name prefix. Animated animals start hidden in None and become Alive, visible and
 * hittable once they start moving. Only Alive animals take damage. OnDirectArrowHit passes the
 * arrow speed to TakeDamage, which scores the lost health plus a kill bonus, applies the
 * multiplier, spawns score texts and credits the archer. At zero health StartDying runs, and the
 * overriding subclass later calls Die to reach Dead and deregister. Pause events freeze the
 * animation clips and skip both update methods.
 */
using UnityEngine;

public class Animal : ArrowTarget
{
    #region Parameters
    public float startViewDistance = 5;
    private float endViewDistance = 10;
    public AudioClip appearanceSound;
    public AudioClip killSound;
    /// <summary>
    /// Applied after the kill bonus and before the distance and speed bonuses; the product is
    /// truncated to an int.
    /// </summary>
    private float scoreMultiplier = 1; // There could be harder animals to kill, which should thereby grant a bonus
    /// <summary>
    /// Serves both as the delay in seconds before Vibrate is invoked on a hit and as the distance
    /// in LateUpdate below which a dead, looping animal is switched to play once.
    /// </summary>
    private const float vibrateDelay = 0.1f;
    #endregion

    #region Private Fields
    /// <summary>
    /// Full health from the name prefix or SetHitPoints; Reset restores currentHitPoints to it, and
    /// 20% of it, rounded up, is the kill bonus.
    /// </summary>
    private int hitPoints;
    public int currentHitPoints { get; private set; }
    private bool hasPlayedAppearanceSound;
    /// <summary>
    /// Reset to 0 on every state change and advanced in Update only while unpaused.
    /// </summary>
    protected float stateTime;
    public bool IsSpecialAnimal { get; private set; }
    private float currentSpeed;
    /// <summary>
    /// Never assigned in this class; AnimalFlipBoardTarget sets it to the parent in Awake. Start,
    /// Escape, MakeVisible and MakeInvisible dereference it.
    /// </summary>
    protected Transform systemRoot;
    protected bool isPaused;
    private Vector3 hitLocation;
    /// <summary>
    /// Local-space point computed in Start; GetMiddlePoint turns it back into world space on each
    /// call, so it follows the moving animal.
    /// </summary>
    private Vector3 middlePoint;
    private Vector3 startPosition;
    private Animation _animation;
    private Transform targetPointXform;
    #endregion

    #region State
    /// <summary>
    /// None is hidden and waiting for movement, Alive accepts hits, Dying covers the death
    /// animation, and Dead follows Die.
    /// </summary>
    protected enum State
    {
        None,
        Alive,
        Dying,
        Dead
    }

    protected State state;
    #endregion

    #region Main
    /// <summary>
    /// Awake stops the animation, so an animated animal stays still until this is called.
    /// </summary>
    public override void Activate()
    {
        if (_animation != null)
            _animation.Play();
    }

    protected override void Awake()
    {
        base.Awake();

        _animation = GetComponentInParent<Animation>();

        if (_animation != null)
            _animation.Stop();

        // Prefixes are tested in this order. A name matching none of them logs an error and keeps
        // hitPoints at 0 and the multiplier at 1.
        if (name.StartsWith("Target_Boar"))
        {
            hitPoints = 40;
        }
        else if (name.StartsWith("Target_Mse"))
        {
            hitPoints = 120;
        }
        else if (name.StartsWith("Target_Deer_A"))
        {
            hitPoints = 90;
        }
        else if (name.StartsWith("Target_Deer_B"))
        {
            hitPoints = 40;
            scoreMultiplier = 1.2f;
            _animation.wrapMode = WrapMode.Loop;
        }
        else if (name.StartsWith("Target_FltDuck"))
        {
            hitPoints = 30;
        }
        else if (name.StartsWith("Target_Duck"))
        {
            hitPoints = 38;
            scoreMultiplier = 1.4f;
        }
        else if (name.StartsWith("Target_Goat"))
        {
            hitPoints = 40;
            scoreMultiplier = 1.5f;
        }
        else if (name.StartsWith("Target_Bigbear"))
        {
            hitPoints = 1000;
            scoreMultiplier = 0.85f;
            endViewDistance = 16;
            _animation.wrapMode = WrapMode.Loop;
        }
        else if (name.StartsWith("Target_Hase"))
        {
            hitPoints = 20;
            scoreMultiplier = 1.5f;
        }
        else if (name.StartsWith("Target_FltSwan"))
        {
            hitPoints = 80;
            _animation.wrapMode = WrapMode.Loop;
        }
        else if (name.StartsWith("Target_Fox"))
        {
            hitPoints = 30;
            IsSpecialAnimal = true;

            // The Fox multiplier depends on the current level; a level not listed keeps the
            // default of 1.
            switch (Singletons.levelsManager.level)
            {
                case LevelsManager.Level.Wilbur:
                case LevelsManager.Level.Bjorn:
                case LevelsManager.Level.Fitzroy:
                    {
                        scoreMultiplier = 4;
                        break;
                    }
                case LevelsManager.Level.Albert:
                    {
                        scoreMultiplier = 4.5f;
                        break;
                    }
                case LevelsManager.Level.Leonard:
                    {
                        scoreMultiplier = 6.5f;
                        break;
                    }
            }
        }
        else
        {
            Debug.LogError("Unknown animal: " + name);
        }

        currentHitPoints = hitPoints;

        // The TargetPoint child is optional; without it GetTargetPoint falls back to the middle
        // point.
        GameObject target = MiscUtilities.FindInChildren(gameObject, "TargetPoint");

        if (target != null)
            targetPointXform = target.transform;

        startPosition = transform.position;
    }

    private void ChangeToState(State _state)
    {
        state = _state;
        stateTime = 0;
    }

    /// <summary>
    /// Marks the animal Dead, plays the kill sound, fires the destroyed event and deregisters it
    /// from the game manager, in that order.
    /// </summary>
    protected void Die()
    {
        ChangeToState(State.Dead);

        if(killSound != null)
            Singletons.gameManager.Play2DAudio(killSound);

        FireDestroyedEvent();

        Singletons.gameManager.DeregisterTarget(this);
    }

    /// <summary>
    /// Destroys the whole systemRoot hierarchy, not just this object.
    /// </summary>
    public override void Escape()
    {
        base.Escape();
        Destroy(systemRoot.gameObject);
    }

    public override float GetEndViewDistance()
    {
        return endViewDistance;
    }

    public override HitSoundType GetMaterialType()
    {
        return HitSoundType.Wood;
    }

    public Vector3 GetMiddlePoint()
    {
        return transform.TransformPoint(middlePoint);
    }

    public string GetMobName()
    {
        return name;
    }

    public override float GetStartViewDistance()
    {
        return startViewDistance;
    }

    /// <summary>
    /// Maps a collider hit on any child part back to the Animal above it.
    /// </summary>
    public static Animal GetTargetFromPart(Transform t)
    {
        return t.GetComponentInParent<Animal>();
    }

    public override Vector3 GetTargetPoint()
    {
        if (targetPointXform != null)
            return targetPointXform.position;

        return GetMiddlePoint();
    }

    public override Vector3 GetViewTargetPoint(Vector3 arrowTop)
    {
        return GetMiddlePoint();
    }

    public override float GetZoomOutSpeed()
    {
        return 0.4f;
    }

    /// <summary>
    /// True in every state but None, including after death.
    /// </summary>
    public override bool IsMoving()
    {
        return state == State.Alive || state == State.Dying || state == State.Dead;
    }

    protected bool IsOperational()
    {
        return state == State.Alive;
    }

    /// <summary>
    /// While Dying this keeps returning true however long ago the hit was; in other states it is
    /// true only for the first 0.5 s.
    /// </summary>
    public override bool KeepWatching(float timeSinceHit)
    {
        switch (state)
        {
            case State.Dying:
                return true;
            case State.Alive:
                return (timeSinceHit < 0.5f);
            default:
                return (timeSinceHit < 0.5f);
        }
    }

    public override void LateUpdate()
    {
        if (isPaused)
            return;

        base.LateUpdate();

        // A hidden animal appears once its squared smoothed velocity exceeds 0.01; MakeVisible
        // then moves it to Alive.
        if (state == State.None)
        {
            if (GetSmoothedVelocity().sqrMagnitude > 0.01f)
            {
                MakeVisible();
            }
        }

        // Only dead animals with a looping clip are checked; once within vibrateDelay (0.1) world
        // units of the position recorded in Awake, the clip is switched to play once.
        if (state == State.Dead && _animation != null && _animation.wrapMode == WrapMode.Loop)
        {
            if (Vector3.Distance(transform.position, startPosition) < vibrateDelay)
            {
                _animation.wrapMode = WrapMode.Once;
            }
        }
    }

    /// <summary>
    /// Disables every renderer and collider under systemRoot, so the hidden animal cannot be seen
    /// or hit.
    /// </summary>
    private void MakeInvisible()
    {
        Renderer[] renderers = systemRoot.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in renderers)
        {
            r.enabled = false;
        }

        Collider[] colliders = systemRoot.GetComponentsInChildren<Collider>();

        foreach (Collider c in colliders)
        {
            c.enabled = false;
        }

        ChangeToState(State.None);
    }

    private void MakeVisible()
    {
        Renderer[] renderers = systemRoot.GetComponentsInChildren<Renderer>();

        foreach (Renderer r in renderers)
        {
            r.enabled = true;
        }

        Collider[] colliders = systemRoot.GetComponentsInChildren<Collider>();

        foreach (Collider c in colliders)
        {
            c.enabled = true;
        }

        // The appearance sound plays at most once per Reset, and only if the animal is moving at
        // that moment.
        if (!hasPlayedAppearanceSound && appearanceSound != null)
        {
            if (GetSmoothedVelocity().sqrMagnitude > 0.01f)
            {
                Singletons.gameManager.Play2DAudio(appearanceSound);
                hasPlayedAppearanceSound = true;
            }
        }

        ChangeToState(State.Alive);
    }

    /// <summary>
    /// Vibration is scheduled before the state check, so it fires even for hits on animals that are
    /// not Alive. The method returns true only on a kill; a hit that does not kill fires the
    /// injured event, and a rejected hit reports a score of 0.
    /// </summary>
    public override bool OnDirectArrowHit(RaycastHit raycastHit, float arrowSpeed, Vector3 arrowDirection, Archer archer, out int score)
    {
        if (ConfigurationManager.Instance.vibrate && archer.isPlayer)
        {
            Invoke("Vibrate", vibrateDelay);
        }

        if (state != State.Alive || !IsReady())
        {
            score = 0;
            return false;
        }

        bool hasDied = TakeDamage(raycastHit.point, arrowSpeed, arrowDirection, archer, out score);

        if (!hasDied) FireInjuredEvent();

        return hasDied;
    }

    private void OnDisable()
    {
        if (Singletons.gameManager != null)
        {
            Singletons.gameManager.OnPaused -= OnPaused;
            Singletons.gameManager.OnUnpaused -= OnUnpaused;
        }
    }

    /// <summary>
    /// Paired with OnDisable, which removes the same handlers when the game manager still exists.
    /// </summary>
    private void OnEnable()
    {
        Singletons.gameManager.OnPaused += OnPaused;
        Singletons.gameManager.OnUnpaused += OnUnpaused;
    }

    /// <summary>
    /// Sets every clip's speed to 0; Update and LateUpdate return early while isPaused is set.
    /// </summary>
    protected virtual void OnPaused()
    {
        if (_animation != null)
        {
            foreach (AnimationState state in _animation)
            {
                state.speed = 0;
            }
        }

        isPaused = true;
    }

    /// <summary>
    /// Always restores speed 1, not the speed the clips had before the pause.
    /// </summary>
    protected virtual void OnUnpaused()
    {
        if (_animation != null)
        {
            foreach (AnimationState state in _animation)
            {
                state.speed = 1;
            }
        }

        isPaused = false;
    }

    /// <summary>
    /// Animated animals go back to None, hidden, with every clip rewound to time 0; animals without
    /// an Animation go straight to Alive.
    /// </summary>
    public override void Reset()
    {
        base.Reset();

        ChangeToState(_animation != null ? State.None : State.Alive);

        currentHitPoints = hitPoints;

        hasPlayedAppearanceSound = false;

        if (_animation != null)
            MakeInvisible();

        if (_animation != null)
            foreach (AnimationState state in _animation)
                state.time = 0;
    }

    /// <summary>
    /// Changes both full and current health, which also changes the kill bonus base.
    /// </summary>
    public void SetHitPoints(int hitPoints)
    {
        this.hitPoints = this.currentHitPoints = hitPoints;
    }

    /// <summary>
    /// middlePoint lies half the renderer's world height along systemRoot.forward from the pivot. A
    /// renderer 2 units tall gives a point 1 unit out, stored in local space.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        isInitialized = true;

        middlePoint = transform.InverseTransformPoint(transform.position
            + 0.5f * GetComponent<Renderer>().bounds.size.y * systemRoot.forward);
    }

    /// <summary>
    /// Here this only changes the state; AnimalFlipBoardTarget overrides it and calls Die when its
    /// flip tween completes.
    /// </summary>
    protected virtual void StartDying(Vector3 hitLocation, Vector3 hitDirection)
    {
        ChangeToState(State.Dying);
    }

    /// <summary>
    /// Restores clip speed through OnUnpaused and forces Alive from any state.
    /// </summary>
    public override void StartStage()
    {
        base.StartStage();
        OnUnpaused();
        ChangeToState(State.Alive);
    }

    // Returns whether the prey died
    private bool TakeDamage(Vector3 hitLocation, float damage, Vector3 hitDirection, Archer archer, out int score)
    {
        bool hasDied = false;

        int startHitPoints = currentHitPoints;

        currentHitPoints -= (int)damage;

        if (currentHitPoints < 0)
        {
            currentHitPoints = 0;
        }

        if (currentHitPoints <= 0)
        {
            hasDied = true;
        }

        score = startHitPoints - currentHitPoints;

        if (hasDied)
        {
            StartDying(hitLocation, hitDirection);
            // The kill bonus is added only on the killing hit.
            score += Mathf.CeilToInt(0.2f * hitPoints);
        }

        // Apply the score bonus/penalty for this particular animal
        score = (int)(scoreMultiplier * score);

        // Score points
        if (archer && score > 0)
        {
            // Both bonuses are derived from the score after the multiplier. The score texts
            // receive the factors, and the archer is credited with the base score plus both bonus
            // scores.
            int distanceBonusFactor = ComputeDistanceBonusFactor(archer);
            int speedBonusFactor = ComputeSpeedBonusFactor();

            StartCoroutine(CreateScoreTexts(archer.isPlayer, hitLocation, score, distanceBonusFactor,
                speedBonusFactor, 0.01f, 0.2f, 1, 5, 3, 0.8f, 0f, 0.4f, 2.0f, "KO! {0}", hasDied));

            int distanceBonusScore = ComputeDistanceBonusScore(distanceBonusFactor, score);
            int speedBonusScore = ComputeSpeedBonusScore(speedBonusFactor, score);

            archer.ScoreHit(score + distanceBonusScore + speedBonusScore);
        }

        return hasDied;
    }

    /// <summary>
    /// An Alive animal whose animation has stopped playing, for example at the end of a non-looping
    /// clip, is deactivated.
    /// </summary>
    public virtual void Update()
    {
        if (isPaused)
            return;

        stateTime += Time.deltaTime;

        if (state == State.Alive && _animation != null && !_animation.isPlaying)
        {
            Deactivate();
        }
    }
    #endregion
}
