using UnityEngine;

public class MoveAlong : MonoBehaviour {
	public Vector3 move = Vector3.zero;

	// Use this for initialization
	void Start () {
		// Needs a Camera on the same object or this throws.
		GetComponent<Camera> ().depthTextureMode = DepthTextureMode.Depth;
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		// Steady drift at move units per second, stepped in fixed update.
		transform.position = transform.position + (move * Time.fixedDeltaTime);
	}
}
