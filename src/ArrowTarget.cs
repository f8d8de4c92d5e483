/*
 * Base class for anything an arrow can hit. LateUpdate samples a per-frame velocity, and the
 * smoothed value is used to lead shots and to grade speed bonuses. Distance bonuses are graded
 * from the archer's rings. Subclasses supply view distances, hit material and the hit response
 * through abstract members. Start registers the target with the game manager, and Deactivate
 * deregisters it and then escapes. CreateScoreTexts either shows pooled floating texts for the
 * base score and each bonus one after another, or adds the totals straight to the in-game score
 * when texts cannot be shown.
 */
using UnityEngine;
using System;
using System.Collections;

public abstract class ArrowTarget : MonoBehaviour {

    public delegate void TargetEventHandler(ArrowTarget sender, TargetEvent _event);
    /// <summary>
    /// Null while nobody has subscribed, so every Fire method checks it before invoking.
    /// </summary>
    public event TargetEventHandler OnTargetEvent;

    public struct TargetEvent {
        public enum EType {
            Injured,
            Destroyed,
            Escaped,
        }

        EType type;

        public TargetEvent(EType _type) {
            type = _type;
        }

        public EType Type {
            get {
                return type;
            }
            set {
                type = value;
            }
        }
    }

    public enum HitSoundType {
        Wood,
        Vibrate,
        Metal,
        Water,
        Grass,
        Fruit,
    }

    /// <summary>
    /// Holds the velocity samples added by UpdateVelocity; Reset clears them.
    /// </summary>
    private VectorAverager smoothedVelocities = new VectorAverager(2);
    /// <summary>
    /// A y of -10000 means "no previous position": UpdateVelocity tests y &lt; -1000 and seeds it
    /// with the current position, so the first sample is zero rather than a huge jump. Reset
    /// restores this value.
    /// </summary>
    protected Vector3 oldLocation = new Vector3(0f, -10000f, 0f) ;
    protected Vector3 deltaVector;
	public float distance{ get; set; }
    /// <summary>
    /// -1 means no sample yet. Comparing against Time.frameCount lets each frame add at most one
    /// sample.
    /// </summary>
    private int frameCountOfLastVelocity = -1;
    protected Transform movableTransform;	// needed because accessing the transform is surprisingly expensive
	protected bool isInitialized;

    public virtual void Activate() {
	}

    protected virtual void Awake() {
        movableTransform = transform;
    }

    /// <summary>
    /// Checks the outermost ring first, so it assumes farRadius &gt;= midRadius &gt;= nearRadius.
    /// For example, a distance between midRadius and farRadius returns 3, and anything inside
    /// nearRadius returns 1.
    /// </summary>
    protected int ComputeDistanceBonusFactor(Archer archer)
    {
        float distance = Vector3.Distance(movableTransform.position, archer.transform.position);
		if (distance >= archer.archerPosition.farRadius)
		{
			return 4;
		}
		if (distance >= archer.archerPosition.midRadius)
		{
			return 3;
		}
		if (distance >= archer.archerPosition.nearRadius)
		{
			return 2;
		}
		return 1;
    }

    /// <summary>
    /// Bonus is 4*(factor-1)*base/3, truncated. For example, factor 3 and base 10 give 80/3 =
    /// 26.67, so 26. Factor 1 gives 0, and factor 0 is caught first so it cannot go negative.
    /// </summary>
    public int ComputeDistanceBonusScore(int distanceBonusFactor, int baseScore)
    {
        if (distanceBonusFactor == 0)
        {
            return 0;
        }
        return (int)(4 * ((distanceBonusFactor - 1) * baseScore) / 3f);
    }

