/*
 * Same idle, search, walk loop as the fox, but faster at speed 3, with shorter idle pauses and
 * lowercase "walk" and "idle" clip names. Getting stuck while walking sends it back to searching.
 */
using UnityEngine;

namespace BlockEngine
{
	public class Rabbit : BaseEntity
	{
		enum RabbitFSM
		{
			Idle,
			SearchNewTarget,
			Walking
		}
		
		string mRabbitSound;
		float mLastSoundTime;
		float mNextSoundTime;
		
		RabbitFSM mCurrentState;
		float mLastStateChange; // for state change after arrive at place and wait
		float mNextStateChange;
		
		bool firstTarget = true;
		
		public Rabbit()
		{
		}
		
		void Start()
		{
			mEntityType = EntityType.Rabbit;
			
			mSpeed = 3f;
			mAnimationSpeed = 1.0f;
			this.transform.forward = Vector3.back;
		}

		public override void OnStuck()
		{
			if ( mCurrentState == RabbitFSM.Walking )
				mCurrentState = RabbitFSM.SearchNewTarget;
		}
		
		public override void UpdateEntity (float msec)
		{
			mLastSoundTime += msec;
			mLastStateChange += msec;
			
			switch ( mCurrentState )
			{
				case RabbitFSM.SearchNewTarget:
					// Random path cost goal from 0 to 20; a failed search retries on the next
					// tick.
					if ( InitRandomSearch( transform.position, (float)(20 * entityManager.terrain.NonDetermRand.NextDouble()) ) )
					{
						mCurrentState = RabbitFSM.Walking;
						SetAnimation( "walk" );
					}
					break;
					
				case RabbitFSM.Walking:
					if ( !FollowPath() )
					{
						mCurrentState = RabbitFSM.Idle;
						mHasTarget = false;
						mLastStateChange = 0;
						// The idle pause lasts a random 0 to 2 time units.
						mNextStateChange = ( float )entityManager.terrain.NonDetermRand.NextDouble() * 2;
						SetAnimation( "idle" );
					}
					break;
				default:
					if ( mLastStateChange > mNextStateChange )
					{
						mLastStateChange = 0;
						mCurrentState = RabbitFSM.SearchNewTarget;
					}
					break;
			}
			
			base.UpdateEntity( msec );
		}
	}
}
