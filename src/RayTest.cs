/*
 * Casts a ray every frame, in the editor as well as in play, from one child transform toward
 * another against either a single chunk or a whole block terrain, and draws the outcome as scene
 * gizmos. Update stores the ray, the hit flag and the hit result, and OnDrawGizmos reads them
 * afterwards.
 */
using UnityEngine;

using NWCommon.Raycasts;

[ExecuteInEditMode]
public class RayTest : MonoBehaviour {
    // Use this for initialization
    void Start() {
        // The endpoints are private and not serialized, so they are taken from the first two
        // children, and the object needs at least two children.
        if (start == null) {
            start = transform.GetChild(0);
        }

        if (end == null) {
            end = transform.GetChild(1);
        }
    }

    // Update is called once per frame
    void Update() {
        if (start == null) {
            start = transform.GetChild(0);
        }

        if (end == null) {
            end = transform.GetChild(1);
        }

        Vector3 delta = end.position - start.position;

        // Ray normalizes the direction, so the offset's magnitude is passed separately as the
        // maximum distance and only hits between the two children count.
        testray = new Ray(start.position, delta);

        // A single test chunk takes priority; otherwise the whole terrain is tested only once it is
        // assigned and its chunk map exists.
        if (testChunk != null) {
            hit = testChunk.Raycast(testray, out testrayresult, delta.magnitude, ignoreNonWalkable, returnSubBlockPosition);
        } else if (terrain != null && terrain.mChunkHashMap != null) { 

            hit = terrain.Raycast(testray, out testrayresult, delta.magnitude, ignoreNonWalkable, returnSubBlockPosition);
        }

    }

    private void OnDrawGizmos()
    {
        // Update writes hit only when a chunk or a ready terrain is assigned, so with neither
        // assigned the last result keeps being drawn.
        if (hit)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawLine(testray.origin, testrayresult.point);
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(testrayresult.point, 0.05f);
        }
        else
        {
            Gizmos.color = Color.green;
            Gizmos.DrawLine(testray.origin, testray.origin + end.position - start.position);
        }
        if (drawStartEnd)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(start.position, 0.1f);
            Gizmos.DrawSphere(end.position, 0.1f);
        }
    }

    Transform start;
    Transform end;
    Ray testray;
    public BlockTerrain terrain;
    public Chunk testChunk;
    public bool ignoreNonWalkable = true;
    public bool returnSubBlockPosition = true;
    public bool drawStartEnd = true;
    RaycastHit testrayresult;
    bool hit;
    
}
