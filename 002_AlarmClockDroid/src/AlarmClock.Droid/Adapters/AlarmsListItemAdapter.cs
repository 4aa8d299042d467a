/*
 * Builds each row of the alarms list directly from an ObservableCollection of AlarmModel. It
 * formats the time, repeat days and type with the same converters the data bindings use. Any
 * change to the collection, or a switch into or out of edit mode through UpdateInterface, redraws
 * the list. Each row passes user actions on: the switch runs the alarm's EnabledChangedCommand,
 * the delete button publishes an AlarmRemovedMessage over the messenger, and a tap on the row runs
 * the view model's NavigateToAlarmDetailsCommand.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AlarmClock.Droid.Converters;
using AlarmClock.MVVM.Messages;
using AlarmClock.MVVM.Support;
using AlarmClock.MVVM.ViewModels;
using MvvmCross.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Plugins.Messenger;

namespace AlarmClock.Droid.Adapters
{
    /// <summary>
    /// The rows of the alarms list: time, title, repeat days and type, an on/off switch, and in edit mode a delete button.
    /// A tap opens the alarm for editing.
    /// </summary>
    public class AlarmsListItemAdapter : BaseAdapter
    {
        private readonly Activity context;
        private readonly ObservableCollection<AlarmModel> items;
        private readonly Typeface typefaceAsh;
        private readonly AlarmsViewModel viewModel;
        private bool areItemsOnEdit;

        private readonly AlarmTimeValueConverter timeConverter = new AlarmTimeValueConverter();
        private readonly FrequencySelectedValueConverter frequencyConverter = new FrequencySelectedValueConverter();
        private readonly AlarmIsAlarmValueConverter isAlarmConverter = new AlarmIsAlarmValueConverter();
        private readonly AlarmIsReminderValueConverter isReminderConverter = new AlarmIsReminderValueConverter();

        public AlarmsListItemAdapter(Activity context, ObservableCollection<AlarmModel> items, bool areItemsOnEdit, Typeface typefaceAsh)
        {
            this.context = context;
            this.items = items;
            this.areItemsOnEdit = areItemsOnEdit;
            this.typefaceAsh = typefaceAsh;
            // The context must be an MvxActivity whose view model is an AlarmsViewModel, or this
            // cast throws.
            viewModel = (AlarmsViewModel)((MvxActivity)context).ViewModel;

            // Adding or removing alarms redraws the list without the activity having to call
            // anything.
            items.CollectionChanged += (sender, args) => NotifyDataSetChanged();
        }

        public void UpdateInterface(bool areItemsOnEdit)
        {
            this.areItemsOnEdit = areItemsOnEdit;
            NotifyDataSetChanged();
        }

        public override int Count
        {
            get { return items.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            // Rows are built from items directly in GetView, so no Java object is supplied for a
            // position.
            return null;
        }

        public override long GetItemId(int position)
        {
            // The alarm's own Id serves as the row id, so an id stays with its alarm when rows
            // shift.
            return items[position].Id;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            AlarmModel alarm = items[position];
            // A fresh row is inflated on every call and convertView is not reused, so the handlers
            // attached below belong only to this new view.
            View view = context.LayoutInflater.Inflate(Resource.Layout.AlarmsListItem, null);
            CultureInfo culture = CultureInfo.CurrentUICulture;

            var timeText = view.FindViewById<TextView>(Resource.Id.AlarmsListItemTimeText);
            var titleText = view.FindViewById<TextView>(Resource.Id.AlarmsListItemTitleText);
            var frequencyText = view.FindViewById<TextView>(Resource.Id.AlarmsListItemFrequencyText);
            var typeText = view.FindViewById<TextView>(Resource.Id.AlarmsListItemTypeText);
            var enabledCheckBox = view.FindViewById<CheckBox>(Resource.Id.AlarmsListItemCheckBox);
            var deleteButton = view.FindViewById<Button>(Resource.Id.AlarmsListItemDeleteButton);

            timeText.SetTypeface(typefaceAsh, TypefaceStyle.Normal);
            titleText.SetTypeface(typefaceAsh, TypefaceStyle.Normal);
            timeText.Text = (string)timeConverter.Convert(alarm.Time, typeof(string), null, culture);
            titleText.Text = alarm.Title;
            frequencyText.Text = (string)frequencyConverter.Convert(alarm.Frequency, typeof(string), null, culture);
            // Both converters receive true, and only the one matching IsAlarm is used, which gives
            // either the alarm label or the reminder label.
            typeText.Text = alarm.IsAlarm
                ? (string)isAlarmConverter.Convert(true, typeof(string), null, culture)
                : (string)isReminderConverter.Convert(true, typeof(string), null, culture);

            // Checked is set before CheckedChange is subscribed, so showing the stored state does
            // not run EnabledChangedCommand; only a later toggle does.
            enabledCheckBox.Checked = alarm.Enabled;
            enabledCheckBox.CheckedChange += (sender, args) => alarm.EnabledChangedCommand.Execute(enabledCheckBox.Checked);

            // Delete buttons show only while the list is in edit mode, as set by the constructor
            // or by UpdateInterface.
            deleteButton.Visibility = areItemsOnEdit ? ViewStates.Visible : ViewStates.Gone;
            // The row's position is sent as the message's AlarmId, with this adapter as the
            // sender.
            deleteButton.Click += (sender, args) =>
                Mvx.Resolve<IMvxMessenger>().Publish(new AlarmRemovedMessage(this) { AlarmId = position });

            // The AlarmModel itself is passed as the command's parameter.
            view.Click += (sender, args) => viewModel.NavigateToAlarmDetailsCommand.Execute(alarm);

            return view;
        }
    }
}
