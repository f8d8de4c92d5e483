/*
 * Extends the joint snapshot to HingeJoint. Save records whether limits and spring are used and
 * their values, and RestoreData puts them back onto a newly added HingeJoint after the base
 * fields.
 */
using UnityEngine;

public class HingeJointData : JointData
{
    private bool useLimits;
    private JointLimits limits;
    private bool useSpring;
    private JointSpring spring;

    protected override Joint CreateJoint(GameObject gameObject)
    {
        return gameObject.AddComponent<HingeJoint>();
    }

    protected override void RestoreData(Joint joint)
    {
        base.RestoreData(joint);
        // Null for any other joint type, so Save and Restore must be given HingeJoints.
        HingeJoint hingeJoint = joint as HingeJoint;
        hingeJoint.useLimits = useLimits;
        hingeJoint.limits = limits;
        hingeJoint.useSpring = useSpring;
        hingeJoint.spring = spring;
    }

    public override void Save(Joint joint)
    {
        base.Save(joint);
        HingeJoint hingeJoint = joint as HingeJoint;

        useLimits = hingeJoint.useLimits;
        limits = hingeJoint.limits;
        useSpring = hingeJoint.useSpring;
        spring = hingeJoint.spring;
    }
}
