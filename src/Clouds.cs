/*
 * Drifts its material's texture in a random direction and, when UpdateTransparency gets the camera
 * position, fades the clouds as the camera nears them from above and plays a swoosh when the
 * camera crosses to the configured side.
 */
using UnityEngine;

public class Clouds : MonoBehaviour 
{
	public AudioClip swooshSound;
	public float swooshSoundSignum;
	
	private Vector2 velocity;
	
	private Material mat;

	private Transform transform;
	
	private float oldCameraSignum = -1.0f;

	void Start() 
	{
		transform = base.transform;
		velocity = 0.09f * UnityEngine.Random.insideUnitCircle;
		mat = GetComponent<Renderer>().material;
	}

	void Update() 
	{
		mat.mainTextureOffset += Time.deltaTime * velocity;
	}

	public void UpdateTransparency(Vector3 cameraPosition)
	{
		float cameraOffsetY = transform.InverseTransformPoint(cameraPosition).y;

		float cameraSignum = Mathf.Sign(cameraOffsetY);

		if (cameraSignum != oldCameraSignum)
		{
			if (swooshSound != null && swooshSoundSignum == cameraSignum)
			{
				AudioSource.PlayClipAtPoint(swooshSound, cameraPosition);
			}

			oldCameraSignum = cameraSignum;
		}

		// Alpha is the camera's local height divided by 5, capped at 1: 2.5 units above gives 0.5.
		mat.color = new Color(1, 1, 1, Mathf.Min(1, cameraOffsetY / 5.0f));
	}
}
