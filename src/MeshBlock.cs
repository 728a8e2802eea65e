using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Block created from multiple meshes
/// Which exist in the scene
/// </summary>
public class MeshBlock : BlockBase
{
	public List<Transform> 	centerSourceMesh;
	public List<Transform> 	leftSourceMesh;
	public List<Transform> 	rightSourceMesh;
	public List<Transform> 	frontSourceMesh;
	public List<Transform> 	backSourceMesh;
	public List<Transform> 	topSourceMesh;
	public List<Transform> 	bottomSourceMesh;
	public Vector2 			centerUVOffsets;
	public Vector2 			leftUVOffsets;
	public Vector2 			rightUVOffsets;
	public Vector2 			frontUVOffsets;
	public Vector2 			backUVOffsets;
	public Vector2 			topUVOffsets;
	public Vector2 			bottomUVOffsets;
	public bool             useOffsets; // this means that anything defined offsets

	//tool data below
	internal Mesh 			meshPreview;	
	public float 			mDTX = 0.0625f;
	public float 			mDTY = 0.0625f;
			
	/// <summary>
	/// Converts the uv texture coordinates
	/// from vanilla 16x16 texture mapping coordinates
	/// to 0-1 range coordinates in order to use 
	/// in the UV texture mapping
	/// </summary>
	public Vector2 SwapTexY(Vector2 orig)
	{
		Vector2 newTex = new Vector2(orig.x, 15.0f - orig.y);
		return newTex;
	}
#if UNITY_EDITOR
	public override void Compile()
	{
		this.mTriangleData = new NWCommon.Container.Triple<Vector3[], Vector2[], int[]>[7];
		this.mLightData = new List<List<int>>[7];
		this.mLightDataDebug = new List<List<Vector3>>[7];

		//load materials from here
		Materials materials = Materials.Instance;
		if ((materials == null) || (!materials.Compiled)) {
			materials = FindObjectOfType<Materials>();
			if ((materials.mLPC == null) || (materials.blockTypes == null)) {
				materials.Compile();
			}
		}
		
		// process left mesh in correct uvtexture space
		mTriangleData[0] = ConvertMeshFilterList(leftSourceMesh, SwapTexY(leftUVOffsets) * mDTX, materials, 0);
		mTriangleData[1] = ConvertMeshFilterList(rightSourceMesh, SwapTexY(rightUVOffsets) * mDTX, materials, 1);
		mTriangleData[2] = ConvertMeshFilterList(frontSourceMesh, SwapTexY(frontUVOffsets) * mDTX, materials, 2);
		mTriangleData[3] = ConvertMeshFilterList(backSourceMesh, SwapTexY(backUVOffsets) * mDTX, materials, 3);
		mTriangleData[4] = ConvertMeshFilterList(bottomSourceMesh, SwapTexY(bottomUVOffsets) * mDTX, materials, 4);
		mTriangleData[5] = ConvertMeshFilterList(topSourceMesh, SwapTexY(topUVOffsets) * mDTX, materials, 5);
		mTriangleData[6] = ConvertMeshFilterList(centerSourceMesh, SwapTexY(centerUVOffsets) * mDTX, materials, 6);

		// we are now ready to actually create the mesh
		if (meshPreview != null)
			DestroyImmediate(meshPreview);
		
		meshPreview = new Mesh();
		List<Vector3> vertexList = new List<Vector3>();
		List<Vector2> uvList = new List<Vector2>();
		List<int> triangles = new List<int>();

		for (int i = 0; i < 7; ++i) {
			for (int j = 0; j < mTriangleData[i].mC.Length; ++j) {
				triangles.Add(mTriangleData[i].mC[j] + vertexList.Count);
			}
			vertexList.AddRange(mTriangleData[i].mA);
			uvList.AddRange(mTriangleData[i].mB);
		}
		
		Color[] cs = new Color[vertexList.Count];
		
		for (int i = 0; i < cs.Length; ++i)
			cs[i] = Color.white;
		
		meshPreview.vertices = vertexList.ToArray();
		meshPreview.uv = uvList.ToArray();
		meshPreview.colors = cs;
		meshPreview.triangles = triangles.ToArray();
		meshPreview.RecalculateNormals();
		
		base.Compile();
	}
	
