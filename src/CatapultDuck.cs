/*
 * A flying target launched from a docked pose. Release gives it a horizontal velocity and a
 * vertical speed. Update then moves it by hand under light gravity while gliding, and under heavy
 * gravity once StartDying switches it to corkscrewing. A HitGroundDetector child reports water and
 * terrain contact: while gliding, contact ends the flight with Escape; while corkscrewing, with
 * Die then Escape. Water also plays a shared splash. The duck counts as ready only while gliding
 * after release, and the camera keeps watching only during the corkscrew.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class CatapultDuck : Animal, IFlyingTarget
{

    private enum CatapultDuckState
    {
        Docked,
        Gliding,
        Corkscrewing
    }

    public float kReleaseSpeed = 10f;
    public float kGlidingGravity = 0.6f;
    public float kCorkscrewGravity = 10f;

    /// <summary>
    /// One splash object shared by all ducks. It is created from resources on the first Awake and
    /// kept inactive, and Splash moves and replays this same object.
    /// </summary>
    private static GameObject sWaterSplashPrefab;

    private CatapultDuckState catapultDuckState = CatapultDuckState.Docked;

    private Vector3 horizontalVelocity;
    private float verticalSpeed;
    /// <summary>
    /// Reset to zero by every ChangeToState; it drives the rotation blends in Update.
    /// </summary>
    private float catapultDuckStateTime = 0f;
    private float spinSpeed = 40.0f;
    private Rigidbody _rigidbody;

    protected override void Awake()
    {
        base.Awake();

        if (sWaterSplashPrefab == null)
        {
            sWaterSplashPrefab = Instantiate(Resources.Load("Prefabs/WaterSplashBig")) as GameObject;
            sWaterSplashPrefab.gameObject.SetActive(false);
        }

        systemRoot = transform;
        _rigidbody = GetComponent<Rigidbody>();
        // Kinematic, so physics does not move the duck; Update sets its position directly.
        _rigidbody.isKinematic = true;

        HitGroundDetector hitDetector = GetComponentInChildren<HitGroundDetector>();
        hitDetector.OnHitWater += OnHitWater;
        hitDetector.OnHitTerrain += OnHitTerrain;
    }

    void ChangeToState(CatapultDuckState newState)
    {
        catapultDuckStateTime = 0f;
        catapultDuckState = newState;
    }

    public override float GetEndViewDistance() {
        return 5f;
    }

    public override ArrowTarget.HitSoundType GetMaterialType()
    {
        return ArrowTarget.HitSoundType.Wood;
    }

    public override float GetStartViewDistance() {
        return 1f;
    }

    public override Vector3 GetViewTargetPoint(UnityEngine.Vector3 arrowTop)
    {
        return transform.position;
    }

    public override float GetZoomOutSpeed() {
        return 1f;
    }

    public override bool KeepWatching(float timeSinceHit) {
        return (catapultDuckState == CatapultDuckState.Corkscrewing);
    }

    public override bool IsReady() {
        return base.IsReady() && catapultDuckState == CatapultDuckState.Gliding;
    }

    void OnHitTerrain(Vector3 hitPoint)
    {
        if (catapultDuckState == CatapultDuckState.Gliding)
        {
            Escape();
        }
        else if (catapultDuckState == CatapultDuckState.Corkscrewing)
        {
            Die();
            Escape();
        }
    }

    void OnHitWater(Vector3 hitPoint)
    {
        Splash(hitPoint, Vector3.up);
        if (catapultDuckState == CatapultDuckState.Gliding)
        {
            Escape();
        }
        else if (catapultDuckState == CatapultDuckState.Corkscrewing)
        {
            Die();
            Escape();
        }
    }

    /// <summary>
    /// Returns to Docked and clears isInitialized, so IsReady stays false until Release.
    /// </summary>
    public virtual void OnLoaded()
    {
        Reset();
        ChangeToState(CatapultDuckState.Docked);
        isInitialized = false;
    }

    public virtual void Release()
    {
        isInitialized = true;
        ChangeToState(CatapultDuckState.Gliding);
        verticalSpeed = 0f;

        // Launches along -right. The horizontal part is scaled by 1.2 with its y removed, and the
        // vertical speed is the launch's y divided by 1.9. For example, with speed 10 and -right =
        // (0.6,0.8,0), horizontal is (7.2,0,0) and vertical is 8/1.9 ≈ 4.21.
        horizontalVelocity = 1.2f * (-kReleaseSpeed * transform.right);
        horizontalVelocity.y = 0f;
        verticalSpeed = ((-kReleaseSpeed * transform.right) / 1.9f).y;
    }

    void Splash(Vector3 splashPoint, Vector3 hitNormal)
    {
        sWaterSplashPrefab.transform.position = splashPoint;
        sWaterSplashPrefab.transform.rotation = Quaternion.FromToRotation(Vector3.up, hitNormal);
        sWaterSplashPrefab.gameObject.SetActive(true);

        IEnumerable<ParticleSystem> particleSystems = sWaterSplashPrefab.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            ParticleSystem.EmissionModule emitModule = particleSystem.emission;
            emitModule.enabled = true;
            // Resets each particle system to time zero before Play, so a repeated splash starts
            // over.
            particleSystem.Simulate(0f, true, true);
            particleSystem.Play();
        }
    }

    protected override void StartDying(UnityEngine.Vector3 hitLocation, UnityEngine.Vector3 hitDirection)
    {
        ChangeToState(CatapultDuckState.Corkscrewing);
    }

    public override void Update()
    {
        if (isPaused)
        {
            return;
        }
        base.Update();

        catapultDuckStateTime += Time.deltaTime;

        // Falling below y = -5 is treated as terrain contact, whatever colliders are present.
        if (transform.position.y < -5f)
        {
            OnHitTerrain(transform.position);
        }
        else if (catapultDuckState == CatapultDuckState.Gliding)
        {
            // The step is capped at 0.02 s, so below 50 frames per second the flight moves slower
            // than real time.
            float dt = Mathf.Min(0.02f, Time.deltaTime);
            verticalSpeed -= dt * kGlidingGravity;
            transform.position += dt * (verticalSpeed * Vector3.up + horizontalVelocity);

            // Blends the facing from -right toward the direction of travel. The blend is complete
            // after 0.5 s, since Lerp clamps t at 1.
            Vector3 UpVector = Vector3.Lerp(-transform.right, GetSmoothedVelocity().normalized, catapultDuckStateTime * 2f);
            Quaternion desiredLocalRot = Quaternion.LookRotation(UpVector, transform.up) * Quaternion.Euler(0f, 90f, 0f);
            // Eases toward the target rotation by a factor of 10 times deltaTime each frame.
            transform.rotation = Quaternion.Slerp(_rigidbody.rotation, desiredLocalRot, Time.deltaTime * 10);
        }
        else if (catapultDuckState == CatapultDuckState.Corkscrewing)
        {
            float dt = Mathf.Min(0.02f, Time.deltaTime);
            verticalSpeed -= dt * kCorkscrewGravity;
            transform.position += dt * (verticalSpeed * Vector3.up + horizontalVelocity);

            Vector3 UpVector = Vector3.Lerp(-transform.right, GetSmoothedVelocity().normalized, catapultDuckStateTime * 10f);
            Vector3 ForwardVector = Vector3.Lerp(-transform.right, UpVector, catapultDuckStateTime * 2f);
            // The added roll about local x grows by spinSpeed degrees per second, which is 40 by
            // default.
            Quaternion desiredLocalRot = Quaternion.LookRotation(ForwardVector, transform.up) * Quaternion.Euler(0f, 90f, 0f) * Quaternion.Euler(spinSpeed * catapultDuckStateTime, 0f, 0f);

            transform.rotation = Quaternion.Slerp(transform.rotation, desiredLocalRot, Time.deltaTime * 10f);
        }
    }
}
