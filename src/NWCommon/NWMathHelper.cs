using UnityEngine;

namespace NWCommon
{
	public static class NWMathHelper
	{
		/// <summary>
		/// Per-vertex tangents from positions, UVs and normals (call after RecalculateNormals).
		/// w is the bitangent sign. A mesh without a UV per vertex is left as it is.
		/// </summary>
		public static void RecalculateTangents(Mesh mesh)
		{
			Vector3[] v = mesh.vertices;
			Vector2[] uv = mesh.uv;
			Vector3[] n = mesh.normals;
			int[] tri = mesh.triangles;
			if (uv == null || uv.Length != v.Length || n == null || n.Length != v.Length)
				return;
			Vector3[] tan = new Vector3[v.Length], bitan = new Vector3[v.Length];
			for (int t = 0; t + 2 < tri.Length; t += 3)
			{
				int a = tri[t], b = tri[t + 1], c = tri[t + 2];
				Vector3 e1 = v[b] - v[a], e2 = v[c] - v[a];
				Vector2 d1 = uv[b] - uv[a], d2 = uv[c] - uv[a];
				float det = d1.x * d2.y - d2.x * d1.y;
				if (det == 0) continue;
				float r = 1f / det;
				Vector3 sdir = (e1 * d2.y - e2 * d1.y) * r;
				Vector3 tdir = (e2 * d1.x - e1 * d2.x) * r;
				tan[a] += sdir; tan[b] += sdir; tan[c] += sdir;
				bitan[a] += tdir; bitan[b] += tdir; bitan[c] += tdir;
			}
			Vector4[] tangents = new Vector4[v.Length];
			for (int i = 0; i < v.Length; i++)
			{
				// Gram-Schmidt: make the tangent perpendicular to the normal.
				Vector3 t = (tan[i] - n[i] * Vector3.Dot(n[i], tan[i])).normalized;
				float w = Vector3.Dot(Vector3.Cross(n[i], t), bitan[i]) < 0 ? -1f : 1f;
				tangents[i] = new Vector4(t.x, t.y, t.z, w);
			}
			mesh.tangents = tangents;
		}
	}
}