    /// <summary>
    /// Two-pass lead. It aims at the current point, estimates the flight time of that shot, then
    /// re-aims at the point the smoothed velocity predicts after that time. Only one refinement is
    /// done.
    /// </summary>
    public Vector3 ComputeShootDirection(Vector3 shootingPos, float shootingSpeed) {
        Vector3 shootDir = Ballistics.ComputeDirectionForStaticTarget(shootingPos, GetTargetPoint(), shootingSpeed);
        float estimatedDuration = Ballistics.ComputeDuration(shootingPos, GetTargetPoint(), shootDir, shootingSpeed);
        shootDir = Ballistics.ComputeDirectionForStaticTarget(shootingPos, GetTargetPoint(estimatedDuration), shootingSpeed);
        return shootDir;
    }

    /// <summary>
    /// Bonus is (factor-1)*base/3, truncated. For example, factor 4 and base 10 give 10, and factor
    /// 2 and base 10 give 3.33, so 3.
    /// </summary>
    public int ComputeSpeedBonusScore(int speedBonusFactor, int baseScore) {
        if (speedBonusFactor == 0) {
            return 0;
        }
        return (int)((speedBonusFactor - 1) * baseScore / 3f);
    }

    /// <summary>
    /// Uses strict &gt; and checks the fastest band first, so a speed exactly on a threshold falls
    /// into the lower factor. Ground targets report zero velocity.
    /// </summary>
    protected int ComputeSpeedBonusFactor()
    {
        float speed = GetSmoothedVelocity().magnitude;
        if (speed > Singletons.gameManager.kSpeedForBonusVeryFast)
        {
            return 4;
        }
        if (speed > Singletons.gameManager.kSpeedForBonusFast)
        {
            return 3;
        }
        if (speed > Singletons.gameManager.kSpeedForBonusMoving)
        {
            return 2;
        }
        return 1;
    }

    /// <summary>
    /// Picks the player or opponent pool by owner and sets every field before StartRising, so the
    /// text starts with its final settings.
    /// </summary>
    void CreateScoreText(bool archerIsPlayer, Vector3 screenPoint, int score, string text, float scale, float risingSpeed, float growDuration, float fadeOutTime, float largeScale, float smallScale, float fadeOutEndValue, float riseDistance, float riseDuration, float returnDelay)
    {
        ObjectPool pool = archerIsPlayer ? Singletons.playerScoreTextPool : Singletons.opponentScoreTextPool;
        ScoreText scoreText = pool.Get().GetComponent<ScoreText>();
        scoreText.SetScreenPoint(screenPoint);
        scoreText.transform.localScale = scale * Vector3.one;
        scoreText.risingSpeed = risingSpeed;
        scoreText.growDuration = growDuration;
        scoreText.fadeOutTime = fadeOutTime;
        scoreText.largeScale = largeScale;
        scoreText.smallScale = smallScale;
        scoreText.fadeOutEndValue = fadeOutEndValue;
        scoreText.text = text;
        scoreText.score = score;
        scoreText.riseDuration = riseDuration;
        scoreText.riseDistance = riseDistance;
        scoreText.isOwnerPlayer = archerIsPlayer;
        scoreText.returnDelay = returnDelay;
        scoreText.arrowTarget = this;
        scoreText.StartRising();
    }

