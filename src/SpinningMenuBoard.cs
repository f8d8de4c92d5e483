/*
 * Shows a hinged board that turns steadily about its up axis, with the same text and icon on both
 * faces. Initialize builds both faces and the hinge rings, and DoLayout then moves the hinges onto
 * the menu slider. Update spins the board each frame and switches to the text on whichever face
 * its angle selects.
 */
using UnityEngine;
using System;

/**
 * Hinged latern board that spins constantly.
 */
public class SpinningMenuBoard : MenuBoard {
    private const float kTurnDuration = 0.5f;
    
    private const float kIconScale = 0.8f;
    
    // Work variables.
    private GameObject onTextGO;
    private GameObject offTextGO;
    
    private Transform topHingeRingTransform;
    private Transform bottomHingeRingTransform;
    private static GameObject sTopHingePrefab;
    
    // Compute layout.
    public void DoLayout(int index, ref float y, bool isLowest) {
        // Hinges go onto the menu slider so they don't spin with the board; the lowest board hides
        // its bottom ring.
        base.DoLayout(index, ref y);
        topHingeRingTransform.parent = parentMenu.menuSliderTransform;
        if (isLowest) {
            bottomHingeRingTransform.gameObject.SetActive(false);
        } else {
            bottomHingeRingTransform.parent = parentMenu.menuSliderTransform;
        }

    }

    public override void Initialize(Menu parentMenu, GameObject iconPrefab, string textId) {
        base.Initialize(parentMenu, iconPrefab, textId);
        // boardGO must be set before GetHeight is used below to place the hinges.
        boardGO = transform.Find("Panel").gameObject;
        onTextGO = transform.Find("Text").gameObject;
        offTextGO = transform.Find("OffText").gameObject; // Double text so don't need to flip the board
        // OffText gets the same translated text as Text, so the board reads the same from either
        // side.
        offTextGO.GetComponent<TextMesh>().text = TranslationManager.Instance.GetText(textId);
        
        transform.parent = parentMenu.menuSliderTransform;

        // A second copy of the icon is turned half a turn so it shows on the back face.
        if (iconPrefab) {
            icon.transform.localPosition = new Vector3(-0.4194208f, 0, 0.06459037f);
            icon.transform.localScale *= transform.localScale.y * kIconScale;

            GameObject offIcon = Instantiate(iconPrefab, transform.position, transform.rotation) as GameObject;
            offIcon.transform.parent = transform;
            offIcon.transform.localPosition = new Vector3(-0.4194208f, 0, 0.06459037f);
            offIcon.transform.RotateAround(transform.position, transform.up, 180.0f);
            offIcon.transform.localScale *= transform.localScale.y * kIconScale;
        }
        
        // The hinge prefab is cached once per class, separately from OnOffMenuBoard's cache.
        if (sTopHingePrefab == null) sTopHingePrefab = Resources.Load("Menus/OnOffBoardTopHinge") as GameObject;
        GameObject topHingeRing = Instantiate(sTopHingePrefab, transform.position + transform.up * 0.5f * GetHeight(), transform.rotation) as GameObject;
        topHingeRingTransform = topHingeRing.transform;
        topHingeRingTransform.parent = transform;
        
        GameObject bottomHingeRing = Instantiate(sTopHingePrefab, transform.position - transform.up * 0.5f * GetHeight(), transform.rotation) as GameObject;
        bottomHingeRingTransform = bottomHingeRing.transform;
        bottomHingeRingTransform.parent = transform;
        bottomHingeRingTransform.localRotation = Quaternion.Euler(0, 0, 180);
    }
    
    /// <summary>
    /// Sets both texts, scaling each down to 0.016 when the text contains a line break.
    /// </summary>
    public override void SetText(string text, TextAlignment alignment=TextAlignment.Left) {
        base.SetText(text, alignment);
	    Transform textTransform = transform.Find("OffText");
        TextMesh textMesh = textTransform.GetComponent<TextMesh>();
        textMesh.text = text;
        textMesh.alignment = alignment;
        if (text.IndexOf("\n") != -1) { // If the text is more than one line, set a smaller scale to fit in the board.
            textTransform.localScale = 0.016f * Vector3.one;    
        }	 
    }
    
    private void Update() {
        // Rotate constantly.
        transform.Rotate(new Vector3(0, Time.deltaTime * 70f, 0));

        // Check rotation and show the proper text.
        float y = MiscUtilities.NormalizeDegAngle(transform.localEulerAngles.y);
        // At 70 degrees per second a full turn takes about 5.1 seconds. Between -90 and 90 only
        // Text shows and beyond that only OffText, e.g. 120 shows OffText; at exactly 90 or -90,
        // edge-on, neither shows.
        onTextGO.SetActive(y > -90 && y < 90);
        offTextGO.SetActive(y < -90 || y > 90);
    }
}
