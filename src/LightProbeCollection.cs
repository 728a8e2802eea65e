/*
 * Holds the transform whose mesh the light probes beneath it sample.
 */
using UnityEngine;

public class LightProbeCollection : MonoBehaviour
{
	public Transform sourceMeshTransform;
}
