// Stand-in for the audio toolkit's AudioObject: one playing item that ends (and is destroyed) when its clip's time has passed.
using UnityEngine;

public class AudioObject : MonoBehaviour
{
	public string audioID = "";
	public float pan;

	bool mPlaying;
	float mStartTime;
	float mLength;
	float mPausedAt = -1f;

	public bool IsPaused { get { return mPlaying && mPausedAt >= 0f; } }

	internal void StartPlaying(float length)
	{
		mLength = length;
		mStartTime = Time.time;
		mPlaying = true;
	}

	/// Playing and not paused, with clip time left.
	public bool IsPlaying() { return mPlaying && !IsPaused && Time.time - mStartTime < mLength; }

	internal void Pause() { if (mPlaying && !IsPaused) mPausedAt = Time.time; }

	/// Resumes where it was paused: the paused time does not count towards the clip length.
	internal void Unpause()
	{
		if (!IsPaused) return;
		mStartTime += Time.time - mPausedAt;
		mPausedAt = -1f;
	}

	internal void Stop()
	{
		if (!mPlaying) return;
		mPlaying = false;
		Destroy(gameObject);
	}

	void Update()
	{
		if (mPlaying && !IsPaused && Time.time - mStartTime >= mLength) Stop();
	}
}
