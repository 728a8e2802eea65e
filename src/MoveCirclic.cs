using UnityEngine;

public class MoveCirclic : MonoBehaviour {

	internal Vector3 center;

	public float radius = 5.0f;
	/// <summary>
	/// 0.008726646 rad per second is half a degree per second, one full circle in 720 seconds.
	/// </summary>
	public float omega = 0.008726646f;

	private float angle = 0.0f;

	// Use this for initialization
	void Start () {
		// The circle is centered on where the object starts.
		center = transform.position;
	}
	
	// Update is called once per frame
	void Update () {
		transform.position = center + new Vector3(Mathf.Sin (angle), 0.0f, Mathf.Cos(angle)) * radius;
		angle += omega * Time.deltaTime;
	}
}
