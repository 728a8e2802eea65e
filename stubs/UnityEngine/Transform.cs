// Stand-in for Unity's Transform (UnityEngine): keeps the hierarchy and the local pose; world pose is derived from it.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal Vector3 mLocalPosition;
		internal Quaternion mLocalRotation = Quaternion.identity;
		internal Vector3 mLocalScale = Vector3.one;
		internal Transform mParent;
		internal readonly List<Transform> mChildren = new List<Transform>();

		public Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }
		public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }
		public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

		public Vector3 position
		{
			get { return mParent == null ? mLocalPosition : mParent.LocalToWorld(mLocalPosition); }
			set { mLocalPosition = mParent == null ? value : mParent.WorldToLocal(value); }
		}
		public Quaternion rotation
		{
			get { return mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation; }
			set { mLocalRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}
		/// <summary>
		/// lossyScale is internal in this stub, whereas Unity exposes it as a public read-only
		/// property.
		/// </summary>
		internal Vector3 lossyScale { get { return mParent == null ? mLocalScale : Vector3.Scale(mParent.lossyScale, mLocalScale); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		/// <summary>
		/// right and up have only getters here, while Unity's Transform also lets both be set.
		/// </summary>
		public Vector3 up { get { return rotation * Vector3.up; } }

		/// A point in this transform's space to world space (parent * TRS, as Unity's matrices).
		internal Vector3 LocalToWorld(Vector3 p)
		{
			Vector3 r = mLocalPosition + mLocalRotation * Vector3.Scale(mLocalScale, p);
			return mParent == null ? r : mParent.LocalToWorld(r);
		}
		internal Vector3 WorldToLocal(Vector3 p)
		{
			if (mParent != null) p = mParent.WorldToLocal(p);
			p = Quaternion.Inverse(mLocalRotation) * (p - mLocalPosition);
			return new Vector3(Div(p.x, mLocalScale.x), Div(p.y, mLocalScale.y), Div(p.z, mLocalScale.z));
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		/// Setting the parent keeps the world pose, as Unity does.
		public Transform parent
		{
			get { return mParent; }
			set
			{
				if (ReferenceEquals(value, mParent)) return;
				for (Transform t = value; t != null; t = t.mParent)
					if (ReferenceEquals(t, this)) return;
				Vector3 pos = position, scale = lossyScale;
				Quaternion rot = rotation;
				mParent?.mChildren.Remove(this);
				mParent = value;
				value?.mChildren.Add(this);
				position = pos;
				rotation = rot;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				mLocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
				gameObject.RefreshLive();
			}
		}

		public int childCount { get { return mChildren.Count; } }
		/// <summary>
		/// An out-of-range index throws the list's ArgumentOutOfRangeException here, while Unity
		/// throws its own exception.
		/// </summary>
		public Transform GetChild(int index) { return mChildren[index]; }
		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }
	}
}
