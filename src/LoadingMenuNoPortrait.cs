/*
 * Builds a loading menu with one spinning Loading board, shifted down, its middle pole left
 * unadjusted.
 */
using UnityEngine;

public class LoadingMenuNoPortrait : LoadingMenu {

	private void Awake() {
		MenuAwake();
		gameObject.name = "LoadingMenuNoPortrait";
		spinningMenuBoard = AddSpinningMenuBoard("Loading", IconType.None);
		shownOffset = -1.5f;
		autoAdjustMiddlePole = false;
	}
}