	public override GameObject CreateGameObject()
	{
		Compile();
		GameObject newGameObject = new GameObject(materialName, new System.Type[]{typeof(MeshFilter), typeof(MeshRenderer)});
		MeshFilter mf = newGameObject.GetComponent<MeshFilter>();
		MeshRenderer mr = newGameObject.GetComponent<MeshRenderer>();
		mr.material = blockMaterial;
		
		Mesh mesh = new Mesh();
		mesh.name = "Mesh_" + materialName;
		mesh.vertices = meshPreview.vertices;
		mesh.uv = meshPreview.uv;
		float cc = 1 / 4.0f;
		Color c = new Color(cc, cc, cc); 
		Color[] cs = new Color[meshPreview.vertices.Length];
		for (int i = 0; i < cs.Length; ++i)
			cs[i] = c;
		mesh.colors = cs;
		mesh.triangles = meshPreview.triangles;
		mesh.RecalculateNormals();
		NWCommon.NWMathHelper.RecalculateTangents(mesh);
		mf.mesh = mesh;
		return newGameObject;
	}
#endif
	public void CreateIconTexture()
	{
		if (!selectableMaterial)
			return;

#if UNITY_EDITOR
		Materials	materials = Materials.Instance;
		//streamlined version where we just copy the front of the mesh to the icontexture to reduce some area occupied
		if (useFrontUVCopy)
		{
			iconTexture = new Texture2D(materials.iconSize, materials.iconSize, TextureFormat.ARGB32, false);
			Texture2D sourceTexture = (Texture2D)meshPreviewMaterial.mainTexture;
			float u = frontUVOffsets.x * mDTX;
			float v = 1.0f - (frontUVOffsets.y + 1) * mDTY;
			float duChange = mDTX / iconTexture.width;
			float dvChange = mDTY / iconTexture.height;
			for (int j = 0; j < iconTexture.height; ++j)
			{
				u = frontUVOffsets.x * mDTX;
				for (int i = 0; i < iconTexture.width; ++i)
				{
					Color c = sourceTexture.GetPixel((int)(u * sourceTexture.width), (int)(v * sourceTexture.height));
					iconTexture.SetPixel(i, j, c);
					u += duChange;
				}
				v += dvChange;
			}
			
			iconTexture.name = "IconTexture";
			iconTexture.Apply();
		}
		else
		{
			GameObject previewGO;
			if (alternativeIconMesh)
			{
				previewGO = (GameObject)GameObject.Instantiate(alternativeIconMesh);
			}
			else
			{
				previewGO = CreateGameObject();
				
				MeshRenderer preview_mr = previewGO.GetComponent<MeshRenderer>();
				preview_mr.material = meshPreviewMaterial;
				previewGO.transform.position = new Vector3(-0.5f, -0.5f, 9.5f);
			}

			previewGO.layer = LayerMask.NameToLayer("Icon");
			// now we are ready to render     
			if (materials == null) {
				materials = FindObjectOfType<Materials>();
				if ((materials.mLPC == null) || (materials.blockTypes == null)) {
					materials.Compile();
				}
			}
		
			Camera iconCam = materials.iconCam;
			iconCam.gameObject.SetActive(true);
		
			RenderTexture rt = RenderTexture.GetTemporary(materials.iconSize, materials.iconSize, 24, RenderTextureFormat.ARGB32);
			rt.filterMode = FilterMode.Bilinear;
			iconCam.targetTexture = rt;
			rt.DiscardContents(true, true);
			iconCam.Render();
			
			RenderTexture.active = rt;
			Texture2D texture = new Texture2D(materials.iconSize, materials.iconSize, TextureFormat.ARGB32, false);
			texture.name = "IconTexture";
			texture.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0, false);
			texture.Apply();
			iconTexture = texture;
			
			RenderTexture.active = null; // added to avoid errors 
			iconCam.gameObject.SetActive(false);
			
			// now destroy
			DestroyImmediate(previewGO);
			RenderTexture.ReleaseTemporary(rt);
		}
#endif
	}
	
	public NWCommon.Container.Triple<Vector3[], Vector2[], int[]> ConvertMeshFilterList(List<Transform> transformList, Vector2 uvOffset, Materials materials, int sideIndex)
	{
		if (transformList == null)
			return null;
		List<Vector3> triVectorList = new List<Vector3>();
		List<Vector2> uvVectorList = new List<Vector2>();
		List<int> triangleList = new List<int>();
		Matrix4x4 halfBlockOffset = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.identity, Vector3.one);
		List<List<int>> lightMapList = new List<List<int>>();
		List<List<Vector3>> vectors = new List<List<Vector3>>();
		
		foreach (Transform t in transformList) {
			if (t == null)
				continue;
			
			MeshFilter[] mfs = t.GetComponentsInChildren<MeshFilter>(true);
			foreach (MeshFilter mf in mfs) {
			Transform transform = mf.transform;
			Mesh mesh = mf.sharedMesh;
			if (mesh == null)
				continue;
			Vector3[] verts = mesh.vertices;	
			List<LightProbe> lPs = new List<LightProbe>();
			if (useLightProbes) {
				if (!materials.mLPC.TryGetValue(transform, out lPs)) {
					Debug.LogError("No light probes found for transform : " + transform.name + " Material : " + mBlockID);
				}
			}
			//Convert from local coordinates to the chunk coordinates
			for (int k = 0; k < verts.Length; ++k) {
				Matrix4x4 localMatrix = Matrix4x4.TRS(transform.position, transform.rotation, transform.localScale);
				Matrix4x4 parentMat = Matrix4x4.TRS(base.transform.localPosition, base.transform.localRotation, base.transform.localScale);
				localMatrix = Matrix4x4.TRS(Vector3.one * -0.5f, Quaternion.identity, Vector3.one) * localMatrix; 
				localMatrix = halfBlockOffset * parentMat * localMatrix;

				verts[k] = localMatrix.MultiplyPoint3x4(verts[k]);
				
				if (useLightProbes && (lPs != null)) {
					LightProbe lp = GetLightProbeForVertex(k, lPs); // returns the LightProbe or null if not found.
					
					List<int> lmForMesh = new List<int>();
					List<Vector3> dbgForMesh = new List<Vector3>();
					if (lp == null) {
						Debug.LogError("No light probe for vertex number " + k + " for transform " + transform.name + " in Meshblock " + base.name);
						lightMapList.Add(lmForMesh);
						vectors.Add (dbgForMesh);
						continue;
					}
					foreach (Vector3 pVector in lp.probeVectors) {
						localMatrix = Matrix4x4.TRS(Vector3.zero, base.transform.localRotation, Vector3.one);
						Vector3 v = localMatrix.MultiplyPoint3x4(pVector);
						dbgForMesh.Add(v);
						v = new Vector3(((int)v.x), ((int)v.y), ((int)v.z));
						int light = (int)((v.x * Chunk.xoffset) + v.y + (v.z * Chunk.zoffset));
						lmForMesh.Add(light);
					}
					lightMapList.Add(lmForMesh);
					vectors.Add (dbgForMesh);
				}			
				}
				
				//store the combined lightdata as well as the debug data
				this.mLightData[sideIndex] = lightMapList;
				this.mLightDataDebug[sideIndex] = vectors;
			
				int offset = triVectorList.Count;
				triVectorList.AddRange(verts);
				Vector2[] uvs = mesh.uv;
				if (useOffsets)
					ChangeTextureCoordinates(uvs, uvOffset);
				uvVectorList.AddRange(uvs);
				int[] triangles = mesh.triangles;
				for (int i = 0; i < triangles.Length; ++i) {
					triangleList.Add(triangles[i] + offset);
				}
			}
		}
		
		return new NWCommon.Container.Triple<Vector3[], Vector2[], int[]>(triVectorList.ToArray(), uvVectorList.ToArray(), 
			triangleList.ToArray());
	}
	
	LightProbe GetLightProbeForVertex(int vertexIndex, List<LightProbe> allLPS)
	{
		foreach (LightProbe lp in allLPS) {
			if (lp.assignedVertexIndex == vertexIndex)
				return lp;
		}
		return null;
	}
	
	public static void ChangeTextureCoordinates(Vector2[] uvs, Vector2 newTexStart)
	{
		//a uv lying on the edge of the range is more tied to the neighbouring edge of the texcoordinates, so it is nudged inward.
		float minU = float.MaxValue;
		float minV = float.MaxValue;
		float maxU = float.MinValue;
		float maxV = float.MinValue;
		for (int i = 0; i < uvs.Length; ++i)
		{
			minU = Mathf.Min(minU, uvs[i].x);
			minV = Mathf.Min(minV, uvs[i].y);
			maxU = Mathf.Max(maxU, uvs[i].x);
			maxV = Mathf.Max(maxV, uvs[i].y);
		}
		Vector2 originalMin = new Vector2(minU, minV);
		for (int i = 0; i < uvs.Length; ++i)
		{
			if (uvs[i].x == maxU)
				uvs[i].x -= Materials.Instance.texMaxEpsilon;
			if (uvs[i].y == maxV)
				uvs[i].y -= Materials.Instance.texMaxEpsilon;
			if (uvs[i].x == minU)
				uvs[i].x += Materials.Instance.texMaxEpsilon;
			if (uvs[i].y == minV)
				uvs[i].y += Materials.Instance.texMaxEpsilon;
			
			uvs[i] = uvs[i] - originalMin + newTexStart;
		}
	}
	
