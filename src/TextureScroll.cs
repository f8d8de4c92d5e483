/*
 * Scrolls this renderer's main texture along direction at 0.1 × speed UV units per second, adding
 * to the offset each frame.
 */
using UnityEngine;

public class TextureScroll : MonoBehaviour {
	
	public float speed = 1.0f;
	public Vector2 direction = new Vector2(1, 1);
	
  private Vector2 offset;
	private Material material;

	void Awake () {
		material = GetComponent<Renderer>().material;
	}
	
	void Update () {
		offset = offset + 0.1F * Time.deltaTime * speed * direction;
		material.SetTextureOffset("_MainTex", offset);	
	}
}
