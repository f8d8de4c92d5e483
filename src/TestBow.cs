/*
 * Poses a bow each frame by sampling its looping clip at the normalized time given by extension01,
 * then shows that time in a UI Text.
 */
using UnityEngine;
using UnityEngine.UI;

public class TestBow : MonoBehaviour
{
		public Text text;
		[Range(0f, 1f)]
		public float extension01;
		Animation bowBendAnimation;
		AnimationState bowBendAnimationState;

		void Awake ()
		{
				bowBendAnimation = GetComponent<Animation> ();
				bowBendAnimation.wrapMode = WrapMode.Loop;

				// get full extension animation state
				bowBendAnimationState = bowBendAnimation["Take 001"];
				bowBendAnimationState.wrapMode = WrapMode.Loop;
				// Disabled so the clip never plays on its own. BendBow enables it only for the
				// single Sample call.
				bowBendAnimationState.enabled = false;
		}

		void BendBow ()
		{
				bowBendAnimationState.normalizedTime = extension01;
				bowBendAnimationState.enabled = true;
				bowBendAnimation.Sample ();
				bowBendAnimationState.enabled = false;
		}

		void Update ()
		{
				BendBow ();
				text.text = bowBendAnimationState.normalizedTime.ToString ();
		}

}
