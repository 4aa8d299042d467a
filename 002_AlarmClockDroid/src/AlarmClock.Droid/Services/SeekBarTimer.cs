using System;
using Android.OS;
using Android.Widget;

namespace AlarmClock.Droid.Services
{
	/// <summary>
	/// Timer that advances a seek bar, either counting down or following a video's playback position.
	/// OnTick is called after every countDownInterval milliseconds
	/// </summary>
	public class SeekBarTimer : CountDownTimer
	{
		SeekBar seekBar;
		long millisInFuture;
		long countDownInterval;
		int seekBarBeginValue;
		VideoView videoView;


		public SeekBarTimer(long millisInFuture, long countDownInterval, SeekBar seekBar, VideoView videoView = null) : base(millisInFuture, countDownInterval)
		{
			this.seekBar = seekBar;
			this.millisInFuture = millisInFuture;
			this.countDownInterval = countDownInterval;
			seekBarBeginValue = seekBar.Progress;
			this.videoView = videoView;
		}


		public override void OnFinish()
		{
      // Snaps to Max because the last tick can fire before the time fully runs out.
      seekBar.Progress = seekBar.Max;
		}


		public override void OnTick(long millisUntilFinished)
		{
      
			// Without a video, progress counts in milliseconds: Max 10000, start 2000 and 4000 ms
			// left gives 8000. With a video, progress follows CurrentPosition.
			seekBar.Progress = videoView == null ? seekBar.Max - (int)millisUntilFinished + seekBarBeginValue : videoView.CurrentPosition;
		}
		
  }
  
}
