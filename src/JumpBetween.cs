/*
 * Teleports the object through the points in jumpList. It moves to the next point each time
 * waitTime seconds of fixed-step time pass, then wraps to the start.
 */
using UnityEngine;
using System.Collections.Generic;

public class JumpBetween : MonoBehaviour {
	public float time;
	public int currIndex;
	public List<Vector3> jumpList = new List<Vector3>();
	public float waitTime = 2.0f;

	// Use this for initialization
	void Start () {
		time = 0;
		currIndex = 0;		
		transform.position = GetNextJumpPos();
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		time += Time.fixedDeltaTime;

		if (time > waitTime)
		{
			time = time % waitTime;			
			transform.position = GetNextJumpPos ();
		}
	}

	Vector3 GetNextJumpPos()
	{
		if (jumpList.Count == 0)
			return Vector3.zero;

		// Incrementing first means Start lands on index 1. With three points the order is 1, 2, 0,
		// 1.
		currIndex++;
		currIndex = currIndex % jumpList.Count;
		
		Vector3 pos = jumpList[currIndex];

		return pos;
	}
}
