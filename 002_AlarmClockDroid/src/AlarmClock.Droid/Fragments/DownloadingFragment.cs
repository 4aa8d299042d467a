/*
 * Downloads an audio or video file into the app's files directory while a dialog shows a progress
 * bar and a percentage, then hands the result to the caller's AfterDownload handler.
 * OnCreateDialog builds the view and subscribes to progress reports, and OnStart starts the
 * download once. When the download ends, the FileName setter passes a list of values to
 * AfterDownload; the list includes Download_OnFinish, which the caller invokes to fill the bar and
 * close the dialog. A faulted download delivers a null path, and cancelling sets IsCancelled so
 * that no result is delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

using AlarmClock.Droid.Services;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.ViewModels;
using AlarmClock.MVVM.Support;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Media;


namespace AlarmClock.Droid.Fragments
{
    public class DownloadingFragment : DialogFragment
    {
        private ProgressBar progressBar;
        private TextView percentageText;
        private AlertDialog.Builder builder;

        private string url;
        private string fileName;
		
        private AudioFileModel audioFile;
        private VideoFileModel videoFile;
		
		/// <summary>
		/// Receives a List&lt;object&gt; as its sender and null event args, not an ordinary event
		/// source.
		/// </summary>
		private EventHandler AfterDownload;
		
        private int currentPosition;
        private long fileSize;

        /// <summary>
        /// Non-null once a download has started; OnStart checks it so that a restarted fragment
        /// does not download twice.
        /// </summary>
        CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Progress&lt;T&gt; posts ProgressChanged to the synchronization context that is current
        /// when this field is initialised.
        /// </summary>
        private Progress<DownloadBytesProgress> progressReporter = new Progress<DownloadBytesProgress>();
		
        // The system restores a shown fragment through this constructor, without its item and handler
        public DownloadingFragment()
        {
        }

        public DownloadingFragment(AudioFileModel audioFile, int currentPosition, EventHandler AfterDownload, long fileSize)
        {
            this.url = audioFile.MobileFileName;
            this.audioFile = audioFile;
            this.currentPosition = currentPosition;
            this.AfterDownload = AfterDownload;
            this.fileSize = fileSize;
        }

        /// <summary>
        /// Video files download from DownloadUrl, while audio files download from MobileFileName.
        /// </summary>
        public DownloadingFragment(VideoFileModel videoFile, int currentPosition, EventHandler AfterDownload, long fileSize)
        {
            this.url = videoFile.DownloadUrl;
            this.videoFile = videoFile;
            this.currentPosition = currentPosition;
            this.AfterDownload = AfterDownload;
            this.fileSize = fileSize;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Use the Builder class for convenient dialog construction
            builder = new AlertDialog.Builder(Activity);
            LayoutInflater inflater = Activity.LayoutInflater;
            View view = inflater.Inflate(Resource.Layout.DialogDownload, null);

            progressBar = view.FindViewById<ProgressBar>(Resource.Id.DD_ProgressBar);
            progressBar.Progress = 0;
            progressReporter.ProgressChanged += Progress_OnProgressChanged;

            percentageText = view.FindViewById<TextView>(Resource.Id.DD_PercentageText);

            builder.SetView(view)
                .SetNegativeButton("Cancel", Cancel_OnClick);

            return builder.Create();
        }

        public override void OnStart()
        {
            base.OnStart();

            // Without a handler the result would have nowhere to go, so a restored fragment closes
            // instead. The continuation runs only for a faulted task and sets a null path; a
            // cancelled task does not run it.
            if (AfterDownload == null)
                Dismiss();
            else if (cancellationTokenSource == null)
                Download().ContinueWith(t => FileName = null, TaskContinuationOptions.OnlyOnFaulted);
        }

        public string FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
                
                // The receiver depends on this order: position, the audio or video model, the
                // saved path, the finish handler, then the file size.
                var args = new List<object> { currentPosition,
                                              (audioFile != null) ? audioFile as object : videoFile as object,
                                              value, 
                                              new EventHandler (Download_OnFinish),
                                              fileSize };
                                                  
                if (!IsCancelled)
                    AfterDownload(args, null);
            }
        }
		
        private void Download_OnFinish(object sender, EventArgs args)
        {
            progressBar.Progress = 100;

            Dismiss();
        }

        private void Cancel_OnClick(object sender, DialogClickEventArgs args)
        {
            if (cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel(true);
                IsCancelled = true;
            }

            Dismiss();
        }

        private void Progress_OnProgressChanged(object sender, DownloadBytesProgress args)
        {
            // Any exception raised while updating the views is swallowed here.
            try
            {
                if (!IsCancelled)
                {
                    // A PercentComplete of 0.456 gives 45. Values above 99 are not shown, so 100
                    // appears only through Download_OnFinish.
                    int percentage = (int)((100f) * args.PercentComplete);

                    if (percentage <= 99)
                    {
                        progressBar.Progress = (int)((100f) * args.PercentComplete);

                        Activity.RunOnUiThread(() =>
                        {
                            percentageText.Text = string.Format("{0}%", percentage);
                        });
                    }
                }
                else
                {
                    // A report that arrives after cancellation cancels again and closes the
                    // dialog.
                    Cancel_OnClick(null, null);
                }
            }
            catch (Exception)
            {
                // No op...
            }
        }
		
        public bool IsCancelled { get; set; }

        private async Task Download()
        {
            cancellationTokenSource = new CancellationTokenSource();

            // ConfigureAwait(false) means the FileName setter, and therefore AfterDownload, runs
            // off the UI thread.
            FileName = await DownloadService.DownloadAsync(Activity.FilesDir.AbsolutePath, progressReporter, url, cancellationTokenSource.Token).ConfigureAwait(false);
        }
    }
}
