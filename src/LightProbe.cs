using UnityEngine;
using System.Collections.Generic;

public class LightProbe : MonoBehaviour
{		
	public int assignedVertexIndex = -1;
	public List<Vector3> probeVectors = new List<Vector3>();
	
	//tool
#if UNITY_EDITOR
	internal void DrawGizmos(Transform additionalTranslation)
	{
		if (assignedVertexIndex < 0)
			return;
		Transform parent = transform.parent;
		LightProbeCollection lightProbeCollection = null;
		while ((parent != null) && (lightProbeCollection == null)) {
			lightProbeCollection = parent.gameObject.GetComponent<LightProbeCollection>();
			parent = parent.parent;
		}
		if (!lightProbeCollection || !lightProbeCollection.sourceMeshTransform)
			return;
		MeshFilter mf = lightProbeCollection.sourceMeshTransform.gameObject.GetComponent<MeshFilter>();
		if (mf == null) 	{
			Debug.LogError("No MeshFilter/Mesh found in Transform " + lightProbeCollection.sourceMeshTransform.name);
			return;
		}
		Mesh m = mf.sharedMesh;
		if (m == null) 	{
			Debug.LogError("No preview mesh " + name);
			return;
		}
		Vector3[] verts = m.vertices;
		if (assignedVertexIndex >= verts.Length)
			return;
		Matrix4x4 matrix = Matrix4x4.TRS(lightProbeCollection.sourceMeshTransform.localPosition, 
		                      lightProbeCollection.sourceMeshTransform.localRotation, 
		                      lightProbeCollection.sourceMeshTransform.localScale);
		
		Graphics.DrawMeshNow(m, matrix);
		Vector3 localVertex = matrix.MultiplyPoint3x4(verts[assignedVertexIndex]);
		
		//draw probes
		Gizmos.color = Color.blue;
		Gizmos.DrawWireSphere(localVertex, .1f);
		
		foreach (Vector3 probe in probeVectors) {
			Vector3 transformedProbe = probe;
			Gizmos.color = Color.green;
			Gizmos.DrawLine(localVertex, localVertex + transformedProbe);
			Gizmos.color = new Color(1, .5f, 0);
			Gizmos.DrawWireCube((Vector3.one * .5f) + transformedProbe, Vector3.one);
		}
	}
	
	void OnDrawGizmosSelected()
	{	
		DrawGizmos(transform);
	}
#endif
}
