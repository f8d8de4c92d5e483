/*
 * Scrolls its child UI text upward across the background camera's view as a coroutine, then calls
 * the completion callback and deactivates itself.
 */
using UnityEngine;
using System.Collections;

public class FullScreenText : MonoBehaviour
{
	const float kSrollSpeed = 0.7f;
	
	public Camera backgroundCamera;
	
	private float z;
	
	
	void Awake()
	{
		this.z = this.transform.localPosition.z;
	}
	
	public IEnumerator ScrollUp(System.Action onComplete)
	{
		this.gameObject.SetActive(true);

		// This is twice the orthographic size, the full view height: a size of 5 gives 10, so y
		// runs from -10 to 10, about 29 seconds at 0.7 units per second.
		var height = 10f * backgroundCamera.orthographicSize / 5f;
		
		float y = -height;
		
		this.transform.localPosition = new Vector3(0, y, this.z);
		
		while (y < height)
		{
			yield return null;

			y += Time.deltaTime * kSrollSpeed;
			

			this.transform.localPosition = new Vector3(0, y, this.z);
		}	
		
		if (onComplete != null)
		{
			onComplete();
		}
		
		this.gameObject.SetActive(false);
	}
	
	public void SetText(string text)
	{
		this.GetComponentInChildren<UnityEngine.UI.Text>().text = text;
	}
}