    /// <summary>
    /// A coroutine: the bonus texts are spaced out with WaitForSeconds, so it must be run with
    /// StartCoroutine.
    /// </summary>
    protected IEnumerator CreateScoreTexts(bool archerIsPlayer, Vector3 hitLocation, int baseScore, int distanceBonusFactor = 1, int speedBonusFactor = 1, float scale = 0.01f, float risingSpeed = 0.2f, float growDuration = 1f, float fadeOutTime = 5f, float largeScale = 3f, float smallScale = 0.8f, float fadeOutEndValue = 0f, float riseDistance = 0.4f, float riseDuration = 2f, string specialText = null, bool isSpecial = false)
    {
        int distanceBonusScore = ComputeDistanceBonusScore(distanceBonusFactor, baseScore);
        int speedBonusScore = ComputeSpeedBonusScore(speedBonusFactor, baseScore);
        if (!archerIsPlayer)
        {
            // Opponent texts finish rising in 75% of the time.
            riseDuration *= 0.75f;
        }
		Vector3 screenPoint = CameraManager.Instance.MainCamera.WorldToScreenPoint(hitLocation);
        // Keeps the text on screen by clamping x to 15–85% of the width and y to 10–60% of the
        // height. For example, a hit at x = -50 on a 1000-pixel-wide screen is drawn at x = 150.
        screenPoint = new Vector3(Mathf.Clamp(screenPoint.x, 0.15f * Screen.width, 0.85f * Screen.width), Mathf.Clamp(screenPoint.y, 0.1f * Screen.height, 0.6f * Screen.height), screenPoint.z);
        // If texts can't be shown, the full total of base plus both bonuses is added at once and
        // the coroutine stops. Otherwise the base value goes to a text and the bonuses follow.
        if (Singletons.gameManager.CanShowScoreTexts())
        {
            // specialText is a format string whose {0} is the base score; special texts are drawn
            // at 90% scale.
            CreateScoreText(archerIsPlayer, screenPoint, baseScore, isSpecial ? string.Format(specialText, baseScore) : baseScore.ToString(), isSpecial ? (scale * 0.9f) : scale, risingSpeed, growDuration, fadeOutTime, largeScale, smallScale, fadeOutEndValue, riseDistance, riseDuration, 0f);
        }
        else
        {
            if (archerIsPlayer)
            {
                IngameMenu.instance.AddToAllyScore(baseScore + distanceBonusScore + speedBonusScore);
            }
            else
            {
                IngameMenu.instance.AddToOpponentScore(baseScore + distanceBonusScore + speedBonusScore);
            }
            yield break;
        }
        if (distanceBonusScore > 0)
        {
            // Staggers the bonus after the base text. CanShowScoreTexts is checked again after the
            // wait, and the fallback then adds only this bonus, because the base score went to a
            // text earlier.
            yield return new WaitForSeconds(archerIsPlayer ? 0.15f : 0.1f);
            if (Singletons.gameManager.CanShowScoreTexts())
            {
                string scoreText = string.Format(TranslationManager.Instance.GetText("DistanceBonus"), distanceBonusScore);
                // Drawn at half size with half the rise distance, so it ends below the base text.
                CreateScoreText(archerIsPlayer, screenPoint, distanceBonusScore, scoreText, 0.5f * scale, risingSpeed, growDuration, fadeOutTime, largeScale, smallScale, fadeOutEndValue, riseDistance * 0.5f, riseDuration, 0.15f);
            }
            else if (archerIsPlayer)
            {
                IngameMenu.instance.AddToAllyScore(distanceBonusScore);
            }
            else
            {
                IngameMenu.instance.AddToOpponentScore(distanceBonusScore);
            }
        }
        if (speedBonusScore > 0)
        {
            yield return new WaitForSeconds(archerIsPlayer ? 0.15f : 0.1f);
            if (Singletons.gameManager.CanShowScoreTexts())
            {
                string scoreText = string.Format(TranslationManager.Instance.GetText("SpeedBonus"), speedBonusScore);
                // Rises only 20% of the distance, so it stacks below the distance bonus.
                CreateScoreText(archerIsPlayer, screenPoint, speedBonusScore, scoreText, 0.5f * scale, risingSpeed, growDuration, fadeOutTime, largeScale, smallScale, fadeOutEndValue, riseDistance * 0.2f, riseDuration, 0.3f);
            }
            else if (archerIsPlayer)
            {
                IngameMenu.instance.AddToAllyScore(speedBonusScore);
            }
            else
            {
                IngameMenu.instance.AddToOpponentScore(speedBonusScore);
            }
        }
    }

    /// <summary>
    /// Deregisters first, then calls the overridable Escape, which raises the Escaped event.
    /// </summary>
    public virtual void Deactivate() {
		Singletons.gameManager.DeregisterTarget(this);
		Escape();
	}

    public virtual void Escape() {
        FireEscapeEvent();
    }

    protected void FireDestroyedEvent() {
        if (OnTargetEvent != null) {
            OnTargetEvent(this, new TargetEvent(TargetEvent.EType.Destroyed));
        }
    }

