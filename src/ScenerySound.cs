/*
 * Enables and starts its SoundSource only while the main camera is within maxDistance of this
 * object, checked each frame after the first second of play.
 */
using UnityEngine;

public class ScenerySound : MonoBehaviour
{
	public float maxDistance = 32;
	
	private SoundSource soundSource;
	
	private Vector3 pos;
	private float maxDistanceSquared;
	
	private void Awake()
	{
		soundSource = GetComponent<SoundSource>();
		soundSource.enabled = false;
		
		// Cached once, so moving the object later does not move the check.
		pos = transform.position;
		soundSource.enabled = false;
	}
	
	private void Start()
	{
		soundSource.maxDistance = maxDistance;
		// Squared so Update can compare sqrMagnitude without a square root.
		maxDistanceSquared = maxDistance * maxDistance;
	}
	
	private void Update()
	{
		if (Time.time < 1)
		{
			return;
		}
		
		Camera cam = Camera.main;
		if (cam == null)
		{
			return;
		}
		
		Vector3 camPos = cam.transform.position;
		float dstSqr = (pos - camPos).sqrMagnitude;
		
		soundSource.enabled = dstSqr < maxDistanceSquared;
		
		if (soundSource.enabled && !soundSource.IsPlaying())
		{
			soundSource.Play(0f);
		}
	}
}
