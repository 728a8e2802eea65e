// Stand-in for Unity's rendering types (UnityEngine): meshes, materials, textures, cameras and renderers keep their data and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0, Default = 7 }
	public enum FilterMode { Point = 0, Bilinear = 1 }
	[Flags] public enum DepthTextureMode { Depth = 1 }

	public class Texture : Object
	{
		internal int mWidth, mHeight;
		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public float mipMapBias { get; set; }
	}

	/// Pixels are kept as Color[], row 0 at the bottom, quantized to 8 bits as Unity's formats store them.
	public class Texture2D : Texture
	{
		internal Color[] mPixels;
		readonly TextureFormat mFormat;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			mWidth = width;
			mHeight = height;
			mFormat = format;
			mPixels = new Color[width * height];
			if (format == TextureFormat.RGB24) Array.Fill(mPixels, Color.black);
		}

		Color Store(Color c)
		{
			return new Color(Q(c.r), Q(c.g), Q(c.b), mFormat == TextureFormat.RGB24 ? 1f : Q(c.a));
		}
		static float Q(float v) { return B(v) / 255f; }
		static int Wrap(int v, int n) { v %= n; return v < 0 ? v + n : v; }

		/// Out-of-range coordinates repeat (Unity's default wrap mode).
		public Color GetPixel(int x, int y) { return mPixels[Wrap(y, mHeight) * mWidth + Wrap(x, mWidth)]; }
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < mWidth && y < mHeight) mPixels[y * mWidth + x] = Store(color);
		}
		public Color[] GetPixels() { return (Color[])mPixels.Clone(); }
		public void SetPixels(Color[] colors)
		{
			if (colors.Length < mPixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < mPixels.Length; i++) mPixels[i] = Store(colors[i]);
		}
		/// Nothing to upload: the pixels already live here.
		public void Apply() { }

		/// Copies the source rect of the screen or active RenderTexture to (destX, destY): clear black, as nothing is rendered.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 0f));
		}

		public byte[] EncodeToPNG()
		{
			int n = mFormat == TextureFormat.RGB24 ? 3 : 4;
			using MemoryStream ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WritePng(ToBytes(n), mWidth, mHeight,
				n == 3 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
			return ms.ToArray();
		}
		public byte[] EncodeToJPG(int quality)
		{
			using MemoryStream ms = new MemoryStream();
			new StbImageWriteSharp.ImageWriter().WriteJpg(ToBytes(3), mWidth, mHeight, StbImageWriteSharp.ColorComponents.RedGreenBlue, ms, quality);
			return ms.ToArray();
		}

		/// Image bytes, top row first (images are stored top-down, Unity's row 0 is the bottom).
		byte[] ToBytes(int n)
		{
			byte[] data = new byte[mWidth * mHeight * n];
			for (int y = 0; y < mHeight; y++)
				for (int x = 0; x < mWidth; x++)
				{
					Color c = mPixels[y * mWidth + x];
					int o = ((mHeight - 1 - y) * mWidth + x) * n;
					data[o] = B(c.r); data[o + 1] = B(c.g); data[o + 2] = B(c.b);
					if (n == 4) data[o + 3] = B(c.a);
				}
			return data;
		}
		static byte B(float v) { return (byte)MathF.Round(Mathf.Clamp01(v) * 255f); }

		/// Decodes a PNG/JPG (as WWW.texture does); null when the bytes are no image.
		internal static Texture2D Decode(byte[] bytes)
		{
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(bytes, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { return null; }
			Texture2D tex = new Texture2D(img.Width, img.Height, TextureFormat.RGBA32, true);
			for (int y = 0; y < img.Height; y++)
				for (int x = 0; x < img.Width; x++)
				{
					int o = ((img.Height - 1 - y) * img.Width + x) * 4;
					tex.mPixels[y * img.Width + x] = new Color32(img.Data[o], img.Data[o + 1], img.Data[o + 2], img.Data[o + 3]);
				}
			return tex;
		}
	}

	/// A render target of a size and format; the stand-in renders nothing into it, so it reads as clear black.
	public class RenderTexture : Texture
	{
		readonly int mDepth;
		readonly RenderTextureFormat mFormat;
		static readonly List<RenderTexture> sFree = new List<RenderTexture>();

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			mWidth = width;
			mHeight = height;
			mDepth = depth;
			mFormat = format;
		}

		public static RenderTexture active { get; set; }

		/// Nothing to discard: nothing is ever rendered into it.
		public void DiscardContents(bool discardColor, bool discardDepth) { }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
		{
			lock (sFree)
			{
				RenderTexture rt = sFree.Find(t => t.mWidth == width && t.mHeight == height && t.mDepth == depthBuffer && t.mFormat == format);
				if (rt != null) { sFree.Remove(rt); return rt; }
			}
			return new RenderTexture(width, height, depthBuffer, format);
		}
		public static void ReleaseTemporary(RenderTexture temp)
		{
			lock (sFree) if (temp != null && !sFree.Contains(temp)) sFree.Add(temp);
		}
	}

	public class Material : Object
	{
		readonly Dictionary<string, Color> mColors = new Dictionary<string, Color>();

		public Material() { }
		public Material(Material source)
		{
			name = source.name;
			mainTexture = source.mainTexture;
			mColors = new Dictionary<string, Color>(source.mColors);
		}

		public Texture mainTexture { get; set; }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public void SetColor(string propertyName, Color value) { mColors[propertyName] = value; }
		internal Color GetColor(string propertyName) { return mColors.TryGetValue(propertyName, out Color c) ? c : Color.white; }
		/// Activates the pass for immediate drawing; the stand-in draws nothing, so the pass is always usable.
		public bool SetPass(int pass) { return true; }
	}

	/// Keeps vertices, uv, colours, normals, tangents and triangles per sub-mesh; getters and setters copy as Unity's do.
	public class Mesh : Object
	{
		Vector3[] mVertices = new Vector3[0], mNormals = new Vector3[0];
		Vector2[] mUV = new Vector2[0];
		Color[] mColors = new Color[0];
		Vector4[] mTangents = new Vector4[0];
		readonly List<int[]> mTriangles = new List<int[]> { new int[0] };

		public Vector3[] vertices { get { return (Vector3[])mVertices.Clone(); } set { mVertices = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])mNormals.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])mUV.Clone(); } set { mUV = (Vector2[])value.Clone(); } }
		public Color[] colors { get { return (Color[])mColors.Clone(); } set { mColors = (Color[])value.Clone(); } }
		public Vector4[] tangents { get { return (Vector4[])mTangents.Clone(); } set { mTangents = (Vector4[])value.Clone(); } }

		public int subMeshCount
		{
			get { return mTriangles.Count; }
			set
			{
				while (mTriangles.Count > value && mTriangles.Count > 1) mTriangles.RemoveAt(mTriangles.Count - 1);
				while (mTriangles.Count < value) mTriangles.Add(new int[0]);
			}
		}

		/// All sub-meshes' triangles; setting makes one sub-mesh.
		public int[] triangles
		{
			get
			{
				List<int> all = new List<int>();
				foreach (int[] t in mTriangles) all.AddRange(t);
				return all.ToArray();
			}
			set
			{
				mTriangles.Clear();
				mTriangles.Add((int[])value.Clone());
			}
		}
		public void SetTriangles(int[] triangles, int submesh)
		{
			foreach (int i in triangles)
				if (i < 0 || i >= mVertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
			mTriangles[submesh] = (int[])triangles.Clone();
		}

		public void Clear()
		{
			mVertices = new Vector3[0];
			mNormals = new Vector3[0];
			mUV = new Vector2[0];
			mColors = new Color[0];
			mTangents = new Vector4[0];
			for (int i = 0; i < mTriangles.Count; i++) mTriangles[i] = new int[0];
		}

		/// Per-vertex normals: the area-weighted sum of the normals of the triangles using the vertex.
		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[mVertices.Length];
			foreach (int[] tris in mTriangles)
				for (int i = 0; i + 2 < tris.Length; i += 3)
				{
					int a = tris[i], b = tris[i + 1], c = tris[i + 2];
					Vector3 face = Vector3.Cross(mVertices[b] - mVertices[a], mVertices[c] - mVertices[a]);
					n[a] += face; n[b] += face; n[c] += face;
				}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			mNormals = n;
		}
	}

	public class Renderer : Component
	{
		Material[] mMaterials = new Material[0];

		public bool enabled { get; set; } = true;
		public Material sharedMaterial
		{
			get { return mMaterials.Length > 0 ? mMaterials[0] : null; }
			set { if (mMaterials.Length == 0) mMaterials = new Material[1]; mMaterials[0] = value; }
		}
		public Material[] sharedMaterials { get { return (Material[])mMaterials.Clone(); } set { mMaterials = (Material[])value.Clone(); } }
		/// The game only assigns it; the first material.
		public Material material { set { sharedMaterial = value; } }
	}
	public class MeshRenderer : Renderer { }
	public class SkinnedMeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}

	public class Light : Behaviour { }

	/// A perspective camera; it renders nothing, but its rays and projections follow its pose, fieldOfView and the screen.
	public class Camera : Behaviour
	{
		internal static readonly List<Camera> sCameras = new List<Camera>();
		const float kNear = 0.3f;

		public Camera() { sCameras.Add(this); }

		/// The first enabled camera tagged "MainCamera" on a live object.
		public static Camera main
		{
			get
			{
				sCameras.RemoveAll(c => c.mDestroyed);
				foreach (Camera c in sCameras)
					if (c.mEnabled && c.IsLive && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}

		public float fieldOfView { get; set; } = 60f;
		public float orthographicSize { get; set; } = 5f;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }

		Rect PixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
				Rect r = rect;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
		}
		public float aspect { get { Rect p = PixelRect; return p.width / p.height; } }

		/// Draws nothing: the target keeps its pixels.
		public void Render() { }

		public Ray ViewportPointToRay(Vector3 position)
		{
			float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			Vector3 dir = new Vector3((position.x * 2f - 1f) * tan * aspect, (position.y * 2f - 1f) * tan, 1f);
			Transform t = transform;
			Quaternion rot = t.rotation;
			return new Ray(t.position + rot * (dir * kNear), rot * dir);
		}
		public Ray ScreenPointToRay(Vector3 position)
		{
			Rect p = PixelRect;
			return ViewportPointToRay(new Vector3((position.x - p.x) / p.width, (position.y - p.y) / p.height, position.z));
		}
		/// Screen pixels, z = depth along the camera's forward in world units.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
			float tan = MathF.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
			Rect p = PixelRect;
			float vx = (local.x / (local.z * tan * aspect) + 1f) * 0.5f, vy = (local.y / (local.z * tan) + 1f) * 0.5f;
			return new Vector3(p.x + vx * p.width, p.y + vy * p.height, local.z);
		}
	}

	/// Scene-view drawing: the stand-in draws nothing.
	public sealed class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawCube(Vector3 center, Vector3 size) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawWireSphere(Vector3 center, float radius) { }
	}

	public sealed class Graphics
	{
		/// Immediate drawing: the stand-in draws nothing.
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
	}

	public sealed class RenderSettings
	{
		public static bool fog { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
	}
}
