/*
 * Small helpers shared across the game: finding scene objects and children, flattening vectors,
 * normalizing angles, setting layers, distorting aim and reading text resources.
 */
using UnityEngine;

public static class MiscUtilities
{
	public static T GetComponentSafely<T>(string objectName) where T : Component
	{
		GameObject go = GameObject.Find(objectName);
		T component = go == null ? null : go.GetComponent<T>();

		if (component == null)
			Debug.LogError("MiscUtilities.GetComponentSafely: no " + typeof(T).Name + " on object " + objectName);

		return component;
	}

	// depth first, inactive children included
	public static GameObject FindInChildren(GameObject root, string name)
	{
		foreach (Transform child in root.transform)
		{
			if (child.name == name)
				return child.gameObject;

			GameObject found = FindInChildren(child.gameObject, name);
			if (found != null)
				return found;
		}

		return null;
	}

	public static Vector3 GetHorizontalComponent(Vector3 v)
	{
		return new Vector3(v.x, 0, v.z);
	}

	// into -180..180
	public static float NormalizeDegAngle(float angle)
	{
		angle = Mathf.Repeat(angle, 360f);
		return angle > 180f ? angle - 360f : angle;
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;

		foreach (Transform child in gameObject.transform)
			SetLayerRecursively(child.gameObject, layer);
	}

	// deviates the direction randomly by at most amount of its length
	public static Vector3 Distort(Vector3 direction, float amount)
	{
		return direction + Random.insideUnitSphere * amount * direction.magnitude;
	}

	public static string[] GetLinesFromTextResource(string name)
	{
		TextAsset textAsset = Resources.Load(name) as TextAsset;
		return textAsset.text.Replace("\r\n", "\n").Split('\n');
	}
}
