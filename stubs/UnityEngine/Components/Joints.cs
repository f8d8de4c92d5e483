// Part of the stand-in for Unity's engine: the physics joints (Joint, HingeJoint, FixedJoint,
// ConfigurableJoint) and their settings structs. They only hold their settings.
namespace UnityEngine
{
    /// <summary>
    /// Only Free exists here, and it is the value 0; Unity's enum also has Locked and Limited, with
    /// Free as 2.
    /// </summary>
    public enum ConfigurableJointMotion { Free }

    public struct JointSpring
    {
        public float spring, damper;
    }

    public struct JointLimits
    {
        public float min, max;
    }

    /// <summary>
    /// These two structs are empty here; in Unity they carry limit, spring, damper and force
    /// settings.
    /// </summary>
    public struct SoftJointLimit { }

    public struct JointDrive { }

    [RequireComponent(typeof(Rigidbody))]
    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 axis = Vector3.right;
        public Vector3 anchor;
    }

    public class HingeJoint : Joint
    {
        public bool useLimits;
        public JointLimits limits;
        public bool useSpring;
        public JointSpring spring;
    }

    public class FixedJoint : Joint { }

    public class ConfigurableJoint : Joint
    {
        public Vector3 secondaryAxis = Vector3.up;
        public ConfigurableJointMotion xMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion = ConfigurableJointMotion.Free;
        public SoftJointLimit lowAngularXLimit;
        public SoftJointLimit highAngularXLimit;
        public SoftJointLimit angularYLimit;
        public SoftJointLimit angularZLimit;
        public JointDrive angularXDrive;
        public JointDrive angularYZDrive;
    }
}
