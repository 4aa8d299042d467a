/*
 * Runs an Android screen where the user sets a storage cap for downloaded media and can delete
 * what has been downloaded. OnCreate builds and scales the UI and decodes some background bitmaps
 * on worker tasks, posting each back to the UI thread. It then measures free space in the app's
 * files directory and totals the sizes of downloaded media, showing both on a seekbar whose units
 * are 100000 bytes. OnResume attaches the seekbar and clear-button handlers, and OnPause detaches
 * them. Moving the seekbar writes a new byte limit through the download-limit service, and the
 * clear button deletes downloaded files after a confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.ViewModels;
using MvvmCross.Platform;
using Android.OS;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Graphics;

namespace AlarmClock.Droid.Views
{
    [Activity(Label = "SUNRISE ALARM"
       , Theme = "@style/Theme.Default"
       , ScreenOrientation = ScreenOrientation.Landscape)]
    public class ManageDownloadsView : BaseView
    {
        private DownloadSeekbar downloadSeekbar;
        private ImageButton btnClearDownloads;
        private TextView txtLimit;
        private IMediaDataService _downloadedContentService;
        private IDownloadLimitService _downloadLimitService;

        /// <summary>
        /// Free bytes in the app's files directory, measured once in OnCreate.
        /// </summary>
        long availableSpace;
        /// <summary>
        /// Limit in bytes as read in OnCreate; the seekbar handler works on a freshly fetched
        /// DownloadLimit and does not update this field.
        /// </summary>
        long limit;
        /// <summary>
        /// Total bytes of downloaded media; the confirmed clear action sets it to zero so later
        /// limit updates show nothing used.
        /// </summary>
        long dataSize;

        /// <summary>
        /// Casts the base view's ViewModel, so it throws InvalidCastException if this view is bound
        /// to a different view model type.
        /// </summary>
        private ManageDownloadsViewModel VM
        {
            get { return (ManageDownloadsViewModel)ViewModel; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ManageDownloads);
            Intent.AddFlags(ActivityFlags.ClearTop);
            FindViewById<TextView>(Resource.Id.textView1).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.textView3).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.textView4).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.textView5).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.txtStartMemory).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.txtEndMemory).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.txtUsedMemory).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            FindViewById<TextView>(Resource.Id.txtAvailableMemory).SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            btnClearDownloads = FindViewById<ImageButton>(Resource.Id.btnClearDownloads);
            txtLimit = FindViewById<TextView>(Resource.Id.txtLimit);

            _downloadedContentService = Mvx.Resolve<IMediaDataService>();
            _downloadLimitService = Mvx.Resolve<IDownloadLimitService>();
            // The gears video only plays when the layout background is background_1.
            if ((Resource.Drawable.background_1) == LayoutBackgroundImageId)
            {
                VideoView picture_of_gears = FindViewById<VideoView>(Resource.Id.picture_of_gears);
                StartGears(picture_of_gears);
            }
            float baseWidthRatio = (float)MyGlobals.screenWidth / MyGlobals.baseScreenWidth;
            float baseHeightRatio = (float)MyGlobals.screenHeight / MyGlobals.baseScreenHeight;
            float densityRatio = MyGlobals.density / MyGlobals.baseDensity;
            // Takes the smaller of the two ratios so scaled sizes fit both dimensions; for
            // example, a width ratio of 1.5 and a height ratio of 1.2 give 1.2.
            float commonRatio = (baseHeightRatio < baseWidthRatio) ? baseHeightRatio : baseWidthRatio;
            using (RelativeLayout.LayoutParams param = new RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent))
            {
                int marginInPx = (int)(37 * baseWidthRatio);
                int marginInPxLeft = (int)(37 * baseWidthRatio);
                param.LeftMargin = -marginInPxLeft;
                param.RightMargin = -marginInPx;

                downloadSeekbar = FindViewById<DownloadSeekbar>(Resource.Id.downloadSeekbar);
                // Only the small and normal screen-size classes get the extra top and bottom
                // margins.
                if ((((int)Resources.Configuration.ScreenLayout & (int)ScreenLayout.SizeMask) == (int)ScreenLayout.SizeNormal) || (((int)Resources.Configuration.ScreenLayout & (int)ScreenLayout.SizeMask) == (int)ScreenLayout.SizeSmall))
                {
                    param.TopMargin = (int)(baseHeightRatio * 15);
                    param.BottomMargin = (int)(baseHeightRatio * 50);
                }
                // Max and Progress are set again further down, once free space and the limit are
                // known.
                downloadSeekbar.Max = 1000;
                downloadSeekbar.Progress = 0;
            }

            using (var background = new BitmapDrawable(Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.settingsLayout).SetBackgroundDrawable(background);
                background.Dispose();
            }
            using (var menubackground = new BitmapDrawable(Session.SettingsMenuBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.menuView).SetBackgroundDrawable(menubackground);
                menubackground.Dispose();
            }
            FindViewById<ImageButton>(Resource.Id.btnBack).SetBackgroundDrawable(Session.backDrawable);
            
            try
            {
                // The bitmap is decoded on a pool task to keep it off the UI thread; the view can
                // only be changed on the UI thread, hence RunOnUiThread.
                Task.Factory.StartNew(() =>
                {
                    Bitmap temp = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ScanBg);
                    RunOnUiThread(() =>
                    {
                        using (var centerDrawable = new BitmapDrawable(temp))
                        {
                            FindViewById<ImageView>(Resource.Id.ivStart).SetBackgroundDrawable(centerDrawable);
                        }
                        temp.Dispose();
                    });
                });
            }
            catch (Exception e)
            {
                string we = e.Message;
            }
            try
            {
                Task.Factory.StartNew(() =>
                {
                    Bitmap temp = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ScanBg);
                    RunOnUiThread(() =>
                    {
                        using (var centerDrawable = new BitmapDrawable(temp))
                        {
                            FindViewById<ImageView>(Resource.Id.ivEnd).SetBackgroundDrawable(centerDrawable);
                        }
                        temp.Dispose();
                    });
                });
            }
            catch (Exception e)
            {
                string we = e.Message;
            }
            // Sizes are in raw pixels scaled by commonRatio; a ratio of 1.2 gives about 23.96 px.
            FindViewById<TextView>(Resource.Id.txtUsedMemory).SetTextSize(ComplexUnitType.Px, commonRatio * 19.96875f);
            FindViewById<TextView>(Resource.Id.txtAvailableMemory).SetTextSize(ComplexUnitType.Px, commonRatio * 19.96875f);
            try
            {
                Task.Factory.StartNew(() =>
                {
                    Bitmap temp = BitmapFactory.DecodeResource(Resources, Resource.Drawable.backbutton);
                    RunOnUiThread(() =>
                    {
                        using (var backDrawable = new BitmapDrawable(temp))
                        {
                            FindViewById<ImageView>(Resource.Id.btnClearDownloads).SetBackgroundDrawable(backDrawable);
                        }
                        temp.Dispose();
                    });
                });
            }
            catch (Exception e)
            {
                string we = e.Message;
            }

            // AvailableBlocks times BlockSize gives free bytes. The cast to long happens before
            // multiplying, so the product is computed in long rather than int.
            StatFs stat = new StatFs(Application.Context.FilesDir.AbsolutePath); 
            availableSpace = (long)stat.AvailableBlocks * stat.BlockSize; 
            // One seekbar step is 100000 bytes; for example, 2,000,000,000 free bytes give a Max
            // of 20000.
            downloadSeekbar.Max = (int)(availableSpace / 100000L);

            // Only media stored locally and not bundled as app resources count toward used space.
            List<Media> downloadedContent = _downloadedContentService.GetAll().Where(d => d.IsLocal && !d.FromResource).ToList();
            limit = _downloadLimitService.Get().Limit;
            dataSize = 0;

            foreach (Media m in downloadedContent)
            {
                dataSize += m.Size;
            }

            FindViewById<TextView>(Resource.Id.txtUsedMemory).Text = dataSize.SizeSuffix();
            FindViewById<TextView>(Resource.Id.txtAvailableMemory).Text = availableSpace.SizeSuffix();
            // Limit and used size share the seekbar scale; for example, a 500,000,000-byte limit
            // sets Progress to 5000. The handlers are not attached yet, so these assignments do
            // not write a limit back to the service.
            downloadSeekbar.Progress = (int)(limit / 100000L); 
            downloadSeekbar.SecondaryProgress = (int)(dataSize / 100000L);
            downloadSeekbar.SetOverlayText(limit.SizeSuffix());
            txtLimit.Text = dataSize.SizeSuffix() + " / " + limit.SizeSuffix();
        }

        protected override void OnResume()
        {
            base.OnResume();
            using (var background = new BitmapDrawable(Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.settingsLayout).SetBackgroundDrawable(background);
                background.Dispose();
            }
            // Handlers are added here and removed in OnPause, so each resume adds exactly one
            // subscription.
            downloadSeekbar.ProgressChanged += Download_OnProgressChanged;
            btnClearDownloads.Click += btnClearDownloads_Click;
        }

        private void btnClearDownloads_Click(object sender, EventArgs e)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this);
            builder.SetMessage("Are you sure?");
            // Runs on "Yes": it deletes files under FilesDir, then resets dataSize and both labels
            // to a literal zero size while keeping the current stored limit in the text.
            EventHandler<DialogClickEventArgs> YesClickHandler = delegate(object s, DialogClickEventArgs de)
            {
                DownloadService.DeleteDownloadedFiles(FilesDir.AbsolutePath);
                dataSize = 0;
                txtLimit.Text = "0.0 MB / " + _downloadLimitService.Get().Limit.SizeSuffix();
                FindViewById<TextView>(Resource.Id.txtUsedMemory).Text = "0.0 MB";
            };
            builder.SetPositiveButton("Yes", YesClickHandler);
            // An empty handler, so "No" just dismisses the dialog.
            EventHandler<DialogClickEventArgs> NoClickHandler = delegate { };
            builder.SetNegativeButton("No", NoClickHandler);
            builder.Show();
        }

        protected override void OnPause()
        {
            base.OnPause();
            downloadSeekbar.ProgressChanged -= Download_OnProgressChanged;
            btnClearDownloads.Click -= btnClearDownloads_Click;
        }

        public override void OnBackPressed()
        {
            // The view model's navigation command runs before the base handler finishes the
            // activity.
            VM.NavigateToPreviousViewCommand.Execute(null);
            base.OnBackPressed();
        }

        protected override void OnDestroy()
        {
            // Backgrounds and the seekbar thumb are cleared before base.OnDestroy so these views
            // drop their drawable references.
            FindViewById<ImageView>(Resource.Id.ivStart).SetBackgroundDrawable(null);
            FindViewById<ImageView>(Resource.Id.ivEnd).SetBackgroundDrawable(null);
            FindViewById<ImageButton>(Resource.Id.btnClearDownloads).SetBackgroundDrawable(null);
            downloadSeekbar.SetThumb(null);
            base.OnDestroy();
        }

        private void Download_OnProgressChanged(object sender, EventArgs args)
        {
            // Fetches the stored limit, changes only Limit, and saves it with Update. Progress 0
            // maps to 0 bytes, Progress at Max maps to Max times 100000, and any other value maps
            // to Progress times 100000; for example, 2500 gives 250,000,000 bytes. The long
            // literal keeps the product in long arithmetic.
            DownloadLimit dl = _downloadLimitService.Get();
            if (downloadSeekbar.Progress == 0)
            {
                dl.Limit = 0;
            }
            else if (downloadSeekbar.Progress == downloadSeekbar.Max)
            {
                dl.Limit = downloadSeekbar.Max * 100000L;
            }
            else
            {
                dl.Limit = downloadSeekbar.Progress * 100000L;
            }
            _downloadLimitService.Update(dl);

            // The overlay and label use the new limit, while used space comes from dataSize.
            downloadSeekbar.SetOverlayText(dl.Limit.SizeSuffix());
            txtLimit.Text = dataSize.SizeSuffix() + " / " + dl.Limit.SizeSuffix();
        }
    }
}
