/*
 * Extends the joint snapshot to ConfigurableJoint. After the base fields, Save records the
 * secondary axis, the linear and angular motion mode of each axis, the angular limits and the
 * angular drives. RestoreData writes them back onto a newly added ConfigurableJoint.
 */
using UnityEngine;

public class ConfigurableJointData : JointData
{
    private Vector3 secondaryAxis;
    private ConfigurableJointMotion xMotion;
    private ConfigurableJointMotion yMotion;
    private ConfigurableJointMotion zMotion;
    private ConfigurableJointMotion angularXMotion;
    private ConfigurableJointMotion angularYMotion;
    private ConfigurableJointMotion angularZMotion;
    private SoftJointLimit lowAngularXLimit;
    private SoftJointLimit highAngularXLimit;
    private SoftJointLimit angularYLimit;
    private SoftJointLimit angularZLimit;
    private JointDrive angularXDrive;
    private JointDrive angularYZDrive;

    /// <summary>
    /// Restore calls this first, so the fields written in RestoreData land on a ConfigurableJoint.
    /// </summary>
    protected override Joint CreateJoint(GameObject gameObject)
    {
        return gameObject.AddComponent<ConfigurableJoint>();
    }

    /// <summary>
    /// The base fields (connected body, axis, anchor) are applied before the configurable settings.
    /// </summary>
    protected override void RestoreData(Joint joint)
    {
        base.RestoreData(joint);
        // The `as` cast gives null for any other joint type, so this class must only be paired
        // with ConfigurableJoints.
        ConfigurableJoint configurableJoint = joint as ConfigurableJoint;
        configurableJoint.secondaryAxis = secondaryAxis;
        configurableJoint.xMotion = xMotion;
        configurableJoint.yMotion = yMotion;
        configurableJoint.zMotion = zMotion;
        configurableJoint.angularXMotion = angularXMotion;
        configurableJoint.angularYMotion = angularYMotion;
        configurableJoint.angularZMotion = angularZMotion;
        configurableJoint.lowAngularXLimit = lowAngularXLimit;
        configurableJoint.highAngularXLimit = highAngularXLimit;
        configurableJoint.angularYLimit = angularYLimit;
        configurableJoint.angularZLimit = angularZLimit;
        configurableJoint.angularXDrive = angularXDrive;
        configurableJoint.angularYZDrive = angularYZDrive;
    }

    /// <summary>
    /// Must run before Restore. The base part reads joint.connectedBody, so the joint needs one.
    /// </summary>
    public override void Save(Joint joint)
    {
        base.Save(joint);
        ConfigurableJoint configurableJoint = joint as ConfigurableJoint;

        secondaryAxis = configurableJoint.secondaryAxis;
        xMotion = configurableJoint.xMotion;
        yMotion = configurableJoint.yMotion;
        zMotion = configurableJoint.zMotion;
        angularXMotion = configurableJoint.angularXMotion;
        angularYMotion = configurableJoint.angularYMotion;
        angularZMotion = configurableJoint.angularZMotion;
        lowAngularXLimit = configurableJoint.lowAngularXLimit;
        highAngularXLimit = configurableJoint.highAngularXLimit;
        angularYLimit = configurableJoint.angularYLimit;
        angularZLimit = configurableJoint.angularZLimit;
        angularXDrive = configurableJoint.angularXDrive;
        angularYZDrive = configurableJoint.angularYZDrive;
    }
}
