/*
 * Gives every animal a shared movement core on top of a character controller. Subclasses pick a
 * goal through one of the A* search helpers. RunSearch stores the resulting node list and first
 * target, FollowPath advances along it, and UpdateEntity steers, applies gravity, moves and tries
 * small jumps each tick. Stuck detection calls the overridable OnStuck so a subclass state machine
 * can pick a new goal. ToString produces the type, position and rotation record that EntityManager
 * saves per chunk and parses back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using TypeUtilities;
using BlockEngine.AI;


namespace BlockEngine
{

	[RequireComponent( typeof( Rigidbody ), typeof( Collider ) )]
	public class BaseEntity : BlockCharacterController
	{
		/// <summary>
		/// The numeric values are written into the saved entity record and cast back on load, so
		/// existing members must keep their numbers; random spawning never picks Base.
		/// </summary>
		public enum EntityType
		{
			Base = 0,
			Sheep = 1,
			Goat = 2,
			Fox = 3,
			Rabbit = 4
		};
		public EntityManager entityManager;

		protected BaseEntity.EntityType mEntityType;
		public GameObject mModel = null;
		public Animation mAnimation = null;
		protected bool mHasTarget;
		protected Vector3 mTarget = Vector3.zero;
		public bool flyMode = false;
		protected float mSpeed = 1f;
		protected float mTargetReactDistance = 5f; // ab wann einsatz der lookat rotation
		protected float mTargetReactFOV = 0.35f; // Dotprodukt toleranz, ab wann turn to torgetlookatdir
		protected float mLastStuckTest;
		protected float mSquaredDistanceThreshold = 0.1f; // squared distance zum target point der erreicht wurde
		protected float mSoundDistanceThreshold = 16f;
		protected Vector3 mTargetLookAtDir = Vector3.forward; // position, die vom entity angeguckt werden soll
		protected Vector3 mCurrentLookAtDir = Vector3.forward;
		protected float mAnimationSpeed = 1.0f;

		Vector3 verticalSpeed = Vector3.zero;

		protected Vector3 mLastStuckPosition = Vector3.zero;
		protected float mLastJumpTest;
		protected float mStuckCheckTimer = 1f;
		protected float mStuckThreshold = 0.5f;
		protected Vector3 mLastJumpPosition = Vector3.zero;
		protected float mJumpCheckTimer = 0.2f;
		protected float mJumpThreshold = 0.1f;
		protected Chunk mCurrentChunk = null;

		protected float mMSec;
		protected int mEntityID;

		public BaseEntity()
		{
			this.mEntityType = BaseEntity.EntityType.Base;
			this.mLastStuckTest = 0f;
			this.stepOffset = 0.55f;
			this.height = 1.8f;
		}

		/// <summary>
		/// -1 marks the count as not yet computed; the first EntityCount read fills it and later
		/// reads reuse the cached value.
		/// </summary>
		protected static int mEntityCount = -1;
		public static int EntityCount
		{
			get
			{
				if ( mEntityCount == -1 )
				{
					mEntityCount = NWCommon.NWPlatformSpecific.GetEnumCount( typeof( EntityType ) );
				}
				return BaseEntity.mEntityCount;
			}
		}
		
		#region path search variables
		protected List<PathNode> mPath;
		protected int mPathIndex;
		
		#endregion
		public Chunk CurrentChunk
		{
			get { return mCurrentChunk; } 
			set { mCurrentChunk = value; }
		}

		/// <summary>
		/// Looks toward the target only when it is closer than mTargetReactDistance and roughly in
		/// front: a dot of 0.8 gives 1 - 0.8 = 0.2 &lt; 0.35 and is accepted, while anything else
		/// resets the look direction to straight ahead.
		/// </summary>
		protected void CheckLookAtObject( Vector3 target )
		{
			Vector3 dir = target - this.transform.position;
			
			if ( dir.magnitude < mTargetReactDistance )
			{
				dir.Normalize();
				float dot = Vector3.Dot( this.transform.forward, dir );
				if ( 1 - dot < mTargetReactFOV )
				{
					mTargetLookAtDir = dir;
					return;
				}
			}
			
			mTargetLookAtDir = this.transform.forward;
		}
		
		public float MSec
		{
			get { return this.mMSec; }
			set { this.mMSec = value; }
		}
		
		public int EntityID
		{
			get { return mEntityID; } 
			set { mEntityID = value; }
		}
		public bool IsGrounded{ get{ return isGrounded;} }

		public virtual void Reset(){ mCurrentChunk = null; }
		public virtual void SetAnimation( string clipname )
		{
			if ( this.mAnimation == null )
				return;
			
			this.mAnimation[ clipname ].speed = mAnimationSpeed;
			this.mAnimation.Play( clipname );
		}
	
		public virtual void StopAnimation()
		{
			if ( this.mAnimation == null )
				return;
			
			mAnimation.Stop();
		}

		public virtual void AfterAnimationUpdate( float msec ){}

		public virtual void OnStuck()
		{}

		public virtual void UpdateEntity( float msec )
		{

			AfterAnimationUpdate( msec );

			Vector3 moveVec = Vector3.zero;
			float diff = 1.0f;
			Vector3 myPos = this.transform.position;
			Vector3 lookDir = this.transform.forward;

			if ( mHasTarget )
			{
				// Only the horizontal direction is used, so a height difference to the node does
				// not tilt the heading.
				moveVec = mTarget - myPos;
				moveVec.y = 0f;
				
				if ( moveVec != Vector3.zero )
					moveVec.Normalize(); // falls dort ist, wo er hin will soll er net rumzappeln ...
				
				// Turns gradually: the facing blends toward the move direction by msec * 5 per
				// tick, so with msec 0.02 it moves a tenth of the way.
				lookDir = Vector3.Lerp( lookDir, moveVec, msec * 5f );
				lookDir.Normalize();
				// diff is the cosine between facing and move direction; below 0.85 (about 32
				// degrees off) the entity only turns and does not walk.
				diff = Vector3.Dot( lookDir, moveVec );
				
				// wenn abweichung kleiner grad zahl, dann vorwärts laufen
				// sonst erst schaun das man net gegen tot läuft und dann auf richtung drehen
				if ( diff < 0.85 )
				{
					moveVec = Vector3.zero; // erst in die richtige richtung drehen
				}
				else
				{
					// nur wenn er sich auch in die richtige Richtung wendet
					mLastStuckTest += msec;
					// After each mStuckCheckTimer of accumulated forward-walking time, the
					// horizontal distance since the last check is compared with mStuckThreshold;
					// moving only 0.3 units in that window counts as stuck, unless the height
					// changed by 1 or more.
					if ( mLastStuckTest > mStuckCheckTimer )
					{
						Vector3 lastMoveVec = mLastStuckPosition - myPos;
						lastMoveVec.y = 0f;
						
						if ( lastMoveVec.magnitude <= mStuckThreshold )
						{
							if ( System.Math.Abs( mLastStuckPosition.y - myPos.y ) < 1 )
							{
								OnStuck();
							}
						}
						
						// The reference point and timer restart after every check, whether or not
						// the entity was stuck.
						mLastStuckPosition = myPos;
						mLastStuckTest = 0f;
					}
				}
				
				// Scaling a zeroed vector keeps it zero, so an entity that is still turning does
				// not move.
				moveVec *= mSpeed;
			}

			// Add gravity to the velocity
			if ( !flyMode )
				verticalSpeed += Physics.gravity * msec;
			else
				verticalSpeed.y = 0f;

			// Downward speed is cleared on the ground so gravity does not keep building up while
			// standing; in fly mode vertical speed is held at 0.
			if ( this.IsGrounded && verticalSpeed.y < 0 )
				verticalSpeed.y = 0;

			// Walk and vertical speed are both velocities, so their sum is scaled by the time step
			// into this tick's displacement.
			CollisionFlags flags = this.Move( ( moveVec + verticalSpeed ) * msec );

			// Jump-Test
			mLastJumpTest += msec;
			// A jump is tried only when blocked sideways on the ground, with the target more than
			// 0.75 above the current height, and after at least mJumpCheckTimer; if the entity
			// also moved no more than mJumpThreshold horizontally since the last try, vertical
			// speed becomes 6 and gravity brings it back down.
			if ( ( flags & CollisionFlags.Sides ) != 0 && this.isGrounded
			    && mTarget.y - myPos.y > 0.75f && mLastJumpTest > mJumpCheckTimer )
			{
				Vector3 lastMoveVec = mLastJumpPosition - myPos;
				lastMoveVec.y = 0f;
				
				if ( lastMoveVec.magnitude <= mJumpThreshold )
				{
					if ( System.Math.Abs( mLastJumpPosition.y - myPos.y ) < 1 )
					{
						verticalSpeed.y = 6;
					}
				}
				
				mLastJumpPosition = myPos;
				mLastJumpTest = 0f;
			}

			// Only the horizontal part of the facing is applied, so the model yaws but never
			// pitches.
			Vector3 turnToward = lookDir;
			turnToward.y = 0f;
			this.transform.rotation = Quaternion.LookRotation( turnToward );
		}

		/// <summary>
		/// Searches without a fixed destination: start doubles as target, the heuristic is 0 and a
		/// PathCostReachTest built from targetCost is the goal test, with a budget of 2000 steps.
		/// </summary>
		protected bool InitRandomSearch( Vector3 start, float targetCost )
		{
			AStarSearch ps = new AStarSearch( entityManager.terrain
			                                  , start
			                                  , start
			                                  , 0
			                                  , SearchConnection.Instance
			                                  , new PathCostReachTest( targetCost )
			                                  );
			return RunSearch( ps, 2000 );		
		}
		
		protected bool InitPathSearch( Vector3 start, Vector3 target, float heuristicFactor, int steps )
		{
			AStarSearch ps = new AStarSearch( entityManager.terrain
			                                  , start
			                                  , target
			                                  , heuristicFactor
			                                  , SearchConnection.Instance
			                                 );
			return RunSearch( ps, steps );
		}
		
		/// <summary>
		/// Same zero-heuristic search, ending through a MaterialFoundTest over the given material
		/// ids.
		/// </summary>
		protected bool InitMaterialSearch( Vector3 start, Vector3 target, List<int> materialTargets, int steps )
		{
			AStarSearch ps = new AStarSearch( entityManager.terrain
			                                  , start
			                                  , target
			                                  , 0
			                                  , SearchConnection.Instance
			                                  , new MaterialFoundTest( materialTargets )
			                                 );
			return RunSearch( ps, steps );		
		}
		
		
		/// <summary>
		/// steps is the budget passed to Run. On success with a non-empty path the first node
		/// becomes the target, mHasTarget is set and the stuck timer restarts; a failed or empty
		/// search returns false and leaves mHasTarget as it was.
		/// </summary>
		protected bool RunSearch( AStarSearch ps, int steps )
		{
			mPathIndex = 0;
			if ( ps.Run( steps ) )
			{
				mPath = ps.PathResult;
				
				if ( mPath == null || mPath.Count == 0 )
				{
					return false;
				}
				
				mLastStuckTest = 0;
				mTarget = mPath[ mPathIndex ].mPosition;
				mHasTarget = true;
				
				return true;
			}
			
			return false;
		}

		protected bool FollowPath()
		{
			Vector3 myPos = this.transform.position;
			// Height is ignored in the arrival test because y is copied from the target;
			// sqrMagnitude below 0.1 means within about 0.32 units horizontally.
			myPos.y = mTarget.y;
			if ( ( mTarget - myPos ).sqrMagnitude < mSquaredDistanceThreshold )
			{
				if ( mPathIndex < mPath.Count - 1 )
				{
					mPathIndex++;
					PathNode node = mPath[ mPathIndex ];
					
					// The next node is rechecked against the terrain in case blocks changed since
					// the search; a blocked node or the end of the path returns false, which
					// subclasses treat as the walk being over.
					if ( !AStarSearch.IsWalkableIndex( entityManager.terrain, node.x, node.y, node.z, 0, 0, 0 ) )
					{
						return false; // current node no longer legal
					}
					
					mTarget = node.mPosition;
				}
				else
				{
					return false;
				}
			}
			
			// still valid 
			return true;
		}


		/// <summary>
		/// Comma-joined record of type number, position and rotation; EntityManager adds ';' after
		/// each one, and CreateEntitiesFromString reads field 0 as the type, 1-3 as position and
		/// 4-7 as rotation.
		/// </summary>
		public virtual string ToString()
		{
			string sPos = ValueStringConverter.ConvertToString( this.transform.position );
			string sRot = ValueStringConverter.ConvertToString( this.transform.rotation );
			
			string entityString = ( (int)mEntityType ) + "," + sPos + "," + sRot;
			
			return entityString;
		}
	}
}
