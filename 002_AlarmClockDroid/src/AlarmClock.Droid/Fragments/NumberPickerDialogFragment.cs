/*
 * Lets the user pick a snooze length from 1 to 60 minutes in a number picker and writes it to the
 * SnoozeViewModel's Minutes only when Save is pressed.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Android.OS;


using AlarmClock.MVVM.ViewModels;
using MvvmCross.Droid.Views;

namespace AlarmClock.Droid.Fragments
{
    public class NumberPickerDialogFragment : DialogFragment
    {
        private readonly Context _context;
        private readonly int _min;
        private readonly int _max;

        private SnoozeViewModel snoozeViewModel;

        // Android recreates the fragment with this constructor when it restores the activity
        public NumberPickerDialogFragment() : this(null, null)
        {
        }

        public NumberPickerDialogFragment(Context context, SnoozeViewModel vm)
        {
            _context = context;
            _min = 1;
            _max = 60;
            snoozeViewModel = vm;
        }        

        /// <summary>
        ///     Called when [create dialog].
        /// </summary>
        /// <param name="savedState">State of the saved.</param>
        /// <returns></returns>
        public override Dialog OnCreateDialog(Bundle savedState)
        {
            // After a restore, both the context and the view model are null, so they come from the
            // host activity. That activity must be an MvxActivity whose ViewModel is a
            // SnoozeViewModel, or the cast throws.
            Context context = _context ?? Activity;
            snoozeViewModel = snoozeViewModel ?? (SnoozeViewModel)((MvxActivity)Activity).ViewModel;
            LayoutInflater inflater =
                (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View view = inflater.Inflate(Resource.Layout.DialogSnooze, null);
            NumberPicker numberPicker = view.FindViewById<NumberPicker>(Resource.Id.NumberPickerText);
            numberPicker.MaxValue = _max;
            numberPicker.MinValue = _min;
            // The picker starts at the view model's current value.
            numberPicker.Value = snoozeViewModel.Minutes;
            // Blocking descendant focus keeps the picker's text field from taking focus, so the
            // value changes by scrolling rather than by typing.
            numberPicker.DescendantFocusability = Android.Views.DescendantFocusability.BlockDescendants;

            AlertDialog.Builder alert = new AlertDialog.Builder(context);
            alert.SetTitle("");            
            alert.SetView(view);
            alert.SetNegativeButton(
                "Cancel",
                (s, a) =>
                {
                    // Cancel leaves the view model unchanged; the dialog still closes.
                    return;
                });

            alert.SetPositiveButton(
                "Save",
                (s, a) =>
                {
                    // Reads the picker when Save is clicked, so the last scrolled value is the one
                    // saved.
                    snoozeViewModel.Minutes = numberPicker.Value;
                });

            return alert.Create();
        }
    }

}