    protected void FireEscapeEvent() {
        if (OnTargetEvent != null) {
            OnTargetEvent(this, new TargetEvent(TargetEvent.EType.Escaped));
        }
    }

    protected void FireInjuredEvent() {
        if (OnTargetEvent != null) {
            OnTargetEvent(this, new TargetEvent(TargetEvent.EType.Injured));
        }
    }

    public abstract float GetEndViewDistance();

    /// <summary>
    /// Ground targets always return zero, so shot leading and the speed bonus treat them as static.
    /// </summary>
    public Vector3 GetSmoothedVelocity() {
        if (IsGround())
        {
            return Vector3.zero;
        }
        return smoothedVelocities.GetAverage();
    }

    public abstract HitSoundType GetMaterialType();

    /// <summary>
    /// Searches the collider's object and its parents, so a hit on a child collider finds the
    /// owning target. Returns null if there is none.
    /// </summary>
    public static ArrowTarget GetTargetOfCollider(Collider _collider) {
        return _collider.gameObject.GetComponentInParent<ArrowTarget>();
    }

    public virtual Vector3 GetTargetPoint()
    {
        return movableTransform.position;
    }

    /// <summary>
    /// Linear extrapolation. For example, a velocity of (2,0,0) and a time of 0.5 predict a point 1
    /// unit ahead along x.
    /// </summary>
    public virtual Vector3 GetTargetPoint(float time)
    {
        return GetTargetPoint() + time * GetSmoothedVelocity();
    }

    public abstract float GetStartViewDistance();
    public abstract Vector3 GetViewTargetPoint(Vector3 arrowTop);
    public abstract float GetZoomOutSpeed();

    public virtual float GetVisibility()
    {
        return 1f;
    }

    public virtual bool IsGround()
    {
        return false;
    }

    public virtual bool IsMoving() {
        return true;
    }

    /// <summary>
    /// False until a subclass sets isInitialized.
    /// </summary>
    public virtual bool IsReady() {
        return isInitialized;
    }

	public virtual bool IsTargetForScoring()
	{
		return true;
	}

    /// <summary>
    /// Runs in LateUpdate so the sample sees the position after this frame's movement.
    /// </summary>
    public virtual void LateUpdate() {
        UpdateVelocity(Time.deltaTime);
    }

    public abstract bool KeepWatching(float timeSinceHit);

    public abstract bool OnDirectArrowHit(RaycastHit raycastHit, float arrowSpeed, Vector3 arrowDirection, Archer archer, out int score);

    /// <summary>
    /// Drops the velocity history and the previous position, so a target that is moved or reused
    /// does not produce a jump sample.
    /// </summary>
    public virtual void Reset() {
        frameCountOfLastVelocity = -1;
        oldLocation.y = -10000f;
        smoothedVelocities.Clear();
    }

    public virtual bool ShouldShakeCamera() {
        return false;
    }

    public virtual bool ShouldShowStuck() {
        return true;
    }

    protected virtual void Start() {
		Singletons.gameManager.RegisterTarget(this);
	}

    public virtual void StartStage() {
        enabled = true;
    }

    void UpdateVelocity(float deltaTime) {
        // Skips paused frames, where deltaTime is zero and the division below is impossible, and
        // any second call within one frame.
        if (deltaTime <= 0f || Time.frameCount == frameCountOfLastVelocity) {
            return;
        }

        // Ground targets never add samples.
        if (IsGround())
        {
            return;
        }

        if (oldLocation.y < -1000f) {
            oldLocation = movableTransform.position;
        }

        deltaVector = movableTransform.position - oldLocation;
        oldLocation = movableTransform.position;
        // Velocity is displacement over elapsed time. For example, moving 0.1 units in 0.02 s
        // gives 5 units per second.
        Vector3 velocity = deltaVector / deltaTime;
        smoothedVelocities.AddVector(velocity);
        frameCountOfLastVelocity = Time.frameCount;
    }

    protected void Vibrate() {
        Handheld.Vibrate();
    }
}
