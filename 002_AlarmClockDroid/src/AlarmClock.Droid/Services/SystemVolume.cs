/*
 * Controls one audio stream's volume through AudioManager. It records the stream's level when
 * constructed, can raise the stream to its maximum, and can later restore the recorded level. The
 * same notification flags are passed with every change.
 */
using Android.Content;
using Android.Media;
using Android.Runtime;
using Java.Lang;

namespace AlarmClock.Droid.Services
{
    public class SystemVolume
    {
        private Context context;
        private AudioManager audioManager;

        private Stream streamType;
        private int index;
        private VolumeNotificationFlags flags;

        private int defaultIndex;

        public SystemVolume(Context context, Stream streamType, int index, VolumeNotificationFlags flags)
        {
            this.context = context;
            this.audioManager = (AudioManager)context.GetSystemService(Context.AudioService);

            this.streamType = streamType;
            this.index = index;
            this.flags = flags;

            // Read only once, here, so SetStreamDefaultVolume restores the level from construction
            // time, not any later one.
            defaultIndex = GetStreamVolume();
        }

        [Register("setStreamVolume", "(III)V", "GetStreamVolume_IIIHandler")]
        private void SetStreamVolume()
        {
            audioManager.SetStreamVolume(streamType, index, flags);
        }

        public void SetStreamMaxVolume()
        {
            // The maximum is queried on each call for the stored stream type.
            audioManager.SetStreamVolume(streamType, audioManager.GetStreamMaxVolume(streamType), flags);
        }

        public void SetStreamDefaultVolume()
        {
            audioManager.SetStreamVolume(streamType, defaultIndex, flags);
        }

        [Register("getStreamVolume", "(I)I", "GetGetStreamVolume_IHandler")]
        private int GetStreamVolume()
        {
            return audioManager.GetStreamVolume(streamType);
        }

        [Register("getStreamMaxVolume", "(I)I", "GetGetStreamMaxVolume_IHandler")]
        private int GetStreamMaxVolume()
        {
            return audioManager.GetStreamMaxVolume(streamType);
        }
    }
}
