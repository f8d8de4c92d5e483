/*
 * Keeps a sliding window of the most recent vectors and returns their mean.
 */
using System.Collections.Generic;
using UnityEngine;
public class VectorAverager {
	private int howManyVectorsToKeep;
	private int size;
	private Queue<Vector3> vectors;

	public VectorAverager (int howManyVectorsToKeep) {
		this.howManyVectorsToKeep = howManyVectorsToKeep;
		this.vectors = new Queue<Vector3>();
	}

	public void AddVector(Vector3 vector) {
		vectors.Enqueue(vector);
		size++;
		// With a window of 3, adding a fourth vector drops the oldest one, so size never exceeds
		// the window.
		while (size > howManyVectorsToKeep) {
			vectors.Dequeue();
			size--;
		}
	}

	public void Clear() {
		vectors.Clear();
		size = 0;
	}

	public Vector3 GetAverage () {
		// An empty window averages to Vector3.zero instead of dividing by zero.
		if (size == 0) {
			return Vector3.zero;
		}
		Vector3 total = Vector3.zero;
		foreach (var vector in vectors) {
			total += vector;
		}
		return total * (1.0f / size);
	}
}
