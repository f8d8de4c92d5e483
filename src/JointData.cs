/*
 * Snapshot of a joint's connected body, axis and anchor, used to rebuild the joint later. Save
 * copies the values. Restore has the subclass add its concrete joint type, then reapplies them.
 */
using UnityEngine;

public abstract class JointData
{
    private GameObject connectedBody;
    private Vector3 axis;
    private Vector3 anchor;

    protected abstract Joint CreateJoint(GameObject gameObject);

    public Joint Restore(GameObject gameObject)
    {
        Joint joint = this.CreateJoint(gameObject);
        this.RestoreData(joint);
        return joint;
    }

    protected virtual void RestoreData(Joint joint)
    {
        // The connected body is kept as a GameObject, and its Rigidbody is looked up again at
        // restore time.
        joint.connectedBody = connectedBody.GetComponent<Rigidbody>();
        joint.axis = axis;
        joint.anchor = anchor;
    }

    public virtual void Save(Joint joint)
    {
        connectedBody = joint.connectedBody.gameObject;
        axis = joint.axis;
        anchor = joint.anchor;
    }
}
