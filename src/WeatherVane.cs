/*
 * Turns the rooster arrow toward 0 or 180 degrees, depending on the sign of the wind, as a damped
 * spring whose pull grows with wind strength. It also spins the cups in proportion to wind
 * strength and plays the turn sound whenever the arrow crosses 90 degrees.
 */
using UnityEngine;

public class WeatherVane : MonoBehaviour {

  public float kForceFactor = 0.5f;
  public float kFrictionFactor = 1.5f;
  public float kCupSpeed = 1.0f;

  public Vector3 originalDirection { get; private set; }

  private SoundSource turnSound;
  private Transform roosterArrowTransform;
  private Transform cupsTransform;
  private float angle;
  private float angleSpeed;

  void Awake() {
    roosterArrowTransform = transform.Find("RoosterArrow");
    originalDirection = roosterArrowTransform.right;
    cupsTransform = transform.Find("Cups");
    turnSound = roosterArrowTransform.GetComponent<SoundSource>();
  }

  void Update () {
    float windStrength = Singletons.gameManager.windStrength;
    float targetAngle = windStrength < 0 ? 0 : 180;
    float f = (targetAngle - angle) * kForceFactor * Mathf.Abs(windStrength);
    float friction = angleSpeed * kFrictionFactor;

    // Capping each step at 0.02 s limits how far the spring moves after a long frame.
    float dt = Mathf.Min(0.02f, Time.deltaTime);
    angleSpeed += (f - friction) * dt;

    // The product changes sign when this step's move crosses 90 degrees; for example, angle 80
    // moving 20 degrees in this step gives (-10)(10), which is below zero.
    if ((angle - 90) * (angle + angleSpeed * dt - 90) < 0) {
      turnSound.Play(0);
    }

    angle += angleSpeed * dt;

    roosterArrowTransform.localRotation = Quaternion.Euler(0, angle, 0);
    cupsTransform.Rotate(Vector3.up, -dt * Mathf.Abs(windStrength) * kCupSpeed, Space.Self);
  }
}
