/*
 * Slides the main texture offset of every material on the first renderer found on this object or
 * its children, taking elapsed time times speedX and speedY.
 */
using UnityEngine;

public class WaterFlow : MonoBehaviour {

  public float speedX;
  public float speedY;
  private Material[] flowMaterials;

  private void Awake () {
    flowMaterials = GetComponentInChildren<Renderer>().materials;
  }

  private void Update () {
    foreach (var material in flowMaterials) {
      material.mainTextureOffset = new Vector2(Time.time * speedX, Time.time * speedY);
    }
  }
}
