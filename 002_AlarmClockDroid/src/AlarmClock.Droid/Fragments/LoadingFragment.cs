/*
 * Shows the DialogLoading layout as a dialog and holds no state; the OnCreate and OnPause
 * overrides only call the base.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Runtime;
using Android.App;
using Android.Animation;

namespace AlarmClock.Droid.Fragments
{
    public class LoadingFragment: DialogFragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Because the parent is null, the inflater does not apply the layout parameters of the
            // layout's root.
            return inflater.Inflate(Resource.Layout.DialogLoading, null);
        }

        public override void OnPause()
        {
            base.OnPause();
        }
    }
}
