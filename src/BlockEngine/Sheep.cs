/*
 * Drives a sheep with the shared idle, search, walk loop: a random-cost path search starts
 * walking, the end of the path or a blocked node switches to idle, and after a random pause it
 * searches again. Goat reuses this logic. PlaySound and AfterAnimationUpdate are empty hooks
 * called every tick.
 */
using UnityEngine;

namespace BlockEngine
{
	public class Sheep : BaseEntity
	{
		enum SheepFSM
		{
			Idle,
			SearchNewTarget,
			SearchNewTarget_Old,
			Walking
		}
		
		protected string mSheepSound;
		float mLastSoundTime;
		float mNextSoundTime;
		
		SheepFSM mCurrentState;
		float mLastStateChange; // for state change after arrive at place and wait
		float mNextStateChange;

		public Sheep()
		{
		}
		
		void Start()
		{
			mEntityType = EntityType.Sheep;
			
			mSheepSound = "sheepsound";
			mSpeed = 1f;
			mAnimationSpeed = 1.5f;
			this.transform.forward = Vector3.back;
		}
		
		public override void AfterAnimationUpdate(float msec)
		{
		}

		void PlaySound()
		{
		}


		public override void OnStuck()
		{
			// Only interrupts walking; an idle or searching sheep ignores stuck reports.
			if ( mCurrentState == SheepFSM.Walking )
				mCurrentState = SheepFSM.SearchNewTarget;
		}
		
		public override void UpdateEntity (float msec)
		{
			mLastSoundTime += msec;
			mLastStateChange += msec;
			
			PlaySound();

			switch ( mCurrentState )
			{
				case SheepFSM.SearchNewTarget:
					// Random path cost goal from 0 to 20; a failed search keeps this state for a
					// retry.
					if ( InitRandomSearch( transform.position, (float)(20 * entityManager.terrain.NonDetermRand.NextDouble()) ) )
					{
						mCurrentState = SheepFSM.Walking;
						SetAnimation( "walk" );
					}
					break;
					
				case SheepFSM.Walking:
					if ( !FollowPath() )
					{
						mCurrentState = SheepFSM.Idle;
						mHasTarget = false;
						mLastStateChange = 0;
						// Idle pause of a random 0 to 5 time units.
						mNextStateChange = (float)entityManager.terrain.NonDetermRand.NextDouble() * 5;
						SetAnimation( "idle" );
					}
					break;
				default:
					if ( mLastStateChange > mNextStateChange )
					{
						mLastStateChange = 0;
						mCurrentState = SheepFSM.SearchNewTarget;
					}
					break;
			}
			
			base.UpdateEntity( msec );
		}
	}
}
