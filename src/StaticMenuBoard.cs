/*
 * Board fixed on the menu slider that reports its height with a set amount added.
 */
using UnityEngine;

/**
 * Used for entries on the main wooden board.
 */
public class StaticMenuBoard : MenuBoard {
    /// <summary>
    /// Added to the base height, so it widens the space each board takes in layout; e.g. a base of
    /// 0.3 gives 0.35.
    /// </summary>
    public float kYAditionalHeight = 0.05f;
    
	public override float GetHeight() {
		return base.GetHeight() + kYAditionalHeight;
	}

    public override void Initialize(Menu parentMenu, GameObject iconPrefab, string textId) {
        base.Initialize(parentMenu, iconPrefab, textId);
        boardGO = transform.Find("Panel").gameObject;
        transform.parent = parentMenu.menuSliderTransform;
    }
}
