/*
 * An empty marker component; RequireComponent makes adding it also add a Camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class NoScreenSpaceCamera : MonoBehaviour {

}
