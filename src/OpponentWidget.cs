/*
 * Puts either an opponent face tile or, while one is set, an arrow camera texture on the first
 * child renderer's material. The last face expression is kept, so clearing the camera texture
 * restores that face.
 */
using UnityEngine;

public class OpponentWidget : MonoBehaviour {
	// Attributes.
	
	// Cached components.
	private Material mat;
	
	// Images and textures.
	private Texture2D opponentTexture;
	private Texture arrowCameraTexture;
	
	public enum FaceExpression {
		DRAWING_BOW,
		SEARCHING_LEFT,
		SEARCHING_RIGHT,
		OWN_MISS1,
		GLOAT,
		OWN_HIT_EASY,
		ANGRY_1,
	};
	private FaceExpression faceExpression;
	
	private void Awake() {
		mat = GetComponentInChildren<Renderer>().material;
		// The material's starting texture serves as the face sheet until SetOpponent replaces it.
		opponentTexture = mat.mainTexture as Texture2D;
	}
	
	public void SetArrowCameraTexture(Texture texture) {
		if (texture != null) {
			arrowCameraTexture = texture;
		    mat.mainTexture = arrowCameraTexture;
		    mat.mainTextureOffset = Vector2.zero;
		    mat.mainTextureScale = Vector3.one;
		}
		else {
			arrowCameraTexture = null;
            mat.mainTexture = opponentTexture;
            mat.mainTextureScale = new Vector2(118f/1024f, 944f/1024f);
            Show(faceExpression);
		}
	}
	
	public void SetOpponent(LevelsManager.Level level) {
		opponentTexture = Resources.Load("Opponents/" + level.ToString() + "/boardFaces") as Texture2D;
		mat.mainTexture = opponentTexture;
	}

	/// <summary>
	/// Each face tile starts 119/1024 further along the sheet; e.g. GLOAT (index 4) gives an X
	/// offset of 476/1024, about 0.465. The offset is applied only while no camera texture is
	/// shown.
	/// </summary>
	public void Show(FaceExpression faceExpression) {
		this.faceExpression = faceExpression;
		if (arrowCameraTexture == null) {
			// Uses only if there is no arrow camera active.
			mat.mainTextureOffset = new Vector2((int) faceExpression * 119f/1024f, 80f/1024f);
		}
	}
}
