/*
 * Exposes the scene's main camera through a static instance set in Awake.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
	public static CameraManager Instance;
	public Camera MainCamera { get; set; }

	void Awake()
	{
		Instance = this;
		MainCamera = Camera.main;
	}
}
