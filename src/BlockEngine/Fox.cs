/*
 * Runs a fox as an idle, search, walk loop on top of BaseEntity movement: after a random wait it
 * searches a random path and walks it until the path ends, a node is blocked or it gets stuck. The
 * state starts as Idle with no wait, so the first tick already switches to searching.
 */
using UnityEngine;

namespace BlockEngine
{
	public class Fox : BaseEntity
	{
		enum FoxFSM
		{
			Idle,
			SearchNewTarget,
			Walking
		}

		float mLastSoundTime;
		float mNextSoundTime;

		FoxFSM mCurrentState;
		float mLastStateChange; // for state change after arrive at place and wait
		float mNextStateChange;

		public Fox()
		{
		}
		
		void Start()
		{
			mEntityType = EntityType.Fox;
			
			// Twice the base speed, with animations at 0.75 speed.
			mSpeed = 2f;
			mAnimationSpeed = 0.75f;
			this.transform.forward = Vector3.back;
		}
		
		public override void OnStuck()
		{
			if ( mCurrentState == FoxFSM.Walking )
				mCurrentState = FoxFSM.SearchNewTarget;
		}
		
		public override void UpdateEntity( float msec )
		{

				mLastSoundTime += msec;
				mLastStateChange += msec;

				switch ( mCurrentState )
				{
					case FoxFSM.SearchNewTarget:
						// Random path cost goal from 0 to 20; a failed search keeps this state and
						// retries next tick.
						if ( InitRandomSearch( transform.position, (float)(20 * entityManager.terrain.NonDetermRand.NextDouble()) ) )
						{
							mCurrentState = FoxFSM.Walking;
							SetAnimation( "Walk" );
						}
						break;
						
					case FoxFSM.Walking:
						if ( !FollowPath() )
						{
							mCurrentState = FoxFSM.Idle;
							mHasTarget = false;
							mLastStateChange = 0;
							// Waits a random 0 to 5 time units before searching again.
							mNextStateChange = (float)entityManager.terrain.NonDetermRand.NextDouble() * 5;
							SetAnimation( "Idle" );
						}
						break;
					default:
						if ( mLastStateChange > mNextStateChange )
						{
							mLastStateChange = 0;
							mCurrentState = FoxFSM.SearchNewTarget;
						}
						break;
			}

			base.UpdateEntity( msec );
		}
	}
}
