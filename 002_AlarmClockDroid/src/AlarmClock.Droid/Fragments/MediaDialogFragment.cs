/*
 * Shows a titled list of options and forwards the user's pick to Dialog_OnSelectItem. The two
 * stored positions travel with the fragment, so the handler can read them back through PositionNew
 * and PositionOld.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;

namespace AlarmClock.Droid.Fragments
{
    public class MediaDialogFragment : DialogFragment
    {
        private string[] options;
        private int positionNew;
        private int positionOld;

        /// <summary>
        /// Must be assigned before the dialog is created, because SetItems takes the delegate's
        /// value at that moment.
        /// </summary>
        public EventHandler<DialogClickEventArgs> Dialog_OnSelectItem;

        // The system restores a shown fragment through this constructor, without its options and handler
        public MediaDialogFragment()
        {
        }

        public MediaDialogFragment(string[] options, int positionNew, int positionOld)
        {
            this.options = options;
            this.positionNew = positionNew;
            this.positionOld = positionOld;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A fragment restored through the empty constructor has no options, so it closes
            // itself.
            if (options == null)
                Dismiss();
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // Use the Builder class for convenient dialog construction
            var builder = new AlertDialog.Builder(Activity)
                                         .SetTitle("Choose an Option")
                                         .SetItems(options, Dialog_OnSelectItem);

            return builder.Create();
        }

        public int PositionNew
        {
            get
            {
                return positionNew;
            }
        }

        public int PositionOld
        {
            get
            {
                return positionOld;
            }
        }

        public int OptionCount
        {
            get
            {
                // Valid only once options has been set by the three-argument constructor.
                return options.Length;
            }
        }
    }
}
