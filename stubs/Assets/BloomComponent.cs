// Stand-in for the camera's bloom image effect: holds its enabled state and intensity (renders nothing).
using UnityEngine;

public class BloomComponent : MonoBehaviour
{
	public float bloomIntensity = 0.5f;
}
