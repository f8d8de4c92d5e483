/*
 * Shows a two-sided hinged board whose faces stand for the on and off values of one bool property
 * of ConfigurationManager, found by name through reflection. Initialize builds the texts, icons
 * and hinge rings and reads the current value through SetStateAndRotation. DoLayout then moves the
 * hinges onto the menu slider. A touch starts a two-step tween: a quarter-turn to edge-on, a text
 * swap in OnTurnFirstHalfComplete, then a quarter-turn to the new face, after which
 * OnTurnSecondHalfComplete writes the value and raises the configuration changed event. The
 * Turning state refuses touches until both steps end.
 */
using UnityEngine;
using System;

/**
 * Hinged latern board that can have an on and off icon, or switch between on and off texts.
 */
public class OnOffMenuBoard : MenuBoard {
    private const float kTurnDuration = 0.5f;
    
    private const float kIconScale = 0.8f;
    
    // Work variables.
    
    private string settingName;
    
    /// <summary>
    /// ShowingOn keeps the board at local Y 0 and ShowingOff at Y 180; Turning marks a flip in
    /// progress.
    /// </summary>
    private enum State {
        ShowingOn,
        ShowingOff,
        Turning,
    };
    private State state;
    /// <summary>
    /// State held before the current flip; both tween callbacks read it to pick the text to show
    /// and the value to write.
    /// </summary>
    private State oldState;
    
    /// <summary>
    /// Whether the accepted touch landed on the right half, as judged in ProcessTouchBegan; it
    /// picks the spin direction.
    /// </summary>
    private bool tappedRight;
    
    private GameObject onTextGO;
    private GameObject offTextGO;
    
    private Transform topHingeRingTransform;
    private Transform bottomHingeRingTransform;
    /// <summary>
    /// Hinge prefab shared by every instance, loaded once from Resources and used for both rings.
    /// </summary>
    private static GameObject sTopHingePrefab;

    private SoundSource rotateSound;
    private SoundSource hitSound;

    
    // Compute layout.
    public void DoLayout(int index, ref float y, bool isLowest) {
        // After the base places the board, the hinges are moved from the board onto the menu
        // slider, so they don't turn with it. The lowest board hides its bottom ring.
        base.DoLayout(index, ref y);
        topHingeRingTransform.parent = parentMenu.menuSliderTransform;
        if (isLowest) {
            bottomHingeRingTransform.gameObject.SetActive(false);
        } else {
            bottomHingeRingTransform.parent = parentMenu.menuSliderTransform;
        }

    }

    /**
     * Initializes the board as a in-game selector.
     */
    public void Initialize(string settingName, Menu parentMenu, GameObject iconOnPrefab, GameObject iconOffPrefab, string onTextId, string offTextId) {
        base.Initialize(parentMenu, iconOnPrefab, onTextId);
        this.settingName = settingName;
        // boardGO must be set here, before GetHeight is called below, since the base height reads
        // its mesh and scale.
        boardGO = transform.Find("Panel").gameObject;
        onTextGO = transform.Find("Text").gameObject;
        offTextGO = transform.Find("OffText").gameObject;
        // The base Initialize already filled the Text child with the on text; only the off text is
        // set here.
        offTextGO.GetComponent<TextMesh>().text = TranslationManager.Instance.GetText(offTextId);
        
        transform.parent = parentMenu.menuSliderTransform;

        if (iconOnPrefab) {
            icon.transform.localPosition = new Vector3(-0.4194208f, 0, 0.06459037f);
            icon.transform.localScale *= transform.localScale.y * kIconScale;
        }

        if (iconOffPrefab) {
            GameObject offIcon = Instantiate(iconOffPrefab, transform.position, transform.rotation) as GameObject;
            offIcon.transform.parent = transform;
            offIcon.transform.localPosition = new Vector3(-0.4194208f, 0, 0.06459037f);
            // The off icon is spun half a turn about the board's up axis, so it shows on the back
            // face, the one seen at Y 180.
            offIcon.transform.RotateAround(transform.position, transform.up, 180.0f);
            offIcon.transform.localScale *= transform.localScale.y * kIconScale;
        }

        // Runs before the hinges are created, so they take the board's rotation for the current
        // value.
        SetStateAndRotation();
        
        if (sTopHingePrefab == null) sTopHingePrefab = Resources.Load("Menus/OnOffBoardTopHinge") as GameObject;
        // Rings sit half the board height above and below its centre; e.g. a height of 0.4 puts
        // each ring 0.2 along the board's up axis.
        GameObject topHingeRing = Instantiate(sTopHingePrefab, transform.position + transform.up * 0.5f * GetHeight(), transform.rotation) as GameObject;
        topHingeRingTransform = topHingeRing.transform;
        topHingeRingTransform.parent = transform;
        
        GameObject bottomHingeRing = Instantiate(sTopHingePrefab, transform.position - transform.up * 0.5f * GetHeight(), transform.rotation) as GameObject;
        bottomHingeRingTransform = bottomHingeRing.transform;
        bottomHingeRingTransform.parent = transform;
        // The bottom ring is the same prefab turned 180 degrees about Z to mirror the top one.
        bottomHingeRingTransform.localRotation = Quaternion.Euler(0, 0, 180);
        
        Transform menuSoundsTransform = parentMenu.menuSliderTransform.Find("MenuSounds");
        rotateSound = menuSoundsTransform.Find("Rotate").GetComponent<SoundSource>();
        hitSound = menuSoundsTransform.Find("HitBoard").GetComponent<SoundSource>();
    }
    
