/*
 * Turns an animal into a board that flips over when killed. Awake sets systemRoot to the parent,
 * fixes the size for a few name prefixes and builds a child audio source whose thump clip matches
 * that size. On a kill, StartDying plays the thump and picks the flip sign from the hit direction.
 * It tweens a 90-degree local rotation and calls Die only when the tween ends. LateUpdate starts
 * or stops the movement sound, and Reset restores the original rotation.
 */
using UnityEngine;

public class AnimalFlipBoardTarget : Animal
{
    #region Parameters
    /// <summary>
    /// Indexes kDieFlapDurations and clipNames by enum order: Small gives 0.9 s and "SMALL", Medium
    /// 0.9 s and "MED", Large 1.0 s and "BIG".
    /// </summary>
    public Size size = Size.Medium;
    public Axis flipAxis;
    private readonly float[] kDieFlapDurations = { 0.9f, 0.9f, 1.0f };
    private readonly string[] clipNames = { "SMALL", "MED", "BIG" };
    #endregion

    #region Private Fields
    private SoundSource flapAndThumpSound;
    private SoundSource movementSound;
    /// <summary>
    /// Captured in Awake; the flip target is built on it and Reset restores it.
    /// </summary>
    private Quaternion origLocalQ;
    private GoTween flapTween;
    #endregion

    #region Enums
    public enum Axis
    {
        x, y, z
    }

    public enum Size
    {
        Small, Medium, Large
    }
    #endregion

    #region Main
    protected override void Awake()
    {
        base.Awake();

        origLocalQ = transform.localRotation;
        systemRoot = transform.parent;

        // Overrides the inspector value for these prefixes, before the size picks the thump clip.
        if (name.StartsWith("Target_FltDck") || name.StartsWith("Target_Fox") || name.StartsWith("Target_Hase"))
        {
            size = Size.Small;
        }

        // Create a game object with an audiosource for the sound of the flapping and squashing on death
        Transform thumpSoundTransform = new GameObject("Thumpsound").transform;
        thumpSoundTransform.SetParent(this.transform);
        thumpSoundTransform.localPosition = Vector3.zero;
        thumpSoundTransform.localRotation = Quaternion.identity;

        AudioSource thumpSound = thumpSoundTransform.gameObject.AddComponent<AudioSource>();
        // A Medium board loads "Sounds/thump MED".
        thumpSound.clip = Resources.Load("Sounds/thump " + clipNames[(int)size]) as AudioClip;

        // Also add a SoundSource class to it for easy control
        flapAndThumpSound = thumpSoundTransform.gameObject.AddComponent<SoundSource>();

        // Look up the movement sound component on this object
        movementSound = this.GetComponent<SoundSource>();
    }

    public override void LateUpdate()
    {
        // Control the movement sound component
        if (movementSound != null)
        {
            // Needs a squared smoothed velocity above 0.5, that is, speed above about 0.71;
            // IsMoving is false only in None.
            bool shouldBePlaying = !isPaused && this.IsMoving()
                && this.GetSmoothedVelocity().sqrMagnitude > 0.5f;

            if (movementSound.isPlaying && !shouldBePlaying)
                movementSound.Stop();
            else if (!movementSound.isPlaying && shouldBePlaying)
                movementSound.Play();
        }

        // This runs after the sound check because the base returns early when paused; the sound
        // still stops during a pause.
        base.LateUpdate();
    }

    /// <summary>
    /// A pending flip tween is destroyed, so its callback cannot call Die on a destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        if (flapTween != null)
        {
            flapTween.destroy();
        }
    }

    public override void Reset()
    {
        base.Reset();
        if (flapTween != null)
        {
            flapTween.destroy();
        }
        transform.localRotation = origLocalQ;
    }

    protected override void StartDying(Vector3 hitLocation, Vector3 hitDirection)
    {
        base.StartDying(hitLocation, hitDirection);

        // Play the sound right away
        flapAndThumpSound.Play();

        // Figure out if this hit is from above or below
        bool hitFromBelow = (systemRoot.InverseTransformDirection(hitDirection).y < 0);

        Quaternion flapRotationLocal;

        // Each axis turns by 90 degrees, with the sign flipped by hitFromBelow; the y axis uses
        // the opposite sign to x and z. For example, flipAxis z with a negative-y hit gives
        // Euler(0, 0, 90).
        switch (flipAxis)
        {
            case Axis.x:
                {
                    flapRotationLocal = Quaternion.Euler(hitFromBelow ? 90 : -90, 0, 0);
                }
                break;
            case Axis.y:
                {
                    flapRotationLocal = Quaternion.Euler(0, hitFromBelow ? -90 : 90, 0);
                }
                break;
            case Axis.z:
            default:
                {
                    flapRotationLocal = Quaternion.Euler(0, 0, hitFromBelow ? 90 : -90);
                }
                break;
        }

        // Perform the flap tween
        flapTween = Go.to(transform, kDieFlapDurations[(int)size], new GoTweenConfig()
            .localRotation(flapRotationLocal * origLocalQ)
            .onComplete(t =>
            {
                flapTween = null;
                Die();
            }));
    }
    #endregion
}
