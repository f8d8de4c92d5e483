/*
 * Switches an object's Rigidbody and its hinge, configurable and fixed joints off and on by
 * destroying them and later rebuilding them from saved settings. Public calls only record the
 * wanted state. FixedUpdate makes the change during the physics step, and the next Update fires
 * the matching callbacks with this toggler. A Rigidbody or joint type that is absent at Awake gets
 * no data holder and is never restored.
 */
using UnityEngine;

public class PhysicsToggler : MonoBehaviour {
	// Fields
	private Rigidbody _rigidBody;
	private HingeJoint _hingeJoint;
	private ConfigurableJoint _configurableJoint;
	private FixedJoint _fixedJoint;

	private bool haveJointsBeenEnabledLastFixedUpdate = false;
    private bool haveJointsBeenDisabledLastFixedUpdate = false;
    private bool haveRigidbodiesBeenEnabledLastFixedUpdate = false;
    private bool haveRigidbodiesBeenDisabledLastFixedUpdate = false;

    /// <summary>
    /// This is the current state as applied by FixedUpdate, while the should fields below hold the
    /// requested state.
    /// </summary>
    private bool areRigidboidesEnabled = true;
    private bool areJointsEnabled = true;

	private bool shouldRigidbodiesBeEnabled = true;
	private bool shouldJointsBeEnabled = true;

	private RigidbodyData rigidbodyData;
	private HingeJointData hingeJointData;
	private ConfigurableJointData configurableJointData;
	private FixedJointData fixedJointData;

	public OnJointsEnabledCallback OnJointsEnabled;
	public OnJointsDisabledCallback OnJointsDisabled;

	public OnRigidbodiesEnabledCallback OnRigidbodiesEnabled;
	public OnRigidbodiesDisabledCallback OnRigidbodiesDisabled;

	// Methods
	void Awake() {
		_rigidBody = GetComponent<Rigidbody>();
		_hingeJoint = GetComponent<HingeJoint>();
		_configurableJoint = transform.GetComponent<ConfigurableJoint>();
		_fixedJoint = transform.GetComponent<FixedJoint>();

		if(_rigidBody != null)
			rigidbodyData = new RigidbodyData();

		if(_hingeJoint != null)
			hingeJointData = new HingeJointData();

		if(_configurableJoint != null)
			configurableJointData = new ConfigurableJointData();

		if(_fixedJoint != null)
			fixedJointData = new FixedJointData();
	}

	public void DisableJoints() {
		shouldJointsBeEnabled = false;
	}

	public void DisableRigidbodies() {
		shouldRigidbodiesBeEnabled = false;
	}

	public void EnableJoints() {
		shouldJointsBeEnabled = true;
	}

	public void EnableRigidbodies() {
		shouldRigidbodiesBeEnabled = true;
	}

    void FixedUpdate() {
		// The Rigidbody is restored before the joints and removed after them, because Unity joints
		// need a Rigidbody on the same object.
		if(shouldRigidbodiesBeEnabled && !areRigidboidesEnabled) {
			if(rigidbodyData != null)
				_rigidBody = rigidbodyData.Restore(gameObject);

			areRigidboidesEnabled = true;
			haveRigidbodiesBeenEnabledLastFixedUpdate = true;
		}

		// Comparing wanted with current state means repeated Enable or Disable calls do nothing
		// until the state really differs.
		if(areJointsEnabled != shouldJointsBeEnabled) {
			if(shouldJointsBeEnabled) {
				if(hingeJointData != null)
					_hingeJoint = hingeJointData.Restore(gameObject) as HingeJoint;

				if(configurableJointData != null)
					_configurableJoint = configurableJointData.Restore(gameObject) as ConfigurableJoint;

				if(fixedJointData != null)
					_fixedJoint = fixedJointData.Restore(gameObject) as FixedJoint;

				areJointsEnabled = true;
				haveJointsBeenEnabledLastFixedUpdate = true;
			}
			else {
				if(_hingeJoint != null) {
					// Settings are saved just before the component is destroyed, and Restore later
					// adds a fresh component built from them.
					hingeJointData.Save(_hingeJoint);
					Destroy(_hingeJoint);
					_hingeJoint = null;
				}

				if(_configurableJoint != null) {
					configurableJointData.Save(_configurableJoint);
					Destroy(_configurableJoint);
					_configurableJoint = null;
				}

				if(_fixedJoint != null) {
					fixedJointData.Save(_fixedJoint);
					Destroy(_fixedJoint);
					_fixedJoint = null;
				}

				areJointsEnabled = false;
				haveJointsBeenDisabledLastFixedUpdate = true;
			}
		}

		if(!shouldRigidbodiesBeEnabled && areRigidboidesEnabled && _hingeJoint == null && _configurableJoint == null && _fixedJoint == null) {
			// While a joint needs the Rigidbody, the request waits until the joints are disabled. If no
			// Rigidbody is present, the state still flips to disabled and the callback still fires.
			if(_rigidBody != null) {
				rigidbodyData.Save(_rigidBody);
				Destroy(_rigidBody);
				_rigidBody = null;
			}			

			areRigidboidesEnabled = false;
			haveRigidbodiesBeenDisabledLastFixedUpdate = true;
		}
    }

    void Update() {
		// Each flag is cleared after one call, so several physics steps between two frames produce
		// at most one callback of each kind.
		if(haveJointsBeenEnabledLastFixedUpdate) {
			if (OnJointsEnabled != null) {
				OnJointsEnabled.Invoke(this);                    
            }

            haveJointsBeenEnabledLastFixedUpdate = false;
		}

		if(haveJointsBeenDisabledLastFixedUpdate) {
			if (OnJointsDisabled != null) {
				OnJointsDisabled.Invoke(this);                    
            }

            haveJointsBeenDisabledLastFixedUpdate = false;
		}

		if(haveRigidbodiesBeenEnabledLastFixedUpdate) {
            if (OnRigidbodiesEnabled != null) {
				OnRigidbodiesEnabled.Invoke(this);
			}

			haveRigidbodiesBeenEnabledLastFixedUpdate = false;
		}

		if(haveRigidbodiesBeenDisabledLastFixedUpdate) {
            if (OnRigidbodiesDisabled != null) {
				OnRigidbodiesDisabled.Invoke(this);
			}

			haveRigidbodiesBeenDisabledLastFixedUpdate = false;
		}
    }
}
