/*
 * Drives the Android screen for adding or editing one alarm or reminder, bound to
 * AddEditAlarmViewModel. OnCreate sets fonts, the clock format and shared backgrounds, and marks
 * the current type button blue. OnResume reloads the view model and wires click handlers, and
 * OnPause removes them again. The chosen type, frequency and media selection pass between screens
 * through MyGlobals. Saving takes two taps: the save button shows an image, and tapping that image
 * moves the time to the next allowed day, schedules it through AlarmReceiver when enabled, and
 * runs the view model's save command.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using System.Threading.Tasks;
using Android.Views.InputMethods;
using Android.Widget;
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.ViewModels;
using Java.Lang;
using MvvmCross.Platform;
using AlarmClock.Droid.Services;
using AlarmClock.MVVM.Services;
using AlarmClock.MVVM.Support;
using MvvmCross.Platform.Droid.Views;
using Android.Media.Projection;
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.Droid.Views
{
    /// <summary>
    /// Landscape activity; ViewModel is cast to AddEditAlarmViewModel through VM, so it must hold
    /// that type before any member below touches VM.
    /// </summary>
    [Activity(Label = "DORVEFEN ALARM", Theme = "@style/Theme.Default", ScreenOrientation = ScreenOrientation.Landscape)]
    public class AddEditAlarmView : BaseView 
    {
        private IMvxMessenger _messenger;
        private const int TIME_DIALOG_ID = 0;
        private InputMethodManager inputMethodManager;
        /// <summary>
        /// Scale factor for the margins and text sizes set by ResponseTitleLayout and
        /// ResponseArrowImage; at 1.0 the literal sizes apply unchanged.
        /// </summary>
        private float baseWidthRatio = 1.0f;
        private DateTime alarmTime;

        float
             densityRatio;

        /// <summary>
        /// Text colour of the selected type button; the other type button is set to gray.
        /// </summary>
        Color blue = Color.ParseColor("#2ba9e0");
            
        /// <summary>
        /// Kept as fields because the type click handlers recolour both buttons, not only the one
        /// clicked.
        /// </summary>
        Button
            AddEditAlarmTypeAlarmButton,
            AddEditAlarmTypeReminderButton;

        /// <summary>
        /// Set only once the save button is clicked; null until then, which OnDestroy checks before
        /// cleaning it up.
        /// </summary>
        ImageView imgHowItWorks;

        /// <summary>
        /// Passed to the TimePickerDialog to choose 12- or 24-hour entry.
        /// </summary>
        public bool Is24Hour { get; set; }

        private AddEditAlarmViewModel VM
        {
            get { return (AddEditAlarmViewModel)ViewModel; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            IClockFormatDataService clockFormatDataService =
               Mvx.Resolve<IClockFormatDataService>();
            ClockFormat format = clockFormatDataService.Get();

            // A stored format whose Id is 0 is treated as 24-hour, whatever its Use24Hour value.
            if (format.Id == 0) { format.Use24Hour = true; }
            this.Is24Hour = format.Use24Hour;

            // AdjustPan keeps the layout size and shifts it so the focused name field stays
            // visible above the keyboard.
            this.Window.SetSoftInputMode(SoftInput.AdjustPan);
            SetContentView(Resource.Layout.AddEditAlarmView);

            Intent.AddFlags(ActivityFlags.ClearTop);
            // The settings backgrounds are static on Session and built once, then shared by later
            // screens.
            if (Session.SettingsBg == null || Session.SettingsMenuBg == null)
            {
                Session.createSettingsBackgrounds(this);
            }
            inputMethodManager = (InputMethodManager)GetSystemService(Activity.InputMethodService);

            // Save starts disabled; OnWindowFocusChanged enables it one second after the window
            // gains focus.
            FindViewById<ImageButton>(Resource.Id.AddEditAlarmSaveButton).Enabled = false;

            Typeface typeface = TypefaceAsh(this);

            var textAlarmEditSave = FindViewById<TextView>(Resource.Id.AddEditAlarmSaveText);
            textAlarmEditSave.SetTypeface(typeface, TypefaceStyle.Normal);
            var textAlarmName = FindViewById<TextView>(Resource.Id.AddEditAlarmNameText);
            textAlarmName.SetTypeface(typeface, TypefaceStyle.Normal);
            var alarmName = FindViewById<EditText>(Resource.Id.AddEditAlarmNameEditText);
            alarmName.SetTypeface(typeface, TypefaceStyle.Normal);
            var textAlarmType = FindViewById<TextView>(Resource.Id.AddEditAlarmTypeText);
            textAlarmType.SetTypeface(typeface, TypefaceStyle.Normal);
            var toggleAlarmOnOff = FindViewById<CheckBox>(Resource.Id.AddEditAlarmToggleOnOff);
            toggleAlarmOnOff.SetTypeface(typeface, TypefaceStyle.Normal);
            var textAlarmTime = FindViewById<TextView>(Resource.Id.AddEditAlarmTimeText);
            textAlarmTime.SetTypeface(typeface, TypefaceStyle.Normal);
            var buttonAlarmTime = FindViewById<Button>(Resource.Id.AddEditAlarmTimeButton);
            buttonAlarmTime.SetTypeface(typeface, TypefaceStyle.Normal);

            var textAlarmFrequency = FindViewById<TextView>(Resource.Id.AddEditAlarmRepeatText);
            textAlarmFrequency.SetTypeface(typeface, TypefaceStyle.Normal);
            var buttonAlarmFrequency = FindViewById<Button>(Resource.Id.AddEditAlarmRepeatButton);
            buttonAlarmFrequency.SetTypeface(typeface, TypefaceStyle.Normal);

            var textAlarmMedia = FindViewById<TextView>(Resource.Id.AddEditAlarmMediaText);
            textAlarmMedia.SetTypeface(typeface, TypefaceStyle.Normal);
            var buttonAlarmMedia = FindViewById<Button>(Resource.Id.AddEditAlarmMediaButton);
            buttonAlarmMedia.SetTypeface(typeface, TypefaceStyle.Normal);

            var textAlarmMediaType = FindViewById<TextView>(Resource.Id.AddEditTypeTextView);
            textAlarmMediaType.SetTypeface(typeface, TypefaceStyle.Normal);
            AddEditAlarmTypeReminderButton = FindViewById<Button>(Resource.Id.AddEditAlarmTypeReminderButton);
            AddEditAlarmTypeReminderButton.SetTypeface(typeface, TypefaceStyle.Normal);
            AddEditAlarmTypeAlarmButton = FindViewById<Button>(Resource.Id.AddEditAlarmTypeAlarmButton);
            AddEditAlarmTypeAlarmButton.SetTypeface(typeface, TypefaceStyle.Normal);
            (VM.IsAlarm ? AddEditAlarmTypeAlarmButton : AddEditAlarmTypeReminderButton).SetTextColor(blue);

            _messenger = Mvx.Resolve<IMvxMessenger>();
            VideoView backgroundVideo = FindViewById<VideoView>(Resource.Id.MainBackgroundVideoView);

            StartGears(backgroundVideo);

            // Copies the starting time into alarmTime; the rest of this class reads and writes
            // VM.Time directly.
            alarmTime = VM.Time;

            // Media type id used when the alarm type is created
            MyGlobals.MediaTypeId = VM.IsAlarm ? (int)MediaTypes.Alarm : (int)MediaTypes.Reminder;

            #region designs
            // The arrow and divider drawables are created on first use and stored on Session, so
            // every row and later screen reuses the same instances.
            if (Session.arrowDrawable == null)
            {
                Session.arrowDrawable = Resources.GetDrawable(Resource.Drawable.dp_okuright);
            }

            if (Session.borderDrawable == null)
            {
                Session.borderDrawable = new BitmapDrawable(BitmapFactory.DecodeResource(Resources, Resource.Drawable.dp_ayirimcizgisi));
            }

            using (var menuBackground = new BitmapDrawable(Session.SettingsMenuBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.AddEditAlarmMenuRelativeLayout).SetBackgroundDrawable(menuBackground);
                menuBackground.Dispose();
            }

            // All six dividers share one drawable instance from Session.
            FindViewById<ImageView>(Resource.Id.AddEditAlarmNameBorderImage).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmToggleOnOffBorderImage).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmTimeBorderImage).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmMediaTypeBorderImage).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmFrequencyBorderImage).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmTypeBorderImage).SetBackgroundDrawable(Session.borderDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmTimearrow).SetImageDrawable(Session.arrowDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmMediaarrow).SetImageDrawable(Session.arrowDrawable);
            FindViewById<ImageView>(Resource.Id.AddEditAlarmFrequencyarrow).SetImageDrawable(Session.arrowDrawable);
            #endregion
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            // Runs on every focus gain, so focus coming back (for example after the time dialog
            // closes) starts another one-second delay that enables Save again.
            if (hasFocus)
            {
                Task.Delay(1000).ContinueWith((task) =>
                {
                    // The delay's continuation may run on a pool thread, so the view change is
                    // posted to the UI thread.
                    RunOnUiThread(() =>
                    {
                        FindViewById<ImageButton>(Resource.Id.AddEditAlarmSaveButton).Enabled = true;
                    });
                });
            }
        }
        protected override void OnResume()
        {
            base.OnResume();

            // Reloads the view model from its own Id each time the screen resumes, so values
            // edited on other screens show up.
            VM.Init(VM.Id);
            // sets background for activity
            using (var res = new BitmapDrawable(Session.SettingsBg))
            {
                FindViewById<RelativeLayout>(Resource.Id.AddEditAlarmMainRelativeLayout).SetBackgroundDrawable(res);
                res.Dispose();
            }

            var addEditAlarmEditText =
                FindViewById<EditText>(Resource.Id.AddEditAlarmNameEditText);
            // Handlers are attached here and removed in OnPause; the pairing keeps a single
            // subscription per handler across repeated pause/resume cycles.
            addEditAlarmEditText.EditorAction +=
                new EventHandler<TextView.EditorActionEventArgs>(AddEditAlarmView_EditorAction);
            addEditAlarmEditText.Click +=
                new EventHandler(AddEditAlarmEditImage_Click);

            this.FindViewById<ImageButton>(Resource.Id.AddEditAlarmNameEditarrow).Click +=
               new EventHandler(AddEditAlarmEditImage_Click);
            var buttonTypeReminder = this.FindViewById<Button>(Resource.Id.AddEditAlarmTypeReminderButton);

            buttonTypeReminder.Click += new EventHandler(AddEditAlarmTypeReminderButton_Click);
            var buttonTypeAlarm = this.FindViewById<Button>(Resource.Id.AddEditAlarmTypeAlarmButton);
            buttonTypeAlarm.Click += new EventHandler(AddEditAlarmTypeAlarmButton_Click);
            var buttonTime = this.FindViewById<Button>(Resource.Id.AddEditAlarmTimeButton);
            buttonTime.Click += new EventHandler(AddEditAlarmTimeButton_Click);
            var buttonSave = this.FindViewById<ImageButton>(Resource.Id.AddEditAlarmSaveButton);
            buttonSave.Click += new EventHandler(AddEditAlarmSaveButton_Click);
            var buttonFrequency = this.FindViewById<Button>(Resource.Id.AddEditAlarmRepeatButton);
            buttonFrequency.Click += new EventHandler(AddEditAlarmFrequencyButton_Click);

            // Must come after the Init above: when a frequency selection is pending, it loads the
            // view model again with that id.
            GetFrequency();
        }

        protected override void OnPause()
        {
            base.OnPause();

            var addEditAlarmEditText =
                FindViewById<EditText>(Resource.Id.AddEditAlarmNameEditText);
            // Removing a newly created delegate works because C# compares delegates by target and
            // method, so this matches the one added in OnResume.
            addEditAlarmEditText.EditorAction -=
                new EventHandler<TextView.EditorActionEventArgs>(AddEditAlarmView_EditorAction);
            addEditAlarmEditText.Click -=
                new EventHandler(AddEditAlarmEditImage_Click);

            this.FindViewById<ImageButton>(Resource.Id.AddEditAlarmNameEditarrow).Click -=
               new EventHandler(AddEditAlarmEditImage_Click);

            var buttonTypeReminder =
                this.FindViewById<Button>(Resource.Id.AddEditAlarmTypeReminderButton);
            buttonTypeReminder.Click -= new EventHandler(AddEditAlarmTypeReminderButton_Click);

            var buttonTypeAlarm =
                this.FindViewById<Button>(Resource.Id.AddEditAlarmTypeAlarmButton);
            buttonTypeAlarm.Click -= new EventHandler(AddEditAlarmTypeAlarmButton_Click);

            var buttonTime =
                this.FindViewById<Button>(Resource.Id.AddEditAlarmTimeButton);
            buttonTime.Click -= new EventHandler(AddEditAlarmTimeButton_Click);

            var buttonSave =
                this.FindViewById<ImageButton>(Resource.Id.AddEditAlarmSaveButton);
            buttonSave.Click -= new EventHandler(AddEditAlarmSaveButton_Click);

            var buttonFrequency =
                this.FindViewById<Button>(Resource.Id.AddEditAlarmRepeatButton);
            buttonFrequency.Click -= new EventHandler(AddEditAlarmFrequencyButton_Click);
        }

        /// <summary>
        /// Clears button backgrounds and releases the confirmation image and its handler before the
        /// base activity is destroyed.
        /// </summary>
        protected override void OnDestroy()
        {
            FindViewById<ImageButton>(Resource.Id.AddEditAlarmBackButton).SetBackgroundDrawable(null);
            FindViewById<ImageButton>(Resource.Id.AddEditAlarmSaveButton).SetBackgroundDrawable(null);
            FindViewById<ImageButton>(Resource.Id.AddEditAlarmNameEditarrow).SetBackgroundDrawable(null);

            if (imgHowItWorks != null)
            {
                imgHowItWorks.SetImageDrawable(null);
                imgHowItWorks.Click -= ImgHowItWorks_Click;
                imgHowItWorks.Dispose();
                imgHowItWorks = null;
            }

            base.OnDestroy();
        }
        public override void OnBackPressed()
        {
            // The view model is told to cancel and navigate before the default back handling
            // finishes the activity.
            VM.CancelAndNavigateToFirstViewCommand.Execute(null);

            base.OnBackPressed();
        }

        /// <summary>
        /// Any touch that reaches the activity hides the keyboard from the focused view; returning
        /// true marks the event as consumed.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            InputMethodManager inputManager = (InputMethodManager)GetSystemService(Activity.InputMethodService);

            if (CurrentFocus != null)
            {
                inputManager.HideSoftInputFromWindow(CurrentFocus.WindowToken, HideSoftInputFlags.None);
            }
            return true;
        }
        /// <summary>
        /// Places a title at the parent's left edge with equal side margins; with baseWidthRatio
        /// 1.0 each margin is (int)26.625 = 26 px and the text size is 27.
        /// </summary>
        private void ResponseTitleLayout(TextView textView)
        {
            using (RelativeLayout.LayoutParams titleLayoutParams =
              new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent))
            {
                titleLayoutParams.AddRule(LayoutRules.AlignParentLeft);
                titleLayoutParams.LeftMargin = (int)(baseWidthRatio * 26.625f);
                titleLayoutParams.RightMargin = (int)(baseWidthRatio * 26.625f);

                textView.LayoutParameters = titleLayoutParams;
                textView.TextSize = baseWidthRatio * 27;
            }
        }

        /// <summary>
        /// Pins an arrow to the right edge, centred vertically; at ratio 1.0 the margins are 13 px
        /// left and 26 px right. anchorId is not read.
        /// </summary>
        private void ResponseArrowImage(ImageView arrowImage, int anchorId)
        {
            using (RelativeLayout.LayoutParams textBoxLayoutParams =
              new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent))
            {
                textBoxLayoutParams.AddRule(LayoutRules.AlignParentRight);
                textBoxLayoutParams.AddRule(LayoutRules.CenterVertical);
                textBoxLayoutParams.LeftMargin = (int)(baseWidthRatio * 13.3125f);
                textBoxLayoutParams.RightMargin = (int)(baseWidthRatio * 26.625f);

                arrowImage.LayoutParameters = textBoxLayoutParams;
            }
        }

        /// <summary>
        /// Puts the picked hour and minute on today's date with seconds zeroed; SetDateOfAlarm
        /// later moves it to the next allowed day.
        /// </summary>
        private void OnTimeSet(object sender, TimePickerDialog.TimeSetEventArgs e)
        {
            VM.Time = new DateTime(new CurrentTimeZone().Now().Year, new CurrentTimeZone().Now().Month,
                new CurrentTimeZone().Now().Day,
                e.HourOfDay, e.Minute, 0);
        }

        /// <summary>
        /// Takes up a pending frequency selection: an id of 0 or more reloads the view model, then
        /// -1 marks the selection as used so the next resume skips it.
        /// </summary>
        void GetFrequency()
        {
            if (MyGlobals.selectedFreqAlarmId >= 0)
            {
                VM.Init(MyGlobals.selectedFreqAlarmId);
                MyGlobals.selectedFreqAlarmId = -1;
            }
        }

        /// <summary>
        /// Used by both the name field and its arrow button: focuses the name field and opens the
        /// keyboard for it.
        /// </summary>
        private void AddEditAlarmEditImage_Click(object sender, EventArgs args)
        {
            FindViewById<EditText>(Resource.Id.AddEditAlarmNameEditText).RequestFocus();
            inputMethodManager.ShowSoftInput(FindViewById<EditText>(Resource.Id.AddEditAlarmNameEditText), 0);
        }

        private void AddEditAlarmView_EditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // Done and Next both close the keyboard; other editor actions keep their default
            // behaviour.
            if (e.ActionId == Android.Views.InputMethods.ImeAction.Done ||
                e.ActionId == Android.Views.InputMethods.ImeAction.Next)
            {
                inputMethodManager.HideSoftInputFromWindow(this.CurrentFocus.WindowToken,
                    HideSoftInputFlags.NotAlways);
            }
        }

        /// <summary>
        /// Switching type clears the audio choice (-1) and resets the video choice to 0 before the
        /// view model is told the new type (false = reminder).
        /// </summary>
        private void AddEditAlarmTypeReminderButton_Click(object sender, EventArgs args)
        {
            // Add Mediatype for add alarm
            MyGlobals.MediaTypeId = (int)MediaTypes.Reminder;
            MyGlobals.selectedAudioAlarmIndex = -1;
            MyGlobals.selectedVideoAlarmIndex = 0;

            AddEditAlarmTypeReminderButton.SetTextColor(blue);
            AddEditAlarmTypeAlarmButton.SetTextColor(Color.Gray);


            VM.OnAlarmTypeChanged(
                new AlarmTypeChangedMessage(this, false));
        }

        /// <summary>
        /// Same as the reminder handler, but stores the alarm media type and passes true to the
        /// view model.
        /// </summary>
        private void AddEditAlarmTypeAlarmButton_Click(object sender, EventArgs args)
        {
            MyGlobals.MediaTypeId = (int)MediaTypes.Alarm;
            MyGlobals.selectedAudioAlarmIndex = -1;
            MyGlobals.selectedVideoAlarmIndex = 0;
            AddEditAlarmTypeAlarmButton.SetTextColor(blue);
            AddEditAlarmTypeReminderButton.SetTextColor(Color.Gray);

            VM.OnAlarmTypeChanged(
                new AlarmTypeChangedMessage(this, true));
        }

        private void AddEditAlarmTimeButton_Click(object sender, EventArgs args)
        {
            // The dialog opens at the view model's current hour and minute; OnTimeSet receives the
            // result.
            var timeDialog = new TimePickerDialog(this, Resource.Style.CustomTimePickerTheme, OnTimeSet,
                VM.Time.Hour, VM.Time.Minute,
                Is24Hour);
            timeDialog.Show();
        }

        private void AddEditAlarmFrequencyButton_Click(object sender, EventArgs args)
        {
            // Records which alarm the frequency screen is editing; GetFrequency reads it on the
            // next OnResume.
            MyGlobals.selectedFreqAlarmId = VM.Id;
        }

        /// <summary>
        /// Does not save yet: it shows the confirmation image and moves the real save to a tap on
        /// that image.
        /// </summary>
        void AddEditAlarmSaveButton_Click(object sender, EventArgs args)
        {
            imgHowItWorks = FindViewById<ImageView>(Resource.Id.loadedImage);
            imgHowItWorks.SetBackgroundResource(Resource.Drawable.yuklenecek);
            // Removing the handler before adding it keeps a single subscription however often Save
            // is clicked.
            imgHowItWorks.Click -= ImgHowItWorks_Click;
            imgHowItWorks.Click += ImgHowItWorks_Click;
        }

        private void ImgHowItWorks_Click(object sender, EventArgs e)
        {
            // The date must be adjusted before scheduling, so AlarmReceiver and the save command
            // both get the next firing time.
            SetDateOfAlarm();
            AlarmReceiver _alarmReceiver = new AlarmReceiver();

            if (VM.Enabled)
            {
                // The save label's text tells edit from add: a label starting with "EDIT" updates
                // an existing schedule, anything else creates one. Disabled alarms skip scheduling
                // but are still saved.
                if (FindViewById<TextView>(Resource.Id.AddEditAlarmSaveText).Text.StartsWith("EDIT"))
                {
                    _alarmReceiver.UpdateAlarm(this, VM.Id, VM.Time);
                }
                else
                {
                    _alarmReceiver.SetAlarm(this, VM.Id, VM.Time);
                }
            }
            VM.SaveAndNavigateToFirstViewCommand.Execute(null);
        }

        /// <summary>
        /// Moves VM.Time forward to its next firing day. Frequency is a seven-character string with
        /// index 0 = Sunday through 6 = Saturday, where '1' marks a selected day.
        /// </summary>
        private void SetDateOfAlarm()
        {
            // No day selected or every day selected: fire today if the time is still ahead,
            // otherwise tomorrow.
            if (VM.Frequency == "0000000" || VM.Frequency == "1111111")
            {
                if (VM.Time <= new CurrentTimeZone().Now())
                {
                    VM.Time = VM.Time.AddDays(1);
                }
            }
            else
            {
                // Maps DayOfWeek onto the string's index, Sunday = 0.
                int todayOfWeek = -1;
                var time = new CurrentTimeZone().Now();

                switch (time.DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        {
                            todayOfWeek = 0;
                            break;
                        }
                    case DayOfWeek.Monday:
                        {
                            todayOfWeek = 1;
                            break;
                        }
                    case DayOfWeek.Tuesday:
                        {
                            todayOfWeek = 2;
                            break;
                        }
                    case DayOfWeek.Wednesday:
                        {
                            todayOfWeek = 3;
                            break;
                        }
                    case DayOfWeek.Thursday:
                        {
                            todayOfWeek = 4;
                            break;
                        }
                    case DayOfWeek.Friday:
                        {
                            todayOfWeek = 5;
                            break;
                        }
                    case DayOfWeek.Saturday:
                        {
                            todayOfWeek = 6;
                            break;
                        }
                }

                // Days from today to the next selected day, counting today. Example: frequency
                // "0100000" (Monday only) on a Wednesday (3) checks indices 3,4,5,6,0 (all '0')
                // and stops at 1, giving 5, so Wednesday + 5 = Monday.
                int days = AddDaysCount(VM.Frequency, todayOfWeek, defaultValue: 0);

                // Today is selected but its time has passed, so the search starts tomorrow with a
                // base of 1. Example: "0100000" on a Monday after the set time starts at index 2,
                // counts six '0' days on top of 1 and returns 7, the following Monday.
                if (days == 0 && VM.Time <= new CurrentTimeZone().Now())
                {
                    todayOfWeek = todayOfWeek + 1;
                    VM.Time = VM.Time.AddDays(AddDaysCount(VM.Frequency, todayOfWeek, defaultValue: 1));
                }
                else
                {
                    VM.Time = VM.Time.AddDays(days);
                }
            }
        }

        /// <summary>
        /// Counts consecutive '0' characters from index dayofWeek, wrapping with % 7, and adds them
        /// to defaultValue. It ends only at a '1', so the string must contain one; SetDateOfAlarm
        /// sends "0000000" to its other branch. dayofWeek may be 7 (Saturday + 1) because of the
        /// modulo.
        /// </summary>
        private int AddDaysCount(string frequency, int dayofWeek, int defaultValue = 0)
        {
            for (int sayac = 0; frequency[(sayac + dayofWeek) % 7] == '0'; sayac++)
            {
                defaultValue += 1;
            }

            return defaultValue;
        }
    }
}
