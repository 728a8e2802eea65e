/*
 * Base component that stores a time value, a position and a direction behind plain properties; by
 * default, Active reads true, ignores writes, and Reset does nothing.
 */
using UnityEngine;

namespace Discovery{
	public class DynamicObject : MonoBehaviour {
		protected float mMSec;
		public float MSec{
			get{ return mMSec;}
			set{ mMSec = value;}
		}
		protected Vector3 mPosition;
		public Vector3 Position{
			get{ return mPosition;}
			set{ mPosition = value;}
		}
		protected Vector3 mDirection;
		public Vector3 Direction{
			get{ return mDirection;}
			set{ mDirection = value;}
		}
		public virtual bool Active{
			get{return true;}
			set{}
		}
		public virtual void Reset(){}
	}
}
