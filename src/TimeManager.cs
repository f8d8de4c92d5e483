/*
 * Scales the game's time: timeWarp below 1 slows everything down (the editor's slow-motion arrow
 * flight), 1 is normal speed.
 */
using UnityEngine;

public class TimeManager : MonoBehaviour
{
	public static TimeManager Instance { get; private set; }

	public float timeWarp
	{
		get { return Time.timeScale; }
		set { Time.timeScale = value; }
	}

	private void Awake()
	{
		Instance = this;
	}
}
