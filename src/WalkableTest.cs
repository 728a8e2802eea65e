using UnityEngine;
using BlockEngine.AI;
using BlockEngine;


/// <summary>
/// Update runs in the editor too, so the readout follows the object as it is moved.
/// </summary>
[ExecuteInEditMode]
public class WalkableTest : MonoBehaviour
{
    public BlockTerrain terrain;
    public bool walkable;
    public int x, y, z;
    // Use this for initialization
    void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
        Vector3 p = transform.position;

        // The cast truncates toward zero, so -0.5 maps to 0, not -1.
        x = (int)p.x;
        y = (int)p.y;
        z = (int)p.z;

        walkable = AStarSearch.IsWalkableIndex(terrain, x, y, z, 0, 0, 0);
	}
}
