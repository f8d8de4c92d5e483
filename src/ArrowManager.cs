/*
 * Keeps a set of registered arrows, with duplicates ignored, so ClearAllArrows can destroy every
 * tracked arrow's object and empty the set.
 */
using System.Collections.Generic;
using UnityEngine;

public class ArrowManager : MonoBehaviour
{
	private HashSet<ArrowControls> arrows = new HashSet<ArrowControls>();
	public void ClearAllArrows()
	{
		foreach(ArrowControls arrow in new HashSet<ArrowControls>(arrows))
		{
			Destroy(arrow.gameObject);
		}
		arrows.Clear();
	}

	public void DeregisterArrow(ArrowControls arrow)
	{
		arrows.Remove(arrow);
	}

	public void RegisterArrow(ArrowControls arrow)
	{
		arrows.Add(arrow);
	}
}