#if UNITY_EDITOR
	void OnDrawGizmosSelected()
	{	
	}
#endif
	internal void DrawCompiledMesh()
	{
		if (this.mTriangleData == null || this.meshPreview == null)
			Compile();

		
		if (this.meshPreviewMaterial == null) {
			Debug.LogError("No meshPreviewMaterial assigned");
		} else
			this.meshPreviewMaterial.SetPass(0);
		Graphics.DrawMeshNow(meshPreview, Matrix4x4.identity);
		
		//draw lightmap probes
#if UNITY_EDITOR
		for (int i = 0; i < 7; ++i) {
			Vector3[] vertexList = this.mTriangleData[i].mA;
			List<List<Vector3>> lightDataDbg = this.mLightDataDebug[i];
			if (lightDataDbg == null)
				continue;
			for (int j = 0; j < lightDataDbg.Count; ++j) {
				List<Vector3> lightDataPerVert = lightDataDbg[j];
				Vector3 vert = vertexList[j];
				Gizmos.color = Color.blue;
				Gizmos.DrawWireSphere(vert, 0.1f);
				Gizmos.color = Color.white;
				for (int x = 0; x < lightDataPerVert.Count; ++x) {
					Gizmos.DrawLine(vert, vert + lightDataPerVert[x]);
				}
			}
		}
#endif
	}
}
