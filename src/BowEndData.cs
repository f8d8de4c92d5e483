/*
 * Holds the bow's left and right string attachment transforms, found by child name when
 * InitializeWithBow is called, and a fixed zero extension set at Start.
 */
using UnityEngine;

public class BowEndData : MonoBehaviour
{
	public float zeroExtension { get; private set; }

	public Transform stringLeftAttach { get; private set; }
	public Transform stringRightAttach { get; private set; }

	public void InitializeWithBow(GameObject bowGO)
	{
		stringLeftAttach = MiscUtilities.FindInChildren(bowGO, "LeftStringAttach").transform;
		stringRightAttach = MiscUtilities.FindInChildren(bowGO, "RightStringAttach").transform;
	}

	void Start()
	{
		zeroExtension = 0.14f;
	}
}
