/*
 * Shows the alarm list from AlarmsViewModel and toggles the list between normal and edit mode.
 * OnCreate sets the layout, fonts and fixed backgrounds once. OnResume runs on every return to the
 * foreground: it attaches the edit click handler, reloads alarms through SetEditVisibility, and
 * then binds a fresh adapter in BringAlarmsToListView. That order matters because VM.GetAlarms
 * must refresh VM.Alarms before the adapter reads it. OnPause detaches the click handler, so it is
 * attached only while the activity is resumed.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content.PM;
using Android.Content;
using Android.Views;
using AlarmClock.Droid.Adapters;

using AlarmClock.MVVM.ViewModels;
using System.Collections.ObjectModel;
using AlarmClock.MVVM.Support;

namespace AlarmClock.Droid.Views
{
    [Activity(Label = "DORVEFEN ALARM", ScreenOrientation = ScreenOrientation.Landscape, Theme = "@style/Theme.Default")]
    public class AlarmsView : BaseView
    {
        /// <summary>
        /// The list control is cached in OnCreate and given a new adapter on each resume.
        /// </summary>
        private ListView AlarmsListView;
        private ObservableCollection<AlarmModel> AlarmsListItems;
        private AlarmsListItemAdapter alarmListItemAdapter;
        /// <summary>
        /// Edit-mode flag shared between the click handler and the adapter, and reset to false on
        /// each resume.
        /// </summary>
        private bool AreItemsOnEdit;

        private AlarmsViewModel VM => (AlarmsViewModel)this.ViewModel;

        #region lifecycle
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            #region Set views
            this.SetContentView(Resource.Layout.Settings_View);
            // Adds the flag to this activity's own launching intent, not to a new intent.
            this.Intent.AddFlags(ActivityFlags.ClearTop);
            var txtTitle = FindViewById<TextView>(Resource.Id.txtTitle);
            AlarmsListView = FindViewById<ListView>(Resource.Id.ListAlarms);
            // The title uses the typeface from the base class's TypefaceAsh, which the adapter
            // also receives.
            txtTitle.SetTypeface(TypefaceAsh(this), TypefaceStyle.Normal);
            using (var font = Typeface.CreateFromAsset(this.Assets, "DINPro-Medium.otf"))
            {
                FindViewById<TextView>(Resource.Id.txtTutorial).SetTypeface(font, TypefaceStyle.Normal);
            }
            var AlarmsSelectAll = FindViewById<ImageButton>(Resource.Id.AlarmsSelectAll);
            var AlarmsEditButton = FindViewById<ImageButton>(Resource.Id.AlarmsEditButton);
            var settingsTutorialVideo = FindViewById<VideoView>(Resource.Id.settingsTutorialVideo);
            StartGears(settingsTutorialVideo);
            using (var lBackDrawable = new BitmapDrawable(Session.SettingsMenuBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.settingsLogoLayout).SetBackgroundDrawable(lBackDrawable);
                lBackDrawable.Dispose();
            }
            var BackButton = FindViewById<ImageButton>(Resource.Id.settingsReturnToMainView);
            BackButton.SetBackgroundDrawable(Session.backDrawable);
            #endregion
        }

        protected override void OnResume()
        {
            base.OnResume();
            using (var lBackDrawable = new BitmapDrawable(Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.settingsMasterLayout).SetBackgroundDrawable(lBackDrawable);
                lBackDrawable.Dispose();
            };
            // Paired with the removal in OnPause so repeated resumes don't stack handlers; without
            // it, one click would toggle edit mode twice and cancel itself out.
            FindViewById<ImageButton>(Resource.Id.AlarmsEditButton).Click += AlarmsEditButton_Click;
            SetEditVisibility();
            BringAlarmsToListView();
        }

        protected override void OnPause()
        {
            base.OnPause();
            FindViewById<ImageButton>(Resource.Id.AlarmsEditButton).Click -= AlarmsEditButton_Click;
        }

        protected override void OnDestroy()
        {
            FindViewById<ImageButton>(Resource.Id.AlarmsSelectAll).SetBackgroundDrawable(null);
            FindViewById<ImageButton>(Resource.Id.AlarmsEditButton).SetBackgroundDrawable(null);
            base.OnDestroy();
        }
        public override void OnBackPressed()
        {
            // The view-model command runs before the base handler, which closes the activity.
            VM.NavigateToPreviousViewCommand.Execute(null);
            base.OnBackPressed();
        }
        #endregion

        #region methods
        /// <summary>
        /// Refreshes the alarms and sets the edit button and tutorial text to match. With 0 alarms,
        /// IsEditHidden is true, the button is disabled, its background is cleared and the tutorial
        /// is visible. With 1 or more alarms, the button is enabled, the close icon is loaded and
        /// the tutorial is hidden.
        /// </summary>
        private void SetEditVisibility()
        {
            var AlarmsEditButton = FindViewById<ImageButton>(Resource.Id.AlarmsEditButton);
            VM.GetAlarms();
            VM.IsEditHidden = VM.Alarms.Count == 0;
            AlarmsEditButton.Enabled = !VM.IsEditHidden;
            if (!VM.IsEditHidden)
            {
                try
                {
                    // The bitmap is decoded on a pool thread. Only the view update goes through
                    // RunOnUiThread, because Android views may only be changed on the UI thread.
                    Task.Factory.StartNew(() =>
                    {
                        var tmp = BitmapFactory.DecodeResource(Resources, Resource.Drawable.ui_Cerrar_Termino);
                        RunOnUiThread(() =>
                        {
                            using (var lBackDrawable = new BitmapDrawable(tmp))
                            {
                                FindViewById<ImageButton>(Resource.Id.AlarmsEditButton).SetBackgroundDrawable(lBackDrawable);
                            }
                            tmp.Dispose();
                        });
                    });
                }
                catch(Exception ) { }
                FindViewById<TextView>(Resource.Id.txtTutorial).Visibility = ViewStates.Gone;
            }
            else
            {
                AlarmsEditButton.SetBackgroundDrawable(null);
                FindViewById<TextView>(Resource.Id.txtTutorial).Visibility = ViewStates.Visible;
            }
        }
        private void BringAlarmsToListView()
        {
            // Uses the view model's collection directly, so the adapter and VM.Alarms share one
            // list.
            AlarmsListItems = VM.Alarms;
            AreItemsOnEdit = false;
            // Each resume builds a new adapter in non-edit mode, discarding any edit state left
            // from before.
            alarmListItemAdapter = new AlarmsListItemAdapter(this, AlarmsListItems, AreItemsOnEdit, TypefaceAsh(this));
            AlarmsListView.Adapter = alarmListItemAdapter;
        }
        /// <summary>
        /// The select-all state and both icons are chosen from the flag before it is flipped.
        /// Starting from false, select-all is disabled and gets the select and settings icons, the
        /// flag becomes true, and the adapter is told. Starting from true, select-all is enabled
        /// with the delete and close icons, and the flag returns to false.
        /// </summary>
        private void AlarmsEditButton_Click(object sender, EventArgs args)
        {
            var AlarmsSelectAll = FindViewById<ImageButton>(Resource.Id.AlarmsSelectAll);
            ImageButton AlarmsEditBtn = (ImageButton)sender;
            AlarmsSelectAll.Enabled = AreItemsOnEdit;
            if (AreItemsOnEdit)
            {
                // Icon size is 75 scaled by the ratios. With all ratios at 1.0, this is a 75×75
                // bitmap.
                SetBackgroundOptimizedBitmap(Resource.Id.AlarmsSelectAll, Resource.Drawable.ui_delete, (int)(baseWidthRatio * 75), (int)(baseHeightRatio * 75), densityRatio);
                SetBackgroundOptimizedBitmap(Resource.Id.AlarmsEditButton, Resource.Drawable.ui_Cerrar_Termino, (int)(baseWidthRatio * 75), (int)(baseHeightRatio * 75), densityRatio);
            }
            else
            {
                SetBackgroundOptimizedBitmap(Resource.Id.AlarmsSelectAll, Resource.Drawable.select, (int)(baseWidthRatio * 75), (int)(baseHeightRatio * 75), densityRatio);
                SetBackgroundOptimizedBitmap(Resource.Id.AlarmsEditButton, Resource.Drawable.ui_settings, (int)(baseWidthRatio * 75), (int)(baseHeightRatio * 75), densityRatio);
            }
            AreItemsOnEdit = !AreItemsOnEdit;
            alarmListItemAdapter.UpdateInterface(AreItemsOnEdit);
        }
        #endregion
        #region fields
        /// <summary>
        /// These ratios are not changed anywhere in this class, so they stay 1.0.
        /// </summary>
        float baseWidthRatio = 1.0f;
        float baseHeightRatio = 1.0f;
        float densityRatio = 1.0f;
        float smallRatio = 1.0f;
        #endregion
    }
}
