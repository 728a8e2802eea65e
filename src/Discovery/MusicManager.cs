/*
 * Plays a time-of-day soundtrack. Start fills a song list and a playlist keyed by hour, then
 * CompilePlayList adds an end marker after each song. Each frame, Update takes the sky's horizon
 * time modulo 24 and looks it up in the playlist, starting the matching song only when the result
 * changes. mLastSongID holds the last lookup. Stop and PlayMusicInstantly switch the playlist off,
 * and StartPlaying switches it back on.
 */
using UnityEngine;
using System.Collections.Generic;
using NWCommon.Container;

namespace Discovery
{
    public class MusicManager : MonoBehaviour
    {
		#region fields

		public float mMSec = 0;
		public bool mUsePlaylist = false;

		/// <summary>
		/// -1 means no song. Resetting it to -1 makes the next Update start the current song again,
		/// even if it matches the one last looked up.
		/// </summary>
		public int mLastSongID = -1;
		
		BinaryArray<float, int> mPlayList = new BinaryArray<float, int>();
		List<string> mSongs = new List<string>();

		#endregion
		
		#region logic

		void Update()
        {
            if (AudioController.IsMusicPaused())
                return;

			if (!mUsePlaylist)
			{
				mLastSongID = -1;							
				return;
			}
			
			mMSec = Game.instance.sky.HorizonTime % 24;
			
			// -1 comes back where an end marker from CompilePlayList matches, which gives silence
			// until the next song start.
			int songToPlay = mPlayList.Search(mMSec);			

			if (mLastSongID != songToPlay)
			{
				if (songToPlay != -1)
				{
					string playSong = mSongs[songToPlay];
					
					if (!AudioController.IsPlaying(playSong))
						AudioController.PlayMusic(playSong);
				}
				
				mLastSongID = songToPlay;
				
			}
		}

		public void Pause()
        {
            AudioController.PauseMusic(1f);
        }

        public void Resume()
        {
            AudioController.UnpauseMusic(1f);
        }

		public void Stop()
		{
			// Clearing the flag first stops Update from starting another playlist song over the
			// stopped music.
			mUsePlaylist = false;
			AudioController.StopMusic(1f);
		}
		
		public void StartPlaying()
		{
            if (AudioController.IsMusicPaused())
                Resume();
			
			mUsePlaylist = true;
		}
	
		public void PlayMusicInstantly(string audioID)
		{
			Stop();
			
			if (!AudioController.IsPlaying(audioID))				
				AudioController.PlayMusic(audioID);			
		}
		
		public BinaryArray<float, int> PlayList
		{
			get { return mPlayList; }
		}
		
		public List<string> Songs
		{
			get { return mSongs; }
		}
	
		void Start()
		{
			Songs.Add("jenniestheme");
			Songs.Add("maintheme2");
			Songs.Add("nighttheme");
	
			PlayList.Add(0, 2);
			PlayList.Add(4, 0);
			PlayList.Add(8, 0);
			PlayList.Add(12, 1);
			PlayList.Add(16, 1);
			PlayList.Add(20, 2);
	
			CompilePlayList(60);
			
		}
		
		public void CompilePlayList(float timeDivider)
		{
			int i = 0;
			
			// Copies are taken because the loop below adds end markers to mPlayList while it reads
			// these lists.
			List<float> timeList = new List<float>(PlayList.KeyList);			
			List<int> songList = new List<int>(PlayList.ValueList);
			
			foreach (int songID in songList)
			{
				string songName = mSongs[songID];
				float hourOfSongStart = timeList[i];
				
				AudioItem audioItem = AudioController.GetAudioItem(songName);
				
				// A 120-second clip with timeDivider 60 spans 2 hours, so a song starting at hour
				// 4 gets an end marker at hour 6.
				float songLength = audioItem.subItems[0].Clip.length / timeDivider;
				
				float hourOfSongEnd = hourOfSongStart + (songLength); 
				
				i++;
				mPlayList.Add(hourOfSongEnd, -1);
			}		
		}

		#endregion


	}
}