    /// <summary>
    /// Runs when the board is edge-on. It shows the text for the new value, then turns the board to
    /// Y 0 when coming from off, or to Y 180 otherwise, and calls the second callback when that
    /// turn ends.
    /// </summary>
    private void OnTurnFirstHalfComplete() {
        // Flip the text around to be readable.
        bool hasTappedFromShowingOff = oldState == State.ShowingOff;
        offTextGO.SetActive(!hasTappedFromShowingOff);
        onTextGO.SetActive(hasTappedFromShowingOff);
        float y = hasTappedFromShowingOff ? 0 : 180;
        Go.to(transform, 0.25f, new GoTweenConfig().localRotation(new Vector3(0, y, 0)).setEaseType(GoEaseType.SineOut).onComplete(t => OnTurnSecondHalfComplete()));
    }
    
    private void OnTurnSecondHalfComplete() {
        // The new value is the opposite of oldState. It is written by reflection to the property
        // named settingName, so that name must match a bool property of ConfigurationManager
        // exactly.
        state = (oldState == State.ShowingOff) ? State.ShowingOn : State.ShowingOff;
        ConfigurationManager.Instance.GetType().GetProperty(settingName).SetValue(ConfigurationManager.Instance, oldState == State.ShowingOff, null);
        ConfigurationManager.Instance.SendOnConfigurationChangedEvent();
        // Turning vibration on vibrates the device once.
        if (settingName == "vibrate" && state == State.ShowingOn) Handheld.Vibrate();
        // A tilt control change refreshes the view controls only when this board's menu is a
        // ViewControlsMenu.
        if (settingName == "isTiltControl") {
            ViewControlsMenu viewControlsMenu = parentMenu as ViewControlsMenu;
            if (viewControlsMenu) {
                viewControlsMenu.UpdateViewControls();
            }
        }
        
    }

    /// <summary>
    /// Starts a flip and returns true; returns false while a flip is already running.
    /// </summary>
    public override bool ProcessTouchBegan(int _fingerId, Vector3 hitPosition, GameObject touchedObject) {
        // Check can't interrupt current turn.
        if (state == State.Turning) return false;
        
        // Comparisons bind before ==, so this is (hit is left of the panel centre in panel space)
        // == (forward points along +Z in parent space). When the board faces away at Y 180 the
        // second term flips, so the sides are judged consistently whichever face is shown.
        tappedRight = boardGO.transform.InverseTransformPoint(hitPosition).x < 0 == (transform.parent.InverseTransformDirection(transform.forward).z > 0);
        float y = state == State.ShowingOn ? 0 : 180;
        transform.localEulerAngles = new Vector3(0, y, 0); // Shouldn't matter, since the view is facing straight. Double-safeguard.


        // E.g. from ShowingOn (Y 0) a right tap turns to 270 and a left tap to 90; from ShowingOff
        // (Y 180) a right tap turns to 90 and a left tap to 270.
        float z;
        if (state == State.ShowingOff) {
              z = tappedRight ? 90 : 270;
        }
        else {
            z = tappedRight ? 270 : 90;
        }

        // Any tween left on the transform is stopped first, so two tweens never drive the rotation
        // at once.
        Go.killAllTweensWithTarget(transform);
        Go.to(transform, 0.25f, new GoTweenConfig().localRotation(new Vector3(0, z, 0)).onComplete(t => OnTurnFirstHalfComplete()));
        // oldState must be saved before state becomes Turning, since both callbacks read it.
        oldState = state;
        state = State.Turning;

        rotateSound.Play();
        hitSound.Play();


        return true;
    }
    
    /// <summary>
    /// Reads the property through its getter; a result that isn't a bool counts as false. The board
    /// then snaps to Y 0 or 180 and only the matching text stays active.
    /// </summary>
    public void SetStateAndRotation() {
        bool setting = ConfigurationManager.Instance.GetType().GetProperty(settingName).GetGetMethod().Invoke(ConfigurationManager.Instance, null) as bool? ?? false;
        state = setting ? State.ShowingOn : State.ShowingOff;
        float y = (state == State.ShowingOn) ? 0 : 180;
        transform.localEulerAngles = new Vector3(0, y, 0);
        offTextGO.SetActive(!setting);
        onTextGO.SetActive(setting);
    }

    /// <summary>
    /// The on text keeps its offset even without an icon.
    /// </summary>
    protected override bool ShouldCenterTextIfNoIcon() {
        return false;
    }
}
