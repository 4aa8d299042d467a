/*
 * Holds the logic shared by the media picker's lists, generic over the item model. A tap on a
 * random item selects it at once. Any other item opens a MediaDialogFragment offering Select and
 * Preview, plus Download for remote items. Select clears the selected item across both the audio
 * and video lists of the view model, brackets the new title, and stores the choice as a PowerNap
 * or on the Alarm. Download checks the remote size against the download limit before handing over
 * to DownloadingFragment; its callback AfterDownload stores the file as local Media and turns the
 * item local. Subclasses supply the rows, the download address and the preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Android.App;
using Android.Widget;
using AlarmClock.Droid.Fragments;
using AlarmClock.Droid.Services;
using AlarmClock.Droid.Views;
using AlarmClock.MVVM;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Platform;

namespace AlarmClock.Droid.Adapters
{
    /// <summary>
    /// What the audio list and the video grid of the media picker share: a tap on an item offers to select,
    /// preview or download it; the selection is stored on the alarm or the power nap and shown as [ TITLE ];
    /// a downloaded item is kept as local media.
    /// </summary>
    public abstract class MediaItemAdapter<T> : BaseAdapter where T : class, IMediaFileModel
    {
        protected readonly BaseView context;
        protected readonly SettingsAudioVideoViewModel viewModel;
        protected ObservableCollection<T> items;
        private readonly NetworkReceiver networkReceiver;
        /// <summary>
        /// True for the audio list. It is stored as IsAudio on the saved choice and on downloaded
        /// media.
        /// </summary>
        private readonly bool isAudio;

        protected MediaItemAdapter(Activity context, ObservableCollection<T> items, SettingsAudioVideoViewModel viewModel, NetworkReceiver networkReceiver, bool isAudio)
        {
            // The activity must be a BaseView, or this cast throws; its FilesDir, FragmentManager
            // and RunOnUiThread are used throughout.
            this.context = (BaseView)context;
            this.items = items;
            this.viewModel = viewModel;
            this.networkReceiver = networkReceiver;
            this.isAudio = isAudio;
            // The adapter stays subscribed until ReleaseResources removes the handler.
            networkReceiver.ConnectionStatusChanged += Network_OnStatusChanged;
        }

        protected abstract string DownloadUrl(T file);

        protected abstract void Preview(T file);

        public override int Count
        {
            get { return items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // Rows are identified by position only.
            return position;
        }

        public void SetItems(ObservableCollection<T> items)
        {
            // No redraw happens here; the new items appear on the next NotifyDataSetChanged.
            this.items = items;
        }

        public void ReloadResources()
        {
            // Removing before adding leaves exactly one subscription, whether or not
            // ReleaseResources ran earlier, because removing an absent handler does nothing.
            networkReceiver.ConnectionStatusChanged -= Network_OnStatusChanged;
            networkReceiver.ConnectionStatusChanged += Network_OnStatusChanged;
            NotifyDataSetChanged();
        }

        public virtual void ReleaseResources()
        {
            networkReceiver.ConnectionStatusChanged -= Network_OnStatusChanged;
        }

        // Remote thumbnails and previews depend on the connection: show the items again when it changes.
        private void Network_OnStatusChanged(object sender, EventArgs args)
        {
            // Adapter notifications are sent on the UI thread.
            context.RunOnUiThread(NotifyDataSetChanged);
        }

        protected Android.Net.Uri MediaUri(T file)
        {
            // A local item is read by its FileName under the app's files folder, and a remote one
            // streams from MobileFileName.
            return Android.Net.Uri.Parse(file.IsLocal ? Path.Combine(context.FilesDir.AbsolutePath, file.FileName) : file.MobileFileName);
        }

        protected static string WithoutBrackets(string title)
        {
            // Strips brackets and spaces from both ends, so "[ Rain ]" becomes "Rain" and a title
            // without brackets is left unchanged.
            return title.Trim('[', ']', ' ');
        }

        protected void Item_OnClick(int position)
        {
            T file = items[position];
            // Random items are selected straight away, without the dialog.
            if (file.IsRandom)
            {
                Select(position);
                return;
            }

            // The option index is what the handler below switches on: 0 selects, 1 previews, and
            // anything else downloads, which only remote items offer.
            string[] options = file.IsLocal ? new[] { "Select", "Preview" } : new[] { "Select", "Preview", "Download" };
            // The dialog receives the tapped position and the index of the currently selected
            // item, or -1 if none is selected. The answer acts on the dialog's PositionNew, not on
            // the tapped position.
            var dialog = new MediaDialogFragment(options, position, items.ToList().FindIndex(f => f.IsSelected));
            dialog.Dialog_OnSelectItem = (sender, args) =>
            {
                if (args.Which == 0)
                    Select(dialog.PositionNew);
                else if (args.Which == 1)
                    Preview(items[dialog.PositionNew]);
                else
                    Download(dialog.PositionNew);
            };
            dialog.Show(context.FragmentManager.BeginTransaction(), "MediaDialog");
        }

        private void Select(int position)
        {
            // The selection spans both lists, so choosing audio clears a selected video and vice
            // versa; each cleared title loses its brackets.
            foreach (IMediaFileModel other in viewModel.AudioFiles.Cast<IMediaFileModel>().Concat(viewModel.VideoFiles).Where(f => f.IsSelected))
            {
                other.IsSelected = false;
                other.Title = WithoutBrackets(other.Title);
            }

            T file = items[position];
            string title = WithoutBrackets(file.Title);
            file.IsSelected = true;
            // Brackets mark the chosen item. Stripping them first keeps a reselected title from
            // getting doubled brackets.
            file.Title = "[ " + title + " ]";

            // A random item is stored by its bare title, a local one by its file name, and a
            // remote one by its mobile address.
            string fileName = file.IsRandom ? title : (file.IsLocal ? file.FileName : file.MobileFileName);
            if (viewModel.IsPowerNap)
            {
                // The power nap holds a single choice, so the old data is cleared before the new
                // choice is added.
                viewModel.ClearPowerNapData();
                viewModel.AddNewPowerNapData(new PowerNap
                {
                    IsAudio = isAudio, FileName = fileName, IsRandom = file.IsRandom, MediaId = file.MediaId, RemoteMediaId = file.RemoteMediaId,
                    MobileContentUrl = file.MobileFileName, IsRRated = file.IsRContent, IsForEveryone = file.IsForEveryone
                });
            }
            else
            {
                // RemoteMediaTitle is kept only when the item has a remote id; the other fields
                // mirror the power nap case.
                viewModel.UpdateAlarm(new Alarm
                {
                    IsAudio = isAudio, FileName = fileName, IsRandom = file.IsRandom, MediaId = file.MediaId, RemoteMediaId = file.RemoteMediaId,
                    MobileContentUrl = file.MobileFileName, RemoteMediaTitle = file.RemoteMediaId != 0 ? title : null,
                    IsRRated = file.IsRContent, IsForEveryone = file.IsForEveryone
                });
            }

            // Redraws so the brackets and highlighting move to the new item.
            NotifyDataSetChanged();
        }

        private async void Download(int position)
        {
            T file = items[position];
            var loading = new LoadingFragment();
            loading.Show(context.FragmentManager.BeginTransaction(), "Loading");
            // The loading fragment covers the size request and is dismissed once the size is
            // known.
            long fileSize = await DownloadService.RemoteFileSizeAsync(DownloadUrl(file));
            loading.Dismiss();

            DownloadLimit downloadLimit = Mvx.Resolve<IDownloadLimitService>().Get();
            // Counts only media the user downloaded, leaving out bundled items (FromResource).
            // With a limit of 500, 420 already downloaded and a file of size 100, the total is 520
            // > 500, so the download is refused.
            long downloaded = Mvx.Resolve<IMediaDataService>().GetAll().Where(m => m.IsLocal && !m.FromResource).Sum(m => m.Size);
            // A null limit means no check is made.
            if (downloadLimit != null && downloaded + fileSize > downloadLimit.Limit)
            {
                Toast.MakeText(context, "Not enough room left under the download limit.\nRaise it in Manage Downloads.", ToastLength.Long).Show();
                return;
            }

            // Audio and video use different DownloadingFragment constructors, and AfterDownload is
            // handed over as the callback.
            DownloadingFragment downloading = file is AudioFileModel audio
                ? new DownloadingFragment(audio, position, new EventHandler(AfterDownload), fileSize)
                : new DownloadingFragment(file as VideoFileModel, position, new EventHandler(AfterDownload), fileSize);
            downloading.Show(context.FragmentManager.BeginTransaction(), "Downloading");
        }

        // Called by DownloadingFragment with { position, file, fileName, finish handler, fileSize }.
        private void AfterDownload(object sender, EventArgs args)
        {
            var downloaded = (List<object>)sender;
            context.RunOnUiThread(() =>
            {
                var fileName = (string)downloaded[2];
                // A null file name means the download produced no file; nothing is recorded, but
                // the finish handler still runs.
                if (fileName != null)
                {
                    int position = (int)downloaded[0];
                    var file = (T)downloaded[1];
                    var media = new Media
                    {
                        Filename = Path.GetFileName(fileName), Title = WithoutBrackets(file.Title), IsLocal = true, FromResource = false,
                        IsAudio = isAudio, MediaTypeId = MyGlobals.MediaTypeId, Category = file.Category, IsRRated = file.IsRContent,
                        IsForEveryone = file.IsForEveryone, DownloadedId = file.RemoteMediaId, Size = (long)downloaded[4]
                    };
                    // media.Id is read after Insert and given to the item as its MediaId.
                    Mvx.Resolve<IMediaDataService>().Insert(media);

                    file.IsLocal = true;
                    file.FileName = media.Filename;
                    file.MediaId = media.Id;
                    file.DownloadedId = media.DownloadedId;
                    // Clearing the remote id and address makes the item local for Select and
                    // MediaUri, which now resolve to FileName under the files folder.
                    file.RemoteMediaId = 0;
                    file.MobileFileName = null;
                    // A selected item is selected again, so the stored alarm or power nap points
                    // at the local file instead of the remote address.
                    if (file.IsSelected)
                        Select(position);
                }

                ((EventHandler)downloaded[3])(this, EventArgs.Empty);
                // The redraw shows the item as local, so Download is no longer offered for it.
                NotifyDataSetChanged();
            });
        }
    }
}
