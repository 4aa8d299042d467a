/*
 * Counts down for a set time and then raises Media_OnTimeElapsed, passing the audio player or
 * video view it was built with as the sender so the handler knows which media to act on. OnTick
 * only writes a debug log.
 */
using System;
using Android.Media;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace AlarmClock.Droid.Services
{
    public class MediaTimer : CountDownTimer
    {
        private MediaPlayer mediaPlayer;
        private VideoView video;

        /// <summary>
        /// Set only by the video constructor; it decides which stored object is passed as the
        /// sender.
        /// </summary>
        private bool IsVideo;

        public EventHandler Media_OnTimeElapsed;

        public MediaTimer(long millisInFuture, long countDownInterval, MediaPlayer mediaPlayer)
            : base(millisInFuture, countDownInterval)
        {
            this.mediaPlayer = mediaPlayer;
        }

        public MediaTimer(long millisInFuture, long countDownInterval, VideoView video)
            : base(millisInFuture, countDownInterval)
        {
            this.video = video;
            this.IsVideo = true;
        }

        public override void OnFinish()
        {
            Log.Debug("Lotus Motion Alarm Clock", "OnFinish()");

            // With no subscriber, the countdown ends without any effect.
            if (Media_OnTimeElapsed != null)
            {
                if (IsVideo)
                    Media_OnTimeElapsed(video, null);
                else
                    Media_OnTimeElapsed(mediaPlayer, null);
            }
        }

        public override void OnTick(long millisUntilFinished)
        {
            Log.Debug("Lotus Motion Alarm Clock", "OnTick(long millisUntilFinished)");
        }
    }
}
