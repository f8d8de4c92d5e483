/*
 * Snapshot for FixedJoint; only the base fields are saved and restored.
 */
using UnityEngine;

public class FixedJointData : JointData
{
    protected override Joint CreateJoint(GameObject gameObject)
    {
        return gameObject.AddComponent<FixedJoint>();
    }
}
