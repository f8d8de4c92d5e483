/*
 * Scrolls the material's texture offset by one tenth of speedX and speedY per second, so the
 * texture drifts steadily.
 */
using UnityEngine;

public class CloudMapScroller : MonoBehaviour
{
	[Range(-1.0f, 1.0f)]
	public float speedX;

	[Range(-1.0f, 1.0f)]
	public float speedY;

	private Material mat;
	private Vector2 offset;

	void Awake()
	{
		mat = GetComponent<Renderer>().material;
	}

	void Update()
	{
		offset = new Vector2(offset.x + 0.1f * speedX * Time.deltaTime, offset.y + 0.1f * speedY * Time.deltaTime);
		mat.mainTextureOffset = offset;
	}
}
