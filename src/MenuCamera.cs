/*
 * Declares an empty MonoBehaviour component that holds no fields, state or behaviour of its own.
 */
using UnityEngine;

public class MenuCamera : MonoBehaviour {
}
